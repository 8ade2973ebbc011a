/*
 * Exception for failed package uploads. The wrapping form has an empty message and keeps the file
 * baseline or package being processed as Target.
 */
namespace DorbeVex.SAgent
{
  using System;

  using DorbeVex.Client.Library.Core;
  using DorbeVex.Client.Library.Exceptions;

  public class CloudPackageException : VALSAFENException
  {
    public CloudPackageException(string message) : base(message) { }

    public CloudPackageException(Exception innerException, DataUnit target)
      : base(string.Empty, innerException)
    {
      this.Target = target;
    }

    public DataUnit Target { get; private set; }
  }
}
