/*
 * Maps screen and feature texts to resource keys, each wrapped in an XString, and groups them into
 * nested static classes by screen or feature. Most members are static fields: FromString runs
 * once, when the owning class is initialized, and every read returns that stored value. A few
 * members are expression-bodied properties or methods, which call FromString on every use; the
 * methods pass their arguments after the key. Measurement type names and the Brareto labels are
 * built with the XString constructor and set UseNonBreakingSpaces instead of using FromString. No
 * member depends on another, so they can be read in any order.
 */
using BrilaNor.Core.Services;

namespace BrilaNor.Core.Utils;

/// <summary>
/// Each nested class is its own type with its own static initialization. Reading
/// TK.Login.LoginButtonTitle initializes Login's fields at or before that read, and it does not
/// need TK's own top-level fields to have been built. A throwing FromString call would only surface
/// when the class holding that field is first touched.
/// </summary>
public static class TK
{
    /// <summary>
    /// A method rather than a field because the username differs per call. FromString receives the
    /// key and then the username as the single argument after it, on every call. The method
    /// forwards the value with no check here, so an empty or null name reaches FromString as it is.
    /// It sits beside the LoginExpired, LoginExpiredTitle and LoginExpiredMessage fields further
    /// down, which take no argument.
    /// </summary>
    public static XString LoginExpiredRefreshMessage(string username) =>
        XString.FromString("LoginExpiredRefreshMessage", username);

    /// <summary>
    /// Takes the key as a runtime string, so any text can be passed and nothing checks it against
    /// the keys used elsewhere in this class. Each call runs FromString anew. For example,
    /// TBD("Loading") gives a value keyed the same as the Loading field, but it is built separately
    /// rather than read from that field.
    /// </summary>
    public static XString TBD(string key) => XString.FromString(key);

    /// <summary>
    /// Four entries for one update prompt: a title, a message, a confirm button and a skip button.
    /// They are separate fields, so a caller composing the prompt picks each one by name.
    /// </summary>
    public static XString AppUpdateTitle = XString.FromString("AppUpdateTitle");
    public static XString AppUpdateMessage = XString.FromString("AppUpdateMessage");
    public static XString AppUpdateConfirmButton = XString.FromString("AppUpdateConfirmButton");
    public static XString AppUpdateSkipButton = XString.FromString("AppUpdateSkipButton");


    /// <summary>
    /// The key "OK" is also used by Compliance.OK. The two fields are initialized independently
    /// from the same key, so changing the key here does not change the other one.
    /// </summary>
    public static XString OKButtonTitle = XString.FromString("OK");
    public static XString CancelButtonTitle = XString.FromString("Cancel");
    public static XString SaveButtonTitle = XString.FromString("Save");
    /// <summary>
    /// The key is "App_name", with an underscore and lower-case n, and it does not follow the
    /// member name. Keys throughout this class are written out by hand, so renaming a member never
    /// changes its key.
    /// </summary>
    public static XString AppName = XString.FromString("App_name");
    public static XString ErrorOccurred = XString.FromString("ErrorOccurred");
    public static XString Yes = XString.FromString("Yes");
    public static XString No = XString.FromString("No");
    public static XString NoNetworkConnectionTitle = XString.FromString("NoNetworkConnectionTitle");
    public static XString Loading = XString.FromString("Loading");
    public static XString Attention = XString.FromString("Attention");
    /// <summary>
    /// The only top-level member built with Literal instead of FromString. Its text is supplied
    /// directly rather than named by a key, so it does not depend on any resource entry.
    /// </summary>
    public static XString Empty = XString.Literal(string.Empty);
    public static XString Retry = XString.FromString("Retry");
    public static XString Done = XString.FromString("Done");
    public static XString Delete = XString.FromString("Delete");
    public static XString Remove = XString.FromString("Remove");
    /// <summary>
    /// Member name and key differ: Continue reads the key "ContinueText". Look the key up by its
    /// own text, not by the member name.
    /// </summary>
    public static XString Continue = XString.FromString("ContinueText");
    public static XString InternetConnectionUnstable = XString.FromString("InternetConnectionUnstable");
    /// <summary>
    /// Three fixed entries for an expired login: a short label, a title and a message. The version
    /// that takes a username is the LoginExpiredRefreshMessage method above.
    /// </summary>
    public static XString LoginExpired = XString.FromString("LoginExpired");
    public static XString LoginExpiredTitle = XString.FromString("LoginExpiredTitle");
    public static XString LoginExpiredMessage = XString.FromString("LoginExpiredMessage");
    public static XString LoggingIn = XString.FromString("LoggingIn");
    public static XString Info = XString.FromString("Info");
    /// <summary>
    /// Download and upload failure titles share this top-level class. Routes defines its own, more
    /// specific download error titles.
    /// </summary>
    public static XString CouldNotDownloadTitle = XString.FromString("CouldNotDownloadTitle");
    public static XString CouldNotUploadTitle = XString.FromString("CouldNotUploadTitle");
    /// <summary>
    /// The "V2" is part of the key text itself; it is not derived from anything else here.
    /// </summary>
    public static XString HierarchyV2UpdateDialogMessage = XString.FromString("HierarchyV2UpdateDialogMessage");

    /// <summary>
    /// Strings for the login screen. Several keys differ from their member names, for example
    /// CouldNotLoginTitle, UsernamePlaceholder and PasswordPlaceholder.
    /// </summary>
    public static class Login
    {
        /// <summary>
        /// Reads the key "LoginFailedCouldNotLogin", not one matching the member name.
        /// </summary>
        public static XString CouldNotLoginTitle = XString.FromString("LoginFailedCouldNotLogin");
        public static XString InvalidCredentialsTitle = XString.FromString("InvalidCredentials");
        public static XString LoginButtonTitle = XString.FromString("Login");
        public static XString LoginInstruction = XString.FromString("LoginInstruction");
        public static XString ShowPasswordLabel = XString.FromString("ShowPassword");
        public static XString ForgotPasswordTitle = XString.FromString("ForgotPassword");
        /// <summary>
        /// MissingRole and LoginNoAccess are two separate keys, so a caller chooses between them.
        /// This class does not relate them.
        /// </summary>
        public static XString MissingRole = XString.FromString("MissingRole");
        public static XString LoginNoAccess = XString.FromString("LoginNoAccess");
        public static XString NeedsInternetToLogin = XString.FromString("NeedsInternetToLogin");
        /// <summary>
        /// The placeholders use the keys "EnterUsername" and "EnterPassword", which keeps them
        /// apart from any label keys.
        /// </summary>
        public static XString UsernamePlaceholder = XString.FromString("EnterUsername");
        public static XString PasswordPlaceholder = XString.FromString("EnterPassword");
        /// <summary>
        /// A title and a message pair for mismatched password entries, kept under Login even though
        /// the ResetPassword screen also takes a new password twice.
        /// </summary>
        public static XString PasswordsDoNotMatchTitle = XString.FromString("PasswordsDoNotMatchTitle");
        public static XString PasswordsDoNotMatchMessage = XString.FromString("PasswordsDoNotMatchMessage");
        /// <summary>
        /// Three entries for a forced update prompt: message, title and button. They differ from
        /// the optional AppUpdate entries at the top, which include a skip button.
        /// </summary>
        public static XString ForceUpdateAppMessage = XString.FromString("ForceUpdateAppMessage");
        public static XString ForceUpdateAppRequiredTitle = XString.FromString("ForceUpdateAppRequiredTitle");
        public static XString ForceUpdateAppButtonTitle = XString.FromString("ForceUpdateAppButtonTitle");
        /// <summary>
        /// A standalone message used when redirecting to the store fails. It is not paired with a
        /// title here.
        /// </summary>
        public static XString CouldNotRedirectToStore = XString.FromString("CouldNotRedirectToStore");
        /// <summary>
        /// A title and message pair for an incorrect device time.
        /// </summary>
        public static XString IncorrectTimeTitle = XString.FromString("IncorrectTimeTitle");
        public static XString IncorrectTimeMessage = XString.FromString("IncorrectTimeMessage");
        /// <summary>
        /// Title for the single sign-on button, next to the ordinary LoginButtonTitle.
        /// </summary>
        public static XString SSOLoginButtonTitle = XString.FromString("SSOLoginButtonTitle");
    }

