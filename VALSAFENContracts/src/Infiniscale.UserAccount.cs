// Server contracts written from the client's callers.
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace VALSAFEN.Contracts.Infiniscale.UserAccount
{
    [DataContract]
    public enum Products
    {
        [EnumMember] ExchangeDR = 0
    }

    [DataContract]
    public class ProductLicense
    {
        [DataMember] public Products Product { get; set; }
    }

    [ServiceContract]
    public interface IUserAccountService
    {
        [OperationContract]
        UserAccountInfo Authenticate(string login, string password);

        [OperationContract]
        List<ProductLicense> GetLicenses(string login, string password);

        /// <summary>
        /// Sets the account's e-mail report settings; false when the login or password does not fit.
        /// </summary>
        [OperationContract]
        bool SaveEmailReportSettings(string login, string password, bool sendEmailReports, string[] emails);
    }

    /// <summary>
    /// The account data of a sign-in; Error is the server's reason when it refuses one.
    /// </summary>
    [DataContract]
    public class UserAccountInfo
    {
        [DataMember] public string Error { get; set; }
        [DataMember] public DateTime ExpirationDate { get; set; }
        [DataMember] public long SpaceInBytes { get; set; }
        [DataMember] public string AuthenticationToken { get; set; }
        [DataMember] public string[] Emails { get; set; }
        [DataMember] public bool SendEmailReports { get; set; }
    }
}
