/*
 * Keeps the remembered accounts in an Accounts table of the given database, which the constructor
 * creates when it is missing, so every other method can run right after construction. Each row
 * holds the login, the password, the last backup time as ticks and the account's UserAccountInfo
 * as XML. Save writes a whole row and Load reads one back into an Account.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using DorbeVex.Client.Library.Core.User;
using DorbeVex.Common.DB;
using VALSAFEN.Contracts.Infiniscale.UserAccount;

namespace DorbeVex.Client.Library.Repositories
{
    public interface IAccountRepository
    {
        string GetAccountPassword(string login);
        void Save(Account account);
    }

    /// <summary>
    /// The remembered accounts, in the config database.
    /// </summary>
    public class AccountRepository : IAccountRepository
    {
        private static readonly DataContractSerializer InfoSerializer = new DataContractSerializer(typeof(UserAccountInfo));
        private readonly IDatabase database;

        public AccountRepository(IDatabase database)
        {
            this.database = database;
            // Login is the primary key with COLLATE NOCASE, so "Bob" and "bob" are one row and
            // Save with either replaces it.
            database.ExecuteNonQuery("CREATE TABLE IF NOT EXISTS Accounts (Login TEXT PRIMARY KEY COLLATE NOCASE, Password TEXT, LastBackupTime INTEGER, Info TEXT)");
        }

        public string GetAccountPassword(string login)
        {
            return database.ExecuteScalar<string>("SELECT Password FROM Accounts WHERE Login = ?", login);
        }

        /// <summary>
        /// The last backup time of the account, or <see cref="DateTime.MinValue"/> when it never backed up.
        /// </summary>
        public DateTime LastBackupTime(string login)
        {
            // The time is stored as ticks, so a stored 0 gives DateTime.MinValue.
            return new DateTime(database.ExecuteScalar<long>("SELECT LastBackupTime FROM Accounts WHERE Login = ?", login));
        }

        public IList<string> GetAllLogins()
        {
            var logins = new List<string>();
            // The ordering uses the column's NOCASE collation, so letter case does not change the
            // order.
            foreach (DatabaseRow row in database.ExecuteQuery("SELECT Login FROM Accounts ORDER BY Login"))
                logins.Add(row.As<string>("Login"));
            return logins;
        }

        public Account Load(string login)
        {
            DatabaseRow row = database.ExecuteQueryOne("SELECT Login, Password, LastBackupTime, Info FROM Accounts WHERE Login = ?", login);
            // An unknown login gives null instead of an exception.
            if (row == null)
                return null;
            using (var reader = new StringReader(row.As<string>("Info")))
            using (var xml = System.Xml.XmlReader.Create(reader))
            {
                // Info must hold the XML that Save writes with the same serializer.
                var info = (UserAccountInfo)InfoSerializer.ReadObject(xml);
                return new Account(row.As<string>("Login"), row.As<string>("Password"), info) { LastBackupTime = new DateTime(row.As<long>("LastBackupTime")) };
            }
        }

        public void Save(Account account)
        {
            using (var writer = new StringWriter())
            {
                // The XmlWriter is disposed before writer.ToString() is read, so all of its output
                // is flushed into the StringWriter.
                using (var xml = System.Xml.XmlWriter.Create(writer))
                    InfoSerializer.WriteObject(xml, account.Info);
                // The Kind of the DateTime is not stored, and Load rebuilds it from the ticks
                // alone.
                database.ExecuteNonQuery("INSERT OR REPLACE INTO Accounts (Login, Password, LastBackupTime, Info) VALUES (?, ?, ?, ?)",
                    account.Login, account.Password, account.LastBackupTime.Ticks, writer.ToString());
            }
        }
    }
}
