/*
 * Numeric result codes shared by the COM-visible API, grouped into ranges: general outcomes from
 * 0, assorted codes from 1005 to 1025, account-creation codes from 1100 to 1170, LBAPI codes from
 * 2000 and a further run from 3000. Because the enum is exposed to COM, clients see these members
 * as plain integers. A value therefore has to stay fixed once published, and new members belong at
 * the end of a range so earlier numbers do not move.
 */
using System.Runtime.InteropServices;

namespace DorbeVex.Api
{
    [ComVisible(true)]
    public enum ResultCode
    {
        /// <summary>
        /// Success is 0 and the next five members are numbered implicitly: UserNotAuthenticated is
        /// 1 and UnknownServerResponse is 5. Inserting a member between them would renumber
        /// everything after it.
        /// </summary>
        Success = 0,
        /// <summary>
        /// Value 1, returned by CancelRefreshRecoveryCache when the current ClientAPI is not
        /// authenticated.
        /// </summary>
        UserNotAuthenticated,
        UserCancelled,
        /// <summary>
        /// Value 3, which the recovery API returns for caught exceptions and for false results from
        /// the proxy calls.
        /// </summary>
        UnexpectedError,
        InvalidInputParameters,
        UnknownServerResponse,
        /// <summary>
        /// Explicit numbering restarts here at 1005; no member has 1006, and no member has a value
        /// from 6 to 1004.
        /// </summary>
        VALSAFENUploadagentNotFound = 1005,
        ErrorCodeNotFound = 1007,
        BackupSetFileIsBusy = 1008,
        FolderNotExist = 1009,
        FileNotExist = 1010,
        FileAccessDenied = 1011,
        FolderAccessDenied = 1012,
        NoBackupsWerePerformed = 1013,
        ConfigurationError = 1014,
        UnableCreateSchedule = 1015,
        ScheduleNotExist = 1016,
        ScheduleNotSupported = 1017,
        RefreshRecoveryDataNeverSuccessfulFinished = 1018,
        AccountDisabled = 1019,
        AccountExpired = 1020,
        WrongLoginOrPassword = 1021,
        NoInternetConnection = 1022,
        LoginPatch = 1023,
        LoginPatchMust = 1024,
        LoginServerError = 1025,

        /// <summary>
        /// Account-creation block: every member has an explicit value, running from 1100 to 1170
        /// without gaps, including the UMS-prefixed entries in the middle. A new code in this block
        /// would take 1171.
        /// </summary>
        CreateAccount_Failure = 1100,
        CreateAccount_InvalidInputParameters = 1101,
        CreateAccount_InvalidSoapCredentials = 1102,
        CreateAccount_LicenseKeyIsEmpty = 1103,
        CreateAccount_NoTrialBackupPlanFound = 1104,
        CreateAccount_UnableToCheckIsTrialBackupPlan = 1105,
        CreateAccount_UnableToGetBackupPlanByPaymentPlanID = 1106,
        CreateAccount_GetBackupPlanByPaymentPlanIDFailed = 1107,
        CreateAccount_UnableToGetClientByClientID = 1108,
        CreateAccount_GetClientByClientIDFailed = 1109,
        CreateAccount_GetBackupPlansFailed = 1110,
        CreateAccount_UnableToGetBackupPlans = 1111,
        CreateAccount_UnableToCheckIsInfiniScaleUserNameFound = 1112,
        CreateAccount_UserNameAlreadyTaken = 1113,
        CreateAccount_BackupServerIDNotFound = 1114,
        CreateAccount_UnableToGetBackupServerID = 1115,
        CreateAccount_UnableToCreateAccount = 1116,
        CreateAccount_CreateAccountFailed = 1117,
        CreateAccount_UnableToGetEntityID = 1118,
        CreateAccount_SendMailFailed = 1119,
        CreateAccount_UnableToGetProviderTypeID = 1120,
        CreateAccount_UnableToGetCurrentBillerEntityID = 1121,
        CreateAccount_AddUserBackupPlanFailed = 1122,
        CreateAccount_UnableToAddUserBackupPlan = 1123,
        CreateAccount_UnableToAddUserAccount = 1124,
        CreateAccount_AddUserCustomerTypeFailed = 1125,
        CreateAccount_UnableToAddUserCustomerType = 1126,
        CreateAccount_AddUserProviderFailed = 1127,
        CreateAccount_UnableToAddUserProvider = 1128,
        CreateAccount_AddUserBillerFailed = 1129,
        CreateAccount_UnableToAddUserBiller = 1130,
        CreateAccount_UserDetailsAdded = 1131,
        CreateAccount_UnableAssignNewUserValues = 1132,
        CreateAccount_UnabletoAddUserBackupPlanDetails = 1133,

