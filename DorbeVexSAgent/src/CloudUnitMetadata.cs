/*
 * Supplies upload headers as Base64 of UTF-8 text: the unit name, the login, and the parent path
 * with a trailing separator. Each value is computed once and cached, so a renamed unit needs a new
 * instance.
 */
namespace DorbeVex.SAgent
{
  using System;
  using System.IO;
  using System.Text;

  using DorbeVex.Client.Library.Core;
  using DorbeVex.Client.Library.Core.User;

  public class CloudUnitMetadata
  {
    private readonly Account account;
    private readonly DataUnit unit;
    private string login64;
    private string name64;
    private string parentPath64;

    public CloudUnitMetadata(Account account, DataUnit unit)
    {
      this.account = account;
      this.unit = unit;
    }

    public string Name64
    {
      get
      {
        return this.name64 ?? (this.name64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(this.unit.Name)));
      }
    }

    public string Login64
    {
      get
      {
        return this.login64 ?? (this.login64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(this.account.Login)));
      }
    }

    public string ParentPath64
    {
      get
      {
        // The separator is appended before encoding; on Windows, for example, a parent path
        // "C:\data" is encoded as "C:\data\".
        return this.parentPath64 ?? (this.parentPath64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(this.unit.Parent.Path + Path.DirectorySeparatorChar)));
      }
    }
  }
}
