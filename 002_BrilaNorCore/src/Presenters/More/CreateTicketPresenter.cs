/*
 * Drives the support-ticket form for both new requests and replies. It tracks subject,
 * description, attached files and the include-logs switch, and enables the send button only while
 * subject and description both hold non-whitespace text. On send it builds a request and hands it
 * to IZendeskSupportService.SubmitOrOutbox. The ICreateTicketPayload read at construction decides
 * the mode, and a Reply copies the existing ticket and its subject. The same payload then receives
 * the outcome: RequestType, RequestSucceeded and, for new requests, the created ticket. Only after
 * that is view.OnTicketUpdated called.
 */
using Foundation;
using BrilaNor.Core.Models;
using BrilaNor.Core.Services;
using BrilaNor.Core.Services.DebugSupport;
using BrilaNor.Core.TinyIoC;
using BrilaNor.Core.Utils;
using BrilaNor.Core.Zendesk;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace BrilaNor.Core.Presenters.More
{
    public class CreateTicketPresenter
    {
        private readonly ICreateTicketView view;
        private readonly IZendeskSupportService zenDeskSupportService;
        private readonly ICreateTicketPayload createTicketPayload;
        private readonly ISessionLoggerService sessionLoggerService;
        private readonly IPlatformInfo platformInfo;
        private readonly IDebugSupportService debugSupportService;
        private readonly ILogger logger;

        private bool includeSessionLogs;
        private string subject;
        private string description;

        private bool IsSending { get; set; }
        /// <summary>
        /// Assigned only in the constructor and only for a Reply payload. Otherwise it keeps the
        /// enum's default value, which SendReport writes back into the payload.
        /// </summary>
        private ZendeskRequestType RequestType { get; }
        /// <summary>
        /// Null unless the payload is a Reply. SendReport then passes 0 as the ticket id.
        /// </summary>
        private ZendeskTicket ActiveTicket { get; }
        /// <summary>
        /// Holds only files the user picked. Generated log files are added to a copy in
        /// CreateTicketRequest, so they never show in the view's list or count toward the limit of
        /// five.
        /// </summary>
        private List<ZendeskAttachment> AttachedFiles { get; } = new List<ZendeskAttachment>();

        /// <summary>
        /// Resolves every dependency from the container and delegates to the constructor below,
        /// which takes them directly.
        /// </summary>
        public CreateTicketPresenter(ICreateTicketView view) : this(
            view,
            CoreIocContainer.Resolve<IZendeskSupportService>(),
            CoreIocContainer.Resolve<ICreateTicketPayload>(),
            CoreIocContainer.Resolve<ISessionLoggerService>(),
            CoreIocContainer.Resolve<IPlatformInfo>(),
            CoreIocContainer.Resolve<IDebugSupportService>(),
            CoreIocContainer.Resolve<ILogger>())
        { }

        public CreateTicketPresenter(
            ICreateTicketView view,
            IZendeskSupportService zenDeskSupportService,
            ICreateTicketPayload createTicketPayload,
            ISessionLoggerService sessionLoggerService,
            IPlatformInfo platformInfo,
            IDebugSupportService debugSupportService,
            ILogger logger)
        {
            this.view = view;
            this.zenDeskSupportService = zenDeskSupportService;
            this.createTicketPayload = createTicketPayload;
            this.sessionLoggerService = sessionLoggerService;
            this.platformInfo = platformInfo;
            this.debugSupportService = debugSupportService;
            this.logger = logger;

            if (createTicketPayload.RequestType == ZendeskRequestType.Reply)
            {
                ActiveTicket = createTicketPayload.Ticket;
                RequestType = ZendeskRequestType.Reply;
                // Assigns through the Subject property rather than the field, so the send-button
                // state is pushed to the view during construction.
                Subject = createTicketPayload.Ticket.Subject;
            }

            // Logs default to on only for new requests, so a reply starts with the switch off. The
            // user can change this through OnIncludeLogsSwitchChanged.
            includeSessionLogs = RequestType == ZendeskRequestType.NewRequest;
            // Description is still null here, so this always disables the send button.
            SetSendButtonEnabledIfValid();
        }

        public string Subject
        {
            get => subject;
            set
            {
                subject = value;
                SetSendButtonEnabledIfValid();
            }
        }

        public string Description
        {
            get => description;
            set
            {
                description = value;
                SetSendButtonEnabledIfValid();
            }
        }

        public void InitView()
        {
            // Branches on the payload's RequestType, not the RequestType property. For any other
            // value neither init call runs, but controls are still enabled below.
            if (createTicketPayload.RequestType == ZendeskRequestType.NewRequest)
            {
                view.OnInitNewRequest(
                    TK.Support.Subject, TK.Support.Description, 
                    TK.Support.ZendeskAttachFiles, TK.Support.SendButtonTitle);
            } 
            else if (createTicketPayload.RequestType == ZendeskRequestType.Reply)
            {
                view.OnInitReply(
                    TK.Support.Subject, TK.Support.Description,
                    TK.Support.ZendeskAttachFiles, TK.Support.SendButtonTitle);
            }

            view.OnEnableControls(true);
            view.SetIncludeLogs(includeSessionLogs);
            view.SetAutomationIds("CreateTicket.button_send",
                                  "CreateTicket.textfield_subject",
                                  "CreateTicket.switch_include_logs",
                                  "CreateTicket.textfield_description");
            // Re-applies the send-button state after the view has been set up, since earlier calls
            // may have run before the view was ready.
            SetSendButtonEnabledIfValid();
        }

        public void PromptAttachFile()
        {
            // Five files is the limit, checked here before the picker is offered. With five
            // attached, the next prompt shows the limit message instead.
            if (AttachedFiles.Count >= 5)
            {
                view.OnShowMaximumAttachmentsReached(TK.Support.LimitReached, TK.Support.UploadLimitReached);
                return;
            }

            view.OnPromptAttachFile(TK.Support.TakePhoto, TK.Support.PhotoLibrary, TK.CancelButtonTitle);
        }

        public void AttachFile(string path, string contentType)
        {
            AttachedFiles.Add(new ZendeskAttachment
            {
                FilePath = path,
                ContentType = MIMEType.ToMIMEType(contentType)
            });

            // The view always gets the full path list in insertion order, so its positions match
            // the indexes RemoveAttachmentAtIndex removes.
            view.OnRefreshAttachedFiles(AttachedFiles.Select(file => file.FilePath).ToList());
        }

        public async Task SendReport()
        {
            // Disables input and sets IsSending before any await. PromptRemoveAttachmentAtIndex
            // ignores taps until the send completes.
            view.OnEnableControls(false);
            view.SetIsSending(true);
            IsSending = true;

            // Written before sending, so the confirmation screen sees the mode even if the send
            // fails.
            createTicketPayload.RequestType = RequestType;

            var request = await CreateTicketRequest();

            var response = await zenDeskSupportService.SubmitOrOutbox(
                RequestType,
                ActiveTicket?.Id ?? 0L,
                request);
            
            // Only a successful new request stores the created ticket. A reply keeps the ticket
            // already in the payload.
            if (response.Success && RequestType == ZendeskRequestType.NewRequest)
            {
                createTicketPayload.Ticket = response.ResultingTicket.Ticket.Clone();
            }

            // Recorded on both success and failure; the confirmation screen picks its text from
            // this flag.
            createTicketPayload.RequestSucceeded = response.Success;

            IsSending = false;
            view.OnEnableControls(true);
            view.SetIsSending(false);
            view.OnTicketUpdated();
        }

        public void PromptRemoveAttachmentAtIndex(int index)
        {
            // While a send is running, removal prompts are dropped, so the attachment list stays
            // as it was.
            if (IsSending)
            {
                return;
            }

            // The view receives the index together with RemoveAttachmentAtIndex as the action to
            // run with it.
            view.OnPromptRemoveAttachmentAtIndex(
                TK.Support.DeleteAttachment,
                TK.Support.ConfirmDeleteAttachment,
                TK.Delete,
                TK.CancelButtonTitle,
                index,
                RemoveAttachmentAtIndex);
        }

        private void SetSendButtonEnabledIfValid()
        {
            // Example: subject "Help" with description "   " keeps the button disabled. Subject
            // "Help" with description "Crash" enables it.
            view.SetSendButtonEnabled(
                !string.IsNullOrWhiteSpace(subject) &&
                !string.IsNullOrWhiteSpace(description));
        }

        private void RemoveAttachmentAtIndex(int index) 
        {
            // The index must be within the list; List.RemoveAt throws ArgumentOutOfRangeException
            // otherwise.
            AttachedFiles.RemoveAt(index);
            view.OnRefreshAttachedFiles(AttachedFiles.Select(file => file.FilePath).ToList());
        }

        public void OnIncludeLogsSwitchChanged(bool includeLogs)
        {
            // Only stores the choice; CreateTicketRequest reads it at send time.
            includeSessionLogs = includeLogs;
        }

        private ZendeskAttachment CreateLogAttachment(long timestamp)
        {
            // Both generated files share one timestamp. For timestamp 1000 the names are
            // session-log-1000.txt and unsyncedMeasurements-log-1000.csv, both in the temp folder.
            var fileName = $"session-log-{timestamp}.txt";
            var filePath = Path.Combine(Path.GetTempPath(), fileName);
            // File.WriteAllText replaces any earlier file with the same name.
            File.WriteAllText(filePath, sessionLoggerService.GetAllLogsAsString());

            return new ZendeskAttachment
            {
                ContentType = "text/plain",
                Filename = fileName,
                FilePath = filePath,
            };
        }

        private async Task<ZendeskAttachment> CreateUnsyncedMeasurementsAttachment(long timestamp)
        {
            var fileName = $"unsyncedMeasurements-log-{timestamp}.csv";
            var filePath = Path.Combine(Path.GetTempPath(), fileName);

            // The CSV text from the debug service is written unchanged.
            var unsyncedMeasurementsjson = await debugSupportService.GetCSV();

            await File.WriteAllTextAsync(filePath, unsyncedMeasurementsjson);
            return new ZendeskAttachment
            {
                ContentType = "text/csv",
                Filename = fileName,
                FilePath = filePath,
            };
        }

        private async Task<ZenDeskSupportTicketRequest> CreateTicketRequest()
        {
            // A copy, so the generated log attachments never enter AttachedFiles.
            var attachments = new List<ZendeskAttachment>(AttachedFiles);

            if (includeSessionLogs)
            {
                var timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds();

                attachments.Add(CreateLogAttachment(timestamp));

                // Only the CSV attachment is guarded. If it fails, the error is logged and the
                // ticket goes without it. A failure writing the session log is not caught here.
                try
                {
                    attachments.Add(await CreateUnsyncedMeasurementsAttachment(timestamp));
                } catch (Exception e)
                {
                    logger.Error(e, "Failed when attaching file to support ticket");
                }
            }

            // A new request carries Subject; a reply sends only the comment, attachments and
            // custom fields. Custom fields are built from platformInfo in both cases.
            if (RequestType == ZendeskRequestType.NewRequest)
            {
                return new ZenDeskSupportTicketRequest
                {
                    Subject = Subject,
                    Comment = Description,
                    Attachments = attachments,
                    CustomFields = ZendeskCustomFields.ToArray(platformInfo)
                };
            } else
            {
                return new ZenDeskSupportTicketRequest
                {
                    Comment = Description,
                    Attachments = attachments,
                    CustomFields = ZendeskCustomFields.ToArray(platformInfo)
                };
            }
        }
    }
}
