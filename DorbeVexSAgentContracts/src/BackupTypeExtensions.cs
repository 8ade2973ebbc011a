using System;

namespace DorbeVex.SAgent.Contracts
{
    /// <summary>
    /// Flag tests for BackupType; a combined value only matches when every one of its bits is set
    /// in the receiver.
    /// </summary>
    public static class BackupTypeExtensions
    {
        /// <summary>
        /// Determines whether the specified BT enum contains the other BT value. If the value is None, return True
        /// </summary>
        /// <param name="btype">The BT enum to match against.</param>
        /// <param name="value">The value to match with the BT enum.</param>
        /// <returns>Whether the BT contains the value.</returns>
        public static Boolean Has(this BackupType btype, BackupType value)
        {
            try
            {
                // None is zero, so it always matches; Online|Exchange (3) tested against Online
                // (1) gives 1, a match.
                return (btype & value) == value;
            }
            catch
            {
                return false;
            }
        }
    }
}
