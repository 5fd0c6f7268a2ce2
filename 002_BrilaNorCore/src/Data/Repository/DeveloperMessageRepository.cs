/*
 * Chooses which developer message to show next. Messages are checked in list order, and the first
 * one whose dismissal flag in user settings is not set to true is returned. DoNotShowAgain sets
 * that flag.
 */
using BrilaNor.Core.Services;

namespace BrilaNor.Core.Data.Repository {
    public class DeveloperMessageRepository : IDeveloperMessageRepository {
        readonly List<DeveloperMessage> messages;
        readonly IUserSettings userSettings;

        public DeveloperMessageRepository(IUserSettings userSettings, List<DeveloperMessage> messages) {
            this.userSettings = userSettings;
            this.messages = messages;
        }

        public async Task DoNotShowAgain(DeveloperMessage dm) {
            await userSettings.SetBool(GetUserSettingsKey(dm), true);
        }

        public async Task<DeveloperMessage?> GetNextMessage() {
            foreach (var dm in messages) {
                // Any result other than true counts as not dismissed.
                if (await userSettings.GetBool(GetUserSettingsKey(dm)) != true) {
                    return dm;
                }
            }
            return null;
        }

        /// <summary>
        /// The key is built from the message Id alone, so messages sharing an Id share one flag;
        /// for example, Id "welcome" gives "dm.dontShow.welcome".
        /// </summary>
        string GetUserSettingsKey(DeveloperMessage dm) => $"dm.dontShow.{dm.Id}";
    }

    public class DeveloperMessage {
        public string Id { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
    }
}
