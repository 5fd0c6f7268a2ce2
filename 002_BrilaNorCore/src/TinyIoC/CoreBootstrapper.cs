using BrilaNor.Core.Api;
using BrilaNor.Core.Api.AdditionalFiles;
using BrilaNor.Core.Api.AppVersion;
using BrilaNor.Core.Api.AssetImage;
using BrilaNor.Core.Api.Auth;
using BrilaNor.Core.Api.GraphQL;
using BrilaNor.Core.Api.Measurements;
using BrilaNor.Core.Api.Ping;
using BrilaNor.Core.Api.QCFirmware;
using BrilaNor.Core.Api.QRCode;
using BrilaNor.Core.Api.Routes;
using BrilaNor.Core.Api.S3;
using BrilaNor.Core.Api.Support;
using BrilaNor.Core.Api.TimeCheck;
using BrilaNor.Core.Api.Utils;
using BrilaNor.Core.Api.Logging;
using BrilaNor.Core.Data;
using BrilaNor.Core.Data.Repository;
using BrilaNor.Core.Data.Sync;
using BrilaNor.Core.Data.Sync.Upload;
using BrilaNor.Core.Interfaces;
using BrilaNor.Core.Models;
using BrilaNor.Core.Presenters;
using BrilaNor.Core.Presenters.Hierarchy;
using BrilaNor.Core.Services;
using BrilaNor.Core.Services.AdditionalFiles;
using BrilaNor.Core.Services.Alarm;
using BrilaNor.Core.Services.AssetImage;
using BrilaNor.Core.Services.AssetImage.Cache;
using BrilaNor.Core.Services.DebugSupport;
using BrilaNor.Core.Services.Device;
using BrilaNor.Core.Services.Measurements;
using BrilaNor.Core.Services.MetaData;
using BrilaNor.Core.Services.RouteTemplates;
using BrilaNor.Core.Services.Users;
using BrilaNor.Core.SQLite;
using BrilaNor.Core.Utils.CSVGenerator;
using BrilaNor.Core.Utils.EmailBuilder;
using BrilaNor.Core.Utils.Logging;
using BrilaNor.Core.Zendesk;
using Foundation;
using Microsoft.Extensions.DependencyInjection;
using Sensor.Services;

