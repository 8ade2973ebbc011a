/*
 * Carries an account name and password as a data contract; deserialization fails when Name is
 * absent, while Pwd may be left out.
 */
using System;
using System.Runtime.Serialization;

namespace DorbeVex.SAgent.Contracts
{
    [DataContract]
    public class Credentials
    {
        [DataMember(IsRequired=true)]
        public String Name
        {
            get;
            set;
        }

        [DataMember]
        public String Pwd
        {
            get;
            set;
        }
    }
}