    /// <summary>
    /// Strings for the password reset steps: request a link or code, enter the verification code,
    /// then set a new password.
    /// </summary>
    public static class ResetPassword
    {
        /// <summary>
        /// The key is "ResetPassword"; the "Title" suffix exists only in the member name.
        /// </summary>
        public static XString ResetPasswordTitle = XString.FromString("ResetPassword");
        public static XString ResetPasswordDescription = XString.FromString("ResetPasswordInstruction");
        /// <summary>
        /// The button text uses the key "SendResetLink".
        /// </summary>
        public static XString ResetButtonText = XString.FromString("SendResetLink");
        public static XString CheckEmail = XString.FromString("CheckEmail");
        public static XString CheckEmailInstruction = XString.FromString("CheckEmailInstruction");
        public static XString VerificationCode = XString.FromString("VerificationCode");
        public static XString Verify = XString.FromString("Verify");
        public static XString DidntGetTheCode = XString.FromString("DidntGetTheCode");
        public static XString ResendCode = XString.FromString("ResendCode");
        /// <summary>
        /// Expired and incorrect codes each have a title and body pair, so the four entries are
        /// read together in pairs.
        /// </summary>
        public static XString VerificationCodeExpiredTitle = XString.FromString("VerificationCodeExpiredTitle");
        public static XString VerificationCodeExpiredBody = XString.FromString("VerificationCodeExpiredBody");
        public static XString VerificationCodeIncorrectTitle = XString.FromString("VerificationCodeIncorrectTitle");
        public static XString VerificationCodeIncorrectBody = XString.FromString("VerificationCodeIncorrectBody");
        public static XString PasswordInstruction = XString.FromString("PasswordInstruction");
        public static XString YourEmail = XString.FromString("YourEmail");
        public static XString SetAPassword = XString.FromString("SetAPassword");
        /// <summary>
        /// Placeholders for the new password and its confirmation, separate from the login
        /// PasswordPlaceholder.
        /// </summary>
        public static XString NewPasswordPlaceholder = XString.FromString("NewPasswordPlaceholder");
        public static XString ConfirmPasswordPlaceholder = XString.FromString("ConfirmPasswordPlaceholder");
        public static XString UpdateAndLogin = XString.FromString("UpdateAndLogin");
        /// <summary>
        /// Reads the key "BackToLogin", without the "ButtonTitle" suffix of the member name.
        /// </summary>
        public static XString BackToLoginButtonTitle = XString.FromString("BackToLogin");
    }

    /// <summary>
    /// Strings for the routes list, route actions and route download and upload errors. The class
    /// mixes fields, methods that take an argument, and properties that rebuild their value on
    /// every read.
    /// </summary>
    public static class Routes
    {
        public static XString RoutesTitle = XString.FromString("RoutesTitle");
        /// <summary>
        /// Tab titles use the bare keys "Ongoing" and "Completed".
        /// </summary>
        public static XString OngoingTabTitle = XString.FromString("Ongoing");
        public static XString CompletedTabTitle = XString.FromString("Completed");
        /// <summary>
        /// Routes.Download and Assets.Download both use the key "Download" but are separate fields.
        /// </summary>
        public static XString Download = XString.FromString("Download");
        public static XString Downloading = XString.FromString("Downloading");
        public static XString DownloadCompleted = XString.FromString("DownloadCompleted");
        public static XString Upload = XString.FromString("Upload");
        public static XString Uploading = XString.FromString("Uploading");
        public static XString Checking = XString.FromString("Checking");
        public static XString ForceCompleteRouteTitle = XString.FromString("ForceCompleteRoute");
        /// <summary>
        /// The route name is the only argument passed after the key. The key ends in "WithArg",
        /// which matches the method taking a value.
        /// </summary>
        public static XString DeleteRouteConfirmationWithArg(string routeName) =>
            XString.FromString("DeleteRouteTextWithArg", routeName);

        /// <summary>
        /// Same pattern as the delete confirmation, with the key "CreateRewalkRouteTextWithArg".
        /// </summary>
        public static XString CreateRewalkRouteConfirmationWithArg(string routeName) =>
            XString.FromString("CreateRewalkRouteTextWithArg", routeName);

        public static XString CompleteRoute = XString.FromString("CompleteRoute");
        public static XString DeleteRouteTitle = XString.FromString("DeleteRoute");
        /// <summary>
        /// A fixed confirmation text with no route name, unlike the delete and rewalk confirmations
        /// above.
        /// </summary>
        public static XString CompleteRouteConfirmation = XString.FromString("CompleteRouteText");
        public static XString RewalkRoute = XString.FromString("RewalkRoute");
        /// <summary>
        /// Empty-state entries for the two tabs. The completed-tab keys start with "LandingPage"
        /// while the ongoing ones start with "NoOngoingRoutes", so the key prefixes do not follow
        /// the member names.
        /// </summary>
        public static XString EmptyStateOngoingHeader = XString.FromString("NoOngoingRoutesHeader");
        public static XString EmptyStateOngoingText = XString.FromString("NoOngoingRoutesText");
        public static XString EmptyStateCompletedHeader = XString.FromString("LandingPageCompletedHeader");
        public static XString EmptyStateCompletedText = XString.FromString("LandingPageFinishedText");
        /// <summary>
        /// The integer code is passed as the only argument after the key. For example,
        /// RouteDownloadErrorMessage(404) calls FromString with the key and 404.
        /// </summary>
        public static XString RouteDownloadErrorMessage(int code) =>
            XString.FromString("RouteDownloadErrorMessage", code);

        /// <summary>
        /// An expression-bodied property, so FromString runs on every read instead of once at class
        /// initialization like the fields around it.
        /// </summary>
        public static XString RouteDownloadErrorMessageAssetImages =>
            XString.FromString("RouteDownloadErrorMessageAssetImages");

        /// <summary>
        /// Also a property: each read calls FromString again with the combined images-and-files
        /// key.
        /// </summary>
        public static XString RouteDownloadErrorMessageAssetImagesAndFiles =>
            XString.FromString("RouteDownloadErrorMessageAssetImagesAndFiles");

        /// <summary>
        /// Same pattern as the other download error properties, here for the files case.
        /// </summary>
        public static XString RouteDownloadErrorMessageFiles => XString.FromString("RouteDownloadErrorMessageFiles");

        /// <summary>
        /// The timed-out message is also a property and is rebuilt on every read.
        /// </summary>
        public static XString RouteDownloadErrorMessageTimedOut =>
            XString.FromString("RouteDownloadErrorMessageTimedOut");

        /// <summary>
        /// The route name is the single argument. A fixed IncompleteRoute field further down uses a
        /// different key.
        /// </summary>
        public static XString IncompleteRouteMessage(string routeName) =>
            XString.FromString("IncompleteRouteMessage", routeName);

        public static XString UploadErrorsEncountered = XString.FromString("UploadErrorsEncountered");
        /// <summary>
        /// The "2" and "Short" suffixes are part of the key text. Each variant is a separate entry,
        /// so a caller chooses which wording to show.
        /// </summary>
        public static XString UploadErrorTimedOutMessage2 = XString.FromString("UploadErrorTimedOutMessage2");
        public static XString UploadErrorTimedOutMessageShort = XString.FromString("UploadErrorTimedOutMessageShort");
        /// <summary>
        /// Network-unstable upload message. The "2" suffix is part of the key, as in the timed-out
        /// message above.
        /// </summary>
        public static XString UploadErrorUnstableNetworkMessage2 = XString.FromString("UploadErrorUnstableNetworkMessage2");
        public static XString UploadErrorsEncounteredMessage = XString.FromString("UploadErrorsEncounteredMessage");
        /// <summary>
        /// The download error titles are fields, while the matching messages above are properties.
        /// A title is therefore built once and a message on each read.
        /// </summary>
        public static XString RouteDownloadErrorTitle = XString.FromString("RouteDownloadErrorTitle");
        public static XString RouteDownloadErrorTitleAssetImages = XString.FromString("RouteDownloadErrorTitleAssetImages");

        /// <summary>
        /// Title for the case where both asset images and files failed, matching the combined
        /// message property.
        /// </summary>
        public static XString RouteDownloadErrorTitleAssetImagesAndFiles =
            XString.FromString("RouteDownloadErrorTitleAssetImagesAndFiles");

        public static XString RouteDownloadErrorTitleFiles = XString.FromString("RouteDownloadErrorTitleFiles");
        /// <summary>
        /// Upload defines a member of the same name with the same key. The two are separate fields,
        /// so either can be read independently.
        /// </summary>
        public static XString MustHaveInternetAccessToSync = XString.FromString("MustHaveInternetAccessToSync");
        /// <summary>
        /// Upload also declares both wait-until-downloaded entries with identical keys.
        /// </summary>
        public static XString WaitUntilRoutesDownloadCompletedTitle = XString.FromString("WaitUntilRoutesDownloadCompletedTitle");
        public static XString WaitUntilRoutesDownloadCompletedMessage = XString.FromString("WaitUntilRoutesDownloadCompletedMessage");
        public static XString NoNetworkRoutesDescription = XString.FromString("NoNetworkRoutesDescription");
        /// <summary>
        /// Upload reuses these two keys under other names: NothingToSyncTitle reads
        /// "NoMeasurements" and NothingToSyncMessage reads "NothingToSync".
        /// </summary>
        public static XString NoMeasurements = XString.FromString("NoMeasurements");
        public static XString NothingToSync = XString.FromString("NothingToSync");
        public static XString IncompleteRoute = XString.FromString("IncompleteRoute");
        public static XString Synced = XString.FromString("Synced");
        public static XString Finished = XString.FromString("Finished");
        /// <summary>
        /// Overdue and DueBy are two fixed keys. DueBy takes no argument here, so any date must be
        /// added by the caller.
        /// </summary>
        public static XString Overdue = XString.FromString("Overdue");
        public static XString DueBy = XString.FromString("DueBy");
        /// <summary>
        /// Filter controls use the short keys "Filter" and "Clear".
        /// </summary>
        public static XString FilterTitle = XString.FromString("Filter");
        public static XString ClearFilter = XString.FromString("Clear");
        /// <summary>
        /// A title and message pair for a failed database migration, grouped under Routes.
        /// </summary>
        public static XString DbMigrationFailedTitle = XString.FromString("DbMigrationFailedTitle");
        public static XString DbMigrationFailedMessage = XString.FromString("DbMigrationFailedMessage");
    }

