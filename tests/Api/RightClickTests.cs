/*
 * Runs RightClickProtect.Protect on real files in a per-test temp folder while a WinForms timer
 * answers its modal windows. Each window is recorded in order, as its private msgbox_text value or
 * else as its form type name. Tests first remember accounts with a space quota through
 * Global.AccountRepository, then compare the recorded windows and the backup set size saved for
 * each login. The constructor and Dispose both clear the Accounts table, so one test's accounts
 * never leak into another's.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DorbeVex.Api;
using DorbeVex.Client.Library;
using DorbeVex.Client.Library.Core;
using DorbeVex.Client.Library.Core.User;
using DorbeVex.Client.Library.Repositories;
using DorbeVex.Client.Library.UI;
using DorbeVex.Common;
using DorbeVex.Common.DB;
using VALSAFEN.Contracts.Infiniscale.UserAccount;
using Xunit;

namespace DorbeVex.Tests.Api
{
    /// <summary>
    /// The shell's protect command, its dialogs answered as a user would.
    /// </summary>
    public class RightClickTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own folder, which
        /// Dispose deletes recursively.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "protect-" + Guid.NewGuid().ToString("N"));
        private readonly List<string> shown = new List<string>();

        public RightClickTests()
        {
            Directory.CreateDirectory(folder);
            DB.Config().ExecuteNonQuery("DELETE FROM Accounts");
        }

        private static void Remember(string login, long space)
        {
            // Only the login and SpaceInBytes vary here; SpaceInBytes is the quota that selections
            // are checked against.
            Global.AccountRepository.Save(new Account(login, "pw", new UserAccountInfo { SpaceInBytes = space }));
        }

        private string File(string name, int size)
        {
            string path = Path.Combine(folder, name);
            // Zero-filled, exactly size bytes long, so saved totals add up predictably.
            System.IO.File.WriteAllBytes(path, new byte[size]);
            return path;
        }

        /// <summary>
        /// Runs the command and answers each window it opens with the given answer.
        /// </summary>
        private void Protect(Func<Form, DialogResult> answer, params string[] paths)
        {
            // A System.Windows.Forms.Timer ticks through the message loop that a modal dialog
            // keeps running, which is how answers reach dialogs opened inside Protect.
            var timer = new Timer { Interval = 100 };
            timer.Tick += (sender, e) =>
            {
                // The list is copied first because setting DialogResult closes a modal form and
                // changes OpenForms.
                foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                {
                    FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                    shown.Add(text != null ? (string)text.GetValue(form) : form.GetType().Name);
                    form.DialogResult = answer(form);
                }
            };
            timer.Start();
            try
            {
                new RightClickProtect().Protect(paths);
            }
            finally
            {
                // Stopped in finally so that forms from later code are not answered.
                timer.Stop();
            }
        }

        private static long Saved(string login)
        {
            return BackupsetRepository.BackupsetSize(login, BackupOption.Everything);
        }

        [Fact]
        public void SavesTheSelectionOfTheOnlyAccount()
        {
            Remember("one@example.com", 1 << 20);
            // a.txt lies inside the folder, so its 1000 bytes count once for the file and once for
            // the folder: 2000.
            Protect(form => DialogResult.OK, File("a.txt", 1000), folder);
            Assert.Equal(new[] { Resources.MB_SuccessfullyProtected }, shown);
            Assert.Equal(2000, Saved("one@example.com"));
        }

        [Fact]
        public void AsksWhichAccountWhenSeveralAreRemembered()
        {
            Remember("first@example.com", 1 << 20);
            Remember("second@example.com", 1 << 20);
            Protect(form =>
            {
                // Only the account choice form needs a selection; its single ListBox gets the
                // second login before OK.
                var choice = form as FrmAuthentication;
                if (choice != null)
                    form.Controls.OfType<ListBox>().Single().SelectedItem = "second@example.com";
                return DialogResult.OK;
            }, File("a.txt", 700));
            Assert.Equal(new[] { "FrmAuthentication", Resources.MB_SuccessfullyProtected }, shown);
            Assert.Equal(700, Saved("second@example.com"));
            // The account that was not chosen gets nothing.
            Assert.Equal(0, Saved("first@example.com"));
        }

        [Fact]
        public void RefusesWhatDoesNotFitAndWarnsWithoutAccount()
        {
            // With no account remembered, the command only warns.
            Protect(form => DialogResult.OK, File("a.txt", 10));
            Remember("small@example.com", 100);
            // 1000 bytes exceed the 100-byte quota, so FrmTooMuchDataToBackUp appears and nothing
            // is saved.
            Protect(form => DialogResult.OK, File("b.txt", 1000));
            Assert.Equal(new[] { string.Format(Resources.MB_RightClickProtect_NoAuthenticated_Content, ApplicationSettings.ApplicationCaption), "FrmTooMuchDataToBackUp" }, shown);
            Assert.Equal(0, Saved("small@example.com"));
        }

        [Fact]
        public void ACancelledShareIsLeftOut()
        {
            Remember("share@example.com", 1 << 20);
            string local = File("a.txt", 300);
            // Cancelling the network connection form drops the share path, but the local 300-byte
            // file is still protected.
            Protect(form => form is FrmNetworkConnection ? DialogResult.Cancel : DialogResult.OK, @"\\server\share\file.txt", local);
            Assert.Equal(new[] { "FrmNetworkConnection", Resources.MB_SuccessfullyProtected }, shown);
            Assert.Equal(300, Saved("share@example.com"));
        }

        [Fact]
        public void ACancelledShareLeavesAShareWhoseNameItBegins()
        {
            var paths = new List<string> { @"\\server\share2\b.txt" };
            // Calls the private static ExcludeNetFilesAndFolders directly. The path's share only
            // begins with the cancelled share's text, so it must be kept: matching is on whole
            // share names, not on string prefixes.
            typeof(RightClick).GetMethod("ExcludeNetFilesAndFolders", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { new List<string> { @"\\server\share" }, paths });
            Assert.Equal(new[] { @"\\server\share2\b.txt" }, paths);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
            DB.Config().ExecuteNonQuery("DELETE FROM Accounts");
        }
    }
}