        CreateAccount_UMSInfiniScaleUserNotFound = 1134,
        CreateAccount_UMSBackupUserNotFound = 1135,
        CreateAccount_UMSInvalidPassword = 1136,
        CreateAccount_UnableToGetOriginalPaymentPlanID = 1137,
        CreateAccount_UnabletoGetUpgradeBackupPlanByPaymentPlanID = 1138,
        CreateAccount_UMSAlreadyCanceled = 1139,
        CreateAccount_UnabletoGetUserAccountProcessStatus = 1140,

        CreateAccount_UnableToGetMerchantAccountIDByCurrencyCode = 1141,
        CreateAccount_UnableToGetCurrentUserBackupPlanByUserName = 1142,
        CreateAccount_UnableToGetProRatedUpgradeCharge = 1143,
        CreateAccount_UMSUpgradeResponseSuccess = 1144, // Response :        Success;
        CreateAccount_UMSUpgradeResponseUserNameNotFound = 1145, // Response :        UserNameNotFound;
        CreateAccount_UMSUpgradeResponseUserProcessStatusPending = 1146, // Response :        UserProcessStatusPending;
        CreateAccount_UMSUpgradeResponseServerNotFound = 1147, // Response :        ServerNotFound;
        CreateAccount_UMSUpgradeResponseServerIsNotActive = 1148, // Response :        ServerIsNotActive;
        /// <summary>
        /// The trailing comments for 1149 and 1150 sit on the following line, not on the member
        /// line itself.
        /// </summary>
        CreateAccount_UMSUpgradeResponseServerIsActiveButInsufficientSpace = 1149,
        // Response :        ServerIsActiveButInsufficientSpace;
        CreateAccount_UMSUpgradeResponseServerIsActiveButAlreadyFull = 1150,
        // Response :        ServerIsActiveButAlreadyFull;
        CreateAccount_UMSUpgradeResponseUndefinedError = 1151, // Response :        UndefinedError;
        CreateAccount_UnableToGetbackupServerByUserName = 1152,
        CreateAccount_UnableToAddEventLog = 1153,
        CreateAccount_UnableToGetAdministratorEmail = 1154,
        CreateAccount_UnableToSendUpgradeEventLogMail = 1155,
        CreateAccount_UMSUserBackupPlanInsertFailed = 1156,
        CreateAccount_UMSUserBackupPlanUpdateFailed = 1157,
        CreateAccount_UMSUserCustomerTypeUpdateFailed = 1158,
        CreateAccount_UMSUserUpgradeFailure = 1159,
        CreateAccount_UMSUserProfileNotModified = 1160,

        CreateAccount_UMSTransferPending = 1161,
        CreateAccount_UMSUserAccountCancelled = 1162,
        CreateAccount_UMSUserAccountNotCancelled = 1163,
        CreateAccount_UnableToGetOriginalBackupPlanByPaymentPlanID = 1164,
        CreateAccount_UnableToGetAccountLimitForCustomerTypeCode = 1165,
        CreateAccount_AccountLimitReachedForLicenseKey = 1166,

        CreateAccount_UnableToAddUserProductTypeCode = 1167,
        CreateAccount_UnableToValidateLicenseKeyIntegration = 1168,
        CreateAccount_UnableToGetUserFirstNameAndEmailID = 1169,
        CreateAccount_UnabletoGetCustomerTypeCode = 1170,

