/*
 * Acts as the base presenter for point pages and resolves the shared services. After InitView, it
 * keeps the view's has-data flag in step with measurement added or deleted events for the current
 * route. It also loads additional files for the node, lets the user pick one, and shows download
 * progress. Subclasses set node before calling InitView, and Dispose drops the repository
 * subscriptions.
 */
using BrilaNor.Core.Models;
using BrilaNor.Core.SQLite;
using BrilaNor.Core.TinyIoC;
using BrilaNor.Core.Utils;
using BrilaNor.Core.ViewHelpers;
using BrilaNor.Core.Services.Measurements;
using BrilaNor.Core.Services.Alarm;
using System;
using Foundation;
using Microsoft.Maui.ApplicationModel;
using System.Threading.Tasks;
using System.Collections.Generic;
using BrilaNor.Core.Services.AdditionalFiles;
using BrilaNor.Core.Services.AssetImage;
using System.Linq;
using System.Reactive.Linq;

namespace BrilaNor.Core.Presenters
{
    public class NodePresenter : IAdditionalFilesLoaderDownload
    {
        protected readonly IMeasurementService MeasurementService;
        protected readonly IAlarmService AlarmService;
        protected readonly ISQLiteHierarchyRepository HierarchyRepository;
        private readonly IAdditionalFilesLoader additionalFilesLoader;

        protected readonly ISQLiteMeasurementRepository MeasurementRepository;
        protected MultiNode node;

        protected RouteId RouteId { get; private set; }
        protected readonly ILogger logger;
        private readonly INodeView view;
        private IDisposable measurementAddedSubscription;
        private IDisposable measurementDeletedSubscription;
        private List<AdditionalFileVM> additionalFiles;
        /// <summary>
        /// The index the file selector returns when the user cancels.
        /// </summary>
        private const int CANCEL = -1;

        public NodePresenter(INodeView view)
        {
            this.view = view;
            logger = CoreIocContainer.Resolve<ILogger>();
            MeasurementService = CoreIocContainer.Resolve<IMeasurementService>();
            AlarmService = CoreIocContainer.Resolve<IAlarmService>();
            HierarchyRepository = CoreIocContainer.Resolve<ISQLiteHierarchyRepository>();
            additionalFilesLoader = CoreIocContainer.Resolve<IAdditionalFilesLoader>();
            MeasurementRepository = CoreIocContainer.Resolve<ISQLiteMeasurementRepository>();
        }

        protected void InitView()
        {
            // The route ID is read from the points page payload on every call. Earlier
            // subscriptions are disposed first, so repeated calls don't stack handlers.
            RouteId = new RouteId(CoreIocContainer.Resolve<IPointsPagePayload>().RouteId);
            measurementAddedSubscription?.Dispose();
            measurementDeletedSubscription?.Dispose();
            // Filtering is by route only, so any measurement on the same route triggers a fresh
            // check for this node.
            measurementAddedSubscription = MeasurementRepository.OnMeasurementAdded
                .Where(m => m.RouteId == RouteId.Id)
                .Subscribe(_ => OnMeasurementChanged());
            measurementDeletedSubscription = MeasurementRepository.OnMeasurementDeleted
                .Where(m => m.RouteId == RouteId.Id)
                .Subscribe(_ => OnMeasurementChanged());
                
            // Without a node, the subscriptions still exist but no initial refresh or description
            // is set.
            if (node != null)
            {
                CrashDebugInfo.AddOrUpdate("lastNodeId", node.PointId);
                OnMeasurementChanged();
                view.SetPointDescription(node.Label);
            }
        }

        /// <summary>
        /// async void, so event handlers fire and forget it. The view update is posted to the main
        /// thread.
        /// </summary>
        private async void OnMeasurementChanged()
        {
            var hasData = await MeasurementRepository.HasMeasurementForPoint(node, RouteId.Id);
            MainThread.BeginInvokeOnMainThread(() =>
            {
                view.SetHasData(hasData);
            });
        }

        public void OnAdditionalInformationTapped(Action<XString[], Action<int>> fileSelector)
        {
            if (additionalFiles == null)
            {
                return;
            }

            // With more than one file, the user picks a title and the chosen index maps to the
            // same position in the list. With exactly one, that file opens directly; with none,
            // nothing happens.
            if (additionalFiles.Count > 1)
            {
                var linkTitles = additionalFiles.Select(vm => XString.Literal(vm.Title)).ToArray();
                fileSelector.Invoke(linkTitles, selectedOption =>
                {
                    if (selectedOption == CANCEL)
                    {
                        return;
                    }

                    var fileVM = additionalFiles.ToArray()[selectedOption];
                    view.OnShowAdditionalFile(fileVM);
                });
            }
            else if (additionalFiles.Count == 1)
            {
                view.OnShowAdditionalFile(additionalFiles.FirstOrDefault());
            }
        }

        protected async Task LoadAdditionalFiles()
        {
            // Files are loaded for all IDs of this node, with this presenter receiving the
            // download start and finish calls. An empty or null result leaves the view without an
            // additional-file indicator.
            additionalFiles = await additionalFilesLoader.LoadAdditionalFiles(node.AllNodeIds, this);
            if (additionalFiles == null || additionalFiles.Count == 0)
            {
                return;
            }

            // The points page is told that this node has files before the view shows its
            // indicator.
            CoreIocContainer.Resolve<IPointsPagePayload>().OnAdditionalFilesExistForNode?.Invoke(node);
            view.SetHasAdditionalFile();
        }

        public virtual void Dispose()
        {
            // Safe to call more than once, because the subscriptions are set to null after
            // disposal.
            measurementAddedSubscription?.Dispose();
            measurementAddedSubscription = null;

            measurementDeletedSubscription?.Dispose();
            measurementDeletedSubscription = null;
        }

        /// <summary>
        /// Download start and finish switch the view's downloading indicator on and off.
        /// </summary>
        public void OnAdditionalFileDownloadingStarted()
        {
            view.OnDowloadingAdditionalFile(true);
        }

        public void OnAdditionalFileDownloadingCompleted()
        {
            view.OnDowloadingAdditionalFile(false);
        }
    }
}
