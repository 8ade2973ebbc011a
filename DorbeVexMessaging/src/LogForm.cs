using DorbeVex.Common;
using System;
using System.Windows.Forms;

/// <summary>
/// The status window of a debug run: its text, and the account that the last check was for.
/// </summary>
public class LogForm : Form
{
    private static LogForm _current;
    private static string _account;
    private readonly Label _status = new Label { Dock = DockStyle.Bottom };

    public LogForm(string text)
    {
        Text = ApplicationSettings.ApplicationCaptionBranded;
        Controls.Add(new Label { Dock = DockStyle.Fill, Text = text });
        Controls.Add(_status);
        _status.Text = StatusText();
        _current = this;
    }

    /// <summary>
    /// Called from the check's thread; a window not yet shown takes the account when it opens.
    /// </summary>
    public static void SetStatus(string account)
    {
        _account = account;
        var form = _current;
        if (form != null && form.IsHandleCreated)
        {
            form.BeginInvoke(new Action(() => form._status.Text = StatusText()));
        }
    }

    private static string StatusText()
    {
        return _account == null ? string.Empty : "Checking " + _account;
    }
}
