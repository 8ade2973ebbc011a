/*
 * Shows one server message at a time in a tool window that hosts a WebBrowser. ShowMessage posts
 * the message's parameters to its URL. When the page loads, Browser_DocumentCompleted waits for
 * the message's show time, places the window, shows it and records the message as read. After
 * that, any link the page follows opens in the default browser and the window hides. The static
 * shown flag lets Program skip server checks while a message is pending or visible.
 */
using DorbeVex.Common;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

public sealed partial class MessageForm : Form
{
    private static bool _Showing;

    private static bool _Ready;

    private VALSAFEN.Contracts.Infiniscale.ClientMessaging.GetMessageResult _message;

    public MessageForm()
    {
        InitializeComponent();

        Text = ApplicationSettings.ApplicationCaptionBranded;
        Icon = ImageResource.ApplicationIcon;

        wb.ScrollBarsEnabled = false;

        MinimizeBox = false;
        MaximizeBox = false;

        wb.DocumentCompleted += Browser_DocumentCompleted;
    }

    /// <summary>
    /// True from the start of a navigation until CloseWindow or a failure clears it, including the
    /// whole wait before the show time.
    /// </summary>
    public static bool IsShown()
    {
        return _Showing;
    }

    private static void SetShown(bool value)
    {
        _Showing = value;
        Program.GetLogger().Debug(string.Format("MessageForm is Showing = {0}", value));
    }

    public static bool IsReady()
    {
        return _Ready;
    }

    private static void SetReady(bool value)
    {
        _Ready = value;
    }

    /// <summary>
    /// Runs on the UI thread through Program's Invoke. An empty MessageUrl returns without setting
    /// the shown flag, so the next timer check asks the server again.
    /// </summary>
    public void ShowMessage(VALSAFEN.Contracts.Infiniscale.ClientMessaging.GetMessageResult message)
    {
        try
        {
            SetReady(false);

            if (string.IsNullOrEmpty(message.MessageUrl))
            {
                return;
            }

            _message = message;

            SetShown(true);

            // RequestParameters is posted as the body, and the rest happens in
            // Browser_DocumentCompleted once loading finishes.
            wb.Navigate(message.MessageUrl, null, message.RequestParameters, "POST");

            Program.GetLogger().Debug(string.Format("Navigate to {0} result", message.MessageUrl));
        }
        catch (Exception ex)
        {
            SetShown(false);

            Program.GetLogger().Error(ex);
        }
    }

    public sealed override string Text
    {
        get
        {
            return base.Text;
        }
        set
        {
            base.Text = value;
        }
    }

    private async void Browser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
    {
        try
        {
            Program.GetLogger().Debug(string.Format("Browser_DocumentCompleted {0}", e.Url));

            var wb = sender as WebBrowser;

            if (wb == null)
            {
                Program.GetLogger().Error("Browser is null");

                return;
            }

            // DocumentCompleted also fires for frames, and only the completion matching the
            // browser's own URL (the top-level page) goes on.
            if (wb.Url != e.Url)
            {
                Program.GetLogger().Error(string.Format("Browser url {0} and @event url {1} is different", wb.Url, e.Url));

                return;
            }

            if (wb.Document == null)
            {
                Program.GetLogger().Error("Browser document is null");

                return;
            }
            SetReady(true);

            // Only the time of day counts. For example, ShowTime 09:00 with now 10:30 gives -1:30,
            // and adding 24 hours makes 22:30, so the window shows at 09:00 the next day.
            if (_message.ShowTime != null)
            {
                var waitTime = _message.ShowTime.Value.TimeOfDay - DateTime.Now.TimeOfDay;

                if (DateTime.Now.TimeOfDay > _message.ShowTime.Value.TimeOfDay)
                {
                    waitTime = waitTime.Add(new TimeSpan(24, 0, 0));
                }
                Program.GetLogger().Info("Wait show window message {0}", waitTime.ToReadableString());

                // Waits off the UI thread until the show time or until the application exits;
                // returning on exit keeps a closing app from showing the window.
                switch (await Task.Run(() => WaitHandle.WaitAny(new WaitHandle[] { Program.exitEvent }, waitTime)))
                {
                    // 0 means exitEvent was signalled, and a timeout falls through to show the
                    // window.
                    case 0:
                        return;
                }
            }
            Program.GetLogger().Debug("Show message window show");

            // Unless both are positive, size and position stay as they are. Width and Height
            // include the border, so the frame sits flush with the working area's bottom-right
            // corner.
            if (_message.WindowWidth > 0 && _message.WindowHeight > 0)
            {
                ClientSize = new System.Drawing.Size(_message.WindowWidth, _message.WindowHeight);
                Location = new System.Drawing.Point(Screen.PrimaryScreen.WorkingArea.Right - this.Width, Screen.PrimaryScreen.WorkingArea.Bottom - this.Height);
            }

            // Subscribed only now so the initial POST navigation is not cancelled; CloseWindow
            // unsubscribes again before the next message loads.
            wb.Navigating += Browser_Navigating;

            this.Show();
            try
            {
                Program.MarkMessageRead(_message);
            }
            catch (Exception ex) { Program.GetLogger().Error(ex); }
        }
        catch (Exception ex)
        {
            SetShown(false);

            Program.GetLogger().Error(ex);
        }
    }

    private void Browser_Navigating(object sender, WebBrowserNavigatingEventArgs e)
    {
        try
        {
            Program.GetLogger().Debug(string.Format("Browser_Navigating {0}", e.Url));

            // Every navigation from the shown page is cancelled, and http or https links are
            // handed to the shell instead.
            e.Cancel = true;

            if (e.Url == null || !e.Url.IsAbsoluteUri ||
                (e.Url.Scheme != Uri.UriSchemeHttp && e.Url.Scheme != Uri.UriSchemeHttps))
            {
                Program.GetLogger().Error(string.Format("Browser_Navigating unsupported url {0}", e.Url));

                return;
            }

            System.Diagnostics.Process.Start(e.Url.AbsoluteUri);
            CloseWindow();
        }
        catch (Exception ex)
        {
            Program.GetLogger().Error(ex);
        }
    }

    /// <summary>
    /// Hides rather than closes, because closing the main form would end Application.Run; the
    /// designer's FormClosing handler sends a user's close here as well.
    /// </summary>
    private void CloseWindow()
    {
        SetShown(false);

        wb.Navigating -= Browser_Navigating;

        this.Hide();
    }
}
