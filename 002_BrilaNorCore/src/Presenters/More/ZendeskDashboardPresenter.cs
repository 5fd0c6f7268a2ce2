/*
 * Routes the support dashboard's three actions: FAQ, submitting a request, and listing the user's
 * requests. For My Requests, it asks the support API for the user's tickets and opens either the
 * list or a no-requests screen; on failure it logs the error and opens neither. Submitting a
 * request clears the shared create-ticket payload first, so no earlier draft carries over. The
 * loading indicator is turned off after the switch, whichever action ran.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Foundation;
using BrilaNor.Core.Api.Support;
using BrilaNor.Core.Models;
using BrilaNor.Core.TinyIoC;
using BrilaNor.Core.Utils;

namespace BrilaNor.Core.Presenters.More
{
    public class ZendeskDashboardPresenter
    {
        private readonly IZendeskDashboardView view;
        private readonly ICreateTicketPayload createTicketPayload;
        private readonly ISupportApi supportApi;
        private readonly ILogger logger;

        public ZendeskDashboardPresenter(IZendeskDashboardView view)
            : this(view, CoreIocContainer.Resolve<ICreateTicketPayload>(), CoreIocContainer.Resolve<ISupportApi>(), CoreIocContainer.Resolve<ILogger>())
        {
        }

        public ZendeskDashboardPresenter(IZendeskDashboardView view, ICreateTicketPayload createTicketPayload, ISupportApi supportApi, ILogger logger)
        {
            this.view = view;
            this.createTicketPayload = createTicketPayload;
            this.supportApi = supportApi;
            this.logger = logger;
        }

        public async Task ActionSelected(ZendeskDashboardActions action)
        {
            switch (action)
            {
                case ZendeskDashboardActions.FAQ:
                    // Loading is switched on here and off again at the end of this method, once
                    // OnFAQSelected returns.
                    this.view.IsLoading(true);
                    this.view.OnFAQSelected();
                    break;
                case ZendeskDashboardActions.SubmitARequest:
                    this.createTicketPayload.Clear();
                    this.view.OnSubmitARequestSelected();
                    break;
                case ZendeskDashboardActions.MyRequests:
                    this.view.IsLoading(true);

                    try
                    {
                        // The tickets are fetched only to decide which screen to open.
                        var tickets = await supportApi.GetMyRequests();
                        if (tickets.Any())
                        {
                            this.view.OnMyRequestsSelected();
                        }
                        else
                        {
                            this.view.OnNoRequests();
                        }
                    }
                    catch (Exception e)
                    {
                        // Any exception is caught, so a failed fetch leaves the view where it is
                        // and loading still ends.
                        logger.Error(e, "Could not fetch support requests");
                    }

                    break;
            }
            this.view.IsLoading(false);
        }

        public void InitView()
        {
            this.view.SetAutomationIds("ZendeskDashboard.button_faq", "ZendeskDashboard.button_send_request", "ZendeskDashboard.button_my_request");
        }
    }
}