        /// <summary>
        /// Implicit numbering from 2000, with each member one more than the previous:
        /// LBAPI_FileOrFolderNotExistInBackup is 2001 and LBAPI_RecoveryIsAlreadyRunning is 2053.
        /// Reordering or inserting members here changes the integer a COM client receives for every
        /// later LBAPI code.
        /// </summary>
        LBAPI_FileOrFolderAccessDenied = 2000,
        LBAPI_FileOrFolderNotExistInBackup,
        LBAPI_FileOrFolderNotExistOnDrive,
        LBAPI_InvalidBackupType,
        LBAPI_InvalidCompressionLevel,
        LBAPI_InvalidCustomFilterCriteria,
        LBAPI_InvalidExcludeHiddenFilesAndFolders,
        LBAPI_InvalidExcludeSystemFilesAndFolders,
        LBAPI_InvalidFileOrFolderName,
        LBAPI_InvalidItemsToRecovery,
        LBAPI_InvalidItemListChanged,
        LBAPI_InvalidOverwriteMode,
        LBAPI_InvalidPassword,
        LBAPI_InvalidRecoveryPath,
        LBAPI_InvalidSetCurrentTime,
        LBAPI_InvalidSetFileSystemPrivileges,
        LBAPI_InvalidSplittingSize,
        LBAPI_InvalidThreadPriority,
        LBAPI_NotImplemented,
        LBAPI_UnknownError,
        LBAPI_InvalidParameter,
        LBAPI_CannotOpenBackupSet,
        LBAPI_CannotCloseBackupSet,
        LBAPI_FileIsDirectory,
        LBAPI_CannotReadBackupSet,
        LBAPI_FileIsNotBackupSet,
        LBAPI_CannotCreateCOMObject,
        LBAPI_BackupSetOrPartNotFound,
        LBAPI_BackupSetIsNotOpened,
        LBAPI_CannotObtainExclusionFilter,
        LBAPI_NotEnoughMemory,
        LBAPI_CannotBuildFileSet,
        LBAPI_CannotEditIncrementalBackup,
        LBAPI_CannotEnablePasswordProtection,
        LBAPI_CannotChangePasswordProtectionMode,
        LBAPI_CannotSetCompressionLevel,
        LBAPI_ProtectionPasswordIsEmpty,
        LBAPI_TrailingDigitsAreNotAllowed,
        LBAPI_CannotCreateBackupSet,
        LBAPI_BackupWasNotOpenedForEditing,
        LBAPI_MaximumNumberOfBackupSetIsReached,
        /// <summary>
        /// Counting on from 2000, this member is 2041.
        /// </summary>
        LBAPI_OperationIsAbortedByUser,
        LBAPI_CannotCommitBackupSet,
        LBAPI_FileSetIsEmpty,
        LBAPI_BackupFilesAndFoldersProcessingError,
        LBAPI_BackupSetIsNotCommitted,
        LBAPI_BackupSetIsNotPasswordProtected,
        LBAPI_CannotSetExclusionFilter,
        LBAPI_IncorrectPassword,
        LBAPI_RecoveryNotRunned,
        LBAPI_BackupNotRunned,
        LBAPI_DirectoryIsFile,
        LBAPI_BackupIsAlreadyRunning,
        LBAPI_RecoveryIsAlreadyRunning,
        /// <summary>
        /// Second implicit run from 3000: NothingToStop is 3006 and AlreadyAuthenticated is 3007,
        /// the values CancelRefreshRecoveryCache and Login return in those cases.
        /// </summary>
        NothingToProtect = 3000,
        NothingToUnProtect,
        FileOrFolderDoesNotExistOrAccessDenied,
        NoSystemsFound,
        NoFilesFound,
        SystemDoesNotExist,
        NothingToStop,
        AlreadyAuthenticated,
        MethodNotImplemented,
        /// <summary>
        /// Last member, with value 3009; adding new members after it leaves every earlier value
        /// intact.
        /// </summary>
        UploadAgentIsNotRunning
    }
}
