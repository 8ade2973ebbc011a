using System.Runtime.Serialization;

namespace DorbeVex.SAgent.Contracts
{
    /// <summary>
    /// Values cross the service boundary by member name, so renaming a member breaks existing
    /// clients.
    /// </summary>
    [DataContract]
    public enum AgentStatus : byte
    {
        [EnumMember]
        Idle=0,		// the agent's status when its idle, no processes are currently running
        [EnumMember]
        Running=1,	// the agent's status when it's running a process
        [EnumMember]
        Paused=2,	// the agent's status when the running process has been paused
        /// <summary>
        /// Cancel is a request polled by a worker thread, not a finished state.
        /// </summary>
        [EnumMember]
        Cancel=3	// while in a process, when the process is no longer needed, the status is set to cancel. 
    }							// a thread will check this status and close when it's set to cancel.
}
