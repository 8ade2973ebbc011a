// The caller's part of the API (002) and the licence check (003): what a COM caller does, with the
// classes created directly, since Mono has no COM.
using System;
using DorbeVex.Api;
using DorbeVex.Api.Online.Backup;
using VALSAFEN.Integration.BrivoNor;

static class Program
{
    static int Main(string[] args)
    {
        if (args.Length != 4)
        {
            Console.WriteLine("usage: ApiExample.exe login password folder file");
            return 2;
        }

        var api = new OnlineBackupApi();
        ResultCode login = api.Login(args[0], args[1]);
        Console.WriteLine("Login: {0}", login);
        if (login != ResultCode.Success)
            return 1;

        string[] errorFiles, errorFolders;
        Console.WriteLine("ProtectFilesOrFolders: {0}", api.ProtectFilesOrFolders(new[] { args[3] }, new[] { args[2] }, out errorFiles, out errorFolders));
        Console.WriteLine("SetScanSettings: {0}", api.SetScanSettings(0));
        Console.WriteLine("CreateScheduleTask: {0}", api.CreateScheduleTask("22:30", null, null, null, false));
        Console.WriteLine("RunOnlineBackup: {0}", api.RunOnlineBackup());

        string response;
        Console.WriteLine("CheckExchangeLicense: {0}", new BrivoNor().CheckExchangeLicense("0123456789abcdef0123456789abcdef", out response));
        return 0;
    }
}