    /// <summary>
    /// Strings for upload checks and measurement upload failures. The first five entries repeat
    /// keys used in Routes.
    /// </summary>
    public static class Upload
    {
        public static XString MustHaveInternetAccessToSync = XString.FromString("MustHaveInternetAccessToSync");
        public static XString WaitUntilRoutesDownloadCompletedTitle = XString.FromString("WaitUntilRoutesDownloadCompletedTitle");
        public static XString WaitUntilRoutesDownloadCompletedMessage = XString.FromString("WaitUntilRoutesDownloadCompletedMessage");
        /// <summary>
        /// The title is keyed "NoMeasurements" and the message "NothingToSync", the same keys as
        /// Routes.NoMeasurements and Routes.NothingToSync.
        /// </summary>
        public static XString NothingToSyncTitle = XString.FromString("NoMeasurements");
        public static XString NothingToSyncMessage = XString.FromString("NothingToSync");
        /// <summary>
        /// One failure title with three message variants: missing node, invalid and general. The
        /// caller picks one message to go with the shared title.
        /// </summary>
        public static XString MeasurementUploadFailedTitle = XString.FromString("MeasurementUploadFailedTitle");
        public static XString MeasurementUploadFailedMissingNode = XString.FromString("MeasurementUploadFailedMissingNode");
        public static XString MeasurementUploadFailedInvalid = XString.FromString("MeasurementUploadFailedInvalid");
        public static XString MeasurementUploadFailedGeneral = XString.FromString("MeasurementUploadFailedGeneral");
    }

    /// <summary>
    /// Strings for the More and settings screens: company selection, units, download settings,
    /// support, legal texts, logout and sync status.
    /// </summary>
    public static class More
    {
        /// <summary>
        /// A title and text pair for when no company is found.
        /// </summary>
        public static XString NoCompanyFoundTitle = XString.FromString("NoCompanyFoundTitle");
        public static XString NoCompanyFoundText = XString.FromString("NoCompanyFoundText");
        public static XString MoreTitle = XString.FromString("MoreTitle");
        public static XString SelectCompanyTitle = XString.FromString("SelectCompanyTitle");
        public static XString DownloadSettingsTitle = XString.FromString("DownloadSettingsTitle");
        public static XString UnitSelectionTitle = XString.FromString("UnitSelectionTitle");
        public static XString UserLicenseAgreementTitle = XString.FromString("UserLicenseAgreementTitle");
        /// <summary>
        /// Labels for the two measurement unit choices, shown under MeasurementUnit and
        /// UnitSelectionTitle.
        /// </summary>
        public static XString Metric = XString.FromString("Metric");
        public static XString Imperial = XString.FromString("Imperial");
        public static XString Logout = XString.FromString("Logout");
        public static XString SettingsTitle = XString.FromString("SettingsTitle");
        public static XString Company = XString.FromString("Company");
        /// <summary>
        /// The key is "SelectCompanyConfirmButtonTitle", which uses a different word order from the
        /// member name.
        /// </summary>
        public static XString CompanySelectionConfirmButtonTitle = XString.FromString("SelectCompanyConfirmButtonTitle");
        public static XString CompanySelectionFooter = XString.FromString("CompanySelectionFooter");
        public static XString MeasurementUnit = XString.FromString("MeasurementUnit");
        /// <summary>
        /// DownloadSettings and DownloadSettingsTitle use different keys, so the section label and
        /// the page title can differ.
        /// </summary>
        public static XString DownloadSettings = XString.FromString("DownloadSettings");
        public static XString SupportTitle = XString.FromString("SupportTitle");
        public static XString Support = XString.FromString("Support");
        /// <summary>
        /// Reads the key "SendLogFiles".
        /// </summary>
        public static XString SendLogs = XString.FromString("SendLogFiles");
        public static XString UserLicenseAgreement = XString.FromString("UserLicenseAgreement");
        public static XString Acknowledgments = XString.FromString("Acknowledgments");
        public static XString PrivacyPolicy = XString.FromString("PrivacyPolicy");
        public static XString Version = XString.FromString("Version");
        public static XString DownloadSettingsDescription = XString.FromString("DownloadSettingsDescription");
        public static XString CheckForAppUpdatesTitle = XString.FromString("CheckForAppUpdatesTitle");
        /// <summary>
        /// AdditionalFiles and AssetImages name the two download categories; Routes uses the same
        /// two categories in its error titles.
        /// </summary>
        public static XString AdditionalFiles = XString.FromString("AdditionalFiles");
        public static XString AssetImages = XString.FromString("AssetImages");
        /// <summary>
        /// Logout confirmation title and content, plus the CannotLogout and CannotRefreshLogin
        /// messages below.
        /// </summary>
        public static XString ConfirmLogoutTitle = XString.FromString("ConfirmLogoutTitle");
        public static XString ConfirmLogoutContent = XString.FromString("ConfirmLogoutContent");
        public static XString CannotLogout = XString.FromString("CannotLogout");
        public static XString CannotRefreshLogin = XString.FromString("CannotRefreshLogin");
        public static XString DownloadNeedsToBeComplete = XString.FromString("DownloadNeedsToBeComplete");
        public static XString Export = XString.FromString("Export");
        /// <summary>
        /// Two debug entries: SensorDebugMode and DebugSupport.
        /// </summary>
        public static XString SensorDebugMode = XString.FromString("SensorDebugMode");
        public static XString DebugSupport = XString.FromString("DebugSupport");
        /// <summary>
        /// Sync status entries. Neither takes an argument here, so any count is supplied by the
        /// caller.
        /// </summary>
        public static XString AllSynced = XString.FromString("AllSynced");
        public static XString NumberOfUnsynced = XString.FromString("NumberOfUnsynced");
    }

    /// <summary>
    /// Strings for device management, firmware updates, Bluetooth and location permissions, and
    /// device information fields.
    /// </summary>
    public static class Devices
    {
        /// <summary>
        /// One of four progress messages for different remaining times. Each passes the progress
        /// value first.
        /// </summary>
        public static XString OtaProgressCalculatingRemaining(int progress) =>
            XString.FromString("OtaProgressCalculatingRemaining", progress);

        /// <summary>
        /// Arguments follow the key in the order progress, then minutes. For example,
        /// OtaProgressMinutesRemaining(40, 3) calls FromString with the key, then 40, then 3.
        /// </summary>
        public static XString OtaProgressMinutesRemaining(int progress, int minutes) =>
            XString.FromString("OtaProgressMinutesRemaining", progress, minutes);

        /// <summary>
        /// The one-minute and under-one-minute variants take only progress, because their keys fix
        /// the remaining time.
        /// </summary>
        public static XString OtaProgressOneMinuteRemaining(int progress) =>
            XString.FromString("OtaProgressOneMinuteRemaining", progress);

        public static XString OtaProgressLessThanOneMinuteRemaining(int progress) =>
            XString.FromString("OtaProgressLessThanOneMinuteRemaining", progress);

        /// <summary>
        /// The title reads the bare key "Devices".
        /// </summary>
        public static XString DevicesTitle = XString.FromString("Devices");
        public static XString EnsureDeviceIsOn = XString.FromString("EnsureDeviceIsOn");
        public static XString DefaultDeviceInfo = XString.FromString("DefaultDeviceInfo");
        public static XString SetAsDefault = XString.FromString("SetAsDefault");
        public static XString Disconnect = XString.FromString("Disconnect");
        /// <summary>
        /// UpdateSensorFirmware reads "OtaUpdateButtonTitle", while UpdateFirmware below uses its
        /// own key, so the two entries are separate.
        /// </summary>
        public static XString UpdateSensorFirmware = XString.FromString("OtaUpdateButtonTitle");
        public static XString UpdateFirmware = XString.FromString("UpdateFirmware");
        /// <summary>
        /// Reads the key "CheckingForUpdatedFw".
        /// </summary>
        public static XString CheckingForFwUpdates = XString.FromString("CheckingForUpdatedFw");
        /// <summary>
        /// Points.DeviceDisconnected uses the same key but is a separate field.
        /// </summary>
        public static XString DeviceDisconnected = XString.FromString("DeviceDisconnected");
        /// <summary>
        /// The low-battery keys mention OTA ("SensorBatteryLowOtaTitle", "SensorBatteryLowOtaMsg"),
        /// which the member names do not.
        /// </summary>
        public static XString LowBatteryLevelTitle = XString.FromString("SensorBatteryLowOtaTitle");
        public static XString LowBatteryLevelMsg = XString.FromString("SensorBatteryLowOtaMsg");
        public static XString DisconnectSensor = XString.FromString("DisconnectSensor");
        /// <summary>
        /// The sensor name is the only argument, under the key "DisconnectSensorInformation".
        /// </summary>
        public static XString DisconnectSensorBodyArg(string sensorName) =>
            XString.FromString("DisconnectSensorInformation", sensorName);

