using System;
using System.Windows.Forms;
using DorbeVex.Client.Library.Core.User;
using DorbeVex.Client.Library.Wizards;

internal sealed partial class LoginApplicationContext
{
  /// <summary>
  /// Reads the /name arguments: /autorun (started with the system) and /login (open the main
  /// window at its sign-in step, the normal start, which it then does).
  /// </summary>
  private void ParseRunArguments(string[] args)
  {
    foreach (string arg in args)
    {
      switch (arg.TrimStart('/').ToLowerInvariant())
      {
        case "autorun":
          _showAutorun = true;
          break;
        case "login":
          _showLogin = true;
          break;
      }
    }

    if (_showLogin && _wizard == null)
      BuildAndRun(null);
  }

  /// <summary>
  /// The arguments of a normal start.
  /// </summary>
  private string[] RetrieveSingleStartConfig()
  {
    return new[] { "/login" };
  }

  /// <summary>
  /// Builds the main window over the account (none: the sign-in step) and shows it as the
  /// program's main window, so closing it ends the program. False when the user quits at once.
  /// </summary>
  private bool BuildAndRun(Account account)
  {
    _context = new OnlineBackupWizardContext(account);
    _wizard = new Wizard(_context);
    MainForm = _wizard;
    _wizard.Show();
    Application.DoEvents();
    return !_wizard.IsDisposed;
  }
}
