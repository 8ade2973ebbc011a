/*
 * Checks shared settings and storage helpers: values read by ApplicationSettings, the Config XML
 * round trip through its private loader, and the Config and protect databases with positional ?
 * parameters, bulk execution and value conversion. It also covers CircularDictionary,
 * BackupType.Has and UpdateInfo. The database tests clear their own rows before inserting, and the
 * protect database test works in a temp folder that it deletes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using DorbeVex.Common;
using DorbeVex.Common.DB;
using DorbeVex.SAgent.Contracts;
using Xunit;

namespace DorbeVex.Tests.Common
{
    public class ApplicationSettingsTests
    {
        [Fact]
        public void ReadsTheShippedSettingsFile()
        {
            Assert.Equal("DorbeVexBackup", ApplicationSettings.ApplicationName);
            Assert.Equal(100, ApplicationSettings.UA_MaxFilesInPackage);
            Assert.Equal("http://127.0.0.1:8731/Infiniscale", ApplicationSettings.UrlInfiniscale);
            FileSize[] limits = ApplicationSettings.DocumentsSizeLimits;
            // Lower limit 1024 bytes, upper limit 100 * 1024 * 1024 = 104857600 bytes.
            Assert.Equal(1024, limits[0].Bytes);
            Assert.Equal(100L * 1024 * 1024, limits[1].Bytes);
            Assert.Contains(".docx", ApplicationSettings.DocumentExtensions);
            Assert.Equal(11, ApplicationSettings.DocumentExtensions.Length);
        }

        [Fact]
        public void EndTimeIsParsedFromArgumentsOrDefault()
        {
            Assert.Equal(new TimeSpan(23, 30, 0), ApplicationSettings.GetEndTimeFromString("/online /endtime=23:30:00").TimeOfDay);
            // A time that cannot be parsed gives default(DateTime) rather than an exception.
            Assert.Equal(default(DateTime), ApplicationSettings.GetEndTimeFromString("/endtime=25:99"));
        }

        [Fact]
        public void CanCacheByExtensionAndBySize()
        {
            // The extension check refuses ".ZIP" and accepts ".docx". Sizes follow the limits
            // above: 2048 lies between them, 100 is below 1024, and 200 MiB is above 100 MiB.
            Assert.False(ApplicationSettings.CanCache(".ZIP"));
            Assert.True(ApplicationSettings.CanCache(".docx"));
            Assert.True(ApplicationSettings.CanCache(2048L));
            Assert.False(ApplicationSettings.CanCache(100L));
            Assert.False(ApplicationSettings.CanCache(200L * 1024 * 1024));
        }
    }

    public class ConfigTests
    {
        [Fact]
        public void SavesAndLoadsConfigXml()
        {
            var config = new Config { LastLogin = "saved@example.com", Width = 321 };
            // AddLogin keeps only one of two logins that differ only in case and ignores the empty
            // string: four calls, two entries.
            config.AddLogin("saved@example.com");
            config.AddLogin("SAVED@example.com");
            config.AddLogin("");
            config.AddLogin("other@example.com");
            Assert.Equal(2, config.Logins.Count);
            config.Save();
            // The private static LoadConfig is invoked so the file that Save wrote is read back,
            // instead of reusing Config.Instance.
            var loaded = (Config)typeof(Config).GetMethod("LoadConfig", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            Assert.Equal("saved@example.com", loaded.LastLogin);
            Assert.Equal(321, loaded.Width);
            Assert.Equal(new[] { "saved@example.com", "other@example.com" }, new List<string>(Cast(loaded.Logins)));
        }

        /// <summary>
        /// StringCollection is non-generic, so each item is yielded as a string to allow comparison
        /// with an array.
        /// </summary>
        private static IEnumerable<string> Cast(System.Collections.Specialized.StringCollection items)
        {
            foreach (var item in items) yield return item;
        }
    }

    public class DatabaseTests
    {
        [Fact]
        public void ConfigDatabaseRunsParameterizedQueriesScalarsAndBulk()
        {
            IDatabase db = DB.Config();
            Assert.True(File.Exists(Path.Combine(ApplicationSettings.CommonApplicationDataFolder, SqliteDatabaseFactory.configDbFileName)));
            Assert.Equal(ApplicationSettings.VersionString, db.ExecuteScalar<string>("SELECT Value FROM Settings WHERE Key = ?", "Version"));
            // Rows from earlier runs are removed so the count below is exactly 20.
            db.ExecuteNonQuery("DELETE FROM Settings WHERE Key LIKE 'test.%'");
            using (var connection = db.GetNewConnection())
            {
                connection.Open();
                // ExecuteInBulk wraps the twenty inserts on the opened connection, reusing one
                // command with new parameter values each time.
                using (db.ExecuteInBulk(connection))
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = "INSERT INTO Settings (Key, Value) VALUES (?, ?)";
                    for (int n = 0; n < 20; n++)
                        db.ExecuteNonQuery(command, "test." + n, n.ToString());
                }
            }
            Assert.Equal(20, db.ExecuteScalar<long>("SELECT COUNT(*) FROM Settings WHERE Key LIKE ?", "test.%"));
            var row = db.ExecuteQueryOne("SELECT Value FROM Settings WHERE Key = ?", "test.7");
            Assert.Equal("7", row.As<string>("Value"));
        }

        [Fact]
        public void NewProtectDatabaseWorksOnItsFirstOpen()
        {
            string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(root);
            try
            {
                IDatabase db = new SqliteDatabaseFactory(root, "user@example.com").NewProtectDatabase();
                // The protect database file is named S plus the login plus .db in the root folder,
                // and it starts with an empty Sessions table.
                Assert.True(File.Exists(Path.Combine(root, "Suser@example.com.db")));
                Assert.Equal(0, db.GetRowCount("Sessions"));
                // Without a login the factory returns a NullConnectionDatabase.
                Assert.IsType<NullConnectionDatabase>(new SqliteDatabaseFactory(root).NewProtectDatabase());
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }
    }

    public class DatabaseValueTests
    {
        [Fact]
        public void ColumnExistsFindsTheConfigColumns()
        {
            IDatabase db = DB.Config();
            // Column names match regardless of case: "value" finds the Value column.
            Assert.True(db.ColumnExists("Settings", "value"));
            Assert.False(db.ColumnExists("Settings", "Missing"));
        }

        [Fact]
        public void NullAndNullableValuesConvert()
        {
            var row = new DatabaseRow();
            row.Add("Empty", null);
            row.Add("Count", 5L);
            // A null value converts to default(int), 0, and a long converts to int?.
            Assert.Equal(0, row.As<int>("Empty"));
            Assert.Equal(5, row.As<int?>("Count"));
            Assert.Equal(5, DB.Config().ExecuteScalar<int?>("SELECT 5"));
        }
    }

    public class RulesTests
    {
        [Fact]
        public void CircularDictionaryEvictsTheOldestKey()
        {
            var removed = new List<string>();
            // Capacity 2: the third Add evicts the oldest key, 1, and raises ValueRemoved with its
            // value.
            var dictionary = new CircularDictionary<int, string>(2);
            dictionary.ValueRemoved += removed.Add;
            dictionary.Add(1, "one");
            dictionary.Add(2, "two");
            dictionary.Add(3, "three");
            Assert.Equal(new[] { "one" }, removed);
            Assert.False(dictionary.ContainsKey(1));
            Assert.Equal(2, dictionary.Count);
        }

        [Fact]
        public void BackupTypeHasEveryBitOfTheValue()
        {
            // Has is true only when every bit of the argument is set, so None, having no bits,
            // always passes.
            Assert.True((BackupType.Online | BackupType.Scheduled).Has(BackupType.Online));
            Assert.False(BackupType.Online.Has(BackupType.Online | BackupType.Exchange));
            Assert.True(BackupType.Exchange.Has(BackupType.None));
        }

        [Fact]
        public void UpdateInfoRefusesAnEmptyEulaAddress()
        {
            // An empty address is refused with ArgumentNullException, just as null would be.
            Assert.Throws<ArgumentNullException>(() => new UpdateInfo(new Version(1, 0), ""));
        }
    }
}