        public static XString SearchingForDevices = XString.FromString("SearchingForDevices");
        /// <summary>
        /// The minute count is passed as the single argument.
        /// </summary>
        public static XString OtaInfoText(int minutes) => XString.FromString("OtaInfoText", minutes);

        /// <summary>
        /// The key ends in "Arg", and the sensor name fills it. Points.ConnectingTo follows the
        /// same pattern with "ConnectingToArg".
        /// </summary>
        public static XString ReconnectingToArg(string sensorName) =>
            XString.FromString("ReconnectingToArg", sensorName);

        public static XString Connecting = XString.FromString("Connecting");
        /// <summary>
        /// Entries for device model names and companion app actions. QuickCollect and GreaseGun use
        /// their own bare keys.
        /// </summary>
        public static XString UpdateQuickCollect2Firmware = XString.FromString("UpdateQuickCollect2Firmware");
        public static XString OpenQuickCollect = XString.FromString("OpenQuickCollect");
        public static XString DownloadQuickCollect = XString.FromString("DownloadQuickCollect");
        /// <summary>
        /// Reads "DefaultText", a different key from the SetAsDefault button text.
        /// </summary>
        public static XString Default = XString.FromString("DefaultText");
        public static XString QuickCollect = XString.FromString("QuickCollect");
        public static XString GreaseGun = XString.FromString("GreaseGun");
        /// <summary>
        /// OtaFail, OtaFailTitle and OtaSuccessful report the result of a firmware update.
        /// OtaFailedPleaseRestartMsg further down adds a restart message.
        /// </summary>
        public static XString OtaFail = XString.FromString("OtaFail");
        public static XString OtaFailTitle = XString.FromString("OtaFailTitle");
        public static XString OtaSuccessful = XString.FromString("OtaSuccessful");
        /// <summary>
        /// Reads "OtaPopupWarningText"; UpdatingFirmware below reads "OtaUpdatingFirmware".
        /// </summary>
        public static XString DoNotTurnOffDevice = XString.FromString("OtaPopupWarningText");
        public static XString UpdatingFirmware = XString.FromString("OtaUpdatingFirmware");
        /// <summary>
        /// NoBluetoothConnection reads "BluetoothRequired". EnableBluetoothToScan reads
        /// "BluetoothMessage", the same key as Points.BluetoothMessage.
        /// </summary>
        public static XString NoBluetoothConnection = XString.FromString("BluetoothRequired");
        public static XString EnableBluetoothToScan = XString.FromString("BluetoothMessage");
        public static XString EnableBluetooth = XString.FromString("EnableBluetooth");
        public static XString SystemSettings = XString.FromString("SystemSettings");
        /// <summary>
        /// Location permission title and message. The combined Bluetooth and location message
        /// further down is a separate key.
        /// </summary>
        public static XString LocationPermissionRequired = XString.FromString("LocationPermissionRequired");
        public static XString LocationPermissionRequiredMessage = XString.FromString("LocationPermissionRequiredMessage");
        public static XString NoDeviceConnected = XString.FromString("NoDeviceConnected");
        public static XString NotConnectedPleaseConnect = XString.FromString("NotConnectedPleaseConnect");
        /// <summary>
        /// Labels for the sensor information screen fields, from serial number to lubricant.
        /// </summary>
        public static XString SensorInfoTitle = XString.FromString("SensorInfo");
        public static XString DeviceSerialNumber = XString.FromString("DeviceSerialNumber");
        public static XString BtFwRevision = XString.FromString("BtFwRevision");
        public static XString CoreFwRevision = XString.FromString("CoreFwRevision");
        public static XString BatteryLevel = XString.FromString("BatteryLevel");
        public static XString DeviceModel = XString.FromString("DeviceModel");
        /// <summary>
        /// Devices.GreaseDenomination shares its key with Points.Lubrication.GreaseDenomination.
        /// </summary>
        public static XString GreaseDenomination = XString.FromString("GreaseDenomination");
        public static XString Lubricant = XString.FromString("Lubricant");
        public static XString OtaFailedPleaseRestartMsg = XString.FromString("OtaFailedPleaseRestartMsg");

        /// <summary>
        /// Bluetooth-only permission message. The next field covers Bluetooth plus location.
        /// </summary>
        public static XString BluetoothPermissionRequiredMessage =
            XString.FromString("BluetoothPermissionRequiredMessage");

        public static XString BluetoothLocationPermissionRequiredMessage =
            XString.FromString("BluetoothLocationPermissionRequiredMessage");

        public static XString DeviceName = XString.FromString("DeviceName");
        public static XString IncompatibleVersion = XString.FromString("IncompatibleVersion");
        /// <summary>
        /// GreaseDensity labels the field and InvalidGreaseDensityMessage reports a rejected value.
        /// </summary>
        public static XString GreaseDensity = XString.FromString("GreaseDensity");
        public static XString InvalidGreaseDensityMessage = XString.FromString("InvalidGreaseDensityMessage");
    }

    /// <summary>
    /// Strings for taking measurements at a point: sensor connection, settings errors, extension
    /// sensors, thresholds, lubrication and cancelling a measurement.
    /// </summary>
    public static class Points
    {
        /// <summary>
        /// Reads "ConnectingToArg" with the sensor name as its argument. Devices.ReconnectingToArg
        /// is the reconnect counterpart.
        /// </summary>
        public static XString ConnectingTo(string sensorName) => XString.FromString("ConnectingToArg", sensorName);

        /// <summary>
        /// The model number is the single argument. UnsupportedSensorModelTitle further down is its
        /// fixed title.
        /// </summary>
        public static XString UnsupportedSensorModelMessage(string sensorModelNumber) => XString.FromString(
            "UnsupportedSensorModelMessage", sensorModelNumber);

        /// <summary>
        /// Connection failure with the sensor name as the argument. CouldNotConnectToGreaseGun
        /// below takes no argument.
        /// </summary>
        public static XString CouldNotConnectTo(string sensorName) =>
            XString.FromString("CouldNotConnectTo", sensorName);

        /// <summary>
        /// The grease type string is passed as the single argument.
        /// </summary>
        public static XString ConnectedToGreaseGunWith(string greaseType) =>
            XString.FromString("ConnectedToGreaseGunWith", greaseType);

        /// <summary>
        /// Passes three arguments after the key, in order: parameter, value, measurementType. Two
        /// of them are XString values, not plain strings, so nested text entries travel inside the
        /// call. For example, it could be called with a label from BraretoConfigurationNames,
        /// "100", and MeasurementTypes.Velocity.
        /// </summary>
        public static XString SensorSettingsErrorMessage(XString parameter, string value, XString measurementType) =>
            XString.FromString("SensorSettingsErrorMessage", parameter, value, measurementType);

        /// <summary>
        /// ViewTrend reads "ViewPastMeasurements"; its no-network message has its own key.
        /// </summary>
        public static XString ViewTrend = XString.FromString("ViewPastMeasurements");
        public static XString ViewTrendNoNetworkErrorMessage = XString.FromString("ViewTrendNoNetworkErrorMessage");
        public static XString RPM = XString.FromString("RPM");
        public static XString RetryConnectionMsg = XString.FromString("RetryConnectionMsg");
        public static XString DeviceDisconnected = XString.FromString("DeviceDisconnected");
        /// <summary>
        /// Reads "WritingSensorSettings".
        /// </summary>
        public static XString SendingSettingsToDevice = XString.FromString("WritingSensorSettings");
        public static XString CollectingData = XString.FromString("CollectingData");
        public static XString DeviceNotConnected = XString.FromString("DeviceNotConnected");
        public static XString ConnectToQuickCollectToCollectMeasurement = XString.FromString("ConnectToQuickCollectToCollectMeasurement");
        public static XString Connect = XString.FromString("Connect");
        /// <summary>
        /// Extension sensor entries: a not-connected title and message, then a disconnect title and
        /// message.
        /// </summary>
        public static XString ExtensionSensorNotConnectedTitle = XString.FromString("ExtensionSensorNotConnectedTitle");
        public static XString ExtensionSensorNotConnectedMessage = XString.FromString("ExtensionSensorNotConnectedMessage");
        public static XString DisconnectExtensionSensorTitle = XString.FromString("DisconnectExtensionSensor");
        public static XString DisconnectExtensionSensorMessage = XString.FromString("DisconnectExtensionSensorMessage");
        /// <summary>
        /// The short-circuit title reads "ExtensionSensorConnectionFaultTitle" without "SC", while
        /// the open-circuit title below includes "OC". Both share the single fault message.
        /// </summary>
        public static XString ExtensionSensorConnectionSCFaultTitle = XString.FromString("ExtensionSensorConnectionFaultTitle");
        public static XString ExtensionSensorConnectionOCFaultTitle = XString.FromString("ExtensionSensorConnectionOCFaultTitle");
        public static XString ExtensionSensorConnectionFaultMessage =
            XString.FromString("ExtensionSensorConnectionFaultMessage");

