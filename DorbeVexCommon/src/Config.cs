/*
 * Holds the client's interface preferences, saved logins and file counters, stored as XML in
 * config.xml under the common application data folder. Instance loads the file once per process
 * under a lock and falls back to a default object when the file is missing or cannot be read. Save
 * writes the current object back over the file. Changes made through the setters or AddLogin stay
 * in memory until Save is called.
 */
using System.Collections.Specialized;
using System.IO;
using System.Xml.Serialization;
using DorbeVex.Common;

namespace DorbeVex.Common
{
    [System.Serializable]
    public class Config
    {

        /// <summary>
        /// XmlSerializer calls this constructor before it fills in the elements found in the file,
        /// so any element missing from the file keeps the value set here.
        /// </summary>
        public Config()
        {
            AutoLogin = true;
            SavePassword = false;
            Logins = new StringCollection();
            Width = 200;
            LastLogin = string.Empty;
            Folders = false;
            HideTask = false;
            // One width per list column, six entries.
            Columns = new[] { 45, 300, 95, 100, 350, 120 };
            IsMaximized = true;
            FormWidth = 0;
            FormHeight = 0;
			IsFirstLaunch = true;
			ShowWizard = true;
			RunBackupNow = true;
			ScannedFilesSize = 0;
			ScannedFilesCount = 0;
			BackupSetFilesCount = 0;
			BackupSetFilesSize = 0;
			ProtectedFilesCount = 0;
			ProtectedFilesSize = 0;
			InstallationId = System.Guid.Empty;
        }

        public bool AutoLogin { get; set; }

        public bool SavePassword { get; set; }

        public StringCollection Logins { get; set; }

        public int Width { get; set; }

        public string LastLogin { get; set; }

        public bool Folders { get; set; }

        public bool HideTask { get; set; }

        public int[] Columns { get; set; }

        public bool IsMaximized { get; set; }

        public int FormWidth { get; set; }

        public int FormHeight { get; set; }

		public bool IsFirstLaunch { get; set; }

		public bool ShowWizard { get; set; }

		public bool RunBackupNow { get; set; }

		public long ScannedFilesCount { get; set; }

		public long ScannedFilesSize { get; set; }

		public long BackupSetFilesCount { get; set; }

		public long BackupSetFilesSize { get; set; }
		
		public long ProtectedFilesCount { get; set; }

		public long ProtectedFilesSize { get; set; }

		public System.Guid InstallationId { get; set; }

        #region Singleton

        private const string FileName = @"config.xml";

        public static Config Instance
        {
            get
            {
                // Double-checked locking: the outer test skips the lock once loading is done, and
                // the inner test stops two threads from both loading.
                if (instance == null)
                {
                    lock (lockFlag)
                    {
                        if (instance == null)
                        {
                            var config = LoadConfig() ?? new Config();
                            System.Threading.Thread.MemoryBarrier(); // ensure that initialization completes before assigning the reference

                            instance = config;
                        }
                    }
                }

                return instance;
            }
        }

        /// <summary>
        /// Ignores null or empty input and any login already stored in any letter case, so the
        /// first spelling stored is the one kept.
        /// </summary>
        public void AddLogin(string login)
        {
            if (string.IsNullOrEmpty(login))
                return;

            foreach (var storedLogin in Logins)
            {
                if (storedLogin.Equals(login, System.StringComparison.OrdinalIgnoreCase))
                    return;
            }

            Logins.Add(login);
        }

        /// <summary>
        /// Takes the same lock as Instance; the nested lock is allowed because Monitor locks are
        /// reentrant for the same thread. Returns null both when the file does not exist and when
        /// reading fails (after logging the error), so Instance uses a default object instead.
        /// </summary>
        private static Config LoadConfig()
        {
            lock (lockFlag)
            {
                try
                {
                    var path = Path.Combine(ApplicationSettings.CommonApplicationDataFolder, FileName);

                    if (File.Exists(path))
                    {
                        // The reader rejects documents that contain a DTD and resolves no external
                        // resources.
                        using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                        using (var reader = System.Xml.XmlReader.Create(stream, new System.Xml.XmlReaderSettings() { DtdProcessing = System.Xml.DtdProcessing.Prohibit, XmlResolver = null }))
                        {
                            var serializer = new XmlSerializer(typeof(Config));
                            return (Config)serializer.Deserialize(reader);
                        }
                    }
                }
                catch (System.Exception ex)
                {
					SysLog.Error(ex, MessageConstants.FailedToReadFromConfigFile);
                }

                return null;
            }
        }

        /// <summary>
        /// Creates or overwrites the file while holding the lock. Errors, such as a missing folder,
        /// propagate to the caller.
        /// </summary>
        public void Save()
        {
            lock (lockFlag)
            {
                using (var stream = new FileStream(Path.Combine(ApplicationSettings.CommonApplicationDataFolder, FileName), FileMode.Create))
                {
                    var serializer = new XmlSerializer(typeof(Config));
                    var namespaces = new XmlSerializerNamespaces();
                    // An empty prefix and namespace stop the serializer from adding xsi and xsd
                    // declarations to the root element.
                    namespaces.Add(string.Empty, string.Empty);

                    using (var writer = System.Xml.XmlWriter.Create(stream, new System.Xml.XmlWriterSettings() { OmitXmlDeclaration = true, Indent = true }))
                    {
                        serializer.Serialize(writer, this, namespaces);
                    }
                }
            }
        }

        private static Config instance;
        private static readonly object lockFlag = new object();

        #endregion
    }
}
