using System;
using DorbeVex.Common.Logging;
using DorbeVex.Common.DB.Schemas;

namespace DorbeVex.Common.DB
{
    /// <summary>
    /// Bridge access to database objects.
    /// </summary>
    public static class DB
    {
        /// <summary>
        /// Factory to be used for all database access
        /// </summary>
        private static IDatabaseFactory factory = new SqliteDatabaseFactory(ApplicationSettings.CommonApplicationDataFolder);

        /// <summary>
        /// The database factory this database uses.
        /// </summary>
        /// <exception cref="ArgumentNullException">This value cannot be null.</exception>
        public static IDatabaseFactory Factory
        {
            get { return factory; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }

                // Replacing the factory clears all three cached databases, so each is rebuilt from
                // the new factory the next time it is requested.
                factory = value;
                config_db = null;
                recover_db = null;
                protect_db = null;
            }
        }

        /// <summary>
        /// The recover database instance.
        /// </summary>
        private static volatile IDatabase recover_db;

        /// <summary>
        /// Locking object that ensures just one thread can create database objects.
        /// </summary>
        private static readonly object _locker = new object();

        /// <summary>
        /// Database that can be recovered for Backup Revert Recover.
        /// </summary>
        /// <returns>A IDatabase object to be used.</returns>
        public static IDatabase Recover()
        {
            // Double-checked locking: the volatile read skips the lock once the database exists,
            // and the second check inside the lock stops two threads from both creating it.
            if (recover_db == null)
            {
                // One lock is shared by all three databases, so creating one database briefly
                // blocks creating the others.
                lock (_locker)
                {
                    if (recover_db == null)
                    {
                        recover_db = factory.NewRecoverDatabase();
                    }

                }
            }

            return recover_db;
        }

        /// <summary>
        /// The configuration database instance.
        /// </summary>
        private static volatile IDatabase config_db;

        /// <summary>
        /// Database that stores application configuration.
        /// </summary>
        /// <returns>A IDatabase to use to store any user configuration.</returns>
        public static IDatabase Config()
        {
            if (config_db == null)
            {
                lock (_locker)
                {
                    if (config_db == null)
                    {
                        config_db = factory.NewConfigDatabase();
                    }
                }
            }

            return config_db;
        }

        /// <summary>
        /// The protect database instance.
        /// </summary>
        private static volatile IDatabase protect_db;

        /// <summary>
        /// Database that stored data used in protecting your backup.
        /// </summary>
        /// <returns>A IDatabase for storing your protect details.</returns>
        public static IDatabase Protect()
        {
            if (protect_db == null)
            {
                lock (_locker)
                {
                    if (protect_db == null)
                    {
                        protect_db = factory.NewProtectDatabase();
                    }
                }
            }

            return protect_db;
        }
    }
}