        public static XString UnsupportedSensorModelTitle =
            XString.FromString("UnsupportedSensorModelTitle");

        public static XString BluetoothMessage = XString.FromString("BluetoothMessage");
        public static XString BluetoothTitle = XString.FromString("BluetoothTitle");
        /// <summary>
        /// ViewCollectedData reads "VibrationDataCollected". MeasureButtonTitle reads
        /// "CollectData", a key also used by LiveReading.CollectData and Assets.CollectData.
        /// </summary>
        public static XString ViewCollectedData = XString.FromString("VibrationDataCollected");
        public static XString MeasureButtonTitle = XString.FromString("CollectData");

        public static XString CouldNotConnectToGreaseGun = XString.FromString("CouldNotConnectToGreaseGun");
        public static XString MeasurementResults = XString.FromString("MeasurementResults");
        /// <summary>
        /// UnsupportedPointTitle reads "UnsupportedPoint" and pairs with UnsupportedMessage.
        /// </summary>
        public static XString UnsupportedPointTitle = XString.FromString("UnsupportedPoint");
        public static XString UnsupportedMessage = XString.FromString("UnsupportedMessage");
        public static XString ValueOutOfRange = XString.FromString("ValueOutOfRange");
        /// <summary>
        /// Danger and alert threshold messages are separate keys, so a caller chooses by threshold
        /// level.
        /// </summary>
        public static XString PointPastDangerThreshold = XString.FromString("PointPastDangerThreshold");
        public static XString PointPastAlertThreshold = XString.FromString("PointPastAlertThreshold");
        public static XString Lubricating = XString.FromString("Lubricating");
        public static XString NoGreaseTypeSet = XString.FromString("NoGreaseTypeSet");
        /// <summary>
        /// A title and message pair for conflicting sensor types.
        /// </summary>
        public static XString ConflictingSensorTypesTitle = XString.FromString("ConflictingSensorTypesTitle");
        public static XString ConflictingSensorTypesMessage = XString.FromString("ConflictingSensorTypesMessage");
        /// <summary>
        /// InstructionsTitle and InstructionTitle differ only by the plural, and they use different
        /// keys.
        /// </summary>
        public static XString InstructionsTitle = XString.FromString("InstructionsTitle");
        public static XString InstructionTitle = XString.FromString("InstructionTitle");
        public static XString ViewInfo = XString.FromString("ViewInfo");
        /// <summary>
        /// Failed collection entries: a label, a header text and a retake button title.
        /// </summary>
        public static XString CollectedDataFailedLabel = XString.FromString("CollectedDataFailedLabel");
        public static XString CollectedDataFailedHeaderText = XString.FromString("CollectedDataFailedHeaderText");
        public static XString CollectedDataRetakeButtonTitle = XString.FromString("CollectedDataRetakeButtonTitle");
        /// <summary>
        /// SummaryTitle reads "AssetsSummaryTitle".
        /// </summary>
        public static XString SummaryTitle = XString.FromString("AssetsSummaryTitle");
        /// <summary>
        /// Three entries for a cancel-measurement prompt: title, description and the button for
        /// staying.
        /// </summary>
        public static XString PointsCancelMeasurementTitle = XString.FromString("PointsCancelMeasurementTitle");
        public static XString PointsCancelMeasurementDescription = XString.FromString("PointsCancelMeasurementDescription");
        public static XString PointsCancelMeasurementStay = XString.FromString("PointsCancelMeasurementStay");

        /// <summary>
        /// Declared as a class, not a static class, but it has only static members, so callers read
        /// its labels through the type name like the other groups. All five labels use the
        /// constructor and set UseNonBreakingSpaces.
        /// </summary>
        public class BraretoConfigurationNames
        {
            /// <summary>
            /// The object initializer sets UseNonBreakingSpaces after the constructor, as part of
            /// the static initializer. Readers therefore see the value with the flag already set.
            /// </summary>
            public static XString BraretoConfigLabelFmax = new XString("BraretoConfigLabelFmax")
            {
                UseNonBreakingSpaces = true,
            };

            public static XString BraretoConfigLabelNrOfLines = new XString("BraretoConfigLabelNrOfLines")
            {
                UseNonBreakingSpaces = true,
            };

            public static XString BraretoConfigLabelViewSignal = new XString("BraretoConfigLabelViewSignal")
            {
                UseNonBreakingSpaces = true,
            };

            public static XString BraretoConfigLabelDetectionType = new XString("BraretoConfigLabelDetectionType")
            {
                UseNonBreakingSpaces = true,
            };

            public static XString BraretoConfigLabelHighPassFilter = new XString("BraretoConfigLabelHighPassFilter")
            {
                UseNonBreakingSpaces = true,
            };
        }

        /// <summary>
        /// Nested inside Points, so its full path is TK.Points.Lubrication. GreaseDenomination
        /// repeats the key of Devices.GreaseDenomination.
        /// </summary>
        public static class Lubrication
        {
            public static XString LubricationInstructions = XString.FromString("LubricationInstructions");
            public static XString LubricationMachineState = XString.FromString("LubricationMachineState");
            public static XString GreaseDenomination = XString.FromString("GreaseDenomination");
            /// <summary>
            /// Planned and actual amount labels for a lubrication task.
            /// </summary>
            public static XString PlannedAmount = XString.FromString("PlannedAmount");
            public static XString ActualAmount = XString.FromString("ActualAmount");
            /// <summary>
            /// Labels for the two machine states, under LubricationMachineState.
            /// </summary>
            public static XString MachineOn = XString.FromString("MachineOn");
            public static XString MachineOff = XString.FromString("MachineOff");
            /// <summary>
            /// InvalidGreaseUnit names the problem, and CannotUseGreaseGunWithInvalidUnit explains
            /// its effect on the grease gun.
            /// </summary>
            public static XString InvalidGreaseUnit = XString.FromString("InvalidGreaseUnit");
            public static XString CannotUseGreaseGunWithInvalidUnit = XString.FromString("CannotUseGreaseGunWithInvalidUnit");
            public static XString ToggleFlashlight = XString.FromString("ToggleFlashlight");
        }
    }

    public static class QRScanner
    {
        /// <summary>
        /// The key is written "QrScanCode", with different capitals from the member name
        /// QRScanCode.
        /// </summary>
        public static XString QRScanCode = XString.FromString("QrScanCode");
    }

    public static class FunctionalLocations
    {
        /// <summary>
        /// The count is passed as the single argument. For example, a count of 3 reaches FromString
        /// as 3 after the key.
        /// </summary>
        public static XString QRScanLinkedToMultipleAssets(int count) =>
            XString.FromString("QRScanLinkedToMultipleAssets", count);

        public static XString ScanAssetQRCode = XString.FromString("ScanAssetQRCode");
        /// <summary>
        /// Entries for QR scan results: asset not found, code not linked, code not supported and
        /// code already updated.
        /// </summary>
        public static XString AssetNotFound = XString.FromString("AssetNotFound");
        public static XString QRCodeNotLinkedMessage = XString.FromString("QRCodeNotLinkedMessage");
        public static XString QRCodeNotSupported = XString.FromString("QRCodeNotSupported");
        public static XString QRCodeAlreadyUpdated = XString.FromString("QRCodeAlreadyUpdated");
        /// <summary>
        /// Two wordings for asking which asset to measure, each with its own key.
        /// </summary>
        public static XString QRScanSelectAssetToMeasure = XString.FromString("QRScanSelectAssetToMeasure");
        public static XString QRScanSelectAssetYouWantToMeasure = XString.FromString("QRScanSelectAssetYouWantToMeasure");
    }

    /// <summary>
    /// Strings for the asset page: name, information header, QR code linking and unlinking, and
    /// insufficient data.
    /// </summary>
    public static class AssetPage
    {
        public static XString AssetName = XString.FromString("AssetName");
        public static XString AssetInformationSectionHeader = XString.FromString("AssetInformationSectionHeader");
        public static XString QRCode = XString.FromString("QRCode");
        public static XString EditAssetTitle = XString.FromString("EditAssetTitle");
        public static XString LinkAssetQRCode = XString.FromString("LinkAssetQRCode");
        public static XString UnlinkAssetQRCode = XString.FromString("UnlinkAssetQRCode");
        public static XString InsufficientData = XString.FromString("InsufficientData");
    }

    public static class PermissionRequests
    {
        /// <summary>
        /// A single camera-access reason. The Permissions class further down holds the other camera
        /// and microphone texts.
        /// </summary>
        public static XString RequestCameraAccessReason = XString.FromString("RequestCameraAccessReason");
    }

    /// <summary>
    /// Strings for the support screens: greeting, articles, requests, attachments and photo
    /// capture.
    /// </summary>
    public static class Support
    {
        /// <summary>
        /// Both methods pass the ticket id, a long, as the single argument after the key.
        /// </summary>
        public static XString ConfirmationOk(long ticketId) => XString.FromString("ConfirmationOk", ticketId);
        public static XString RequestUpdated(long ticketId) => XString.FromString("RequestUpdated", ticketId);

