/*
 * A response counts as successful only if it is non-null and its Status header parses to a
 * non-zero integer; a missing or unparsable header fails.
 */
using System.Net;

namespace DorbeVex.SAgent
{
  public static class WebResponseExtensions
  {
    public static bool IsSuccessful(this WebResponse response)
    {
      if (response == null)
        return false;

      int status;
      int.TryParse(response.Headers["Status"], out status);

      return !(status == 0);
    }
  }
}
