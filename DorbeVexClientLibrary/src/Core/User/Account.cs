using System;
using VALSAFEN.Contracts.Infiniscale.UserAccount;

namespace DorbeVex.Client.Library.Core.User
{
    public class UserCredentials
    {
        public UserCredentials(string login, string password)
        {
            Login = login;
            Password = password;
        }

        public string Login { get; private set; }

        public string Password { get; private set; }
    }

    /// <summary>
    /// A signed-in account: its credentials and the account data the server gave.
    /// </summary>
    public class Account
    {
        public Account(string login, string password, UserAccountInfo info)
        {
            Login = login;
            Password = password;
            Info = info;
        }

        public string Login { get; private set; }

        public string Password { get; private set; }

        public UserAccountInfo Info { get; private set; }

        public DateTime LastBackupTime { get; set; }
    }
}
