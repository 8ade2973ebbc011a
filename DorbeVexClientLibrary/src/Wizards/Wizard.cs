/*
 * Shows a two-step window whose step depends only on whether the context holds an account. Before
 * sign-in it shows the login fields and the Sign in button; afterwards it shows the account line
 * and the Back up now button, with the message label visible in both steps. SignIn authenticates
 * through AccountService, stores the account in the shared context and in Global.Account, saves it
 * as the automatic login in Config, and redraws the step. BackupNow passes the signed-in login to
 * TaskService. Errors from both actions end up in the message label, which Message exposes.
 */
using System;
using System.Drawing;
using System.ServiceModel;
using System.Windows.Forms;
using DorbeVex.Client.Library.AppServices;
using DorbeVex.Client.Library.Core.User;
using DorbeVex.Client.Library.TaskSheduler;
using DorbeVex.Common;

namespace DorbeVex.Client.Library.Wizards
{
    /// <summary>
    /// What the main window works on: the signed-in account, or none before sign-in.
    /// </summary>
    public class OnlineBackupWizardContext
    {
        public OnlineBackupWizardContext(Account account)
        {
            // The account may be null, and Wizard.ShowStep then shows the sign-in step.
            Account = account;
        }

        public Account Account { get; set; }
    }

    /// <summary>
    /// Drives the steps of the main window.
    /// </summary>
    public interface IWizardPresenter
    {
    }

    /// <summary>
    /// The program's start with the system.
    /// </summary>
    public class AutoStartRegistry
    {
    }

    /// <summary>
    /// The client program's main window: a sign-in step, then the signed-in account with
    /// a button that hands a backup to the agent.
    /// </summary>
    public class Wizard : Form
    {
        /// <summary>
        /// The context is shared with whoever created the window, and SignIn writes the new account
        /// into it, so the caller sees the signed-in account through its own reference.
        /// </summary>
        private readonly OnlineBackupWizardContext context;
        private readonly TextBox login = new TextBox { Location = new Point(100, 20), Width = 220 };
        private readonly TextBox password = new TextBox { Location = new Point(100, 50), Width = 220, UseSystemPasswordChar = true };
        private readonly Button signIn = new Button { Text = "Sign in", Location = new Point(100, 85), Width = 100 };
        private readonly Label account = new Label { Location = new Point(20, 20), Width = 300 };
        private readonly Button backupNow = new Button { Text = "Back up now", Location = new Point(20, 50), Width = 120 };
        private readonly Label message = new Label { Location = new Point(20, 120), Size = new Size(300, 40) };

        public Wizard(OnlineBackupWizardContext context)
        {
            this.context = context;
            Text = ApplicationSettings.ApplicationCaptionBranded;
            Icon = ImageResource.ApplicationIcon;
            ClientSize = new Size(340, 170);
            // The two caption labels have no field, so ShowStep treats them like the login fields
            // and hides them once the user is signed in.
            Controls.AddRange(new Control[]
            {
                new Label { Text = "Login", Location = new Point(20, 23), Width = 80 }, login,
                new Label { Text = "Password", Location = new Point(20, 53), Width = 80 }, password,
                signIn, account, backupNow, message
            });
            AcceptButton = signIn;
            signIn.Click += (sender, e) => SignIn();
            backupNow.Click += (sender, e) => BackupNow();
            // ShowStep runs last, after every control is in Controls, and a context that already
            // holds an account opens straight at the account step.
            ShowStep();
        }

        public string Message
        {
            get { return message.Text; }
        }

        private void ShowStep()
        {
            bool signedIn = context.Account != null;
            foreach (Control control in Controls)
                control.Visible = control == message || (control == account || control == backupNow) == signedIn;
            if (signedIn)
                account.Text = "Signed in as " + context.Account.Login;
        }

        /// <summary>
        /// Signs in and saves the login as the API's sign-in does; a refusal shows the server's reason.
        /// </summary>
        public void SignIn()
        {
            // Only AuthException and EndpointNotFoundException are turned into a message here; any
            // other exception leaves this method.
            try
            {
                // If Authenticate throws, this assignment never happens, so the context keeps its
                // old account and nothing below runs.
                context.Account = new AccountService().Authenticate(new UserCredentials(login.Text, password.Text));
                Global.Account = context.Account;
                // Both AutoLogin and LastLogin are set before the one Save call writes them.
                Config.Instance.AutoLogin = true;
                Config.Instance.LastLogin = context.Account.Login;
                Config.Instance.Save();
                // Clearing the text removes the error left by an earlier failed attempt.
                message.Text = string.Empty;
                ShowStep();
            }
            catch (AuthException ex)
            {
                message.Text = ex.Message;
            }
            catch (EndpointNotFoundException)
            {
                message.Text = Resources.CheckConnection;
            }
        }

        public void BackupNow()
        {
            try
            {
                // The backup button is visible only in the account step, so it runs this with an
                // account set; the text below means the request was passed on, not that the backup
                // finished.
                TaskService.StartOnlineBackup(context.Account.Login);
                message.Text = "The backup was handed to the backup agent.";
            }
            catch (Exception ex)
            {
                message.Text = ex.Message;
            }
        }
    }
}
