/*
 * Shows message boxes and small dialogs built on DialogForm, which stacks each control that Add is
 * given under the last one. After each control it grows the form and moves the OK and Cancel
 * buttons below it. The dialogs add their controls in their constructors, and their results are
 * read from their properties once the dialog closes. FrmNetworkConnection builds its result only
 * when OK is clicked.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DorbeVex.Client.Library.Core.User;
using DorbeVex.Client.Library.Tools;
using DorbeVex.Common;

namespace DorbeVex.Client.Library.UI
{
    public static class VALSAFENMessageBox
    {
        /// <summary>
        /// A message box; with a help link it also carries a Help button that opens it.
        /// </summary>
        public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, string helpLink)
        {
            // The overload with a help path shows a Help button; 0 passes no MessageBoxOptions.
            return helpLink == null
                ? MessageBox.Show(owner, text, caption, buttons, icon)
                : MessageBox.Show(owner, text, caption, buttons, icon, MessageBoxDefaultButton.Button1, 0, helpLink);
        }
    }

    /// <summary>
    /// A small dialog with its controls laid out one under the other and OK (and Cancel) at the bottom.
    /// </summary>
    public class DialogForm : Form
    {
        /// <summary>
        /// The y of the next control: a 12 px margin at first, then raised by each Add.
        /// </summary>
        private int top = 12;

        protected DialogForm(string caption, bool cancel)
        {
            Text = caption;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            // The height of 10 lasts only until the first Add; the buttons stay at y 0 until then.
            ClientSize = new Size(360, 10);
            // With Cancel, OK sits at x 190 and Cancel at 270; both are 80 wide, so Cancel ends at
            // 350, 10 px from the right edge.
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Anchor = AnchorStyles.Bottom | AnchorStyles.Right, Location = new Point(cancel ? 190 : 270, 0), Width = 80 };
            // The handler runs while the dialog is still open; Enter clicks OK through
            // AcceptButton, so OnOk runs then too.
            ok.Click += (sender, e) => OnOk();
            AcceptButton = ok;
            Controls.Add(ok);
            if (cancel)
            {
                var no = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Anchor = AnchorStyles.Bottom | AnchorStyles.Right, Location = new Point(270, 0), Width = 80 };
                CancelButton = no;
                Controls.Add(no);
            }
        }

        protected T Add<T>(T control, int height) where T : Control
        {
            // 336 is the 360 px width less the 12 px margin on each side.
            control.SetBounds(12, top, 336, height);
            // Example: in FrmNetworkConnection the label (20) leaves top at 38, the user box (22)
            // at 66 and the password box (22) at 94. The client area is then 134 high, and the
            // buttons sit at y 100.
            top += height + 6;
            Controls.Add(control);
            ClientSize = new Size(360, top + 40);
            // Only the buttons are moved, to 6 px below the last control.
            foreach (Control button in Controls)
                if (button is Button)
                    button.Top = top + 6;
            return control;
        }

        /// <summary>
        /// Override it to collect input before the dialog closes.
        /// </summary>
        protected virtual void OnOk()
        {
        }
    }

    /// <summary>
    /// Tells that the selection and what is already backed up do not fit in the account's space.
    /// </summary>
    public class FrmTooMuchDataToBackUp : DialogForm
    {
        public FrmTooMuchDataToBackUp(Account account, long backupsetSize, long usedSpace)
            : base(ApplicationSettings.ApplicationCaption, false)
        {
            // The 60 px height leaves room for the message to wrap over several lines.
            Add(new Label
            {
                Text = string.Format("The selection ({0}) and what is already backed up ({1}) need more than the {2} that the account {3} allows.",
                    backupsetSize.ToSizeString(4), usedSpace.ToSizeString(4), account.AccountSpaceInBytes.ToSizeString(4), account.Login)
            }, 60);
        }
    }

    /// <summary>
    /// Asks for the user name and password of a network share.
    /// </summary>
    public class FrmNetworkConnection : DialogForm
    {
        private readonly string networkLocation;
        private readonly TextBox user;
        private readonly TextBox password;

        public FrmNetworkConnection(string networkLocation)
            : base(networkLocation, true)
        {
            this.networkLocation = networkLocation;
            Add(new Label { Text = "User name and password for " + networkLocation }, 20);
            user = Add(new TextBox(), 22);
            password = Add(new TextBox { UseSystemPasswordChar = true }, 22);
        }

        public NetworkConnection NetworkConnection { get; private set; }

        protected override void OnOk()
        {
            // After Cancel this stays null.
            NetworkConnection = new NetworkConnection(networkLocation, user.Text, password.Text);
        }
    }

    /// <summary>
    /// Lets the user pick one of the remembered accounts.
    /// </summary>
    public class FrmAuthentication : DialogForm
    {
        private readonly ListBox list;

        public FrmAuthentication()
            : base(string.Empty, true)
        {
            Add(new Label { Text = "Choose the account:" }, 20);
            list = Add(new ListBox(), 100);
        }

        public IList<string> Users
        {
            get { return (IList<string>)list.DataSource; }
            set
            {
                list.DataSource = value;
                // With one or more accounts the first is selected, so SelectedUser is not null.
                list.SelectedIndex = value.Count > 0 ? 0 : -1;
            }
        }

        public string SelectedUser
        {
            // Null when nothing is selected.
            get { return (string)list.SelectedItem; }
        }
    }
}