        public static XString ZendeskDashboardGreetingHeader = XString.FromString("ZendeskDashboardGreetingHeader");
        public static XString ZendeskDashboardGreetingMessage = XString.FromString("ZendeskDashboardGreetingMessage");
        public static XString ZendeskFaq = XString.FromString("ZendeskFAQ");
        /// <summary>
        /// SubmitZendeskRequest and CreateTicketTitle both read "SubmitRequest". They are separate
        /// fields with the same key.
        /// </summary>
        public static XString SubmitZendeskRequest = XString.FromString("SubmitRequest");
        public static XString MyZendeskRequests = XString.FromString("MyRequests");
        public static XString CouldNotFetchArticles = XString.FromString("CouldNotFetchArticles");
        /// <summary>
        /// The photo capture failure has a general message and an Android one, chosen by the
        /// caller.
        /// </summary>
        public static XString CannotTakePhotoTitle = XString.FromString("CannotTakePhotoTitle");
        public static XString CannotTakePhotoMessage = XString.FromString("CannotTakePhotoMessage");
        public static XString CannotTakePhotoMessageAndroid = XString.FromString("CannotTakePhotoMessageAndroid");
        public static XString CreateTicketTitle = XString.FromString("SubmitRequest");
        public static XString Subject = XString.FromString("SubjectLabel");
        public static XString Description = XString.FromString("Description");
        public static XString ZendeskAttachFiles = XString.FromString("ZendeskAttachFiles");
        public static XString SendButtonTitle = XString.FromString("SendButtonTitle");
        public static XString TakePhoto = XString.FromString("TakePhoto");
        public static XString PhotoLibrary = XString.FromString("PhotoLibrary");
        public static XString RequestUpdatedTitle = XString.FromString("RequestUpdatedTitle");
        /// <summary>
        /// Submitted and failed outcomes each have a title and an info text.
        /// </summary>
        public static XString RequestSubmitted = XString.FromString("RequestSubmitted");
        public static XString RequestSubmittedInfo = XString.FromString("RequestSubmittedInfo");
        public static XString RequestFailed = XString.FromString("RequestFailed");
        public static XString RequestFailedInfo = XString.FromString("RequestFailedInfo");
        public static XString BackToSupport = XString.FromString("BackToSupport");
        /// <summary>
        /// DeleteAttachment and ConfirmDeleteAttachment use different keys.
        /// </summary>
        public static XString DeleteAttachment = XString.FromString("DeleteAttachment");
        public static XString ConfirmDeleteAttachment = XString.FromString("ConfirmDeleteAttachment");
        /// <summary>
        /// Both empty-request entries use shorter keys, "NoRequestsFound" and
        /// "NoRequestsFoundInfo".
        /// </summary>
        public static XString NoZendeskRequestsFound = XString.FromString("NoRequestsFound");
        public static XString NoZendeskRequestsFoundMessage = XString.FromString("NoRequestsFoundInfo");
        public static XString CouldNotFetchTicket = XString.FromString("CouldNotFetchTicket");
        public static XString UpdateRequest = XString.FromString("UpdateRequest");
        /// <summary>
        /// Support.LimitReached and Metadata.LimitReached share the key "LimitReached".
        /// UploadLimitReached is a separate key.
        /// </summary>
        public static XString LimitReached = XString.FromString("LimitReached");
        public static XString UploadLimitReached = XString.FromString("UploadLimitReached");
        public static XString Attachments = XString.FromString("Attachments");
        public static XString NoNetworkMyRequests = XString.FromString("NoNetworkMyRequests");
    }

    /// <summary>
    /// Strings for live readings and machine settings, including unit-specific pairs and machine
    /// size and mounting choices.
    /// </summary>
    public static class LiveReading
    {
        /// <summary>
        /// Each metric entry has an imperial twin; the caller picks one by the selected unit
        /// system.
        /// </summary>
        public static XString StandAloneVelocityMetric = XString.FromString("StandAloneVelocityMetric");
        public static XString StandAloneVelocityImperial = XString.FromString("StandAloneVelocityImperial");
        public static XString StandAloneTemperatureMetric = XString.FromString("StandAloneTemperatureMetric");
        public static XString StandAloneTemperatureImperial = XString.FromString("StandAloneTemperatureImperial");
        public static XString Danger = XString.FromString("Danger");
        public static XString Alert = XString.FromString("Alert");
        /// <summary>
        /// The size and mounting choices each have a description below. CSV uses different keys for
        /// the same categories.
        /// </summary>
        public static XString LargeMachine = XString.FromString("LargeMachine");
        public static XString MediumSizedMachine = XString.FromString("MediumSizedMachine");
        public static XString Rigid = XString.FromString("Rigid");
        public static XString Flexible = XString.FromString("Flexible");
        /// <summary>
        /// Bore size titles come in metric and imperial variants, like the velocity and temperature
        /// entries.
        /// </summary>
        public static XString BearingBoreSizeTitleMetric = XString.FromString("BearingBoreSizeTitleMetric");
        public static XString BearingBoreSizeTitleImperial = XString.FromString("BearingBoreSizeTitleImperial");
        public static XString RotationalSpeedTitle = XString.FromString("RotationalSpeedTitle");
        public static XString BearingDesignationTitle = XString.FromString("BearingDesignationTitle");
        public static XString Thresholds = XString.FromString("Thresholds");
        /// <summary>
        /// The temperature signs are read from keys rather than written out here, one per unit
        /// system.
        /// </summary>
        public static XString TemperatureCelciusSign = XString.FromString("TemperatureCelciusSign");
        public static XString TemperatureFahrenheitSign = XString.FromString("TemperatureFahrenheitSign");
        public static XString MachineSizeTitle = XString.FromString("MachineSizeTitle");
        public static XString MountingTitle = XString.FromString("MountingTitle");
        public static XString MachineId = XString.FromString("MachineId");
        /// <summary>
        /// ResetSettings is the action; ResetMessage reads "ResetSettingsInfo" for the explanation.
        /// </summary>
        public static XString ResetSettings = XString.FromString("ResetSettings");
        public static XString ResetMessage = XString.FromString("ResetSettingsInfo");
        public static XString LargeMachineDescription = XString.FromString("LargeMachineDescription");
        public static XString MediumMachineDescription = XString.FromString("MediumMachineDescription");
        public static XString RigidMachineDescription = XString.FromString("RigidMachineDescription");
        public static XString FlexibleMachineDescription = XString.FromString("FlexibleMachineDescription");
        /// <summary>
        /// A separate key for the enveloped acceleration label in gE. GeUnit further down holds the
        /// unit alone.
        /// </summary>
        public static XString EnvelopedAccelerationGe = XString.FromString("EnvelopedAccelerationGe");
        public static XString CollectData = XString.FromString("CollectData");
        public static XString LiveReadingTitle = XString.FromString("LiveReading");
        public static XString Settings = XString.FromString("Settings");
        public static XString MachineInfoTitle = XString.FromString("MachineInfoTitle");
        /// <summary>
        /// Velocity unit labels use keys with underscores, "Mm_per_sec" and "In_per_sec".
        /// </summary>
        public static XString MmPerSec = XString.FromString("Mm_per_sec");
        public static XString InPerSec = XString.FromString("In_per_sec");
        public static XString Collected = XString.FromString("Collected");
        /// <summary>
        /// SendEmail and SendEmailFailed form a pair for the email action and its failure.
        /// </summary>
        public static XString SendEmail = XString.FromString("SendEmail");
        public static XString Close = XString.FromString("Close");
        public static XString GeUnit = XString.FromString("GEUnit");
        public static XString SendEmailFailed = XString.FromString("SendEmailFailed");
        public static XString VelocityDescription = XString.FromString("VelocityDescription");
        /// <summary>
        /// NotConnectedTitle reads "NoConnectedSensor" and NotConnectedMessage reads
        /// "StandAloneMeasurementInfo".
        /// </summary>
        public static XString NotConnectedTitle = XString.FromString("NoConnectedSensor");
        public static XString NotConnectedMessage = XString.FromString("StandAloneMeasurementInfo");
    }

