// Server contracts written from the client's callers.
using System;
using System.Runtime.Serialization;
using System.Text;

namespace VALSAFEN.Contracts.Shared
{
    /// <summary>
    /// ReturnCode and ResultCode number their members differently, with FileNotFound being 3 in one
    /// and 2 in the other, so a cast between them changes the meaning.
    /// </summary>
    [DataContract]
    public enum ReturnCode
    {
        [EnumMember] Success = 0,
        [EnumMember] StorageQuotaLimited = 1,
        [EnumMember] AuthenticationFailed = 2,
        [EnumMember] FileNotFound = 3
    }

    [DataContract]
    public enum ResultCode
    {
        [EnumMember] Success = 0,
        [EnumMember] AuthenticationFailed = 1,
        [EnumMember] FileNotFound = 2,
        [EnumMember] SizeMismatch = 3
    }

    public static class ResultCodeExtensions
    {
        /// <summary>
        /// Only Success counts; every other value, defined or not, gives false.
        /// </summary>
        public static bool IsSuccess(this ResultCode code)
        {
            return code == ResultCode.Success;
        }

        // The member name split into words ("SomeCode" -> "Some code"), or the number for an undefined value.
        public static string Description(this ResultCode code)
        {
            // An undefined value such as (ResultCode)9 gives "Unknown result code 9".
            if (!Enum.IsDefined(typeof(ResultCode), code))
                return "Unknown result code " + ((int)code).ToString();

            string name = code.ToString();
            var text = new StringBuilder(name.Length + 8);
            for (int i = 0; i < name.Length; i++)
            {
                char c = name[i];
                // A space goes only before a capital that follows a non-capital, so a run of
                // capitals stays together: SizeMismatch gives "Size mismatch" and
                // AuthenticationFailed gives "Authentication failed".
                if (i > 0 && char.IsUpper(c) && !char.IsUpper(name[i - 1]))
                {
                    text.Append(' ').Append(char.ToLowerInvariant(c));
                }
                else
                {
                    text.Append(c);
                }
            }
            return text.ToString();
        }
    }
}
