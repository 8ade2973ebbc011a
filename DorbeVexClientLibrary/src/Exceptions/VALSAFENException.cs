using System;

namespace DorbeVex.Client.Library.Exceptions
{
    /// <summary>
    /// The base of the errors that the backup reports.
    /// </summary>
    public class VALSAFENException : Exception
    {
        public VALSAFENException(string message)
            : base(message)
        {
        }

        public VALSAFENException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
