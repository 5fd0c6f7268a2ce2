/*
 * Chooses the confirmation text and the back-navigation target from the ICreateTicketPayload,
 * which CreateTicketPresenter.SendReport also resolves and writes. PopulateView picks success or
 * failure text from RequestSucceeded. BackToSupportTapped sends reply flows to the request list
 * and every other request type to the support screen. The payload is resolved from the container
 * on each call, not held in a field.
 */
using BrilaNor.Core.Models;
using BrilaNor.Core.TinyIoC;
using BrilaNor.Core.Utils;
using BrilaNor.Core.Zendesk;

namespace BrilaNor.Core.Presenters.More
{
    public class CreateTicketConfirmationPresenter
    {
        private readonly ICreateTicketConfirmationView view;

        public CreateTicketConfirmationPresenter(ICreateTicketConfirmationView view)
        {
            this.view = view;
        }

        public void BackToSupportTapped()
        {
            if (CoreIocContainer.Resolve<ICreateTicketPayload>().RequestType == ZendeskRequestType.Reply)
            {
                view.OnNavigateToMyRequests();
                return;
            }
            view.OnNavigateToSupport();
        }

        public void PopulateView()
        {
            var payload = CoreIocContainer.Resolve<ICreateTicketPayload>();

            if (payload.RequestSucceeded)
            {
                // Both branches read payload.Ticket.Id. For a new request SendReport stores a
                // clone of the created ticket on success. For a reply the ticket is already in the
                // payload before the create screen runs. The title is RequestUpdatedTitle in
                // either case.
                var details = payload.RequestType == ZendeskRequestType.NewRequest ? 
                    TK.Support.ConfirmationOk(payload.Ticket.Id) : 
                    TK.Support.RequestUpdated(payload.Ticket.Id);
                
                view.OnUpdateView(TK.Support.RequestUpdatedTitle, details);
            }
            else
            {
                view.OnUpdateView(TK.Support.RequestFailed, TK.Support.RequestFailedInfo);
            }
        }

        public void InitView()
        {
            view.SetAutomationIds("CreateTicketConfirmation.button_back_to_support",
                                  "CreateTicketConfirmation.text_confirmation_message");
        }
    }
}
