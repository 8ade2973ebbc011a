using System;

namespace DorbeVex.Common.Exceptions
{
    /// <summary>
    /// Exception to throw when a shutdown is requist is made to safely bail out of deep code
    /// </summary>
    public class ApplicationShutdownException: ApplicationException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ApplicationShutdownException"/> class.
        /// </summary>
        public ApplicationShutdownException()
        {
        }
    }
}
