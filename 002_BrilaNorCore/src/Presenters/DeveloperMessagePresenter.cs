/*
 * Shows at most one developer message from the repository for the whole process through the static
 * showMessages flag. The flag is cleared only after the fetch is awaited, so a call made while it
 * is still pending also fetches.
 */
using System;
using System.Threading.Tasks;
using BrilaNor.Core.Data.Repository;
using BrilaNor.Core.TinyIoC;

namespace BrilaNor.Core.Presenters
{
    public class DeveloperMessagePresenter
    {
        readonly IDeveloperMessageRepository developerMessageRepository;
        readonly IDeveloperMessageView view;

        public DeveloperMessagePresenter(IDeveloperMessageView view)
        {
            developerMessageRepository = CoreIocContainer.Resolve<IDeveloperMessageRepository>();
            this.view = view;
        }

        public async void InitView()
        {
            if (showMessages)
            {
                await ShowNextMessage();
                showMessages = false;
            }
        }

        private async Task ShowNextMessage()
        {
            var dm = await developerMessageRepository.GetNextMessage();
            if (dm != null)
            {
                // The callback passes the shown message to DoNotShowAgain whenever the view
                // invokes it.
                view.ShowDeveloperMessage(dm.Title, dm.Message, async () =>
                {
                    await developerMessageRepository.DoNotShowAgain(dm);
                });
            }
        }
        static bool showMessages = true;
    }
}
