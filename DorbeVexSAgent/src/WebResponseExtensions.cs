using System.Net;

namespace DorbeVex.SAgent
{
  public static class WebResponseExtensions
  {
    /// <summary>
    /// Null counts as failure.
    /// </summary>
    public static bool IsSuccessfull(this WebResponse wr)
    {
      if (wr == null)
        return false;

      int status;
      // A missing or non-numeric Status header parses to 0, which counts as failure.
      int.TryParse(wr.Headers["Status"], out status);

      return !(status == 0);
    }
  }
}
