// Server contracts written from the client's callers.
using System.Runtime.Serialization;

namespace VALSAFEN.Contracts.CentralManagement.Faults
{
    [DataContract]
    public class InvalidAuthenticationTokenFault
    {
        [DataMember] public string AuthenticationCode { get; set; }
    }
}
