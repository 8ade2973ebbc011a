using System;
using System.IO;
using System.Reflection;
using DorbeVex.Common.Logging;
using DorbeVex.Common.DB.Schemas;

namespace DorbeVex.Common.DB
{
    /// <summary>
    /// Factory for creating SQLite databases; this factory creates the database objects.
    /// </summary>
    public class SqliteDatabaseFactory : IDatabaseFactory
    {
        /// <summary>
        /// The file name of the configuration database in the root folder.
        /// </summary>
        public const string configDbFileName = "SStorage.db";

        /// <summary>
        /// Protect database file name.
        /// </summary>
        private readonly string protectDbFileName;

        /// <summary>
        /// Recovery database file name.
        /// </summary>
        private readonly string recoverDbFileName;

        /// <summary>
        /// The root path of the databases.
        /// </summary>
        private readonly string rootPath;

        /// <summary>
        /// Contains the logging mechanism 
        /// </summary>
        private static readonly ILog log;

        /// <summary>
        /// Initializes the <see cref="SqliteDatabaseFactory"/> class.
        /// </summary>
        static SqliteDatabaseFactory()
        {
            log = LogManager.GetLog("Database");
            // Registered once per AppDomain in the static constructor, before any SQLite type is
            // loaded, so the handler is in place when the provider assembly is first resolved.
            AppDomain.CurrentDomain.AssemblyResolve += ResolveAssembly;
        }

        /// <summary>
        /// Initialize a new instance of the <see cref="SqliteDatabaseFactory"/> class.
        /// </summary>
        /// <param name="rootPath">The root path of the database.</param>
        public SqliteDatabaseFactory(string rootPath)
            : this(rootPath, string.Empty)
        {
        }

        /// <summary>
        /// Initialize a new instance of the <see cref="SqliteDatabaseFactory"/> class.
        /// </summary>
        /// <param name="rootPath">The root path of the database.</param>
        /// <param name="userName">Name of the user.</param>
        public SqliteDatabaseFactory(string rootPath, string userName)
        {
            Guard.AgainstNullOrEmpty(rootPath, "rootPath");

            this.rootPath = rootPath;

            // With no user name, both file names stay null, so the recover and protect databases
            // become NullConnectionDatabase instances. The config file is named even without a
            // user.
            if (!string.IsNullOrEmpty(userName))
            {
                protectDbFileName = string.Format("S{0}.db", userName);
                recoverDbFileName = string.Format("R{0}.db", userName);
            }
        }

        #region Implementation of IDatabaseFactory

        /// <summary>
        /// Returns a new instance of the configuration database.
        /// </summary>
        /// <returns>A database for application configuration to use.</returns>
        public IDatabase NewConfigDatabase()
        {
            return CreateSqliteDatabase(Path.Combine(rootPath, configDbFileName), new DbSchemaConfig(), log);
        }

        /// <summary>
        /// Returns a new instance of the recovery database.
        /// </summary>
        /// <returns>A database for recovery files to use.</returns>
        public IDatabase NewRecoverDatabase()
        {
            if (!string.IsNullOrEmpty(recoverDbFileName))
            {
                return CreateSqliteDatabase(Path.Combine(rootPath, recoverDbFileName), new DbSchemaRecover(), log);
            }

            return new NullConnectionDatabase();
        }

        /// <summary>
        /// Returns a new instance of the protector database.
        /// </summary>
        /// <returns>A database for protection files to use.</returns>
        public IDatabase NewProtectDatabase()
        {
            if (!string.IsNullOrEmpty(protectDbFileName))
            {
                return CreateSqliteDatabase(Path.Combine(rootPath, protectDbFileName), new DbSchemaProtect(), log);
            }
            
            return new NullConnectionDatabase();
        }

        #endregion

        /// <summary>
        /// Creates a SQLite database or returns one if it already exist at the <paramref name="filePath"/> location.
        /// </summary>
        /// <param name="filePath">The full file path where the database exist or should be created.</param>
        /// <param name="schema">The database schema to implement.</param>
        /// <param name="log">The log mechanism for the database.</param>
        /// <returns>The SQLiteDatabase instance.</returns>
        private Database CreateSqliteDatabase(string filePath, DbSchema schema, ILog log)
        {
            Database database = new Database(new SqliteDatabaseAdapter(filePath))
            {
                Log = log
            };

            // A missing file or an empty file, for example one created but never written, gets the
            // schema. An existing file with content is trusted as it is and no migration is run.
            if (!File.Exists(filePath) || new FileInfo(filePath).Length == 0)
            {
                schema.Generate(database);
                
                // Only the config schema defines a Settings table.
                if (schema is DbSchemaConfig)
                    database.ExecuteNonQuery("INSERT INTO Settings (Key, Value) VALUES ('Version', ?)", ApplicationSettings.VersionString);
            }

            // Runs on every open, not only when the file is created.
            Security.AddSecurityRightsToFile(filePath);

            return database;
        }

        /// <summary>
        /// Resolves the assembly.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="System.ResolveEventArgs"/> instance containing the event data.</param>
        /// <returns>The loaded SQLite assembly, or null if it is not the requested one.</returns>
        private static Assembly ResolveAssembly(object sender, ResolveEventArgs args)
        {
            if (args.Name.StartsWith("System.Data.SQLite", StringComparison.OrdinalIgnoreCase))
            {
                string path = Assembly.GetAssembly(typeof(DB)).Location;
                string dir = Path.GetDirectoryName(path);
                // The handler removes itself on the first request for SQLite, so a later failed
                // load is not retried.
                AppDomain.CurrentDomain.AssemblyResolve -= ResolveAssembly;

                if (!string.IsNullOrEmpty(dir))
                {
                    // The native SQLite build depends on the process bitness, so the x64 or x86
                    // subfolder next to this assembly is chosen to match.
                    string arch = Path.Combine(dir, PlatformCheck.Is64BitProcess ? "x64" : "x86");
                    return Assembly.LoadFile(Path.Combine(arch, "System.Data.SQLite.DLL"));
                }
                
            }

            // Returning null lets the runtime continue its normal lookup for any other assembly.
            return null;
        }
    }

}