namespace BrilaNor.Core.TinyIoC
{
    /// <summary>
    /// Registers the core's services, payloads and API clients, each once for the life of the
    /// container, since payloads and most services carry state between screens. The host adds the
    /// repositories (SQLiteBootstrapper) and its platform classes, then calls Start.
    /// </summary>
    public static class CoreBootstrapper
    {
        public static void Bootstrap(IServiceCollection services)
        {
            services.AddSingleton<ISessionUserService, SessionUserService>();
            // The database listener is added in Start: it takes the ping API, which takes the
            // logger, which takes this list.
            services.AddSingleton(sp => new List<ILogListener> { new DebugLogListener() });
            services.AddSingleton<ILogger, DefaultLogger>();
            services.AddSingleton<LogSynchronizer>();
            services.AddSingleton<IPlatformInfo, PlatformInfo>();
            services.AddSingleton<ISQLiteDatabaseSourceProvider, SQLiteDatabaseSourceProvider>();
            services.AddSingleton<ISQLiteDatabaseCreationService, DatabaseCreationService>();
            services.AddSingleton<IObjectFileRepository, ObjectFileRepository>();
            services.AddSingleton<IFileRepository, FileRepository>();
            services.AddSingleton<IFileService, FileService>();
            services.AddSingleton<IAppSettings, AppSettings>();
            services.AddSingleton<IUserSettings, UserSettings>();
            services.AddSingleton<IUserService, DefaultUserService>();
            services.AddSingleton<INetwork, DefaultNetwork>();
            services.AddSingleton<IMainAppStart, MainAppStart>();
            services.AddSingleton<IBannerMessageService, BannerMessageService>();
            services.AddSingleton<IAuthServiceDbAccess, AuthServiceDbAccess>();
            services.AddSingleton<AuthService.ITokenRefreshFactory, AuthService.TokenRefreshFactory>();
            services.AddSingleton<ISessionLoggerService, SessionLoggerService>();
            services.AddSingleton<IAppVersionService, AppVersionService>();
            services.AddSingleton<ITimeCheckService, TimeCheckService>();
            services.AddSingleton<IEmailService, CoreEmailService>();
            services.AddSingleton<IVibrationService, VibrationService>();
            services.AddSingleton<IDeveloperMessageRepository, DeveloperMessageRepository>();
            services.AddSingleton<IDebugSupportService, DebugSupportService>();
            services.AddSingleton<IQuickCollectWorkaroundSettings, QuickCollectWorkaroundSettings>();
            // The demo mode's grease gun stands in for the radio when the app is started with UseMockCGG.
            services.AddSingleton<IFindSensorsService>(sp => AppFeatureFlags.UseMockCGG
                ? new MockFindSensorsService()
                : ActivatorUtilities.CreateInstance<FindSensorsService>(sp));
            services.AddSingleton<IDefaultSensorsService, DefaultSensorsService>();
            services.AddSingleton<ISensorSettingsService, DefaultSensorSettingsService>();
            services.AddSingleton<IQcFirmwareService, QcFirmwareService>();
            services.AddSingleton<IMachineService, MachineService>();
            services.AddSingleton<IARMCSVGenerator, ArmCSVFileGenerator>();
            services.AddSingleton<IARMCSVEmailBuilder, ARMCSVEmailBuilder>();
            services.AddSingleton<ZendeskOutbox>();
            services.AddSingleton<IZendeskSupportService, ZendeskSupportService>();
            services.AddSingleton<IZendeskOutboxWorker, ZendeskOutboxWorker>();

            // Routes, points and measurements
            services.AddSingleton<IRoutesService, RoutesService>();
            services.AddSingleton<IRouteTemplateService, RouteTemplateService>();
            services.AddSingleton<IRouteHierarchyService, RouteHierarchyService>();
            services.AddSingleton<IFilterRoutesService, FilterRoutesService>();
            services.AddSingleton<IFilterStorageService, FilterStorageService>();
            services.AddSingleton<IAlarmService, AlarmService>();
            services.AddSingleton<IComplianceService, ComplianceService>();
            services.AddSingleton<ICustomNodeIdService, CustomNodeIdService>();
            services.AddSingleton<IMeasurementService, DefaultMeasurementService>();
            services.AddSingleton<IMeasurementSessionService, MeasurementSessionService>();
            services.AddSingleton<IMeasurementLocationService, MeasurementLocationService>();
            services.AddSingleton<INodeSpeedService, NodeSpeedService>();
            services.AddSingleton<IMetaDataService, DefaultMetaDataService>();
            services.AddSingleton<ITrendHistoryService, TrendHistoryService>();
            services.AddSingleton<IAssetImageProvider, CachingAssetImageProvider>();
            services.AddSingleton<IAdditionalFilesLoader, AdditionalFilesLoader>();

            // Download and upload
            services.AddSingleton<IRoutesSyncService, RoutesSyncService>();
            services.AddSingleton<IGraphQlRoutesDownloader, GraphQlRoutesDownloader>();
            services.AddSingleton<IRouteSyncManager, RouteSyncManager>();
            services.AddSingleton<IOverdueRouteSyncManager, OverdueRouteSyncManager>();
            services.AddSingleton<IAssetImagesSyncManager, AssetImagesSyncManager>();
            services.AddSingleton<IAdditionalFilesSyncManager, AdditionalFilesSyncManager>();
            services.AddSingleton<IAssetsDownloader, AssetDownloadService>();
            services.AddSingleton<IPlantDownloader, PlantDownloader>();
            services.AddSingleton<IUploadManager, UploadManager>();
            services.AddSingleton<IMeasurementUploader, MeasurementUploader>();
            services.AddSingleton<IComplianceStatusUploader, ComplianceStatusUploader>();
            services.AddSingleton<IRouteStatusUploader, RouteStatusUploader>();
            services.AddSingleton<ICustomNodeIdUploader, CustomNodeIdUploader>();
            services.AddSingleton<IAdHocRouteUploadService, AdHocRouteUploadService>();

            // Payloads handed from one screen to the next
            services.AddSingleton<EditAssetPayload>();
            services.AddSingleton<PlantDetailsPayload>();
            services.AddSingleton<ScrollToRoutePayload>();
            services.AddSingleton<IPointsPagePayload, PointsPagePayload>();
            services.AddSingleton<IAssetsAndPointsPayload, AssetsAndPointsPayload>();
            services.AddSingleton<ISetCompliancePayload, SetCompliancePayload>();
            services.AddSingleton<IMetadataPayload, MetadataPayload>();
            services.AddSingleton<INumericPointPayload, NumericPointPayload>();
            services.AddSingleton<IPointSingleChoicePayload, PointSingleChoicePayload>();
            services.AddSingleton<IPointMultipleChoisePayload, PointMultipleChoisePayload>();
            services.AddSingleton<ILubricationPointPayload, LubricationPointPayload>();
            services.AddSingleton<IVibrationPointPayload, VibrationPointPayload>();
            services.AddSingleton<ICollectedDataPayload, CollectedDataPayload>();
            services.AddSingleton<IScanQRPayload, ScanQRPayload>();
            services.AddSingleton<IResetPasswordPayload, ResetPasswordPayload>();
            services.AddSingleton<IHierarchyAssetPayload, HierarchyAssetPayload>();
            services.AddSingleton<IDeviceInfoPayload, DeviceInfoPayload>();
            services.AddSingleton<IDeviceOtaPayload, DeviceOtaPayload>();
            services.AddSingleton<IMachineInfoPayload, MachineInfoPayload>();
            services.AddSingleton<ILiveReadingResultsPayload, LiveReadingResultsPayload>();
            services.AddSingleton<ICreateTicketPayload, CreateTicketPayload>();
            services.AddSingleton<ITicketDetailsPayload, TicketDetailsPayload>();

            // Sign-in and API clients
            services.AddNamedHttpClients();
            services.AddSingleton<IAuthService, AuthService>();
            services.AddSingleton<IAuthTokenProvider, AuthTokenProvider>();
            services.AddSingleton<IBraretoAuthApi, BraretoAuthApi>();
            services.AddSingleton<ITimeCheckApi, TimeCheckApi>();
            services.AddSingleton<IAppVersionApi, AppVersionApi>();
            services.AddSingleton<IS3Client, S3Client>();
            services.AddSingleton<IPingApi, PingApi>();
            services.AddSingleton<IQCFirmwareApi, QCFirmwareApi>();
            services.AddSingleton<IQRCodeApi, QRCodeApi>();
            services.AddSingleton<IBraretoMeasurementsApi, BraretoMeasurementsApi>();
            services.AddSingleton<IBraretoRoutesApi, BraretoRoutesApi>();
            services.AddSingleton<IGraphQLApi, GraphQLApi>();
            services.AddSingleton<IAssetImageApi, AssetImageApi>();
            services.AddSingleton<ISupportApi, SupportApi>();
            services.AddSingleton<IAdditionalFilesApi, AdditionalFilesApi>();
            services.AddSingleton<IBraretoLoggingApi, BraretoLoggingApi>();
        }

        /// <summary>
        /// What the app does before its first screen: installs the container, creates the master
        /// and log databases, adds the listener that queues logs there, starts the ad hoc route
        /// upload watcher, the log upload and the support outbox.
        /// </summary>
        public static async Task Start(IServiceProvider provider)
        {
            CoreIocContainer.Provider = provider;
            var databaseCreationService = provider.GetRequiredService<ISQLiteDatabaseCreationService>();
            await databaseCreationService.CreateMasterTables();
            databaseCreationService.CreateLogTables();
            provider.GetRequiredService<List<ILogListener>>().Insert(0, ActivatorUtilities.CreateInstance<LogListener>(provider));
            provider.GetRequiredService<IAdHocRouteUploadService>();
            provider.GetRequiredService<LogSynchronizer>().Start();
            provider.GetRequiredService<IZendeskOutboxWorker>().Init();
        }
    }
}
