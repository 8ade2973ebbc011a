/*
 * Builds the agent's cloud errors, either from a failed server response or for checksum and size
 * mismatches found on upload. FromWebResponse reads two response headers, decodes them from Base64
 * as UTF-8 text and copies the decoded error type into two read-only flags. The mismatch factories
 * only format a message, so their exceptions always report both flags as false.
 */
using System;
using System.Net;
using System.Text;
using DorbeVex.Client.Library.Exceptions;
using DorbeVex.Common;

namespace DorbeVex.SAgent
{
    public class CloudException : VALSAFENException
    {
        public CloudException(string message, Exception innerException) : base(message, innerException) { }

        public CloudException(string message) : base(message) { }

        public static CloudException FromWebResponse(WebResponse response)
        {
            // Both headers carry Base64-encoded UTF-8 text, and Convert.FromBase64String throws
            // FormatException on malformed input. A header that is missing or empty skips
            // decoding.
            var message = response.Headers["X-VALSAFEN-Error-Message"];

            if (!string.IsNullOrEmpty(message))
            {
                message = Encoding.UTF8.GetString(Convert.FromBase64String(message));
            }

            var errorType = response.Headers["X-VALSAFEN-Error-Type"];

            bool isWarning = false;
            bool isIOError = false;
            if (!string.IsNullOrEmpty(errorType))
            {
                // Matching ignores case, so "Warning" and "IO_ERROR" both count. At most one flag
                // can be true, and both stay false when the type header is absent or has another
                // value.
                isWarning = Encoding.UTF8.GetString(Convert.FromBase64String(errorType)).Equals("warning", StringComparison.OrdinalIgnoreCase);
                isIOError = Encoding.UTF8.GetString(Convert.FromBase64String(errorType)).Equals("io_error", StringComparison.OrdinalIgnoreCase);
            }


            // This also catches a header that decodes to empty text, so the exception always
            // carries a readable message.
            if (string.IsNullOrEmpty(message)) message = "Server Error";

            var exception = new CloudException(message);
            exception.isWarning = isWarning;
            exception.isIOError = isIOError;

            return exception;
        }

        /// <summary>
        /// Only FromWebResponse sets this, so exceptions built through the constructors always
        /// report false.
        /// </summary>
        private bool isWarning = false;
        public bool IsWarning
        {
            get { return isWarning; }
        }

        private bool isIOError = false;
        public bool IsIOError
        {
            get { return isIOError; }
        }

        public static CloudException CheckSumMismatch(string clientCRC, string cloudCRC, long clientSize, string path, long chunkSize)
        {
            return new CloudException(string.Format("Checksum mismatch in Local file ({0} bytes, {2}) and Cloud version ({0} bytes, {3}) for {4} (Chunk size of {5} bytes, {6}), try increasing the chunk size. If the problem persists, try turning off / on DorbeVex.", clientSize, clientSize.ToSizeString(4), clientCRC, cloudCRC, path, chunkSize, chunkSize.ToSizeString(4)));

        }

        public static CloudException SizeMismatch(long clientSize, long cloudSize, string path, long chunkSize)
        {
            // The difference is absolute, so a client size of 1000 with a cloud size of 900 or
            // 1100 reports 100 bytes either way.
            var diff = Math.Abs(clientSize - cloudSize);

            return new CloudException(string.Format("Size mismatch in Local file ({0} bytes, {1}) and Cloud version ({2} bytes, {3}). There is a discrepancy of {4} bytes, {5}, between uploaded parts of {6} (Chunk size of {7} bytes, {8}), occasionally encountered with very large uploads. This is safe as it means the destination file will be uploaded again.", clientSize, clientSize.ToSizeString(4), cloudSize, cloudSize.ToSizeString(4), diff, diff.ToSizeString(4), path, chunkSize, chunkSize.ToSizeString(4)));
        }
    }
}
