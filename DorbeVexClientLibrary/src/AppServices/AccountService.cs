using System;
using System.Collections.Generic;
using System.Net;
using System.ServiceModel;
using DorbeVex.Client.Library.Core.User;
using DorbeVex.Client.Library.Exceptions;
using DorbeVex.Common;
using DorbeVex.Common.DB;
using VALSAFEN.Contracts.Infiniscale.UserAccount;

namespace DorbeVex.Client.Library.AppServices
{
    public interface IAccountService
    {
        Account Authenticate(UserCredentials credentials);
        List<ProductLicense> GetLicenses(string login, string password);
    }

    /// <summary>
    /// The server refused the credentials; the message is the server's reason.
    /// </summary>
    public class AuthException : Exception
    {
        public AuthException(string message)
            : base(message)
        {
        }
    }

    public class AccountService : IAccountService
    {
        /// <summary>
        /// Signs the account in. A signed-in account is remembered: its password in the account
        /// repository, its login in config.xml, and its protect and recover databases become the
        /// ones that <see cref="DB"/> opens, and it becomes <see cref="Global.Account"/>.
        /// </summary>
        public Account Authenticate(UserCredentials credentials)
        {
            UserAccountInfo info = Call(service => service.Authenticate(credentials.Login, credentials.Password));
            if (!string.IsNullOrEmpty(info.Error))
                throw new AuthException(info.Error);

            var account = new Account(credentials.Login, credentials.Password, info);
            account.LastBackupTime = Global.AccountRepository.LastBackupTime(account.Login);
            Global.AccountRepository.Save(account);
            Config.Instance.AddLogin(account.Login);
            Config.Instance.Save();
            DB.Factory = new SqliteDatabaseFactory(ApplicationSettings.CommonApplicationDataFolder, account.Login);
            Global.Account = account;
            return account;
        }

        public List<ProductLicense> GetLicenses(string login, string password)
        {
            return Call(service => service.GetLicenses(login, password));
        }

        private static T Call<T>(Func<IUserAccountService, T> call)
        {
            try
            {
                using (var service = WS.Init<IUserAccountService>())
                {
                    return call(service.Channel);
                }
            }
            catch (CommunicationException ex) when (!(ex is FaultException))
            {
                throw new ConnectionException(ex.Message);
            }
            catch (WebException ex)
            {
                throw new ConnectionException(ex.Message);
            }
            catch (TimeoutException ex)
            {
                throw new ConnectionException(ex.Message);
            }
        }
    }
}
