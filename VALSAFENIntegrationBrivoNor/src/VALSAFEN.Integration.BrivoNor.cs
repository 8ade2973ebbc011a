/*
 * Exposes a COM component that answers a 32-character challenge only when the account from the
 * last saved login holds an ExchangeDR license. CheckExchangeLicense loads that login from the
 * config provider, fetches the stored password from the account repository, authenticates, then
 * filters the account's licenses. On success it returns the challenge's lowercase MD5 hex digest.
 * Every failure is caught and mapped to a LicenseResult code instead of being thrown to the COM
 * caller.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using VALSAFEN.Contracts.Infiniscale.UserAccount;
using DorbeVex.Client.Library;
using DorbeVex.Client.Library.AppServices;
using DorbeVex.Client.Library.Core.User;
using DorbeVex.Client.Library.Exceptions;
using DorbeVex.Client.Library.Repositories;
using DorbeVex.Common;
using DorbeVex.Common.Logging;


namespace VALSAFEN.Integration.BrivoNor
{
    /// <summary>
    /// The fixed GUID keeps the COM identity stable, so changing it breaks clients registered
    /// against the current one.
    /// </summary>
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [Guid("5EBFDAD9-46A5-4579-A112-2D3CB1AB6591")]
    public interface IBrivoNor
    {
        LicenseResult CheckExchangeLicense(string msg, out string response);
    }

    /// <summary>
    /// ClassInterfaceType.None means COM clients reach the methods only through IBrivoNor.
    /// </summary>
    [ComVisible(true)]
    [Guid("0FD4C1C2-AA1F-4F7F-8D38-E0DFCDB72152")]
    [ClassInterface(ClassInterfaceType.None)]
    public class BrivoNor : IBrivoNor
    {
        private static readonly string AssemblyFolder = Path.GetDirectoryName(Assembly.GetAssembly(typeof(BrivoNor)).Location);
        private static ILog _ourLogger;
        private readonly IAccountService _accountService;
        private readonly IAccountRepository _accountRepository;
        private readonly IConfigProvider _configProvider;

        /// <summary>
        /// Lets callers supply their own repository, service and config provider instead of the
        /// defaults.
        /// </summary>
        public BrivoNor(IAccountRepository acountRepository, IAccountService accountService, IConfigProvider configProvider)
        {
            _accountRepository = acountRepository;
            _accountService = accountService;
            _configProvider = configProvider;
        }

        /// <summary>
        /// COM activation uses this parameterless constructor, so COM clients always get the global
        /// repository and new default service and config instances.
        /// </summary>
        public BrivoNor()
        {
            _accountRepository = Global.AccountRepository;
            _accountService = new AccountService();
            _configProvider = new ConfigProvider();
        }

        /// <summary>
        /// response stays empty unless a license is found.
        /// </summary>
        public LicenseResult CheckExchangeLicense(string msg, out string response)
        {
            response = string.Empty;
            try
            {
                // Only the length is checked, so any 32-character string passes; null or other
                // lengths yield InvalidInputParameters.
                if (msg == null || msg.Length != 32)
                    throw new ArgumentException("msg parameter isn't encrypted with MD5 hash.");

                Log.Debug("CheckExchangeLicense called with \"{0}\"", msg);
                var config = _configProvider.LoadConfig();
                Log.Debug("config.LastLogin = \"{0}\"", config.LastLogin);
                // A missing login becomes an AuthException, which the caller sees as
                // LicenseInvalid.
                if (string.IsNullOrEmpty(config.LastLogin))
                    throw new AuthException("Client isn't logged in.");
                var accountPassword = _accountRepository.GetAccountPassword(config.LastLogin);

                _accountService.Authenticate(new UserCredentials(config.LastLogin, accountPassword));
                var availableproduct = _accountService.GetLicenses(config.LastLogin, accountPassword);
                // Any number of matching ExchangeDR licenses, one or more, counts as valid.
                var licenses = availableproduct.FindAll(l => l.Product == Products.ExchangeDR);
                LicenseResult rs;
                if (licenses.Count > 0)
                {
                    rs = LicenseResult.LicenseValid;
                    response = MD5(msg);
                }
                else
                    rs = LicenseResult.LicenseInvalid;

                Log.Debug("CheckExchangeLicense: response = \"{0}\"; result = \"{1}\"", response, rs.ToString());
                return rs;
            }
            catch (ArgumentException exc)
            {
                Log.Error(exc);
                return LicenseResult.InvalidInputParameters;
            }
            catch (ComputeHashException hashExc)
            {
                Log.Error(hashExc);
                return LicenseResult.InternalError;
            }
            catch (ConnectionException connExc)
            {
                Log.Error(connExc);
                return LicenseResult.NoInternetConnection;
            }
            catch (AuthException authExc)
            {
                // Authentication failures are reported as an invalid license, not as an error.
                Log.Error(authExc);
                return LicenseResult.LicenseInvalid;
            }
            catch (Exception exc)
            {
                Log.Error(exc);
                return LicenseResult.InternalError;
            }
        }

        /// <summary>
        /// Returns the 16-byte digest of the UTF-8 bytes as 32 lowercase hex characters.
        /// </summary>
        private static string MD5(string input)
        {
            var result = new StringBuilder();
            try
            {
                var md5Hasher = System.Security.Cryptography.MD5.Create();
                var data = md5Hasher.ComputeHash(Encoding.UTF8.GetBytes(input));
                for (var i = 0; i < data.Length; i++)
                    result.Append(data[i].ToString("x2"));
            }
            catch (Exception e)
            {
                // Wrapping lets the caller map hashing failures to InternalError.
                throw new ComputeHashException(e);
            }

            return result.ToString();
        }

        internal static ILog Log
        {
            // Created on first use, writing to the folder of this assembly with LogLevel.Error.
            get { return _ourLogger ?? (_ourLogger = new FileLogger(AssemblyFolder, "VALSAFENBrivoNor", LogLevel.Error)); }
        }
    }

    [ComVisible(true)]
    public enum LicenseResult
    {
        /// <summary>
        /// Values are implicit, so COM callers see 0 to 4 in this order; reordering changes the
        /// numbers they receive.
        /// </summary>
        LicenseValid,
        LicenseInvalid,
        InvalidInputParameters,
        NoInternetConnection,
        InternalError
    }

    internal class ComputeHashException : Exception
    {
        public ComputeHashException(Exception innerException)
            : base("Can't compute MD5 hash", innerException)
        {
        }
    }
}
