/*
 * Exposes the application's configuration as static properties. A static constructor loads one XML
 * settings file from the program folder into a shared config store, and most getters read a key
 * from that store each time they are called, through the private Get helpers. An optional
 * rebranding provider, installed with SetRebranding, can override a few values (caption, sender
 * address, logo, upgrade and account URLs) before the store's value is used. Folder and resource
 * paths are built by combining the assembly folder, the common application data folder or the
 * user's documents folder with a setting or resource name. The log level, version strings, cache
 * bounds, skip list and desktop icon path are computed once and then cached in static fields.
 */
using System;
using System.Configuration;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using DorbeVex.Common.Exceptions;
using DorbeVex.Common.Logging;
using DorbeVex.Common.Rebrand;

// ReSharper disable CheckNamespace
namespace DorbeVex.Common
// ReSharper restore CheckNamespace
{
	public static class ApplicationSettings
	{
		/// <summary>
		/// Exact pattern for the time taken from the endtime argument in GetEndTimeFromString, e.g.
		/// 07:05:00: a 24-hour clock with seconds required.
		/// </summary>
		public const string EndTimeFormat = "HH:mm:ss";
		/// <summary>
		/// Matched case-insensitively against the start of a token, so any token beginning with
		/// this prefix is taken; the value must follow an equals sign.
		/// </summary>
		public const string EndTimeParameter = "endtime";

		/// <summary>
		/// Single store behind every Get helper. The static constructor fills it once, so no getter
		/// works until that load has succeeded.
		/// </summary>
		private static readonly XmlConfigStore _appConfigReader = new XmlConfigStore();

		/// <summary>
		/// Static field initializers run in textual order before the static constructor body, so
		/// this path is ready when the load runs. It calls ApplicationFolder, which works at this
		/// point because _applicationFolder has no initializer and starts as null.
		/// </summary>
		private static readonly string RebrandingFile = Path.Combine(ApplicationFolder, InternalConstants.AppSettings.RebrandingFile);

		/// <summary>
		/// Value LogLevel returns when the LogLevel setting is absent or is not a valid enum name.
		/// </summary>
		private static LogLevel _logLevel = LogLevel.Error;
		private static bool _logLevelLoaded;
		private static string _applicationFolder;

		/// <summary>
		/// Runs once, on first use of the class. Any failure, including a false return for a
		/// missing file, becomes CorruptedConfigurationException. Because that exception escapes a
		/// type initializer, callers see a TypeInitializationException and the class stays unusable
		/// for the rest of the process.
		/// </summary>
		static ApplicationSettings()
		{
			try
			{
				if (!_appConfigReader.LoadFromXml(RebrandingFile))
				{
					throw new Exception("Unable to find the configuration file " + RebrandingFile);
				}
			}
			catch (Exception ex)
			{
				throw new CorruptedConfigurationException(MessageConstants.FailedToLoadSettings, ex);
			}
		}

		public static string ApplicationFolder
		{
			// Directory of the assembly that defines this class, computed on first read and
			// cached.
			get { return _applicationFolder ?? (_applicationFolder = new FileInfo(Assembly.GetAssembly(typeof(ApplicationSettings)).Location).DirectoryName); }
		}

		public static string CommonApplicationDataFolder
		{
			// Machine-wide application data folder plus a subfolder named by the
			// ApplicationCaption setting; the caption is read again on every call.
			get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), ApplicationCaption); }
		}

		public static string LocalBackupFolderDefault
		{
			// Folder name from settings, placed under the current user's documents folder.
			// RecoveryFolderDefault below has the same shape.
			get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), GetString(@"LocalBackupFolderDefault")); }
		}

		public static string RecoveryFolderDefault
		{
			get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), GetString(@"RecoveryFolderDefault")); }
		}

		public static string TempFolderDefault
		{
			get { return Path.GetTempPath(); }
		}

		public static string CacheFolderDefault
		{
			// Sibling of Logs under the common data folder, named after ApplicationName with a
			// trailing tilde; e.g. a name of Backup gives a folder named Backup~.
			get { return Path.Combine(CommonApplicationDataFolder, ApplicationName + @"~"); }
		}

		public static string LogsFolder
		{
			get { return Path.Combine(CommonApplicationDataFolder, @"Logs"); }
		}

		public static string LogFilePath
		{
			get { return Path.Combine(LogsFolder, string.Format(@"backup_{0}.log", VersionString)); }
		}

		public static string WaitAjaxSmall
		{
			get { return Path.Combine(ApplicationFolder, Resources.WaitAjaxSmall); }
		}

		public static string LiveProtectIcon
		{
			get { return Path.Combine(ApplicationFolder, Resources.LiveProtectIcon); }
		}

		public static bool EnableLiveProtect {
			get { return GetBoolean(@"EnableLiveProtect"); }
		}

		public static string CustomerTypeCode
		{
			get { return GetString(@"CustomerTypeCode"); }
		}

		public static string ReferralCode
		{
			get { return GetString(@"ReferralCode"); }
		}

		public static bool TrialAccountCreation
		{
			get { return GetBoolean(@"TrialAccountCreation"); }
		}

		public static bool EnableSSL
		{
			get { return GetBoolean(@"EnableSSL"); }
		}

		public static string BuildTypeString
		{
			get { return GetString(@"BuildType"); }
		}

		private static IRebranding _rebrander = new EmptyRebranding();
		private static string _desktopIconPath;

		/// <summary>
		/// Installs the provider that the branded getters consult. Passing null restores the empty
		/// provider, so every branded lookup falls back to the settings file, and it clears the
		/// cached desktop icon path so that DesktopIcon builds a new one. A non-null provider
		/// leaves the cached path unchanged.
		/// </summary>
		public static void SetRebranding(IRebranding value)
		{
			if (value == null)
			{
				_rebrander = new EmptyRebranding();
				_desktopIconPath = string.Empty;
				return;
			}

			_rebrander = value;
		}

		public static string ApplicationName
		{
			get { return GetString(@"ApplicationName"); }
		}

		public static string ApplicationCaption
		{
			get { return GetString(@"ApplicationCaption"); }
		}

		public static string ApplicationCaptionBranded
		{
			get
			{
				// The empty provider returns null here, so the ApplicationCaption setting is used
				// unless a provider supplies a non-empty name.
				var branded = _rebrander.GetValue<string>(@"ApplicationNameBranded");

				return !string.IsNullOrEmpty(branded) ? branded : ApplicationCaption;
			}
		}

		public static string EmailReportsFromAddress
		{
			get
			{
				// A null or empty branded value falls back to the fixed sender address below.
				var branded = _rebrander.GetValue<string>(@"EmailReportsFromAddress");

				return !string.IsNullOrEmpty(branded) ? branded : @"noreply@backup.example";
			}
		}

		public static string DesktopIconPath()
		{
			return _rebrander.DesktopIconPath();
		}

		public static Image Logo()
		{
			// Uses the built-in wizard logo image when the provider returns none, as the empty
			// provider always does.
			return _rebrander.Logo() ?? ImageResource.WizardLogo;
		}

		/// <summary>
		/// Takes the upgrade URL template from the provider, or from settings if the provider has
		/// none, and fills its four placeholders by plain text replacement with no URL encoding.
		/// Example: the template ?u={login}&amp;s={backupSetSize} with login user1 and size 1048576
		/// gives ?u=user1&amp;s=1048576. The size is formatted with the invariant culture, so no
		/// group separators appear. Placeholders missing from the template are left out of the
		/// substitution.
		/// </summary>
		public static string UrlUpgrade(string login, string encryptedPwd, long backupSetSize, string source)
		{
			var url = _rebrander.GetValue<string>(@"UrlUpgrade");

			if (string.IsNullOrEmpty(url))
			{
				url = GetString(@"UrlUpgrade");
			}

			return url
				.Replace(@"{login}", login)
				.Replace(@"{pwd}", encryptedPwd)
				.Replace(@"{backupSetSize}", backupSetSize.ToString(CultureInfo.InvariantCulture))
				.Replace(@"{source}", source);
		}

		public static string UrlMyAccountPage
		{
			get
			{
				var url = _rebrander.GetValue<string>(@"UrlMyAccountPage");

				if (string.IsNullOrEmpty(url))
				{
					url = GetString(@"UrlMyAccountPage");
				}

				// Decodes percent-encoding, e.g. %3F becomes ?, and does so for the branded value
				// as well as the settings value.
				return Uri.UnescapeDataString(url);
			}
		}

		public static int RecoveryBatchSize
		{
			get { return GetInteger(@"RecoveryBatchSize"); }
		}

		public static LogLevel LogLevel
		{
			get
			{
				// Parsed once, ignoring case. A missing or unparsable value is swallowed and the
				// Error default stays, but the flag is still set, so parsing is never retried.
				if (!_logLevelLoaded)
				{
					try
					{
						_logLevel = (LogLevel)Enum.Parse(typeof(LogLevel), GetString(@"LogLevel"), true);
					}
					catch { }
					_logLevelLoaded = true;
				}
				return _logLevel;
			}
		}

		public static int MaxLogSizeInBytes
		{
			get { return GetInteger(@"MaxLogSizeInBytes"); }
		}

		public static int LogFilesCount
		{
			get { return GetInteger(@"LogFilesCount"); }
		}
		
		public static string UrlSupportChatLink
		{
			get { return GetString("UrlSupportChatLink"); }
		}

		public static string UrlSupportFaqLink
		{
			get { return GetString(@"UrlSupportFaqLink"); }
		}

		public static string UrlSupportKnowledgebaseLink
		{
			get { return GetString(@"UrlSupportKnowledgebaseLink"); }
		}

		public static string UrlSupportSubmitTicketLink
		{
			get { return GetString(@"UrlSupportSubmitTicketLink"); }
		}

		public static string UrlSupportHelpVideosLink
		{
			get { return GetString(@"UrlSupportHelpVideosLink"); }
		}

		public static string UrlForgetPasswordPage
		{
			get { return GetString(@"UrlForgetPasswordPage"); }
		}

		public static string UrlOnlineSupport
		{
			get { return GetString(@"UrlOnlineSupport"); }
		}

		public static string UrlHelpfulResources
		{
			get { return GetString(@"UrlHelpfulResources"); }
		}

		public static string UrlRebranding
		{
			get { return GetString(@"UrlRebranding"); }
		}

		public static string UrlSignUp
		{
			get { return GetString(@"UrlSignUp"); }
		}

		public static string UrlTermsOfUse
		{
			get { return GetString(@"UrlTermsOfUse"); }
		}

		public static string UrlInfiniscale
		{
			get
			{
				var url = GetString(@"InfiniscaleUrl");

				if (string.IsNullOrEmpty(url))
				{
					throw new ConfigurationErrorsException(string.Format(MessageConstants.SettingsMissing, @"InfiniscaleUrl"));
				}

				return url.Trim().TrimEnd('/');
			}
		}

		public static string UrlCentralManagement
		{
			get
			{
				var url = GetString(@"CentralManagementUrl");

				if (string.IsNullOrEmpty(url))
				{
					throw new ConfigurationErrorsException(string.Format(MessageConstants.SettingsMissing, @"CentralManagementUrl"));
				}

				return url.Trim().TrimEnd('/');
			}
		}

		public static string UrlUpdateChannel
		{
			get
			{
				var url = GetString("UpdateChannelUrl");

				if(string.IsNullOrEmpty(url))
				{
					throw new ConfigurationErrorsException(string.Format(MessageConstants.SettingsMissing, "UpdateChannelUrl"));
				}

				return url.Trim().TrimEnd('/');
			}
		}

		public static string UrlBackupServer
		{
			get { return GetUrl(@"BackupServerUrl"); }
		}

		public static string UrlUpload
		{
			get { return GetUrl(@"UploadUrl"); }
		}

		/// <summary>
		/// The address at which the backup agent serves its monitors.
		/// </summary>
		public static string UrlAgent
		{
			get { return GetUrl(@"AgentUrl"); }
		}

		/// <summary>
		/// Shared form of the three checks above: a missing or empty value throws
		/// ConfigurationErrorsException naming the key, and any other value is trimmed and stripped
		/// of trailing slashes.
		/// </summary>
		private static string GetUrl(string key)
		{
			var url = GetString(key);

			if (string.IsNullOrEmpty(url))
			{
				throw new ConfigurationErrorsException(string.Format(MessageConstants.SettingsMissing, key));
			}

			return url.Trim().TrimEnd('/');
		}

		public static string TimeFormat
		{
			get { return InternalConstants.AppSettings.LongTimeFormat; }
		}

		public static string ShortDateFormat
		{
			get { return InternalConstants.AppSettings.ShortDateFormat; }
		}

		/// <summary>
		/// Two-element array built from a comma-separated setting; SizeOf handles malformed values.
		/// </summary>
		public static FileSize[] DocumentsSizeLimits
		{
			get { return SizeOf(@"DocumentSizeLimits"); }
		}

		public static FileSize[] ImagesSizeLimits
		{
			get { return SizeOf(@"ImagesSizeLimits"); }
		}

		public static FileSize[] MusicSizeLimits
		{
			get { return SizeOf(@"MusicSizeLimits"); }
		}

		public static FileSize[] VideoSizeLimits
		{
			get { return SizeOf(@"VideoSizeLimits"); }
		}

		public static FileSize[] CustomSizeLimits
		{
			get { return SizeOf(@"CustomSizeLimits"); }
		}

		public static string MaxSizeRecommendationLabel
		{
			get { return GetString(@"MaxSizeRecommendationLabel"); }
		}

		public static string[] DocumentExtensions
		{
			get { return ParseSpecialTypes(GetString(@"DocumentTypeExtensions")); }
		}

		public static string WaitBoxBackground
		{
			get { return Path.Combine(ApplicationFolder, Resources.WaitBox_Background); }
		}

		public static string WizardLogo
		{
			get { return Path.Combine(ApplicationFolder, Resources.Wizards_Logo); }
		}

		public static string WizardBackground
		{
			get { return Path.Combine(ApplicationFolder, Resources.Wizards_Background); }
		}

		public static string WaitAjaxBig
		{
			get { return Path.Combine(ApplicationFolder, Resources.WaitAjaxBig); }
		}

		public static string Refresh
		{
			get { return Path.Combine(ApplicationFolder, Resources.Refresh); }
		}

		public static string ApplicationIcon
		{
			get { return Path.Combine(ApplicationFolder, Resources.ApplicationIcon); }
		}
		
		public static string DesktopIcon
		{
			get
			{
				// The file name comes from the DesktopIcon resource format filled with a fresh
				// GUID. It is generated once and reused until SetRebranding(null) clears it.
				if (string.IsNullOrEmpty(_desktopIconPath))
				{
					_desktopIconPath = Path.Combine(CommonApplicationDataFolder, string.Format(Resources.DesktopIcon, Guid.NewGuid()));
				}

				return _desktopIconPath;
			}
		}

		public static string SmartScannerDocumentsIcon
		{
			get { return Path.Combine(ApplicationFolder, Resources.SmartScanner_IconDocuments); }
		}

		public static string SmartScannerImagesIcon
		{
			get { return Path.Combine(ApplicationFolder, Resources.SmartScanner_IconImages); }
		}

		public static string SmartScannerMusicIcon
		{
			get { return Path.Combine(ApplicationFolder, Resources.SmartScanner_IconMusic); }
		}

		public static string SmartScannerVideoIcon
		{
			get { return Path.Combine(ApplicationFolder, Resources.SmartScanner_IconVideo); }
		}

		public static string SmartScannerCustomIcon
		{
			get { return Path.Combine(ApplicationFolder, Resources.SmartScanner_IconCustom); }
		}

		public static string SmartScannerCustomIcon2
		{
			get { return Path.Combine(ApplicationFolder, Resources.SmartScanner_IconCustom2); }
		}

		public static string SmartScannerInfoIcon
		{
			get { return Path.Combine(ApplicationFolder, Resources.SmartScanner_IconInfo); }
		}

		public static string SmartScannerPreviewIcon
		{
			get { return Path.Combine(ApplicationFolder, Resources.SmartScanner_PreviewIcon); }
		}

		public static string SmartScannerTotalBackground
		{
			get { return Path.Combine(ApplicationFolder, Resources.SmartScanner_TotalBackground); }
		}

		public static string SplashBackground
		{
			get { return Path.Combine(ApplicationFolder, Resources.SplashBackground); }
		}

		public static string SmartScanner_Cloud
		{
			get { return Path.Combine(ApplicationFolder, Resources.SmartScanner_Cloud); }
		}

		public static string[] ImageExtensions
		{
			get { return ParseSpecialTypes(GetString(@"ImageTypesExtensions")); }
		}

		public static string[] MusicExtensions
		{
			get { return ParseSpecialTypes(GetString(@"MusicTypesExtensions")); }
		}

		public static string[] VideoExtensions
		{
			get { return ParseSpecialTypes(GetString(@"VideoTypesExtensions")); }
		}

		public static Color TextColor_OnlineBackupWizard_LeftPanel
		{
			get { return GetColor(@"TextColor_OnlineBackupWizard_LeftPanel"); }
		}

		public static Color TextColor_OnlineBackupWizard_Header
		{
			get { return GetColor(@"TextColor_OnlineBackupWizard_Header"); }
		}

		public static Color TextColor_OnlineBackupWizard_Container
		{
			get { return GetColor(@"TextColor_OnlineBackupWizard_Container"); }
		}

		public static Color TextColor_OnlineRestoreWizard_LeftPanel
		{
			get { return GetColor(@"TextColor_OnlineRestoreWizard_LeftPanel"); }
		}

		public static Color TextColor_OnlineRestoreWizard_Header
		{
			get { return GetColor(@"TextColor_OnlineRestoreWizard_Header"); }
		}

		public static Color TextColor_OnlineRestoreWizard_Container
		{
			get { return GetColor(@"TextColor_OnlineRestoreWizard_Container"); }
		}

		public static Color TextColor_AccountExpired_Title
		{
			get { return GetColor(@"TextColor_AccountExpired_Title"); }
		}

		public static Color TextColor_AccountExpired_Text
		{
			get { return GetColor(@"TextColor_AccountExpired_Text"); }
		}

		public static Color TextColor_AboutScreen_Text
		{
			get { return GetColor(@"TextColor_AboutScreen_Text"); }
		}

		public static string UA_CacheSkipExtensions
		{
			get { return GetString(@"UA_CacheSkipExtensions"); }
		}

		public static int UA_MaxPackageSizeInMB
		{
			get { return GetInteger(@"UA_MaxPackageSizeInMB"); }
		}

		public static int UA_MaxFilesInPackage
		{
			get { return GetInteger(@"UA_MaxFilesInPackage"); }
		}

		private static string _codeVersionString;
		public static string VersionString
		{
			get { return _codeVersionString ?? (_codeVersionString = Version.ToString()); }
		}

		private static string _fullVersionString;
		public static string VersionStringForHttp
		{
			// Cached label: a fixed client name followed by Version.
			get { return _fullVersionString ?? (_fullVersionString = string.Format(@"Datavault Client {0}", Version)); }
		}

		private static Version _version;

		public static Version Version
		{
			get
			{
				if (_version == null)
				{
					// Version of the assembly this code is compiled into, read once and cached.
					_version = Assembly.GetExecutingAssembly().GetName().Version;
				}

				return _version;
			}
		}

		/// <summary>
		/// Every string setting goes through here. Callers that need a value check it with
		/// IsNullOrEmpty.
		/// </summary>
		private static string GetString(string key)
		{
			return _appConfigReader.GetSetting(key);
		}

		private static int GetInteger(string key)
		{
			return _appConfigReader.GetInt(key);
		}

		private static long GetLong(string key)
		{
			return _appConfigReader.GetLong(key);
		}

		private static Color GetColor(string key)
		{
			return _appConfigReader.GetColor(key);
		}

		private static bool GetBoolean(string key)
		{
			return _appConfigReader.GetBool(key);
		}

		/// <summary>
		/// Expects exactly two comma-separated parts, each converted by ToFileSize into limits[0]
		/// and limits[1]. With any other number of parts, such as one value or three, both entries
		/// keep the default value of FileSize.
		/// </summary>
		private static FileSize[] SizeOf(string key)
		{
			var data = GetString(key);

			var pair = data.Split(',');
			var limits = new FileSize[2];

			if (pair.Length == 2)
			{
				limits[0] = pair[0].ToFileSize();
				limits[1] = pair[1].ToFileSize();
			}
			return limits;
		}

		private static long _maxCacheSizeInBytes;
		private static bool _maxCacheSizeLoaded;

		private static long _minCacheSizeInBytes;
		private static bool _minCacheSizeLoaded;

		private static string[] _uA_CacheSkipExtensionsList;
		/// <summary>
		/// Builds the skip list from UA_CacheSkipExtensions on the first call and keeps it for the
		/// life of the process, so later changes to that setting are not seen. The match is exact
		/// but ignores case, so the caller's extension must be written as it is in the setting,
		/// with or without a leading dot.
		/// </summary>
		public static bool CanCache(string extension)
		{
			// Check if de extension is in the list of skips
			if (_uA_CacheSkipExtensionsList == null)
			{
				_uA_CacheSkipExtensionsList = ParseSpecialTypes(UA_CacheSkipExtensions);
			}

			return !_uA_CacheSkipExtensionsList.Contains(extension, StringComparer.InvariantCultureIgnoreCase);
		}

		/// <summary>
		/// Both bounds are read once, passed through KB() and cached. The test is inclusive at both
		/// ends, so a size equal to the minimum or the maximum can be cached.
		/// </summary>
		public static bool CanCache(long size)
		{
			// Check if de size permit the cache
			if (!_minCacheSizeLoaded)
			{
				_minCacheSizeInBytes = GetLong(@"UA_MinCacheSizeInBytes").KB();
				_minCacheSizeLoaded = true;
			}

			if (!_maxCacheSizeLoaded)
			{
				_maxCacheSizeInBytes = GetLong(@"UA_MaxCacheSizeInBytes").KB();
				_maxCacheSizeLoaded = true;
			}

			return (size >= _minCacheSizeInBytes) && (size <= _maxCacheSizeInBytes);
		}

		/// <summary>
		/// Splits on commas and spaces and drops empty pieces; e.g. "doc, docx,,pdf" gives doc,
		/// docx and pdf. Null or empty input gives an empty array, not null.
		/// </summary>
		private static string[] ParseSpecialTypes(string extensions)
		{
			return !string.IsNullOrEmpty(extensions) ? extensions.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries) : new string[0];
		}

		/// <summary>
		/// Tokens are split on spaces and slashes. The first token that starts with endtime is
		/// split on '=' and must have exactly two parts, the second matching HH:mm:ss. Example:
		/// "/silent /endtime=23:30:00" gives the tokens silent and endtime=23:30:00, and the result
		/// is 23:30:00 on the current date, because the format has no date part. Missing, malformed
		/// or unparsable input returns default(DateTime), which is DateTime.MinValue.
		/// </summary>
		public static DateTime GetEndTimeFromString(string args)
		{
			if(string.IsNullOrEmpty(args))
				return default(DateTime);

			var parameters = args.Split(new[]{ " ", "/" }, StringSplitOptions.RemoveEmptyEntries);
			var endtimeParameter = parameters.FirstOrDefault(x => x.StartsWith(EndTimeParameter, StringComparison.OrdinalIgnoreCase));

			if (!string.IsNullOrEmpty(endtimeParameter))
			{
				var timeParameter = endtimeParameter.Split(new[]{ '=' }, StringSplitOptions.RemoveEmptyEntries);

				if (timeParameter.Length == 2)
				{
					DateTime time;

					if (!DateTime.TryParseExact(timeParameter[1], EndTimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out time))
					{
						return default(DateTime);
					}

					return time;
				}
			}

			return default(DateTime);
		}

		/// <summary>
		/// Null-object provider: every value is default, which is null for strings, so each branded
		/// getter takes its fallback. It gives no logo and an empty icon path.
		/// </summary>
		private sealed class EmptyRebranding : IRebranding
		{
			public T GetValue<T>(string key)
			{
				return default(T);
			}

			public Image Logo()
			{
				return null;
			}

			public string DesktopIconPath()
			{
				return string.Empty;
			}
		}
	}
}