    /// <summary>
    /// Strings for compliance statuses and whether data can be collected.
    /// </summary>
    public static class Compliance
    {
        /// <summary>
        /// Reads "OK", the same key as the top-level OKButtonTitle.
        /// </summary>
        public static XString OK = XString.FromString("OK");
        /// <summary>
        /// Each status has its own key, with "ComplianceStatus" at the start of every key in this
        /// run.
        /// </summary>
        public static XString ComplianceStatusUnsafeAccess = XString.FromString("ComplianceStatusUnsafeAccess");
        public static XString ComplianceStatusComoSystemMalfunction = XString.FromString("ComplianceStatusComoSystemMalfunction");
        public static XString ComplianceStatusGuardingHazard = XString.FromString("ComplianceStatusGuardingHazard");
        public static XString ComplianceStatusInStandBy = XString.FromString("ComplianceStatusInStandBy");
        public static XString ComplianceStatusNotOperating = XString.FromString("ComplianceStatusNotOperating");
        public static XString ComplianceStatusNoOperator = XString.FromString("ComplianceStatusNoOperator");
        public static XString ComplianceStatusOutOfOperatingRegime = XString.FromString("ComplianceStatusOutOfOperatingRegime");
        public static XString ComplianceStatusRotatingComponentExposed = XString.FromString("ComplianceStatusRotatingComponentExposed");
        public static XString ComplianceStatusUnderMaintenance = XString.FromString("ComplianceStatusUnderMaintenance");
        /// <summary>
        /// Summary entries for not monitored, out of service and data not collectable. The two
        /// Details entries below give longer text for the first two.
        /// </summary>
        public static XString ComplianceNotMonitored = XString.FromString("ComplianceNotMonitored");
        public static XString ComplianceOutOfService = XString.FromString("ComplianceOutOfService");
        public static XString ComplianceDataCantBeCollected = XString.FromString("ComplianceDataCantBeCollected");
        /// <summary>
        /// A yes and no pair for whether data can be collected.
        /// </summary>
        public static XString CanCollectData = XString.FromString("CanCollectData");
        public static XString CannotCollectData = XString.FromString("CannotCollectData");
        public static XString ComplianceDetailsNotMonitored = XString.FromString("ComplianceDetailsNotMonitored");
        public static XString ComplianceDetailsOutOfService = XString.FromString("ComplianceDetailsOutOfService");
    }

    /// <summary>
    /// Strings for notes, photos and audio attached to measurements, including limits and delete
    /// confirmations.
    /// </summary>
    public static class Metadata
    {
        public static XString Notes = XString.FromString("Notes");
        public static XString Photos = XString.FromString("Photos");
        public static XString Audio = XString.FromString("Audio");
        public static XString AddNote = XString.FromString("AddNote");
        /// <summary>
        /// Separate limit messages for photos and audio. LimitReached is a general one that shares
        /// its key with Support.
        /// </summary>
        public static XString PhotosLimit = XString.FromString("PhotosLimit");
        public static XString AudiosLimit = XString.FromString("AudiosLimit");
        public static XString ViewImage = XString.FromString("ViewImage");
        /// <summary>
        /// The "Small" entries are separate keys from Notes, Photos and Audio above.
        /// </summary>
        public static XString ImageSmall = XString.FromString("ImageSmall");
        public static XString EditNote = XString.FromString("EditNote");
        public static XString NoteSmall = XString.FromString("NoteSmall");
        public static XString AudioSmall = XString.FromString("AudioSmall");
        public static XString NoteAlreadySynced = XString.FromString("NoteAlreadySynced");
        public static XString ListenToAudio = XString.FromString("ListenToAudio");
        public static XString MicrophoneRationale = XString.FromString("MicrophoneRationale");
        public static XString LimitReached = XString.FromString("LimitReached");
        /// <summary>
        /// Start and Stop read "ClickToRecord" and "ClickToStop".
        /// </summary>
        public static XString Start = XString.FromString("ClickToRecord");
        public static XString Stop = XString.FromString("ClickToStop");

        /// <summary>
        /// A Func field, not a method. Callers invoke the stored delegate, which calls FromString
        /// with the metadata type XString as its single argument on each call. For example,
        /// DeleteMetaConfirmation(TK.Metadata.Photos) passes the Photos entry.
        /// </summary>
        public static Func<XString, XString> DeleteMetaConfirmation =
            (XString metadataType) => XString.FromString("DeleteMetaConfirmation", metadataType);

        /// <summary>
        /// The plural confirmation takes the image count as its argument. The field below covers a
        /// single image with its own key.
        /// </summary>
        public static XString ConfirmDeleteMetadataImages(int count) =>
            XString.FromString("ConfirmDeleteMetadataImages", count);

        public static XString ConfirmDeleteMetadataImage = XString.FromString("ConfirmDeleteMetadataImage");

        /// <summary>
        /// A method with the same parameter type as DeleteMetaConfirmation but a different key,
        /// "DeleteMetadataOfType".
        /// </summary>
        public static XString DeleteMetadataOfType(XString metadataType) =>
            XString.FromString("DeleteMetadataOfType", metadataType);
    }

    public static class Unsorted
    {
        /// <summary>
        /// The key is written "NeedToallowCamera", with a lower-case "a", and does not match the
        /// member name's capitals.
        /// </summary>
        public static XString NeedToAllowCamera = XString.FromString("NeedToallowCamera");
        public static XString CameraUnavailable = XString.FromString("CameraUnavailable");
        /// <summary>
        /// A title and body pair for deleting a measurement.
        /// </summary>
        public static XString DeleteMeasurementTitle = XString.FromString("DeleteMeasurementTitle");
        public static XString DeleteMeasurementBody = XString.FromString("DeleteMeasurementBody");
    }

    /// <summary>
    /// Strings for the CSV export and its email: title parts, threshold and alarm labels, and
    /// machine size and mounting names.
    /// </summary>
    public static class CSV
    {
        /// <summary>
        /// Reads "NotProvided", used for a missing bearing designation.
        /// </summary>
        public static XString BearingDesignationNotProvided = XString.FromString("NotProvided");
        public static XString CSVEmailTitleStart = XString.FromString("CSVEmailTitleStart");
        public static XString CSVEmailMachineId = XString.FromString("CSVEmailMachineId");
        public static XString StandAloneThresholdAlert = XString.FromString("StandAloneThresholdAlert");
        public static XString StandAloneThresholdDanger = XString.FromString("StandAloneThresholdDanger");
        /// <summary>
        /// The good and unknown alarm statuses have CSV-specific keys. The threshold alert and
        /// danger entries above use "StandAlone" keys.
        /// </summary>
        public static XString CSVEmailGoodAlarmStatus = XString.FromString("CSVEmailGoodAlarmStatus");
        public static XString CSVEmailUnknownAlarmStatus = XString.FromString("CSVEmailUnknownAlarmStatus");
        /// <summary>
        /// Each size and mount list includes an Unknown entry, unlike the LiveReading choices,
        /// which have none.
        /// </summary>
        public static XString MachineSizeUnknown = XString.FromString("MachineSizeUnknown");
        public static XString MachineSizeMedium = XString.FromString("MachineSizeMedium");
        public static XString MachineSizeLarge = XString.FromString("MachineSizeLarge");
        public static XString MachineMountTypeUnknown = XString.FromString("MachineMountTypeUnknown");
        public static XString MachineMountTypeRigid = XString.FromString("MachineMountTypeRigid");
        public static XString MachineMountTypeFlexible = XString.FromString("MachineMountTypeFlexible");
    }

    public static class Trend
    {
        /// <summary>
        /// The single trend entry, shown when there are no previous measurements to plot.
        /// </summary>
        public static XString GraphNoPreviousMeasurements = XString.FromString("GraphNoPreviousMeasurements");
    }

    public static class MeasurementTypes
    {
        /// <summary>
        /// Measurement type names use the constructor with UseNonBreakingSpaces, like the Brareto
        /// configuration labels. Multi-word names get that spacing treatment, and adding a type
        /// without the flag would change how its spaces are handled.
        /// </summary>
        public static XString Acceleration = new XString("Acceleration")
        {
            UseNonBreakingSpaces = true,
        };

        /// <summary>
        /// The key uses underscores, "Enveloped_acceleration". The numbered variants below add "_2"
        /// and "_3".
        /// </summary>
        public static XString EnvelopedAcceleration = new XString("Enveloped_acceleration")
        {
            UseNonBreakingSpaces = true,
        };

        /// <summary>
        /// The "_2" and "_3" keys are separate entries. Callers must read the matching field,
        /// because nothing here derives one from another.
        /// </summary>
        public static XString EnvelopedAcceleration2 = new XString("Enveloped_acceleration_2")
        {
            UseNonBreakingSpaces = true,
        };

        public static XString EnvelopedAcceleration3 = new XString("Enveloped_acceleration_3")
        {
            UseNonBreakingSpaces = true,
        };

        public static XString Temperature = new XString("Temperature")
        {
            UseNonBreakingSpaces = true,
        };

        public static XString Velocity = new XString("Velocity")
        {
            UseNonBreakingSpaces = true,
        };

        /// <summary>
        /// The combined QuickCollect measurement type also sets UseNonBreakingSpaces, like the
        /// other types in this class.
        /// </summary>
        public static XString MeasurementTypeQuickCollect3in1 = new XString("MeasurementTypeQuickCollect3in1")
        {
            UseNonBreakingSpaces = true,
        };
    }

