using System.Collections.Generic;
using Foundation;
using System.Threading.Tasks;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.Communication;
using System.IO;

namespace BrilaNor.Core.Services
{
    /// There are four types of errors possible while sending email (EmailService).
    /// FeatureNotSupportedException - if the platform and/or device cannot send email
    /// FeatureNotEnabledException - the feature is not enabled and cannot be sent on the device (i.e.Permissions would be denied on Android)
    /// ArgumentNullException - the email message is null
    /// Exception - an unknown/unexpected exception occured while sending email
    public class CoreEmailService : IEmailService
    {
        private ILogger logger;

        public CoreEmailService(ILogger logger)
        {
            this.logger = logger;
        }

        /// <summary>
        /// The keys of filePaths are file names and the values are their folders. All failures are
        /// logged and not rethrown, so callers cannot tell whether the composer opened.
        /// </summary>
        public async Task ComposeEmail(string title,  string body, Dictionary<string,string> filePaths)
        {
            try
            {
                var message = new EmailMessage();

                message.Subject = title;
                message.Body = body;
                // The body is sent as HTML, so callers have to escape any plain text they pass in.
                message.BodyFormat = EmailBodyFormat.Html;

                foreach (var filename in filePaths.Keys)
                {
                    var fullPath = Path.Combine(filePaths[filename], filename);
                    message.Attachments.Add(new EmailAttachment(fullPath));
                }
                
                await Email.ComposeAsync(message);
            }
            catch (FeatureNotSupportedException fbsEx)
            {
                // Email is not supported on this device
                logger.Warn(fbsEx, "Cannot send email: "+ fbsEx.Message);
            }
            catch (Exception ex)
            {
                // Some other exception occurred
                logger.Error(ex, "General cannot send email error: " + ex.Message);
            }
        }
    }
}
