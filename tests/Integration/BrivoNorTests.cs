/*
 * Exercises BrivoNor.CheckExchangeLicense against a StandIn server running in this process, with
 * Config.Instance.LastLogin choosing which saved account gets checked. One test signs in the valid
 * default account first. The other runs the error results in an order where each step relies on
 * the state the last one left, and the final step comes after the server has been disposed.
 */
using System.IO;
using DorbeVex.Client.Library;
using DorbeVex.Client.Library.AppServices;
using DorbeVex.Client.Library.Core.User;
using DorbeVex.Common;
using VALSAFEN.Integration.BrivoNor;
using Xunit;

namespace DorbeVex.Tests.Integration
{
    public class BrivoNorTests
    {
        /// <summary>
        /// Thirty-two characters long; the five-character "short" below gets InvalidInputParameters
        /// instead.
        /// </summary>
        private const string Message = "0123456789abcdef0123456789abcdef";

        private static string LogFile
        {
            // The log sits in the folder of the BrivoNor assembly and is read whole, so an entry
            // written by any earlier call also satisfies Contains.
            get { return Path.Combine(Path.GetDirectoryName(typeof(BrivoNor).Assembly.Location), "VALSAFENBrivoNor"); }
        }

        [Fact]
        public void SignedInAccountIsRefusedTheExchangeLicence()
        {
            using (new StandIn())
            {
                Account account = new AccountService().Authenticate(new UserCredentials(StandIn.Login, StandIn.Password));
                // Equals the fourth field of the first default account line that StandIn writes.
                Assert.Equal(1073741824, account.Info.SpaceInBytes);
                // StringCollection is only a non-generic IEnumerable, so the helper below wraps it
                // for Assert.Contains.
                Assert.Contains(StandIn.Login, Config.Instance.Logins.Cast());
                Config.Instance.LastLogin = StandIn.Login;
                string response;
                Assert.Equal(LicenseResult.LicenseInvalid, new BrivoNor().CheckExchangeLicense(Message, out response));
                Assert.Equal(string.Empty, response);
            }
        }

        [Fact]
        public void ErrorPathsGiveTheirResults()
        {
            string response;
            Assert.Equal(LicenseResult.InvalidInputParameters, new BrivoNor().CheckExchangeLicense("short", out response));
            Assert.Contains("MD5", File.ReadAllText(LogFile));

            Config.Instance.LastLogin = string.Empty;
            // No StandIn server runs at this point, yet an empty LastLogin still gives
            // LicenseInvalid rather than NoInternetConnection.
            Assert.Equal(LicenseResult.LicenseInvalid, new BrivoNor().CheckExchangeLicense(Message, out response));

            Config.Instance.LastLogin = "old@example.com";
            // Saves the second default StandIn account, whose end date has already passed, so the
            // check below logs "expired".
            Global.AccountRepository.Save(new Account("old@example.com", "pw", new VALSAFEN.Contracts.Infiniscale.UserAccount.UserAccountInfo()));
            using (new StandIn())
            {
                Assert.Equal(LicenseResult.LicenseInvalid, new BrivoNor().CheckExchangeLicense(Message, out response));
                Assert.Contains("expired", File.ReadAllText(LogFile));
            }
            // Leaving the using block disposed the server, so the same call now gives
            // NoInternetConnection.
            Assert.Equal(LicenseResult.NoInternetConnection, new BrivoNor().CheckExchangeLicense(Message, out response));
        }
    }

    internal static class StringCollectionExtensions
    {
        public static System.Collections.Generic.IEnumerable<string> Cast(this System.Collections.Specialized.StringCollection items)
        {
            // Yields each item as a string so that generic assertions can enumerate the
            // collection.
            foreach (var item in items) yield return item;
        }
    }
}
