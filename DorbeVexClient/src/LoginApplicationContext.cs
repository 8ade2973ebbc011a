/*
 * Starts the client from its run arguments. When auto-login is configured, the constructor
 * authenticates the last saved user with the stored password and passes the account to BuildAndRun
 * before returning. In every other path, including an empty stored password or a failed
 * authentication, it parses the arguments returned by RetrieveSingleStartConfig instead.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using DorbeVex.Client.Library;
using DorbeVex.Client.Library.AppServices;
using DorbeVex.Client.Library.Core;
using DorbeVex.Client.Library.Core.User;
using static DorbeVex.Client.Library.Global;
using DorbeVex.Client.Library.MVP;
using DorbeVex.Client.Library.Wizards;
using DorbeVex.Common;
using DorbeVex.Common.Exceptions;
using Application = System.Windows.Forms.Application;

internal sealed partial class LoginApplicationContext : System.Windows.Forms.ApplicationContext
{
  private static Mutex AppSingletonMutex;
  private IPresenterLoader _presenterLoader;
  private IBuild _build;
  private bool _afterSplash;
  private bool _showAutorun;
  private bool _showSplash;
  private bool _showLogin;
  private bool _skipLogin;
  private string _backupType;
  private Wizard _wizard;
  private OnlineBackupWizardContext _context;
  private IWizardPresenter _presenter;
  private readonly AutoStartRegistry _autoStart = new AutoStartRegistry();

  public LoginApplicationContext(string[] args)
  {
    ParseRunArguments(args);
    
    // When the arguments ask for autorun but auto-login is off, the saved start configuration is
    // parsed and construction ends here.
    if (_showAutorun && !Config.Instance.AutoLogin)
    {
      ParseRunArguments(RetrieveSingleStartConfig());
      return;
    }

    //Create an authenticated user account from the saved user ccredentials

    if (Config.Instance.AutoLogin)
    {
      Account account;
      try
      {
        var username = Config.Instance.LastLogin;
        var password = AccountRepository.GetAccountPassword(username);
        // With no saved password, authentication is never attempted and the start configuration is
        // used instead.
        if (string.IsNullOrEmpty(password))
        {
          ParseRunArguments(RetrieveSingleStartConfig());
          return;
        }

        account = new AccountService().Authenticate(new UserCredentials(username, password));
      }
      catch (Exception ex)
      {
        // An unreachable service endpoint shows the connection-check text, and any other exception
        // shows its own message.
        string errorMessage = (ex is System.ServiceModel.EndpointNotFoundException) ? DorbeVex.Common.Resources.CheckConnection : ex.Message;
        MessageBox.Show(errorMessage, ApplicationSettings.ApplicationCaptionBranded, MessageBoxButtons.OK, MessageBoxIcon.Warning); 
        ParseRunArguments(RetrieveSingleStartConfig());
        return;
      }

      //this stuff happens BEFORE the constructor returns
      if (!BuildAndRun(account))
      {
        // The message loop ends, and the exception stops the constructor from completing.
        ExitThread();
        throw new ApplicationShutdownException(); // we quit, or we started the shutdown process
      }
    }
    else
    {
      ParseRunArguments(RetrieveSingleStartConfig());
    }
  }
}
