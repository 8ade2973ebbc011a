/*
 * Runs a BackupServer in this process over a fresh temporary folder whose accounts.txt holds
 * either the given lines or two default accounts, and removes both the server and the folder on
 * Dispose.
 */
using System;
using System.IO;
using DorbeVex.Stubs;

namespace DorbeVex.Tests
{
    /// <summary>
    /// Starts the stand-in backup server in this process, over a new data folder with the given accounts.
    /// </summary>
    public sealed class StandIn : IDisposable
    {
        public const string Login = "alice@example.com";
        public const string Password = "secret";

        public StandIn(params string[] accounts)
        {
            // A new GUID per instance keeps each test's folder its own.
            Folder = Path.Combine(Path.GetTempPath(), "standin-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            // Pipe-separated lines; the first default is valid with the space that the tests
            // check, and the second default has an end date that has already passed.
            File.WriteAllLines(Path.Combine(Folder, "accounts.txt"), accounts.Length > 0 ? accounts
                : new[] { Login + "|" + Password + "|2099-12-31|1073741824|alice@example.com|yes", "old@example.com|pw|2001-01-01|1000|old@example.com|no" });
            Server = new BackupServer(Folder);
            Server.Start();
        }

        public string Folder { get; private set; }

        public BackupServer Server { get; private set; }

        public void Dispose()
        {
            Server.Dispose();
            // Deletes recursively, taking messages.txt and any other files written into the folder
            // with it.
            Directory.Delete(Folder, true);
        }
    }
}