    /// <summary>
    /// Camera and microphone permission texts: titles, messages, an allow button and a not-now
    /// button.
    /// </summary>
    public static class Permissions
    {
        /// <summary>
        /// Both buttons carry a "Permissions" prefix in their keys, "PermissionsAllowAccess" and
        /// "PermissionsNotNow".
        /// </summary>
        public static XString AllowAccess = XString.FromString("PermissionsAllowAccess");
        /// <summary>
        /// Camera and microphone each have a message and title pair.
        /// </summary>
        public static XString CameraAccessRequiredMessage = XString.FromString("CameraAccessRequiredMessage");
        public static XString CameraAccessRequiredTitle = XString.FromString("CameraAccessRequiredTitle");
        public static XString MicrophoneAccessRequiredMessage = XString.FromString("MicrophoneAccessRequiredMessage");
        public static XString MicrophoneAccessRequiredTitle = XString.FromString("MicrophoneAccessRequiredTitle");
        public static XString NotNow = XString.FromString("PermissionsNotNow");
    }

    /// <summary>
    /// Strings for the asset hierarchy: plant selection and download, plant details, asset details,
    /// upload state, criticality and empty states.
    /// </summary>
    public static class Assets
    {
        /// <summary>
        /// The plant name is the single argument. AccessToPlantRemovedTitle below is its fixed
        /// title.
        /// </summary>
        public static XString AccessToPlantRemovedMessage(string plant) =>
            XString.FromString("AccessToPlantRemovedMessage", plant);

        /// <summary>
        /// An expression-bodied property among fields, so FromString runs on every read. The same
        /// applies to the three saved-measurement and route-summary properties below.
        /// </summary>
        public static XString MeasurementsSavedTitle => XString.FromString("MeasurementsSavedTitle");
        /// <summary>
        /// Title reads "Hierarchy" while AssetsTitle reads "Assets". Both exist, so check which one
        /// a screen uses.
        /// </summary>
        public static XString Title = XString.FromString("Hierarchy");
        public static XString AssetsTitle = XString.FromString("Assets");
        public static XString SelectedPlant = XString.FromString("SelectedPlant");
        public static XString AccessToPlantRemovedTitle = XString.FromString("AccessToPlantRemovedTitle");

        public static XString SavedMeasurementsWillBeUploaded => XString.FromString("SavedMeasurementsWillBeUploaded");

        public static XString SavedMeasurementsMessageAppearsOnce =>
            XString.FromString("SavedMeasurementsMessageAppearsOnce");

        public static XString RouteSummarySkipped => XString.FromString("RouteSummarySkipped");
        /// <summary>
        /// SelectPlant and SelectAPlantTitle are different keys, one for the action and one for the
        /// title.
        /// </summary>
        public static XString SelectPlant = XString.FromString("SelectPlant");
        public static XString SelectAPlantTitle = XString.FromString("SelectAPlantTitle");
        /// <summary>
        /// Shares the key "Download" with Routes.Download. Downloaded and Available describe plant
        /// states.
        /// </summary>
        public static XString Download = XString.FromString("Download");
        public static XString Downloaded = XString.FromString("Downloaded");
        public static XString Available = XString.FromString("Available");
        public static XString AssetsSelectPlantInstruction = XString.FromString("AssetsSelectPlantInstruction");
        public static XString AssetDetails = XString.FromString("AssetDetails");
        /// <summary>
        /// Reads "AssetsPage_FindAsset", which has an underscore.
        /// </summary>
        public static XString FindAsset = XString.FromString("AssetsPage_FindAsset");
        public static XString NoAssetsTitle = XString.FromString("NoAssetsTitle");
        public static XString NoAssetsFoundTitle = XString.FromString("NoAssetsFoundTitle");
        public static XString NoAssetsFoundText = XString.FromString("NoAssetsFoundText");
        public static XString CollectData = XString.FromString("CollectData");
        /// <summary>
        /// AllPlantsDownloaded and NoPlantsDownloaded describe both ends of the download state.
        /// </summary>
        public static XString AllPlantsDownloaded = XString.FromString("AllPlantsDownloaded");
        public static XString NoPlantsDownloaded = XString.FromString("NoPlantsDownloaded");
        public static XString PlantsEmptyStateTitle = XString.FromString("PlantsEmptyStateTitle");
        public static XString PlantsEmptyStateText = XString.FromString("PlantsEmptyStateText");
        /// <summary>
        /// A title and message pair confirming plant removal. RemoveDownload is the action label.
        /// </summary>
        public static XString AssetsConfirmRemovePlantTitle = XString.FromString("AssetsConfirmRemovePlantTitle");
        public static XString AssetsConfirmRemovePlantMessage = XString.FromString("AssetsConfirmRemovePlantMessage");
        public static XString RemoveDownload = XString.FromString("RemoveDownload");
        public static XString AssetsPlantDetailsSiteTitle = XString.FromString("AssetsPlantDetailsSiteTitle");

        /// <summary>
        /// Labels for the plant details panel: site, number of assets, last updated and the update
        /// button.
        /// </summary>
        public static XString AssetsPlantDetailsNumberOfAssetsTitle =
            XString.FromString("AssetsPlantDetailsNumberOfAssetsTitle");

        public static XString AssetsPlantDetailsLastUpdatedTitle =
            XString.FromString("AssetsPlantDetailsLastUpdatedTitle");

        public static XString AssetsPlantDetailsUpdateButtonTitle =
            XString.FromString("AssetsPlantDetailsUpdateButtonTitle");

        /// <summary>
        /// Shown when a plant is chosen without internet.
        /// </summary>
        public static XString AssetsPlantSelectNoInternetMessage =
            XString.FromString("AssetsPlantSelectNoInternetMessage");

        /// <summary>
        /// Singular and plural download failures each have a title and message pair, so there are
        /// four keys.
        /// </summary>
        public static XString AssetsCouldNotDownloadPlantTitle = XString.FromString("AssetsCouldNotDownloadPlantTitle");

        public static XString AssetsCouldNotDownloadPlantMessage =
            XString.FromString("AssetsCouldNotDownloadPlantMessage");

        public static XString AssetsCouldNotDownloadPlantsTitle =
            XString.FromString("AssetsCouldNotDownloadPlantsTitle");

        public static XString AssetsCouldNotDownloadPlantsMessage =
            XString.FromString("AssetsCouldNotDownloadPlantsMessage");

        /// <summary>
        /// Uploaded and not-uploaded route states use separate keys.
        /// </summary>
        public static XString AssetsRouteUploaded = XString.FromString("AssetsRouteUploaded");
        public static XString AssetsRouteNotUploaded = XString.FromString("AssetsRouteNotUploaded");
        public static XString NoPointsInAsset = XString.FromString("NoPointsInAsset");
        public static XString FunctionalLocation = XString.FromString("FunctionalLocation");
        public static XString AssetInformation = XString.FromString("AssetInformation");
        public static XString Criticality = XString.FromString("Criticality");
        /// <summary>
        /// Waiting-for-upload entries: a title, a description and an offline description.
        /// </summary>
        public static XString WaitingForUploadTitle = XString.FromString("AssetsWaitingForUploadTitle");
        public static XString WaitingForUploadDescription = XString.FromString("AssetsWaitingForUploadDescription");

        public static XString WaitingForUploadDescriptionOffline =
            XString.FromString("AssetsWaitingForUploadDescriptionOffline");

        /// <summary>
        /// Criticality level labels read the bare keys "High", "Medium" and "Low".
        /// </summary>
        public static XString High = XString.FromString("High");
        public static XString Medium = XString.FromString("Medium");
        public static XString Low = XString.FromString("Low");
        /// <summary>
        /// Empty-state texts for a plant and for a functional location with no assets.
        /// </summary>
        public static XString PlantHasNoAssets = XString.FromString("PlantHasNoAssets");
        public static XString FunctionalLocationHasNoAssets = XString.FromString("FunctionalLocationHasNoAssets");
        public static XString FixedSpeed = XString.FromString("FixedSpeed");
        public static XString HierarchyStatusInformation = XString.FromString("HierarchyStatusInformation");
        /// <summary>
        /// NoCollectedDataTitle reads "NoCollectedDataHeader"; the text and CollectedData follow.
        /// </summary>
        public static XString NoCollectedDataTitle = XString.FromString("NoCollectedDataHeader");
        public static XString NoCollectedDataText = XString.FromString("NoCollectedDataText");
        public static XString CollectedData = XString.FromString("CollectedData");
    }

    public static class OnBoarding
    {
        /// <summary>
        /// Entries for onboarding and the what's-new screen.
        /// </summary>
        public static XString WhatsNewText = XString.FromString("WhatsNewText");
        /// <summary>
        /// The numbers 1 and 2 in the keys mark two title and message pairs. Adding a step means
        /// adding a new key pair.
        /// </summary>
        public static XString OnboardingCreateAssetTitle1 = XString.FromString("OnboardingCreateAssetTitle1");
        public static XString OnboardingCreateAssetMessage1 = XString.FromString("OnboardingCreateAssetMessage1");
        public static XString OnboardingCreateAssetTitle2 = XString.FromString("OnboardingCreateAssetTitle2");
        public static XString OnboardingCreateAssetMessage2 = XString.FromString("OnboardingCreateAssetMessage2");
        /// <summary>
        /// Button labels for moving through onboarding and dismissing it.
        /// </summary>
        public static XString NextButton = XString.FromString("NextButton");
        public static XString GotItButton = XString.FromString("GotItButton");
    }
}
