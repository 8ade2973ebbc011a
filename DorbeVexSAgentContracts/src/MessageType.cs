using System.Runtime.Serialization;

namespace DorbeVex.SAgent.Contracts
{
    /// <summary>
    /// Members are exchanged by name; Warning, Notify and Error take 1, 2 and 3 by declaration
    /// order.
    /// </summary>
    [DataContract]
    public enum MessageType : byte
    {
        [EnumMember]
        Info = 0,			// used for information messages
        [EnumMember]
        Warning,			// used for non-critical issues
        [EnumMember]
        Notify,			// used for online notifications of volume uploads and completions
        [EnumMember]
        Error,				// used for critical issues
        [EnumMember]
        Status				// used for changes of the agent's state, such as waiting for the connection
    }
}
