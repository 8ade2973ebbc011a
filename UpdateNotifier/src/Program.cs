using System;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;
using DorbeVex.Common.Logging;

static class Startup
{
    private static NotifyIcon notifyIcon;
    private static MouseEventHandler mouseHandler;

    private static EventHandler clickHandler;
    private static readonly Mutex singleInstanceMutex = new Mutex(true, "88D11AB0-49C9-4923-AB82-3DB94754EA7A");
    internal static readonly ILog Log = LogManager.GetLog("Main");

    private static readonly IContainer components = new Container();

    private static readonly AppState appState = new AppState();

    private sealed class StartupContext
    {
        public UpdateInfo Info;

        public StartupContext()
        {
        }
    }
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0"), global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
[global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1810:InitializeReferenceTypeStaticFieldsInline")]
internal sealed class Resources
{
    private static global::System.Resources.ResourceManager resourceMan;

    private static global::System.Globalization.CultureInfo resourceCulture;

    internal Resources()
    {
    }
}
public sealed class UpdateInfo
{
    private readonly Version version;

    private readonly string eulaUrl;

    public UpdateInfo(Version version, string eulaUrl)
    {
        if (string.IsNullOrEmpty(eulaUrl))
        {
            throw new ArgumentNullException("eulaUrl");
        }

        this.version = version;
        this.eulaUrl = eulaUrl;
    }
}
public sealed class AppState
    {
        public AppState() { }

        private sealed class StateData
        {
            public StateData()
            {
            }
            public string Name;
        }
    }
