namespace DorbeVex.Common
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class Resources
    {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources()
        {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if ((object.ReferenceEquals(resourceMan, null)))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager(i.br(-741520769), typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        public static string ApplicationIcon
        {
            get
            {
                return ResourceManager.GetString(i.br(-741520819), resourceCulture);
            }
        }

        public static string BackupAlreadyRunning
        {
            get
            {
                return ResourceManager.GetString(i.br(-741520729), resourceCulture);
            }
        }

        public static string BackupSetFileIsBusy
        {
            get
            {
                return ResourceManager.GetString(i.br(-741520742), resourceCulture);
            }
        }

        public static string BackupWizard_RunBackupNow
        {
            get
            {
                return ResourceManager.GetString(i.br(-741520656), resourceCulture);
            }
        }

        public static string BackupWizard_RunBackupNowThen
        {
            get
            {
                return ResourceManager.GetString(i.br(-741520688), resourceCulture);
            }
        }

        public static string BackupWizard_YouLikeToExit
        {
            get
            {
                return ResourceManager.GetString(i.br(-741520580), resourceCulture);
            }
        }

        public static string BackupWizard_YouLikeToExitToClassicView
        {
            get
            {
                return ResourceManager.GetString(i.br(-741520611), resourceCulture);
            }
        }

        public static string Buttons_Close
        {
            get
            {
                return ResourceManager.GetString(i.br(-741520529), resourceCulture);
            }
        }

        public static string Buttons_Finish
        {
            get
            {
                return ResourceManager.GetString(i.br(-741520549), resourceCulture);
            }
        }

        public static string Buttons_GetStarted
        {
            get
            {
                return ResourceManager.GetString(i.br(-741520460), resourceCulture);
            }
        }

        public static string Buttons_Next
        {
            get
            {
                return ResourceManager.GetString(i.br(-741520467), resourceCulture);
            }
        }

        public static string Buttons_Save
        {
            get
            {
                return ResourceManager.GetString(i.br(-741520488), resourceCulture);
            }
        }

        public static string Calculating
        {
            get
            {
                return ResourceManager.GetString(i.br(-741520393), resourceCulture);
            }
        }

        public static string Cannot_backup_network_drives_which_require_authentication_format
        {
            get
            {
                return ResourceManager.GetString(i.br(-741520411), resourceCulture);
            }
        }

        public static string Cannot_backup_non_persistent_network_drive
        {
            get
            {
                return ResourceManager.GetString(i.br(-741520340), resourceCulture);
            }
        }

        public static string CannotDeleteTemporaryFiles
        {
            get
            {
                return ResourceManager.GetString(i.br(-741520259), resourceCulture);
            }
        }

        public static string CheckConnection
        {
            get
            {
                return ResourceManager.GetString(i.br(-741520294), resourceCulture);
            }
        }

        public static string CheckInternetConnection
        {
            get
            {
                return ResourceManager.GetString(i.br(-741520204), resourceCulture);
            }
        }

        public static string ClassicView_Logo
        {
            get
            {
                return ResourceManager.GetString(i.br(-741520234), resourceCulture);
            }
        }

        public static string CloseRecovery
        {
            get
            {
                return ResourceManager.GetString(i.br(-741520255), resourceCulture);
            }
        }

        public static string Common_Files_and_Folders
        {
            get
            {
                return ResourceManager.GetString(i.br(-741520131), resourceCulture);
            }
        }

        public static string ConfigurationError
        {
            get
            {
                return ResourceManager.GetString(i.br(-741520164), resourceCulture);
            }
        }

        public static string CreateSchedule
        {
            get
            {
                return ResourceManager.GetString(i.br(-741520075), resourceCulture);
            }
        }

        public static string DeleteProgress_DeleteNumber
        {
            get
            {
                return ResourceManager.GetString(i.br(-741520082), resourceCulture);
            }
        }

        public static string DeleteProgress_Processed
        {
            get
            {
                return ResourceManager.GetString(i.br(-741520116), resourceCulture);
            }
        }

        public static string DeleteProgress_ProcessedTitle
        {
            get
            {
                return ResourceManager.GetString(i.br(-741520017), resourceCulture);
            }
        }

        public static string DeleteProgress_Total
        {
            get
            {
                return ResourceManager.GetString(i.br(-741520053), resourceCulture);
            }
        }

        public static string DesktopIcon
        {
            get
            {
                return ResourceManager.GetString(i.br(-741519954), resourceCulture);
            }
        }

        public static string Downloading
        {
            get
            {
                return ResourceManager.GetString(i.br(-741519972), resourceCulture);
            }
        }

        public static string EditSchedule
        {
            get
            {
                return ResourceManager.GetString(i.br(-741519990), resourceCulture);
            }
        }

        public static string EmailReportsDescription
        {
            get
            {
                return ResourceManager.GetString(i.br(-741519879), resourceCulture);
            }
        }

        public static string EndPointNotFound
        {
            get
            {
                return ResourceManager.GetString(i.br(-741519909), resourceCulture);
            }
        }

        public static string ErrorCodeNotFound
        {
            get
            {
                return ResourceManager.GetString(i.br(-741519822), resourceCulture);
            }
        }

        public static string FileAccessDenied
        {
            get
            {
                return ResourceManager.GetString(i.br(-741519830), resourceCulture);
            }
        }

        public static string FileNotExist
        {
            get
            {
                return ResourceManager.GetString(i.br(-741519867), resourceCulture);
            }
        }

        public static string Folder
        {
            get
            {
                return ResourceManager.GetString(i.br(-741519760), resourceCulture);
            }
        }

        public static string FolderAccessDenied
        {
            get
            {
                return ResourceManager.GetString(i.br(-741519771), resourceCulture);
            }
        }

        public static string FolderNotExist
        {
            get
            {
                return ResourceManager.GetString(i.br(-741519782), resourceCulture);
            }
        }

        public static string Folders
        {
            get
            {
                return ResourceManager.GetString(i.br(-741519689), resourceCulture);
            }
        }

        public static string FrmSmartScannerResults_Cancel_Click
        {
            get
            {
                return ResourceManager.GetString(i.br(-741519687), resourceCulture);
            }
        }

        public static string GeneralError
        {
            get
            {
                return ResourceManager.GetString(i.br(-741519729), resourceCulture);
            }
        }

        public static string Global_AllFilesAndFolders
        {
            get
            {
                return ResourceManager.GetString(i.br(-741519622), resourceCulture);
            }
        }

        public static string Global_UndefinedFileType
        {
            get
            {
                return ResourceManager.GetString(i.br(-741519654), resourceCulture);
            }
        }

        public static string HideDetails
        {
            get
            {
                return ResourceManager.GetString(i.br(-741519555), resourceCulture);
            }
        }

        public static string InternetConnectionEstablished
        {
            get
            {
                return ResourceManager.GetString(i.br(-741519573), resourceCulture);
            }
        }

        public static string InvalidInputParameters
        {
            get
            {
                return ResourceManager.GetString(i.br(-741519497), resourceCulture);
            }
        }

        public static string LaunchForm_AdvancedButton_Active
        {
            get
            {
                return ResourceManager.GetString(i.br(-741519512), resourceCulture);
            }
        }

        public static string LaunchForm_AdvancedButton_Normal
        {
            get
            {
                return ResourceManager.GetString(i.br(-741519437), resourceCulture);
            }
        }

        public static string LaunchForm_Background
        {
            get
            {
                return ResourceManager.GetString(i.br(-741519462), resourceCulture);
            }
        }

        public static string LaunchForm_LocalBackup_Active
        {
            get
            {
                return ResourceManager.GetString(i.br(-741519362), resourceCulture);
            }
        }

        public static string LaunchForm_LocalBackup_Normal
        {
            get
            {
                return ResourceManager.GetString(i.br(-741519398), resourceCulture);
            }
        }
        
        public static string LaunchForm_LocalRecover_Active
        {
            get
            {
                return ResourceManager.GetString("LaunchForm_LocalRecover_Active", resourceCulture);
            }
        }
        
        public static string LaunchForm_LocalRecover_Normal
        {
            get
            {
                return ResourceManager.GetString("LaunchForm_LocalRecover_Normal", resourceCulture);
            }
        }
        
        public static string LaunchForm_Logo
        {
            get
            {
                return ResourceManager.GetString("LaunchForm_Logo", resourceCulture);
            }
        }
        
        public static string LaunchForm_MessageArea_Active
        {
            get
            {
                return ResourceManager.GetString("LaunchForm_MessageArea_Active", resourceCulture);
            }
        }
        
        public static string LaunchForm_MessageArea_Normal
        {
            get
            {
                return ResourceManager.GetString("LaunchForm_MessageArea_Normal", resourceCulture);
            }
        }
        
        public static string LaunchForm_OnlineBackup_Active
        {
            get
            {
                return ResourceManager.GetString("LaunchForm_OnlineBackup_Active", resourceCulture);
            }
        }
        
        public static string LaunchForm_OnlineBackup_Normal
        {
            get
            {
                return ResourceManager.GetString("LaunchForm_OnlineBackup_Normal", resourceCulture);
            }
        }
        
        public static string LaunchForm_OnlineRecover_Active
        {
            get
            {
                return ResourceManager.GetString("LaunchForm_OnlineRecover_Active", resourceCulture);
            }
        }
        
        public static string LaunchForm_OnlineRecover_Normal
        {
            get
            {
                return ResourceManager.GetString("LaunchForm_OnlineRecover_Normal", resourceCulture);
            }
        }
        
        public static string LiveProtect_Name
        {
            get
            {
                return ResourceManager.GetString("LiveProtect_Name", resourceCulture);
            }
        }
        
        public static string LiveProtectIcon
        {
            get
            {
                return ResourceManager.GetString("LiveProtectIcon", resourceCulture);
            }
        }
        
        public static string LocalBackup_BackgroundImage
        {
            get
            {
                return ResourceManager.GetString("LocalBackup_BackgroundImage", resourceCulture);
            }
        }
        
        public static string LocalBackupStepForm_Left_BackupExcludesPage
        {
            get
            {
                return ResourceManager.GetString("LocalBackupStepForm_Left_BackupExcludesPage", resourceCulture);
            }
        }
        
        public static string LocalBackupStepForm_Left_BackupLocationPage
        {
            get
            {
                return ResourceManager.GetString("LocalBackupStepForm_Left_BackupLocationPage", resourceCulture);
            }
        }
        
        public static string LocalBackupStepForm_Left_BackupModePage
        {
            get
            {
                return ResourceManager.GetString("LocalBackupStepForm_Left_BackupModePage", resourceCulture);
            }
        }
        
        public static string LocalBackupStepForm_Left_BackupProgressPage
        {
            get
            {
                return ResourceManager.GetString("LocalBackupStepForm_Left_BackupProgressPage", resourceCulture);
            }
        }
        
        public static string LocalBackupStepForm_Left_BackupSchedulePage
        {
            get
            {
                return ResourceManager.GetString("LocalBackupStepForm_Left_BackupSchedulePage", resourceCulture);
            }
        }
        
        public static string LocalBackupStepForm_Left_BackupSettingsPage
        {
            get
            {
                return ResourceManager.GetString("LocalBackupStepForm_Left_BackupSettingsPage", resourceCulture);
            }
        }
        
        public static string LocalBackupStepForm_Left_CreateIncremental
        {
            get
            {
                return ResourceManager.GetString("LocalBackupStepForm_Left_CreateIncremental", resourceCulture);
            }
        }
        
        public static string LocalBackupStepForm_Left_CustomLocation
        {
            get
            {
                return ResourceManager.GetString("LocalBackupStepForm_Left_CustomLocation", resourceCulture);
            }
        }
        
        public static string LocalBackupStepForm_Left_DefaultLocation
        {
            get
            {
                return ResourceManager.GetString("LocalBackupStepForm_Left_DefaultLocation", resourceCulture);
            }
        }
        
        public static string LocalBackupStepForm_Left_EditScedulePage
        {
            get
            {
                return ResourceManager.GetString("LocalBackupStepForm_Left_EditScedulePage", resourceCulture);
            }
        }
        
        public static string LocalBackupStepForm_Left_FullBackup
        {
            get
            {
                return ResourceManager.GetString("LocalBackupStepForm_Left_FullBackup", resourceCulture);
            }
        }
        
        public static string LocalBackupStepForm_Left_IncrementalBackup
        {
            get
            {
                return ResourceManager.GetString("LocalBackupStepForm_Left_IncrementalBackup", resourceCulture);
            }
        }
        
        public static string LocalBackupStepForm_Left_ManageLocalBackup
        {
            get
            {
                return ResourceManager.GetString("LocalBackupStepForm_Left_ManageLocalBackup", resourceCulture);
            }
        }
        
        public static string LocalBackupStepForm_Left_ManageScheduledBackup
        {
            get
            {
                return ResourceManager.GetString("LocalBackupStepForm_Left_ManageScheduledBackup", resourceCulture);
            }
        }
        
        public static string LocalBackupStepForm_Left_ManageSchedules
        {
            get
            {
                return ResourceManager.GetString("LocalBackupStepForm_Left_ManageSchedules", resourceCulture);
            }
        }
        
        public static string LocalBackupStepForm_Left_RestoreDestinationPage
        {
            get
            {
                return ResourceManager.GetString("LocalBackupStepForm_Left_RestoreDestinationPage", resourceCulture);
            }
        }
        
        public static string LocalBackupStepForm_Left_RestoreFilesetPage
        {
            get
            {
                return ResourceManager.GetString("LocalBackupStepForm_Left_RestoreFilesetPage", resourceCulture);
            }
        }
        
        public static string LocalBackupStepForm_Left_RestoreLocationPage
        {
            get
            {
                return ResourceManager.GetString("LocalBackupStepForm_Left_RestoreLocationPage", resourceCulture);
            }
        }
        
        public static string LocalBackupStepForm_Left_RestoreModePage
        {
            get
            {
                return ResourceManager.GetString("LocalBackupStepForm_Left_RestoreModePage", resourceCulture);
            }
        }
        
        public static string LocalBackupStepForm_Left_RestoreProgressPage
        {
            get
            {
                return ResourceManager.GetString("LocalBackupStepForm_Left_RestoreProgressPage", resourceCulture);
            }
        }
        
        public static string LocalBackupStepForm_Left_RestoreSettingsPage
        {
            get
            {
                return ResourceManager.GetString("LocalBackupStepForm_Left_RestoreSettingsPage", resourceCulture);
            }
        }
        
        public static string LocalBackupStepForm_Left_SelectExisting
        {
            get
            {
                return ResourceManager.GetString("LocalBackupStepForm_Left_SelectExisting", resourceCulture);
            }
        }
        
        public static string LocalBackupStepForm_Left_SetupIncrementalBackup
        {
            get
            {
                return ResourceManager.GetString("LocalBackupStepForm_Left_SetupIncrementalBackup", resourceCulture);
            }
        }
        
        public static string LocalBackupStepForm_Left_SummaryPage
        {
            get
            {
                return ResourceManager.GetString("LocalBackupStepForm_Left_SummaryPage", resourceCulture);
            }
        }
        
        public static string LocalBackupStepForm_Left_WhatDoYouWantToBackup
        {
            get
            {
                return ResourceManager.GetString("LocalBackupStepForm_Left_WhatDoYouWantToBackup", resourceCulture);
            }
        }

        public static string LocalBackupStepForm_Left_WhatDoYouWantToBackup_Note
        {
            get
            {
                return ResourceManager.GetString("LocalBackupStepForm_Left_WhatDoYouWantToBackup_Note", resourceCulture);
            }
        }

        public static string LocalBackupStepForm_Step
        {
            get
            {
                return ResourceManager.GetString("LocalBackupStepForm_Step", resourceCulture);
            }
        }
        
        public static string LocalBackupStepForm_Title_BackupExcludesPage
        {
            get
            {
                return ResourceManager.GetString("LocalBackupStepForm_Title_BackupExcludesPage", resourceCulture);
            }
        }
        
        public static string LocalBackupStepForm_Title_BackupLocationPage
        {
            get
            {
                return ResourceManager.GetString("LocalBackupStepForm_Title_BackupLocationPage", resourceCulture);
            }
        }
        
        public static string LocalBackupStepForm_Title_BackupModePage
        {
            get
            {
                return ResourceManager.GetString("LocalBackupStepForm_Title_BackupModePage", resourceCulture);
            }
        }
        
        public static string LocalBackupStepForm_Title_BackupProgressPage
        {
            get
            {
                return ResourceManager.GetString("LocalBackupStepForm_Title_BackupProgressPage", resourceCulture);
            }
        }
        
        public static string LocalBackupStepForm_Title_BackupSchedulePage
        {
            get
            {
                return ResourceManager.GetString("LocalBackupStepForm_Title_BackupSchedulePage", resourceCulture);
            }
        }
        
        public static string LocalBackupStepForm_Title_BackupSettingsPage
        {
            get
            {
                return ResourceManager.GetString("LocalBackupStepForm_Title_BackupSettingsPage", resourceCulture);
            }
        }
        
        public static string LocalBackupStepForm_Title_EditScedulePage
        {
            get
            {
                return ResourceManager.GetString("LocalBackupStepForm_Title_EditScedulePage", resourceCulture);
            }
        }
        
        public static string LocalBackupStepForm_Title_ManageLocalBackup
        {
            get
            {
                return ResourceManager.GetString("LocalBackupStepForm_Title_ManageLocalBackup", resourceCulture);
            }
        }
        
        public static string LocalBackupStepForm_Title_ManageScheduledBackup
        {
            get
            {
                return ResourceManager.GetString("LocalBackupStepForm_Title_ManageScheduledBackup", resourceCulture);
            }
        }
        
        public static string LocalBackupStepForm_Title_RestoreDestinationPage
        {
            get
            {
                return ResourceManager.GetString("LocalBackupStepForm_Title_RestoreDestinationPage", resourceCulture);
            }
        }
        
        public static string LocalBackupStepForm_Title_RestoreFilesetPage
        {
            get
            {
                return ResourceManager.GetString("LocalBackupStepForm_Title_RestoreFilesetPage", resourceCulture);
            }
        }
        
        public static string LocalBackupStepForm_Title_RestoreLocationPage
        {
            get
            {
                return ResourceManager.GetString("LocalBackupStepForm_Title_RestoreLocationPage", resourceCulture);
            }
        }
        
        public static string LocalBackupStepForm_Title_RestoreModePage
        {
            get
            {
                return ResourceManager.GetString("LocalBackupStepForm_Title_RestoreModePage", resourceCulture);
            }
        }
        
        public static string LocalBackupStepForm_Title_RestoreProgressPage
        {
            get
            {
                return ResourceManager.GetString("LocalBackupStepForm_Title_RestoreProgressPage", resourceCulture);
            }
        }
        
        public static string LocalBackupStepForm_Title_RestoreSettingsPage
        {
            get
            {
                return ResourceManager.GetString("LocalBackupStepForm_Title_RestoreSettingsPage", resourceCulture);
            }
        }
        
        public static string LocalBackupStepForm_Title_SetupIncrementalBackup
        {
            get
            {
                return ResourceManager.GetString("LocalBackupStepForm_Title_SetupIncrementalBackup", resourceCulture);
            }
        }
        
        public static string LocalBackupStepForm_Title_SummaryPage
        {
            get
            {
                return ResourceManager.GetString("LocalBackupStepForm_Title_SummaryPage", resourceCulture);
            }
        }
        
        public static string LocalBackupStepForm_Title_WhatDoYouWantToBackup
        {
            get
            {
                return ResourceManager.GetString("LocalBackupStepForm_Title_WhatDoYouWantToBackup", resourceCulture);
            }
        }
        
        public static string LocalWizardSummary_Article_A
        {
            get
            {
                return ResourceManager.GetString("LocalWizardSummary_Article_A", resourceCulture);
            }
        }
        
        public static string LocalWizardSummary_Article_An
        {
            get
            {
                return ResourceManager.GetString("LocalWizardSummary_Article_An", resourceCulture);
            }
        }
        
        public static string LocalWizardSummary_SecondRadioText
        {
            get
            {
                return ResourceManager.GetString("LocalWizardSummary_SecondRadioText", resourceCulture);
            }
        }
        
        public static string LocalWizardSummary_SummaryIncremantal
        {
            get
            {
                return ResourceManager.GetString("LocalWizardSummary_SummaryIncremantal", resourceCulture);
            }
        }
        
        public static string LocalWizardSummary_SummaryIncremantalFull
        {
            get
            {
                return ResourceManager.GetString("LocalWizardSummary_SummaryIncremantalFull", resourceCulture);
            }
        }
        
        public static string LocalWizardSummary_SummaryIncremantalFullWithSchedule
        {
            get
            {
                return ResourceManager.GetString("LocalWizardSummary_SummaryIncremantalFullWithSchedule", resourceCulture);
            }
        }
        
        public static string LocalWizardSummary_SummaryIncremantalWithSchedule
        {
            get
            {
                return ResourceManager.GetString("LocalWizardSummary_SummaryIncremantalWithSchedule", resourceCulture);
            }
        }
        
        public static string LocalWizardSummary_SummaryNotIncremantal
        {
            get
            {
                return ResourceManager.GetString("LocalWizardSummary_SummaryNotIncremantal", resourceCulture);
            }
        }
        
        public static string LocalWizardSummary_SummaryNotIncremantalWithSchedule
        {
            get
            {
                return ResourceManager.GetString("LocalWizardSummary_SummaryNotIncremantalWithSchedule", resourceCulture);
            }
        }
        
        public static string Login_CaptionText
        {
            get
            {
                return ResourceManager.GetString("Login_CaptionText", resourceCulture);
            }
        }
        
        public static string LoginDisabled
        {
            get
            {
                return ResourceManager.GetString("LoginDisabled", resourceCulture);
            }
        }
        
        public static string LoginExpired
        {
            get
            {
                return ResourceManager.GetString("LoginExpired", resourceCulture);
            }
        }
        
        public static string LoginFormDescriptionText
        {
            get
            {
                return ResourceManager.GetString("LoginFormDescriptionText", resourceCulture);
            }
        }
        
        public static string LoginFormTitleText
        {
            get
            {
                return ResourceManager.GetString("LoginFormTitleText", resourceCulture);
            }
        }
        
        public static string LoginServerError
        {
            get
            {
                return ResourceManager.GetString("LoginServerError", resourceCulture);
            }
        }
        
        public static string LoginWrongLoginOrPassword
        {
            get
            {
                return ResourceManager.GetString("LoginWrongLoginOrPassword", resourceCulture);
            }
        }
        
        public static string lv_DateModified
        {
            get
            {
                return ResourceManager.GetString("lv_DateModified", resourceCulture);
            }
        }
        
        public static string lv_DateUpload
        {
            get
            {
                return ResourceManager.GetString("lv_DateUpload", resourceCulture);
            }
        }
        
        public static string lv_Name
        {
            get
            {
                return ResourceManager.GetString("lv_Name", resourceCulture);
            }
        }
        
        public static string lv_Size
        {
            get
            {
                return ResourceManager.GetString("lv_Size", resourceCulture);
            }
        }
        
        public static string lv_Type
        {
            get
            {
                return ResourceManager.GetString("lv_Type", resourceCulture);
            }
        }
        
        public static string Main_Date
        {
            get
            {
                return ResourceManager.GetString("Main_Date", resourceCulture);
            }
        }
        
        public static string Main_NotExist
        {
            get
            {
                return ResourceManager.GetString("Main_NotExist", resourceCulture);
            }
        }
        
        public static string MB_AccountStatus_Disabled
        {
            get
            {
                return ResourceManager.GetString("MB_AccountStatus_Disabled", resourceCulture);
            }
        }
        
        public static string MB_AppIsRunning
        {
            get
            {
                return ResourceManager.GetString("MB_AppIsRunning", resourceCulture);
            }
        }
        
        public static string MB_AvailableSpaceExceededFF
        {
            get
            {
                return ResourceManager.GetString("MB_AvailableSpaceExceededFF", resourceCulture);
            }
        }
        
        public static string MB_AvailableSpaceExceededFile
        {
            get
            {
                return ResourceManager.GetString("MB_AvailableSpaceExceededFile", resourceCulture);
            }
        }
        
        public static string MB_AvailableSpaceExceededObject
        {
            get
            {
                return ResourceManager.GetString("MB_AvailableSpaceExceededObject", resourceCulture);
            }
        }
        
        public static string MB_CannotCreateAccount
        {
            get
            {
                return ResourceManager.GetString("MB_CannotCreateAccount", resourceCulture);
            }
        }
        
        public static string MB_ChangePassword_ErrorChangingPassword
        {
            get
            {
                return ResourceManager.GetString("MB_ChangePassword_ErrorChangingPassword", resourceCulture);
            }
        }
        
        public static string MB_ChangePassword_PasswordChangeSuccess
        {
            get
            {
                return ResourceManager.GetString("MB_ChangePassword_PasswordChangeSuccess", resourceCulture);
            }
        }
        
        public static string MB_Condition_CharEnumCondition_Blanks
        {
            get
            {
                return ResourceManager.GetString("MB_Condition_CharEnumCondition_Blanks", resourceCulture);
            }
        }
        
        public static string MB_Condition_CharEnumCondition_BlanksAndNotBlanks
        {
            get
            {
                return ResourceManager.GetString("MB_Condition_CharEnumCondition_BlanksAndNotBlanks", resourceCulture);
            }
        }
        
        public static string MB_Condition_CharEnumCondition_NotBlanks
        {
            get
            {
                return ResourceManager.GetString("MB_Condition_CharEnumCondition_NotBlanks", resourceCulture);
            }
        }
        
        public static string MB_Condition_CompareBadInt32Condition
        {
            get
            {
                return ResourceManager.GetString("MB_Condition_CompareBadInt32Condition", resourceCulture);
            }
        }
        
        public static string MB_Condition_CompareEqualCondition
        {
            get
            {
                return ResourceManager.GetString("MB_Condition_CompareEqualCondition", resourceCulture);
            }
        }
        
        public static string MB_Condition_CompareNotEqualCondition
        {
            get
            {
                return ResourceManager.GetString("MB_Condition_CompareNotEqualCondition", resourceCulture);
            }
        }
        
        public static string MB_Condition_CompareNotGreaterCondition
        {
            get
            {
                return ResourceManager.GetString("MB_Condition_CompareNotGreaterCondition", resourceCulture);
            }
        }
        
        public static string MB_Condition_ConfirmPasswordValidateCondition
        {
            get
            {
                return ResourceManager.GetString("MB_Condition_ConfirmPasswordValidateCondition", resourceCulture);
            }
        }
        
        public static string MB_Condition_LengthMaxCondition
        {
            get
            {
                return ResourceManager.GetString("MB_Condition_LengthMaxCondition", resourceCulture);
            }
        }
        
        public static string MB_Condition_LengthMinCondition
        {
            get
            {
                return ResourceManager.GetString("MB_Condition_LengthMinCondition", resourceCulture);
            }
        }
        
        public static string MB_Condition_RegexCondition
        {
            get
            {
                return ResourceManager.GetString("MB_Condition_RegexCondition", resourceCulture);
            }
        }
        
        public static string MB_Condition_ValidValueCondition
        {
            get
            {
                return ResourceManager.GetString("MB_Condition_ValidValueCondition", resourceCulture);
            }
        }
        
        public static string MB_ConfigurationFileErrorCaption
        {
            get
            {
                return ResourceManager.GetString("MB_ConfigurationFileErrorCaption", resourceCulture);
            }
        }
        
        public static string MB_ConfigurationFileErrorText
        {
            get
            {
                return ResourceManager.GetString("MB_ConfigurationFileErrorText", resourceCulture);
            }
        }
        
        public static string MB_ConfirmEditFileSet
        {
            get
            {
                return ResourceManager.GetString("MB_ConfirmEditFileSet", resourceCulture);
            }
        }
        
        public static string MB_ConnectionErrorOrBroken
        {
            get
            {
                return ResourceManager.GetString("MB_ConnectionErrorOrBroken", resourceCulture);
            }
        }
        
        public static string MB_CreateNewAccount_ServerError
        {
            get
            {
                return ResourceManager.GetString("MB_CreateNewAccount_ServerError", resourceCulture);
            }
        }
        
        public static string MB_DeleteAccountQuestion
        {
            get
            {
                return ResourceManager.GetString("MB_DeleteAccountQuestion", resourceCulture);
            }
        }
        
        public static string MB_DeleteProgress_DeletedAborted
        {
            get
            {
                return ResourceManager.GetString("MB_DeleteProgress_DeletedAborted", resourceCulture);
            }
        }
        
        public static string MB_DeleteProgress_DeletedError
        {
            get
            {
                return ResourceManager.GetString("MB_DeleteProgress_DeletedError", resourceCulture);
            }
        }
        
        public static string MB_DeleteProgress_Question_Abort
        {
            get
            {
                return ResourceManager.GetString("MB_DeleteProgress_Question_Abort", resourceCulture);
            }
        }
        
        public static string MB_DeleteProgress_Question_Delete
        {
            get
            {
                return ResourceManager.GetString("MB_DeleteProgress_Question_Delete", resourceCulture);
            }
        }
        
        public static string MB_DeleteProgress_Question_DeleteSearchedFolder
        {
            get
            {
                return ResourceManager.GetString("MB_DeleteProgress_Question_DeleteSearchedFolder", resourceCulture);
            }
        }
        
        public static string MB_EditTask_Replace
        {
            get
            {
                return ResourceManager.GetString("MB_EditTask_Replace", resourceCulture);
            }
        }
        
        public static string MB_EditTask_TaskExists
        {
            get
            {
                return ResourceManager.GetString("MB_EditTask_TaskExists", resourceCulture);
            }
        }
        
        public static string MB_Error
        {
            get
            {
                return ResourceManager.GetString("MB_Error", resourceCulture);
            }
        }
        
        public static string MB_Error_Saving_Password
        {
            get
            {
                return ResourceManager.GetString("MB_Error_Saving_Password", resourceCulture);
            }
        }
        
        public static string MB_ErrorChangingPassword
        {
            get
            {
                return ResourceManager.GetString("MB_ErrorChangingPassword", resourceCulture);
            }
        }
        
        public static string MB_ErrorProtected
        {
            get
            {
                return ResourceManager.GetString("MB_ErrorProtected", resourceCulture);
            }
        }
        
        public static string MB_ErrorRefreshFromServer
        {
            get
            {
                return ResourceManager.GetString("MB_ErrorRefreshFromServer", resourceCulture);
            }
        }
        
        public static string MB_ErrorRefreshingData
        {
            get
            {
                return ResourceManager.GetString("MB_ErrorRefreshingData", resourceCulture);
            }
        }
        
        public static string MB_ErrorTryinToProtect
        {
            get
            {
                return ResourceManager.GetString("MB_ErrorTryinToProtect", resourceCulture);
            }
        }
        
        public static string MB_ErrorUpdatingAccountInformation
        {
            get
            {
                return ResourceManager.GetString("MB_ErrorUpdatingAccountInformation", resourceCulture);
            }
        }
        
        public static string MB_GetMoreStorageSpaceNow
        {
            get
            {
                return ResourceManager.GetString("MB_GetMoreStorageSpaceNow", resourceCulture);
            }
        }
        
        public static string MB_LocalBackupContainer_FileBusy
        {
            get
            {
                return ResourceManager.GetString("MB_LocalBackupContainer_FileBusy", resourceCulture);
            }
        }
        
        public static string MB_LocalBackupContainer_LocalBackup
        {
            get
            {
                return ResourceManager.GetString("MB_LocalBackupContainer_LocalBackup", resourceCulture);
            }
        }
        
        public static string MB_LocalBackupContainer_RunBackup
        {
            get
            {
                return ResourceManager.GetString("MB_LocalBackupContainer_RunBackup", resourceCulture);
            }
        }
        
        public static string MB_Login_PasswordIncorrect
        {
            get
            {
                return ResourceManager.GetString("MB_Login_PasswordIncorrect", resourceCulture);
            }
        }
        
        public static string MB_Login_SERVER_ERROR
        {
            get
            {
                return ResourceManager.GetString("MB_Login_SERVER_ERROR", resourceCulture);
            }
        }
        
        public static string MB_Login_Unknown_Error
        {
            get
            {
                return ResourceManager.GetString("MB_Login_Unknown_Error", resourceCulture);
            }
        }
        
        public static string MB_MessageWithUpgrateLink_Running
        {
            get
            {
                return ResourceManager.GetString("MB_MessageWithUpgrateLink_Running", resourceCulture);
            }
        }
        
        public static string MB_OnlineRecovery_FileNotSelect
        {
            get
            {
                return ResourceManager.GetString("MB_OnlineRecovery_FileNotSelect", resourceCulture);
            }
        }
        
        public static string MB_OnlineRecovery_PleaseSelectFile
        {
            get
            {
                return ResourceManager.GetString("MB_OnlineRecovery_PleaseSelectFile", resourceCulture);
            }
        }
        
        public static string MB_OnlineRecovery_PleaseSelectLocation
        {
            get
            {
                return ResourceManager.GetString("MB_OnlineRecovery_PleaseSelectLocation", resourceCulture);
            }
        }
        
        public static string MB_OnlineRecovery_SearchResult
        {
            get
            {
                return ResourceManager.GetString("MB_OnlineRecovery_SearchResult", resourceCulture);
            }
        }
        
        public static string MB_OnlineRecovery_SearchResultNoResults
        {
            get
            {
                return ResourceManager.GetString("MB_OnlineRecovery_SearchResultNoResults", resourceCulture);
            }
        }
        
        public static string MB_OnlineWizard_Calculating_size
        {
            get
            {
                return ResourceManager.GetString("MB_OnlineWizard_Calculating_size", resourceCulture);
            }
        }
        
        public static string MB_OnlineWizard_No_files_selected
        {
            get
            {
                return ResourceManager.GetString("MB_OnlineWizard_No_files_selected", resourceCulture);
            }
        }
        
        public static string MB_PasswordCannotBeChanged
        {
            get
            {
                return ResourceManager.GetString("MB_PasswordCannotBeChanged", resourceCulture);
            }
        }
        
        public static string MB_ProtectManager_FilesLiveProtected
        {
            get
            {
                return ResourceManager.GetString("MB_ProtectManager_FilesLiveProtected", resourceCulture);
            }
        }
        
        public static string MB_RecoverProgress_Question_Abort
        {
            get
            {
                return ResourceManager.GetString("MB_RecoverProgress_Question_Abort", resourceCulture);
            }
        }
        
        public static string MB_RecoverTo_NoFolderSelected
        {
            get
            {
                return ResourceManager.GetString("MB_RecoverTo_NoFolderSelected", resourceCulture);
            }
        }
        
        public static string MB_RecoveryInfoTimeoutExpired
        {
            get
            {
                return ResourceManager.GetString("MB_RecoveryInfoTimeoutExpired", resourceCulture);
            }
        }
        
        public static string MB_RestartApplication
        {
            get
            {
                return ResourceManager.GetString("MB_RestartApplication", resourceCulture);
            }
        }
        
        public static string MB_RightClickProtect_NoAuthenticated_Content
        {
            get
            {
                return ResourceManager.GetString("MB_RightClickProtect_NoAuthenticated_Content", resourceCulture);
            }
        }
        
        public static string MB_RightClickProtect_NoAuthenticated_Title
        {
            get
            {
                return ResourceManager.GetString("MB_RightClickProtect_NoAuthenticated_Title", resourceCulture);
            }
        }
        
        public static string MB_SceduleSet_RunTask
        {
            get
            {
                return ResourceManager.GetString("MB_SceduleSet_RunTask", resourceCulture);
            }
        }
        
        public static string MB_SchedulerNotSupported
        {
            get
            {
                return ResourceManager.GetString("MB_SchedulerNotSupported", resourceCulture);
            }
        }
        
        public static string MB_ScheduleSet_DeleteAllTasks
        {
            get
            {
                return ResourceManager.GetString("MB_ScheduleSet_DeleteAllTasks", resourceCulture);
            }
        }
        
        public static string MB_ScheduleSet_WantDeleteBackup
        {
            get
            {
                return ResourceManager.GetString("MB_ScheduleSet_WantDeleteBackup", resourceCulture);
            }
        }
        
        public static string MB_SearchFiles_WrongPath
        {
            get
            {
                return ResourceManager.GetString("MB_SearchFiles_WrongPath", resourceCulture);
            }
        }
        
        public static string MB_SosuaNotFound
        {
            get
            {
                return ResourceManager.GetString("MB_SosuaNotFound", resourceCulture);
            }
        }
        
        public static string MB_StopProtectObjectsQuestion
        {
            get
            {
                return ResourceManager.GetString("MB_StopProtectObjectsQuestion", resourceCulture);
            }
        }
        
        public static string MB_SuccessfullyProtected
        {
            get
            {
                return ResourceManager.GetString("MB_SuccessfullyProtected", resourceCulture);
            }
        }
        
        public static string MB_TooLongPath
        {
            get
            {
                return ResourceManager.GetString("MB_TooLongPath", resourceCulture);
            }
        }
        
        public static string MB_UnableCreateSchedule
        {
            get
            {
                return ResourceManager.GetString("MB_UnableCreateSchedule", resourceCulture);
            }
        }
        
        public static string MB_UnknownAccount
        {
            get
            {
                return ResourceManager.GetString("MB_UnknownAccount", resourceCulture);
            }
        }
        
        public static string MB_Warning
        {
            get
            {
                return ResourceManager.GetString("MB_Warning", resourceCulture);
            }
        }
        
        public static string MB_WrongStartingDate
        {
            get
            {
                return ResourceManager.GetString("MB_WrongStartingDate", resourceCulture);
            }
        }
        
        public static string MBMessageWithUpgrateLinkExceededWithoutDetails
        {
            get
            {
                return ResourceManager.GetString("MBMessageWithUpgrateLinkExceededWithoutDetails", resourceCulture);
            }
        }

        public static string MissingEnumCaseException
        {
            get
            {
                return ResourceManager.GetString("MissingEnumCaseException", resourceCulture);
            }
        }

        public static string MissingEnumCaseExceptionText
        {
            get
            {
                return ResourceManager.GetString("MissingEnumCaseExceptionText", resourceCulture);
            }
        }
        
        public static string NoBackupsWerePerformed
        {
            get
            {
                return ResourceManager.GetString("NoBackupsWerePerformed", resourceCulture);
            }
        }
        
        public static string NoInternet
        {
            get
            {
                return ResourceManager.GetString("NoInternet", resourceCulture);
            }
        }
        
        public static string NoInternetConnection
        {
            get
            {
                return ResourceManager.GetString("NoInternetConnection", resourceCulture);
            }
        }
        
        public static string OnlineBackup_Sheduler_AllowToRun
        {
            get
            {
                return ResourceManager.GetString("OnlineBackup_Sheduler_AllowToRun", resourceCulture);
            }
        }
        
        public static string OnlineBackup_Sheduler_RunMyBackup
        {
            get
            {
                return ResourceManager.GetString("OnlineBackup_Sheduler_RunMyBackup", resourceCulture);
            }
        }
        
        public static string OnlineBackupContainer_BackupWizardContainer_Activated_So_Simple_File_Select
        {
            get
            {
                return ResourceManager.GetString("OnlineBackupContainer_BackupWizardContainer_Activated_So_Simple_File_Select", resourceCulture);
            }
        }
        
        public static string OnlineBackupContainer_BackupWizardContainer_Activated_So_Simple_File_Select_message
        {
            get
            {
                return ResourceManager.GetString("OnlineBackupContainer_BackupWizardContainer_Activated_So_Simple_File_Select_message", resourceCulture);
            }
        }
        
        public static string OnlineBackupStep1_Desc
        {
            get
            {
                return ResourceManager.GetString("OnlineBackupStep1_Desc", resourceCulture);
            }
        }
        
        public static string OnlineBackupStep1_Title
        {
            get
            {
                return ResourceManager.GetString("OnlineBackupStep1_Title", resourceCulture);
            }
        }
        
        public static string OnlineBackupStep2_Desc
        {
            get
            {
                return ResourceManager.GetString("OnlineBackupStep2_Desc", resourceCulture);
            }
        }
        
        public static string OnlineBackupStep2_Title
        {
            get
            {
                return ResourceManager.GetString("OnlineBackupStep2_Title", resourceCulture);
            }
        }
        
        public static string OnlineBackupStep3_Desc
        {
            get
            {
                return ResourceManager.GetString("OnlineBackupStep3_Desc", resourceCulture);
            }
        }
        
        public static string OnlineBackupStep3_Title
        {
            get
            {
                return ResourceManager.GetString("OnlineBackupStep3_Title", resourceCulture);
            }
        }
        
        public static string OnlineBackupStep4_Desc
        {
            get
            {
                return ResourceManager.GetString("OnlineBackupStep4_Desc", resourceCulture);
            }
        }
        
        public static string OnlineBackupStep4_SecondRadioText
        {
            get
            {
                return ResourceManager.GetString("OnlineBackupStep4_SecondRadioText", resourceCulture);
            }
        }
        
        public static string OnlineBackupStep4_Title
        {
            get
            {
                return ResourceManager.GetString("OnlineBackupStep4_Title", resourceCulture);
            }
        }
        
        public static string OnlineRecovery_LocationNotSelect
        {
            get
            {
                return ResourceManager.GetString("OnlineRecovery_LocationNotSelect", resourceCulture);
            }
        }
        
        public static string OnlineRecovery_SerachFilterCantBeNull
        {
            get
            {
                return ResourceManager.GetString("OnlineRecovery_SerachFilterCantBeNull", resourceCulture);
            }
        }
        
        public static string OnlineRecovery_WaitData
        {
            get
            {
                return ResourceManager.GetString("OnlineRecovery_WaitData", resourceCulture);
            }
        }
        
        public static string OnlineRecoveryStep1_DescBot
        {
            get
            {
                return ResourceManager.GetString("OnlineRecoveryStep1_DescBot", resourceCulture);
            }
        }
        
        public static string OnlineRecoveryStep1_DescTop
        {
            get
            {
                return ResourceManager.GetString("OnlineRecoveryStep1_DescTop", resourceCulture);
            }
        }
        
        public static string OnlineRecoveryStep1_Details
        {
            get
            {
                return ResourceManager.GetString("OnlineRecoveryStep1_Details", resourceCulture);
            }
        }
        
        public static string OnlineRecoveryStep1_Title
        {
            get
            {
                return ResourceManager.GetString("OnlineRecoveryStep1_Title", resourceCulture);
            }
        }
        
        public static string OnlineRecoveryStep2_Details
        {
            get
            {
                return ResourceManager.GetString("OnlineRecoveryStep2_Details", resourceCulture);
            }
        }
        
        public static string OnlineRecoveryStep2_Title
        {
            get
            {
                return ResourceManager.GetString("OnlineRecoveryStep2_Title", resourceCulture);
            }
        }
        
        public static string OnlineRecoveryStep3_Detaits
        {
            get
            {
                return ResourceManager.GetString("OnlineRecoveryStep3_Detaits", resourceCulture);
            }
        }
        
        public static string OnlineRecoveryStep3_Summary
        {
            get
            {
                return ResourceManager.GetString("OnlineRecoveryStep3_Summary", resourceCulture);
            }
        }
        
        public static string OnlineRecoveryStep3_Title
        {
            get
            {
                return ResourceManager.GetString("OnlineRecoveryStep3_Title", resourceCulture);
            }
        }
        
        public static string PleaseWait
        {
            get
            {
                return ResourceManager.GetString("PleaseWait", resourceCulture);
            }
        }
        
        public static string Preparing
        {
            get
            {
                return ResourceManager.GetString("Preparing", resourceCulture);
            }
        }
        
        public static string Protected
        {
            get
            {
                return ResourceManager.GetString("Protected", resourceCulture);
            }
        }
        
        public static string RecoverProgress_DownloadAndDecryptedProgressWithoutTotal
        {
            get
            {
                return ResourceManager.GetString("RecoverProgress_DownloadAndDecryptedProgressWithoutTotal", resourceCulture);
            }
        }
        
        public static string RecoverProgress_DownloadAndDecryptOperation
        {
            get
            {
                return ResourceManager.GetString("RecoverProgress_DownloadAndDecryptOperation", resourceCulture);
            }
        }
        
        public static string RecoverProgress_DownloadProgress
        {
            get
            {
                return ResourceManager.GetString("RecoverProgress_DownloadProgress", resourceCulture);
            }
        }
        
        public static string RecoverProgress_ErrorFiles
        {
            get
            {
                return ResourceManager.GetString("RecoverProgress_ErrorFiles", resourceCulture);
            }
        }
        
        public static string RecoverProgress_MergingOperation
        {
            get
            {
                return ResourceManager.GetString("RecoverProgress_MergingOperation", resourceCulture);
            }
        }
        
        public static string RecoverProgress_MergingProgress
        {
            get
            {
                return ResourceManager.GetString("RecoverProgress_MergingProgress", resourceCulture);
            }
        }
        
        public static string RecoverProgress_No
        {
            get
            {
                return ResourceManager.GetString("RecoverProgress_No", resourceCulture);
            }
        }
        
        public static string RecoverProgress_RecoveredFiles
        {
            get
            {
                return ResourceManager.GetString("RecoverProgress_RecoveredFiles", resourceCulture);
            }
        }
        
        public static string RecoverProgress_ReplaceOperation
        {
            get
            {
                return ResourceManager.GetString("RecoverProgress_ReplaceOperation", resourceCulture);
            }
        }
        
        public static string RecoverProgress_ReplaceProgress
        {
            get
            {
                return ResourceManager.GetString("RecoverProgress_ReplaceProgress", resourceCulture);
            }
        }
        
        public static string RecoverProgress_ReportAborted
        {
            get
            {
                return ResourceManager.GetString("RecoverProgress_ReportAborted", resourceCulture);
            }
        }
        
        public static string RecoverProgress_TotalFiles
        {
            get
            {
                return ResourceManager.GetString("RecoverProgress_TotalFiles", resourceCulture);
            }
        }
        
        public static string RecoverProgress_UncompressOperation
        {
            get
            {
                return ResourceManager.GetString("RecoverProgress_UncompressOperation", resourceCulture);
            }
        }
        
        public static string RecoverProgress_UncompressProgress
        {
            get
            {
                return ResourceManager.GetString("RecoverProgress_UncompressProgress", resourceCulture);
            }
        }
        
        public static string RecoverProgress_UncompressProgressWithoutTotal
        {
            get
            {
                return ResourceManager.GetString("RecoverProgress_UncompressProgressWithoutTotal", resourceCulture);
            }
        }
        
        public static string RecoverProgress_WorkWSOperation
        {
            get
            {
                return ResourceManager.GetString("RecoverProgress_WorkWSOperation", resourceCulture);
            }
        }
        
        public static string RecoverProgress_WorkWSProgress
        {
            get
            {
                return ResourceManager.GetString("RecoverProgress_WorkWSProgress", resourceCulture);
            }
        }
        
        public static string RecoverProgress_Yes
        {
            get
            {
                return ResourceManager.GetString("RecoverProgress_Yes", resourceCulture);
            }
        }
        
        public static string RecoverService_WrongPath
        {
            get
            {
                return ResourceManager.GetString("RecoverService_WrongPath", resourceCulture);
            }
        }
        
        public static string RecoveryInfoInconsistantData
        {
            get
            {
                return ResourceManager.GetString("RecoveryInfoInconsistantData", resourceCulture);
            }
        }
        
        public static string Refresh
        {
            get
            {
                return ResourceManager.GetString("Refresh", resourceCulture);
            }
        }
        
        public static string RefreshRecoveryDataNeverSuccessfulFinished
        {
            get
            {
                return ResourceManager.GetString("RefreshRecoveryDataNeverSuccessfulFinished", resourceCulture);
            }
        }
        
        public static string Retrieving_recovery_info
        {
            get
            {
                return ResourceManager.GetString("Retrieving_recovery_info", resourceCulture);
            }
        }
        
        public static string RightClickProtectMenuName
        {
            get
            {
                return ResourceManager.GetString("RightClickProtectMenuName", resourceCulture);
            }
        }
        
        public static string SampleEmailText
        {
            get
            {
                return ResourceManager.GetString("SampleEmailText", resourceCulture);
            }
        }
        
        public static string ScheduleNotExist
        {
            get
            {
                return ResourceManager.GetString("ScheduleNotExist", resourceCulture);
            }
        }
        
        public static string ScheduleNotSupported
        {
            get
            {
                return ResourceManager.GetString("ScheduleNotSupported", resourceCulture);
            }
        }
        
        public static string Search
        {
            get
            {
                return ResourceManager.GetString("Search", resourceCulture);
            }
        }
        
        public static string SearchFiles_Date
        {
            get
            {
                return ResourceManager.GetString("SearchFiles_Date", resourceCulture);
            }
        }
        
        public static string SearchFiles_DateAny
        {
            get
            {
                return ResourceManager.GetString("SearchFiles_DateAny", resourceCulture);
            }
        }
        
        public static string SearchFiles_DateToday
        {
            get
            {
                return ResourceManager.GetString("SearchFiles_DateToday", resourceCulture);
            }
        }
        
        public static string SearchFiles_Description
        {
            get
            {
                return ResourceManager.GetString("SearchFiles_Description", resourceCulture);
            }
        }
        
        public static string SearchFiles_NameFile
        {
            get
            {
                return ResourceManager.GetString("SearchFiles_NameFile", resourceCulture);
            }
        }
        
        public static string SearchFiles_NameFileAny
        {
            get
            {
                return ResourceManager.GetString("SearchFiles_NameFileAny", resourceCulture);
            }
        }
        
        public static string SearchFiles_SizeAny
        {
            get
            {
                return ResourceManager.GetString("SearchFiles_SizeAny", resourceCulture);
            }
        }
        
        public static string SearchFiles_SizeEqual
        {
            get
            {
                return ResourceManager.GetString("SearchFiles_SizeEqual", resourceCulture);
            }
        }
        
        public static string SearchFiles_SizeLess
        {
            get
            {
                return ResourceManager.GetString("SearchFiles_SizeLess", resourceCulture);
            }
        }
        
        public static string SearchFiles_SizeMore
        {
            get
            {
                return ResourceManager.GetString("SearchFiles_SizeMore", resourceCulture);
            }
        }
        
        public static string SearchFiles_TypeOfCompareNotSupported
        {
            get
            {
                return ResourceManager.GetString("SearchFiles_TypeOfCompareNotSupported", resourceCulture);
            }
        }
        
        public static string ShowDetails
        {
            get
            {
                return ResourceManager.GetString("ShowDetails", resourceCulture);
            }
        }
        
        public static string size_bytes
        {
            get
            {
                return ResourceManager.GetString("size_bytes", resourceCulture);
            }
        }
        
        public static string size_Gb
        {
            get
            {
                return ResourceManager.GetString("size_Gb", resourceCulture);
            }
        }
        
        public static string size_Kb
        {
            get
            {
                return ResourceManager.GetString("size_Kb", resourceCulture);
            }
        }
        
        public static string size_Mb
        {
            get
            {
                return ResourceManager.GetString("size_Mb", resourceCulture);
            }
        }
        
        public static string size_Tb
        {
            get
            {
                return ResourceManager.GetString("size_Tb", resourceCulture);
            }
        }
        
        public static string SmartScanner_Background
        {
            get
            {
                return ResourceManager.GetString("SmartScanner_Background", resourceCulture);
            }
        }
        
        public static string SmartScanner_Cloud
        {
            get
            {
                return ResourceManager.GetString("SmartScanner_Cloud", resourceCulture);
            }
        }
        
        public static string SmartScanner_Description
        {
            get
            {
                return ResourceManager.GetString("SmartScanner_Description", resourceCulture);
            }
        }
        
        public static string SmartScanner_IconCustom
        {
            get
            {
                return ResourceManager.GetString("SmartScanner_IconCustom", resourceCulture);
            }
        }
        
        public static string SmartScanner_IconCustom2
        {
            get
            {
                return ResourceManager.GetString("SmartScanner_IconCustom2", resourceCulture);
            }
        }
        
        public static string SmartScanner_IconDocuments
        {
            get
            {
                return ResourceManager.GetString("SmartScanner_IconDocuments", resourceCulture);
            }
        }
        
        public static string SmartScanner_IconImages
        {
            get
            {
                return ResourceManager.GetString("SmartScanner_IconImages", resourceCulture);
            }
        }
        
        public static string SmartScanner_IconInfo
        {
            get
            {
                return ResourceManager.GetString("SmartScanner_IconInfo", resourceCulture);
            }
        }
        
        public static string SmartScanner_IconMusic
        {
            get
            {
                return ResourceManager.GetString("SmartScanner_IconMusic", resourceCulture);
            }
        }
        
        public static string SmartScanner_IconVideo
        {
            get
            {
                return ResourceManager.GetString("SmartScanner_IconVideo", resourceCulture);
            }
        }
        
        public static string SmartScanner_PreviewIcon
        {
            get
            {
                return ResourceManager.GetString("SmartScanner_PreviewIcon", resourceCulture);
            }
        }
        
        public static string SmartScanner_Results_Background
        {
            get
            {
                return ResourceManager.GetString("SmartScanner_Results_Background", resourceCulture);
            }
        }
        
        public static string SmartScanner_TotalBackground
        {
            get
            {
                return ResourceManager.GetString("SmartScanner_TotalBackground", resourceCulture);
            }
        }
        
        public static string VALSAFENCl_ChangePass
        {
            get
            {
                return ResourceManager.GetString("VALSAFENCl_ChangePass", resourceCulture);
            }
        }
        
        public static string VALSAFENCl_ChangePass_WrongPass
        {
            get
            {
                return ResourceManager.GetString("VALSAFENCl_ChangePass_WrongPass", resourceCulture);
            }
        }
        
        public static string VALSAFENCl_CheckAccount
        {
            get
            {
                return ResourceManager.GetString("VALSAFENCl_CheckAccount", resourceCulture);
            }
        }
        
        public static string VALSAFENCl_CreateTrialAccount_AccountExists
        {
            get
            {
                return ResourceManager.GetString("VALSAFENCl_CreateTrialAccount_AccountExists", resourceCulture);
            }
        }
        
        public static string VALSAFENCl_CreateTrialAccount_FailCreating
        {
            get
            {
                return ResourceManager.GetString("VALSAFENCl_CreateTrialAccount_FailCreating", resourceCulture);
            }
        }
        
        public static string VALSAFENCl_CreateTrialAccount_GeneralError
        {
            get
            {
                return ResourceManager.GetString("VALSAFENCl_CreateTrialAccount_GeneralError", resourceCulture);
            }
        }
        
        public static string VALSAFENCl_CreateTrialAccount_SendMailFailed
        {
            get
            {
                return ResourceManager.GetString("VALSAFENCl_CreateTrialAccount_SendMailFailed", resourceCulture);
            }
        }
        
        public static string VALSAFENCl_CreateTrialAccount_ServetNotFound
        {
            get
            {
                return ResourceManager.GetString("VALSAFENCl_CreateTrialAccount_ServetNotFound", resourceCulture);
            }
        }
        
        public static string VALSAFENCl_CreateTrialAccount_UnableCreate
        {
            get
            {
                return ResourceManager.GetString("VALSAFENCl_CreateTrialAccount_UnableCreate", resourceCulture);
            }
        }
        
        public static string VALSAFENCl_CreateTrialAccount_UndefinedError
        {
            get
            {
                return ResourceManager.GetString("VALSAFENCl_CreateTrialAccount_UndefinedError", resourceCulture);
            }
        }
        
        public static string VALSAFENCl_GetAccountDetails
        {
            get
            {
                return ResourceManager.GetString("VALSAFENCl_GetAccountDetails", resourceCulture);
            }
        }
        
        public static string VALSAFENCl_GetDeleteData
        {
            get
            {
                return ResourceManager.GetString("VALSAFENCl_GetDeleteData", resourceCulture);
            }
        }
        
        public static string VALSAFENCl_GetIP
        {
            get
            {
                return ResourceManager.GetString("VALSAFENCl_GetIP", resourceCulture);
            }
        }
        
        public static string VALSAFENCl_GetRecoverData_LoadingData
        {
            get
            {
                return ResourceManager.GetString("VALSAFENCl_GetRecoverData_LoadingData", resourceCulture);
            }
        }
        
        public static string VALSAFENCl_NewProxyCreate
        {
            get
            {
                return ResourceManager.GetString("VALSAFENCl_NewProxyCreate", resourceCulture);
            }
        }
        
        public static string VALSAFENCl_ProcessData
        {
            get
            {
                return ResourceManager.GetString("VALSAFENCl_ProcessData", resourceCulture);
            }
        }
        
        public static string VALSAFENCl_ProcessDataClassic
        {
            get
            {
                return ResourceManager.GetString("VALSAFENCl_ProcessDataClassic", resourceCulture);
            }
        }
        
        public static string VALSAFENCl_SendTestEmail
        {
            get
            {
                return ResourceManager.GetString("VALSAFENCl_SendTestEmail", resourceCulture);
            }
        }
        
        public static string VALSAFENCl_SendTestEmailBody
        {
            get
            {
                return ResourceManager.GetString("VALSAFENCl_SendTestEmailBody", resourceCulture);
            }
        }
        
        public static string VALSAFENCl_UpdateAccount
        {
            get
            {
                return ResourceManager.GetString("VALSAFENCl_UpdateAccount", resourceCulture);
            }
        }
        
        public static string VALSAFENCl_UserAuthentication
        {
            get
            {
                return ResourceManager.GetString("VALSAFENCl_UserAuthentication", resourceCulture);
            }
        }
        
        public static string VALSAFENCl_WaitResponseFromServer
        {
            get
            {
                return ResourceManager.GetString("VALSAFENCl_WaitResponseFromServer", resourceCulture);
            }
        }
        
        public static string VALSAFENUploadagentNotFound
        {
            get
            {
                return ResourceManager.GetString("VALSAFENUploadagentNotFound", resourceCulture);
            }
        }
        
        public static string SplashBackground
        {
            get
            {
                return ResourceManager.GetString("SplashBackground", resourceCulture);
            }
        }
        
        public static string SS_CTA_ServerError
        {
            get
            {
                return ResourceManager.GetString("SS_CTA_ServerError", resourceCulture);
            }
        }
        
        public static string SS_Login_DeleteAccount
        {
            get
            {
                return ResourceManager.GetString("SS_Login_DeleteAccount", resourceCulture);
            }
        }
        
        public static string SS_Login_PasswordIncorrect
        {
            get
            {
                return ResourceManager.GetString("SS_Login_PasswordIncorrect", resourceCulture);
            }
        }
        
        public static string SS_Login_SERVER_ERROR
        {
            get
            {
                return ResourceManager.GetString("SS_Login_SERVER_ERROR", resourceCulture);
            }
        }
        
        public static string SS_Main_Auth_ExpirationDate
        {
            get
            {
                return ResourceManager.GetString("SS_Main_Auth_ExpirationDate", resourceCulture);
            }
        }
        
        public static string SS_Main_CommonFile_MSOffice
        {
            get
            {
                return ResourceManager.GetString("SS_Main_CommonFile_MSOffice", resourceCulture);
            }
        }
        
        public static string SS_Main_FilesHaveBeenFound
        {
            get
            {
                return ResourceManager.GetString("SS_Main_FilesHaveBeenFound", resourceCulture);
            }
        }
        
        public static string SS_Main_HideShowPanel
        {
            get
            {
                return ResourceManager.GetString("SS_Main_HideShowPanel", resourceCulture);
            }
        }
        
        public static string SS_Main_LVI_ErrorRefresh
        {
            get
            {
                return ResourceManager.GetString("SS_Main_LVI_ErrorRefresh", resourceCulture);
            }
        }
        
        public static string SS_Main_NextBackupRun
        {
            get
            {
                return ResourceManager.GetString("SS_Main_NextBackupRun", resourceCulture);
            }
        }
        
        public static string SS_Main_NoBackupedFiles
        {
            get
            {
                return ResourceManager.GetString("SS_Main_NoBackupedFiles", resourceCulture);
            }
        }
        
        public static string SS_Main_Page1
        {
            get
            {
                return ResourceManager.GetString("SS_Main_Page1", resourceCulture);
            }
        }
        
        public static string SS_Main_Page2
        {
            get
            {
                return ResourceManager.GetString("SS_Main_Page2", resourceCulture);
            }
        }
        
        public static string SS_Main_Page3
        {
            get
            {
                return ResourceManager.GetString("SS_Main_Page3", resourceCulture);
            }
        }
        
        public static string SS_Main_Page4
        {
            get
            {
                return ResourceManager.GetString("SS_Main_Page4", resourceCulture);
            }
        }
        
        public static string SS_Main_ProtectFile_Processed
        {
            get
            {
                return ResourceManager.GetString("SS_Main_ProtectFile_Processed", resourceCulture);
            }
        }
        
        public static string SS_Main_UserAutentication
        {
            get
            {
                return ResourceManager.GetString("SS_Main_UserAutentication", resourceCulture);
            }
        }
        
        public static string SS_RecoverTo_SelectFolder
        {
            get
            {
                return ResourceManager.GetString("SS_RecoverTo_SelectFolder", resourceCulture);
            }
        }
        
        public static string SSOnlineWizard_BackupManage
        {
            get
            {
                return ResourceManager.GetString("SSOnlineWizard_BackupManage", resourceCulture);
            }
        }
        
        public static string SSOnlineWizard_BackupSetup
        {
            get
            {
                return ResourceManager.GetString("SSOnlineWizard_BackupSetup", resourceCulture);
            }
        }
        
        public static string SSOnlineWizard_of_data_selected
        {
            get
            {
                return ResourceManager.GetString("SSOnlineWizard_of_data_selected", resourceCulture);
            }
        }
        
        public static string SSOnlineWizard_Summary_of_your_data
        {
            get
            {
                return ResourceManager.GetString("SSOnlineWizard_Summary_of_your_data", resourceCulture);
            }
        }
        
        public static string SSOnlineWizard_WhatYouLikeToDo
        {
            get
            {
                return ResourceManager.GetString("SSOnlineWizard_WhatYouLikeToDo", resourceCulture);
            }
        }
        
        public static string Step3_EmailReport
        {
            get
            {
                return ResourceManager.GetString("Step3_EmailReport", resourceCulture);
            }
        }
        
        public static string Stop
        {
            get
            {
                return ResourceManager.GetString("Stop", resourceCulture);
            }
        }
        
        public static string Success
        {
            get
            {
                return ResourceManager.GetString("Success", resourceCulture);
            }
        }
        
        public static string TaskSchedulerDataProvider_DayOfTheMonthIsNull
        {
            get
            {
                return ResourceManager.GetString("TaskSchedulerDataProvider_DayOfTheMonthIsNull", resourceCulture);
            }
        }
        
        public static string TaskSchedulerDataProvider_DayOfWeekIsNull
        {
            get
            {
                return ResourceManager.GetString("TaskSchedulerDataProvider_DayOfWeekIsNull", resourceCulture);
            }
        }
        
        public static string TaskSchedulerDataProvider_HourIntervalIsNull
        {
            get
            {
                return ResourceManager.GetString("TaskSchedulerDataProvider_HourIntervalIsNull", resourceCulture);
            }
        }
        
        public static string TaskSchedulerDataProvider_StartDateIsNull
        {
            get
            {
                return ResourceManager.GetString("TaskSchedulerDataProvider_StartDateIsNull", resourceCulture);
            }
        }
        
        public static string TaskTime_Daily
        {
            get
            {
                return ResourceManager.GetString("TaskTime_Daily", resourceCulture);
            }
        }
        
        public static string TaskTime_Hourly
        {
            get
            {
                return ResourceManager.GetString("TaskTime_Hourly", resourceCulture);
            }
        }
        
        public static string TaskTime_Monthly
        {
            get
            {
                return ResourceManager.GetString("TaskTime_Monthly", resourceCulture);
            }
        }
        
        public static string TaskTime_Once
        {
            get
            {
                return ResourceManager.GetString("TaskTime_Once", resourceCulture);
            }
        }
        
        public static string TaskTime_PerformProtection
        {
            get
            {
                return ResourceManager.GetString("TaskTime_PerformProtection", resourceCulture);
            }
        }
        
        public static string TaskTime_ProtectDaily
        {
            get
            {
                return ResourceManager.GetString("TaskTime_ProtectDaily", resourceCulture);
            }
        }
        
        public static string TaskTime_ProtectDailyEx
        {
            get
            {
                return ResourceManager.GetString("TaskTime_ProtectDailyEx", resourceCulture);
            }
        }
        
        public static string TaskTime_ProtectHourly
        {
            get
            {
                return ResourceManager.GetString("TaskTime_ProtectHourly", resourceCulture);
            }
        }
        
        public static string TaskTime_ProtectMonthly
        {
            get
            {
                return ResourceManager.GetString("TaskTime_ProtectMonthly", resourceCulture);
            }
        }
        
        public static string TaskTime_ProtectOnce
        {
            get
            {
                return ResourceManager.GetString("TaskTime_ProtectOnce", resourceCulture);
            }
        }
        
        public static string TaskTime_ProtectWeekly
        {
            get
            {
                return ResourceManager.GetString("TaskTime_ProtectWeekly", resourceCulture);
            }
        }
        
        public static string TaskTime_ProtectWeeklyEx
        {
            get
            {
                return ResourceManager.GetString("TaskTime_ProtectWeeklyEx", resourceCulture);
            }
        }
        
        public static string TaskTime_Weekly
        {
            get
            {
                return ResourceManager.GetString("TaskTime_Weekly", resourceCulture);
            }
        }
        
        public static string The_minimal_size_must_be_lower_than_the_maximum_size_
        {
            get
            {
                return ResourceManager.GetString("The_minimal_size_must_be_lower_than_the_maximum_size_", resourceCulture);
            }
        }
        
        public static string UltraSafeReadMore_Caption
        {
            get
            {
                return ResourceManager.GetString("UltraSafeReadMore_Caption", resourceCulture);
            }
        }
        
        public static string UltraSafeReadMore_Text
        {
            get
            {
                return ResourceManager.GetString("UltraSafeReadMore_Text", resourceCulture);
            }
        }
        
        public static string UnableCreateSchedule
        {
            get
            {
                return ResourceManager.GetString("UnableCreateSchedule", resourceCulture);
            }
        }
        
        public static string UnknownServerResponce
        {
            get
            {
                return ResourceManager.GetString("UnknownServerResponce", resourceCulture);
            }
        }
        
        public static string UserCancelled
        {
            get
            {
                return ResourceManager.GetString("UserCancelled", resourceCulture);
            }
        }
        
        public static string UserNotAuthenticated
        {
            get
            {
                return ResourceManager.GetString("UserNotAuthenticated", resourceCulture);
            }
        }
        
        public static string Wait
        {
            get
            {
                return ResourceManager.GetString("Wait", resourceCulture);
            }
        }
        
        public static string Wait_BackupExplorer_TreeViewFill
        {
            get
            {
                return ResourceManager.GetString("Wait_BackupExplorer_TreeViewFill", resourceCulture);
            }
        }
        
        public static string WaitAjaxBig
        {
            get
            {
                return ResourceManager.GetString("WaitAjaxBig", resourceCulture);
            }
        }
        
        public static string WaitAjaxSmall
        {
            get
            {
                return ResourceManager.GetString("WaitAjaxSmall", resourceCulture);
            }
        }
        
        public static string WaitBox_Background
        {
            get
            {
                return ResourceManager.GetString("WaitBox_Background", resourceCulture);
            }
        }
        
        public static string WaitingForInternetConnection
        {
            get
            {
                return ResourceManager.GetString("WaitingForInternetConnection", resourceCulture);
            }
        }
        
        public static string Welcome_Short
        {
            get
            {
                return ResourceManager.GetString("Welcome_Short", resourceCulture);
            }
        }
        
        public static string Welcome_Trial
        {
            get
            {
                return ResourceManager.GetString("Welcome_Trial", resourceCulture);
            }
        }
        
        public static string WelcomeTitleSecondRow
        {
            get
            {
                return ResourceManager.GetString("WelcomeTitleSecondRow", resourceCulture);
            }
        }
        
        public static string Wizard_BackButton_Text
        {
            get
            {
                return ResourceManager.GetString("Wizard_BackButton_Text", resourceCulture);
            }
        }
        
        public static string Wizard_FinishButton_Text
        {
            get
            {
                return ResourceManager.GetString("Wizard_FinishButton_Text", resourceCulture);
            }
        }
        
        public static string Wizard_NextButton_Text
        {
            get
            {
                return ResourceManager.GetString("Wizard_NextButton_Text", resourceCulture);
            }
        }
        
        public static string Wizard_SkipButton_Text
        {
            get
            {
                return ResourceManager.GetString("Wizard_SkipButton_Text", resourceCulture);
            }
        }
        
        public static string Wizard_SubmitButton_Text
        {
            get
            {
                return ResourceManager.GetString("Wizard_SubmitButton_Text", resourceCulture);
            }
        }
        
        public static string Wizards_Background
        {
            get
            {
                return ResourceManager.GetString("Wizards_Background", resourceCulture);
            }
        }
        
        public static string Wizards_Logo
        {
            get
            {
                return ResourceManager.GetString("Wizards_Logo", resourceCulture);
            }
        }
        
        public static string WizardsHome_BackupManage
        {
            get
            {
                return ResourceManager.GetString("WizardsHome_BackupManage", resourceCulture);
            }
        }
        
        public static string WizardsHome_BackupSetup
        {
            get
            {
                return ResourceManager.GetString("WizardsHome_BackupSetup", resourceCulture);
            }
        }
        
        public static string WizardsHome_ExchangeDescription
        {
            get
            {
                return ResourceManager.GetString("WizardsHome_ExchangeDescription", resourceCulture);
            }
        }
        
        public static string WizardsHome_ImageStreamBackup
        {
            get
            {
                return ResourceManager.GetString("WizardsHome_ImageStreamBackup", resourceCulture);
            }
        }
        
        public static string WizardsHome_ImageStreamBackupNow
        {
            get
            {
                return ResourceManager.GetString("WizardsHome_ImageStreamBackupNow", resourceCulture);
            }
        }
        
        public static string WizardsHome_Introduction
        {
            get
            {
                return ResourceManager.GetString("WizardsHome_Introduction", resourceCulture);
            }
        }
        
        public static string WizardsHome_LocalBackupNow
        {
            get
            {
                return ResourceManager.GetString("WizardsHome_LocalBackupNow", resourceCulture);
            }
        }
        
        public static string WizardsHome_LocalBackupSetup
        {
            get
            {
                return ResourceManager.GetString("WizardsHome_LocalBackupSetup", resourceCulture);
            }
        }
        
        public static string WizardsHome_LocalRecoverDescription
        {
            get
            {
                return ResourceManager.GetString("WizardsHome_LocalRecoverDescription", resourceCulture);
            }
        }
        
        public static string WizardsHome_OnlineBackupNow
        {
            get
            {
                return ResourceManager.GetString("WizardsHome_OnlineBackupNow", resourceCulture);
            }
        }
        
        public static string WizardsHome_RecoverDescription
        {
            get
            {
                return ResourceManager.GetString("WizardsHome_RecoverDescription", resourceCulture);
            }
        }
        
        public static string WizardsHome_RestoreDescription
        {
            get
            {
                return ResourceManager.GetString("WizardsHome_RestoreDescription", resourceCulture);
            }
        }
        
        public static string WizardsHome_SupportDescription
        {
            get
            {
                return ResourceManager.GetString("WizardsHome_SupportDescription", resourceCulture);
            }
        }
        
        public static string WizardsHome_WebPortalDescription
        {
            get
            {
                return ResourceManager.GetString("WizardsHome_WebPortalDescription", resourceCulture);
            }
        }
        
        public static string WizardSummary_Folder
        {
            get
            {
                return ResourceManager.GetString("WizardSummary_Folder", resourceCulture);
            }
        }
        
        public static string WizardSummary_GlobalFilter
        {
            get
            {
                return ResourceManager.GetString("WizardSummary_GlobalFilter", resourceCulture);
            }
        }
        
        public static string WizardSummary_InProgress
        {
            get
            {
                return ResourceManager.GetString("WizardSummary_InProgress", resourceCulture);
            }
        }
        
        public static string DB_BulkInsert_SQLite_Begin
        {
            get
            {
                return ResourceManager.GetString("DB_BulkInsert_SQLite_Begin", resourceCulture);
            }
        }
        
        public static string DB_BulkInsert_SQLite_Commit
        {
            get
            {
                return ResourceManager.GetString("DB_BulkInsert_SQLite_Commit", resourceCulture);
            }
        }
        
        public static string DB_ColumnExists_SQLite
        {
            get
            {
                return ResourceManager.GetString("DB_ColumnExists_SQLite", resourceCulture);
            }
        }
        
        public static string DB_ColumnName_SQLite
        {
            get
            {
                return ResourceManager.GetString("DB_ColumnName_SQLite", resourceCulture);
            }
        }
        
        public static string DB_Connection_String_SQLite
        {
            get
            {
                return ResourceManager.GetString("DB_Connection_String_SQLite", resourceCulture);
            }
        }
        
        public static string DB_Query_RowID_SQLite
        {
            get
            {
                return ResourceManager.GetString("DB_Query_RowID_SQLite", resourceCulture);
            }
        }
        
        public static string DefaultCulture
        {
            get
            {
                return ResourceManager.GetString("DefaultCulture", resourceCulture);
            }
        }
        
        public static string Exceptions_SQLiteAdapater_Connection_Param_DBConnection
        {
            get
            {
                return ResourceManager.GetString("Exceptions_SQLiteAdapater_Connection_Param_DBConnection", resourceCulture);
            }
        }
        
        public static string Exceptions_SQLiteAdapter_ColumnExists_Param_Column
        {
            get
            {
                return ResourceManager.GetString("Exceptions_SQLiteAdapter_ColumnExists_Param_Column", resourceCulture);
            }
        }
        
        public static string Exceptions_SQLiteAdapter_ColumnExists_Param_Table
        {
            get
            {
                return ResourceManager.GetString("Exceptions_SQLiteAdapter_ColumnExists_Param_Table", resourceCulture);
            }
        }
        
        public static string Exceptions_SQLiteAdapter_Connection_Param_Connection
        {
            get
            {
                return ResourceManager.GetString("Exceptions_SQLiteAdapter_Connection_Param_Connection", resourceCulture);
            }
        }
        
        public static string Exceptions_SQLiteAdapter_RowIDQuery_Param_TableName
        {
            get
            {
                return ResourceManager.GetString("Exceptions_SQLiteAdapter_RowIDQuery_Param_TableName", resourceCulture);
            }
        }
        
        public static string OperationNotSupported
        {
            get
            {
                return ResourceManager.GetString("OperationNotSupported", resourceCulture);
            }
        }
        
        public static string StandardConfigFile_Element
        {
            get
            {
                return ResourceManager.GetString("StandardConfigFile_Element", resourceCulture);
            }
        }
        
        public static string StandardConfigFile_ItemElement
        {
            get
            {
                return ResourceManager.GetString("StandardConfigFile_ItemElement", resourceCulture);
            }
        }
        
        public static string StandardConfigFile_ItemElement_Name
        {
            get
            {
                return ResourceManager.GetString("StandardConfigFile_ItemElement_Name", resourceCulture);
            }
        }
        
        public static string StandardConfigFile_ItemElement_Value
        {
            get
            {
                return ResourceManager.GetString("StandardConfigFile_ItemElement_Value", resourceCulture);
            }
        }
        
        public static string AuthenticateUser
        {
            get
            {
                return ResourceManager.GetString("AuthenticateUser", resourceCulture);
            }
        }
        
        public static string BackupAccountCompleted
        {
            get
            {
                return ResourceManager.GetString("BackupAccountCompleted", resourceCulture);
            }
        }
        
        public static string BackupAccountStart
        {
            get
            {
                return ResourceManager.GetString("BackupAccountStart", resourceCulture);
            }
        }
        
        public static string BackupCanceled
        {
            get
            {
                return ResourceManager.GetString("BackupCanceled", resourceCulture);
            }
        }
        
        public static string BackupFailed
        {
            get
            {
                return ResourceManager.GetString("BackupFailed", resourceCulture);
            }
        }
        
        public static string BackupModeFull
        {
            get
            {
                return ResourceManager.GetString("BackupModeFull", resourceCulture);
            }
        }
        
        public static string BackupModeIncremental
        {
            get
            {
                return ResourceManager.GetString("BackupModeIncremental", resourceCulture);
            }
        }
        
        public static string BackupRequestCreated
        {
            get
            {
                return ResourceManager.GetString("BackupRequestCreated", resourceCulture);
            }
        }
        
        public static string ErrorReportSent
        {
            get
            {
                return ResourceManager.GetString("ErrorReportSent", resourceCulture);
            }
        }
        
        public static string MessageBackup
        {
            get
            {
                return ResourceManager.GetString("MessageBackup", resourceCulture);
            }
        }
        
        public static string MessageBackupDatabase
        {
            get
            {
                return ResourceManager.GetString("MessageBackupDatabase", resourceCulture);
            }
        }
        
        public static string MessageGatheredFilesCountForSmarScannerBackup
        {
            get
            {
                return ResourceManager.GetString("MessageGatheredFilesCountForSmarScannerBackup", resourceCulture);
            }
        }
        
        public static string MessageReportSent
        {
            get
            {
                return ResourceManager.GetString("MessageReportSent", resourceCulture);
            }
        }
        
        public static string MessageReuploading
        {
            get
            {
                return ResourceManager.GetString("MessageReuploading", resourceCulture);
            }
        }
        
        public static string MessageScanning
        {
            get
            {
                return ResourceManager.GetString("MessageScanning", resourceCulture);
            }
        }
        
        public static string MessageStartPurgingOldVersions
        {
            get
            {
                return ResourceManager.GetString("MessageStartPurgingOldVersions", resourceCulture);
            }
        }
        
        public static string MessageStartingSmarScannerBackup
        {
            get
            {
                return ResourceManager.GetString("MessageStartingSmarScannerBackup", resourceCulture);
            }
        }
        
        public static string ProtectionCommittedForFile
        {
            get
            {
                return ResourceManager.GetString("ProtectionCommittedForFile", resourceCulture);
            }
        }
    }
}
