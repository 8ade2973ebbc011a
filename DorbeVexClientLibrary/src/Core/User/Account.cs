using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using DorbeVex.Client.Library.Core.Backup;
using DorbeVex.Common;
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

        public long AccountSpaceInBytes
        {
            get { return Info.SpaceInBytes; }
        }

        /// <summary>
        /// Whether that many bytes fit in the account's space.
        /// </summary>
        public bool IsAllowedToBackup(long size)
        {
            return size <= AccountSpaceInBytes;
        }

        public string AuthenticationToken
        {
            get { return Info.AuthenticationToken; }
        }

        public bool SendEmailReport
        {
            get { return Info.SendEmailReports; }
        }

        public IEnumerable<string> EmailsAddresses
        {
            get { return Info.Emails ?? new string[0]; }
        }

        public bool HasEmailAddress
        {
            get { return Info.Emails != null && Info.Emails.Length > 0; }
        }

        public string EmailAddressToSendReportsTo
        {
            get { return string.Join(", ", EmailsAddresses); }
        }

        /// <summary>
        /// The key that the account's files are encrypted with, made from its login and password.
        /// </summary>
        public string EncKey()
        {
            using (var sha = SHA256.Create())
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(Login.ToLowerInvariant() + "\n" + Password)));
        }

        /// <summary>
        /// Signs in again for fresh account data, such as a new authentication token.
        /// </summary>
        public void RefreshInformation()
        {
            using (var service = WS.Init<IUserAccountService>())
            {
                UserAccountInfo info = service.Channel.Authenticate(Login, Password);
                if (!string.IsNullOrEmpty(info.Error))
                    throw new AppServices.AuthException(info.Error);
                Info = info;
            }
        }

        /// <summary>
        /// A file is cached for deltas when its extension and size are within the settings' limits.
        /// </summary>
        public bool ShouldCache(BackupsetFile file)
        {
            return ApplicationSettings.CanCache(file.DotExtension) && ApplicationSettings.CanCache(file.Size);
        }
    }
}
