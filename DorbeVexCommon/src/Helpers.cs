using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Xml;
using DorbeVex.Common.Logging;

namespace DorbeVex.Common
{
    /// <summary>
    /// Stand-in for the hidden string lookup: gives the key's own digits and decodes nothing.
    /// The resources are keyed by those digits.
    /// </summary>
    internal static class i
    {
        internal static string br(int key)
        {
            return key.ToString(CultureInfo.InvariantCulture);
        }
    }

    public interface IDisposableEx : IDisposable
    {
        bool IsDisposed { get; }
    }

    public interface IConfigProvider
    {
        Config LoadConfig();
    }

    public static class InternalConstants
    {
        public static class AppSettings
        {
            public const string RebrandingFile = "Rebranding.xml";
            public const string LongTimeFormat = "HH:mm:ss";
            public const string ShortDateFormat = "yyyy-MM-dd";
        }
    }

    public static class MessageConstants
    {
        public const string FailedToLoadSettings = "Failed to load the application settings.";
        public const string SettingsMissing = "The setting '{0}' is missing from the application settings.";
        public const string FailedToReadFromConfigFile = "Failed to read from the configuration file.";
    }

    /// <summary>
    /// The application's pictures; blank placeholders.
    /// </summary>
    public static class ImageResource
    {
        public static Image WizardLogo
        {
            get { return new Bitmap(1, 1); }
        }

        public static Icon ApplicationIcon
        {
            get { return Icon.FromHandle(new Bitmap(16, 16).GetHicon()); }
        }
    }

    public struct FileSize
    {
        private static readonly string[] Units = { "B", "KB", "MB", "GB", "TB" };

        public FileSize(long bytes)
            : this()
        {
            Bytes = bytes;
        }

        public long Bytes { get; private set; }

        /// <summary>
        /// Parses a size such as "10MB", "512 KB" or "1024" (bytes); text that is not a size gives 0.
        /// </summary>
        public static FileSize Parse(string text)
        {
            text = (text ?? string.Empty).Trim().ToUpperInvariant();
            long factor = 1;
            for (int unit = Units.Length - 1; unit > 0; unit--)
            {
                if (text.EndsWith(Units[unit]))
                {
                    text = text.Substring(0, text.Length - Units[unit].Length);
                    factor = 1L << (10 * unit);
                    break;
                }
            }
            decimal value;
            decimal.TryParse(text.TrimEnd('B').Trim(), NumberStyles.Number, CultureInfo.InvariantCulture, out value);
            return new FileSize((long)(value * factor));
        }

        public static string ToString(long bytes, int precision)
        {
            int unit = 0;
            decimal value = bytes;
            while (Math.Abs(value) >= 1024 && unit < Units.Length - 1)
            {
                value /= 1024;
                unit++;
            }
            return ((double)value).ToString("G" + precision, CultureInfo.InvariantCulture) + " " + Units[unit];
        }
    }

    public static class Extensions
    {
        public static FileSize ToFileSize(this string text)
        {
            return FileSize.Parse(text);
        }

        public static long KB(this long value)
        {
            return value * 1024;
        }

        public static long MB(this long value)
        {
            return value.KB().KB();
        }

        public static string ToSizeString(this long bytes, int precision)
        {
            return FileSize.ToString(bytes, precision);
        }

        public static bool IsUnc(this string path)
        {
            return path != null && path.StartsWith(@"\\");
        }

        public static bool IsNullOrWhiteSpace(this string text)
        {
            return string.IsNullOrWhiteSpace(text);
        }
    }

    /// <summary>
    /// The system log: errors that happen before the application's own log can be opened,
    /// such as a broken settings file. It writes to the standard error stream.
    /// </summary>
    public static class SysLog
    {
        public static void Error(Exception ex, string message, params object[] args)
        {
            Console.Error.WriteLine("{0} {1}{2}{3}", DateTime.Now.ToString("s", CultureInfo.InvariantCulture),
                NullLogger.FormatMessage(message, args), Environment.NewLine, ex);
        }
    }

    public static class Guard
    {
        public static void AgainstNull<T>(T value, string paramName)
        {
            if (value == null)
                throw new ArgumentNullException(paramName);
        }

        public static void AgainstNullOrEmpty(string value, string paramName)
        {
            if (string.IsNullOrEmpty(value))
                throw new ArgumentNullException(paramName);
        }
    }

    public static class Security
    {
        /// <summary>
        /// Gives every user full control of the file, so that the service and the user programs
        /// share it. Where the platform has no access-control lists the file stays as it is.
        /// </summary>
        public static void AddSecurityRightsToFile(string path)
        {
            try
            {
                FileSecurity security = File.GetAccessControl(path);
                security.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), FileSystemRights.FullControl, AccessControlType.Allow));
                File.SetAccessControl(path, security);
            }
            catch (PlatformNotSupportedException)
            {
            }
            catch (NotImplementedException)
            {
            }
        }
    }

    public static class PlatformCheck
    {
        public static bool Is64BitProcess
        {
            get { return Environment.Is64BitProcess; }
        }
    }
}

namespace DorbeVex.Common.Legacy.Registry
{
    /// <summary>
    /// The hidden string lookup of this namespace; the same stand-in as <see cref="DorbeVex.Common.i"/>.
    /// </summary>
    internal static class i
    {
        internal static string br(int key)
        {
            return DorbeVex.Common.i.br(key);
        }
    }
}

namespace DorbeVex.Common.Rebrand
{
    public interface IRebranding
    {
        T GetValue<T>(string key);
        Image Logo();
        string DesktopIconPath();
    }
}

namespace DorbeVex.Common.Xml
{
    /// <summary>
    /// An XML file loaded when it is opened; the derived classes read their values from it.
    /// </summary>
    public abstract class XmlFile
    {
        protected readonly XmlDocument doc = new XmlDocument();
        protected readonly ILog log;

        protected XmlFile(string path, ILog logger)
        {
            log = logger;
            doc.XmlResolver = null;
            doc.Load(path);
        }

        public abstract T GetValue<T>(string name);
    }
}
