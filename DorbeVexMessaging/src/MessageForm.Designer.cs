partial class MessageForm
{
    private System.ComponentModel.IContainer components;

    private System.Windows.Forms.WebBrowser wb;

    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        this.wb = new System.Windows.Forms.WebBrowser();
        this.SuspendLayout();

        // 
        // browser
        // 
        this.wb.Dock = System.Windows.Forms.DockStyle.Fill;
        this.wb.IsWebBrowserContextMenuEnabled = false;
        this.wb.Location = new System.Drawing.Point(0, 0);
        this.wb.Margin = new System.Windows.Forms.Padding(0);
        this.wb.MinimumSize = new System.Drawing.Size(20, 20);
        this.wb.Name = "browser";
        this.wb.ScriptErrorsSuppressed = true;
        this.wb.ScrollBarsEnabled = false;
        this.wb.Size = new System.Drawing.Size(161, 80);
        this.wb.TabIndex = 0;
        // 
        // MessageForm
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.ClientSize = new System.Drawing.Size(161, 80);
        this.Controls.Add(this.wb);
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
        this.Location = new System.Drawing.Point(-200, -200);
        this.Name = "MessageForm";
        this.ShowInTaskbar = false;
        this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
        this.Text = "¸öÈËÊý¾Ý±¸·Ý";
        this.TopMost = true;

        this.FormClosing += (object sender, System.Windows.Forms.FormClosingEventArgs e) =>
        {
            if (e.CloseReason == System.Windows.Forms.CloseReason.UserClosing)
            {
                e.Cancel = true;
                CloseWindow();
            }
        };
        this.FormClosed += (object sender, System.Windows.Forms.FormClosedEventArgs e) =>
        {
            SetShown(false);
            Program.GetLogger().Debug("MessageForm closed");
        };
        this.ResumeLayout(false);
    }
}
