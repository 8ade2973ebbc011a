/*
 * Creates LoginApplicationContext through reflection with given command-line arguments and checks
 * whether the Wizard set as its MainForm came up signed in, judged by the visibility of its "Back
 * up now" button. The saved account and Config.Instance's AutoLogin and LastLogin decide whether
 * startup tries to sign in. A timer records and closes message boxes shown meanwhile.
 * StandIn.Login with StandIn.Password signs in only while a StandIn is in scope.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DorbeVex.Client.Library;
using DorbeVex.Client.Library.Core.User;
using DorbeVex.Client.Library.Wizards;
using DorbeVex.Common;
using VALSAFEN.Contracts.Infiniscale.UserAccount;
using Xunit;

namespace DorbeVex.Tests.Client
{
    public class LoginApplicationContextTests
    {
        /// <summary>
        /// The true argument makes a missing type throw when the class initializes, instead of
        /// yielding null.
        /// </summary>
        private static readonly Type ContextType = Type.GetType("LoginApplicationContext, DorbeVex.Client", true);

        private static Wizard Start(List<string> boxes, params string[] args)
        {
            var timer = new Timer { Interval = 100 };
            timer.Tick += (sender, e) =>
            {
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
                {
                    boxes.Add((string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
                    box.Close();
                }
            };
            timer.Start();
            try
            {
                // The constructor may be non-public. args travels as the single element of the
                // argument array, and any message box shown during construction is caught by the
                // timer.
                var context = (ApplicationContext)Activator.CreateInstance(ContextType, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { args }, null);
                return (Wizard)context.MainForm;
            }
            finally
            {
                timer.Stop();
            }
        }

        private static bool SignedIn(Wizard wizard)
        {
            // Sign-in state is read from the visibility of this button.
            return wizard.Controls.OfType<Button>().Single(b => b.Text == "Back up now").Visible;
        }

        private static void Remember(string login, string password, bool autoLogin)
        {
            Global.AccountRepository.Save(new Account(login, password, new UserAccountInfo()));
            // Config.Instance is shared, so these values carry into each later start.
            Config.Instance.AutoLogin = autoLogin;
            Config.Instance.LastLogin = login;
        }

        [Fact]
        public void AutoSignInOpensTheMainWindowForTheAccount()
        {
            using (new StandIn())
            {
                Remember(StandIn.Login, StandIn.Password, true);
                var boxes = new List<string>();
                using (Wizard wizard = Start(boxes))
                {
                    Assert.True(SignedIn(wizard));
                    Assert.Contains("Signed in as " + StandIn.Login, wizard.Controls.OfType<Label>().Select(l => l.Text));
                }
                Assert.Empty(boxes);
            }
        }

        [Fact]
        public void FailedAutoSignInWarnsAndFallsBackToTheSignIn()
        {
            var boxes = new List<string>();
            using (new StandIn())
            {
                // A wrong saved password with auto-login shows the server's message. After the
                // StandIn scope ends, the same start shows Resources.CheckConnection instead; both
                // stay on the sign-in page.
                Remember(StandIn.Login, "bad", true);
                using (Wizard wizard = Start(boxes))
                    Assert.False(SignedIn(wizard));
            }
            using (Wizard wizard = Start(boxes))
                Assert.False(SignedIn(wizard));
            Assert.Equal(new[] { "Wrong login or password.", Resources.CheckConnection }, boxes);
        }

        [Fact]
        public void NormalStartsOpenTheSignIn()
        {
            var boxes = new List<string>();
            // With no saved password, auto-login is not attempted and no box appears.
            Remember("nopassword@example.com", null, true);
            using (Wizard wizard = Start(boxes))
                Assert.False(SignedIn(wizard));
            Remember(StandIn.Login, StandIn.Password, false);
            // With AutoLogin off, neither the /autorun argument nor a plain start signs in.
            using (Wizard wizard = Start(boxes, "/autorun"))
                Assert.False(SignedIn(wizard));
            using (Wizard wizard = Start(boxes))
                Assert.False(SignedIn(wizard));
            Assert.Empty(boxes);
        }

        [Fact]
        public void SignInShowsTheServersReasonOrSignsInAndSavesTheLogin()
        {
            // A saved login with no password and auto-login off makes the wizard open on the
            // sign-in page.
            Remember("someone@example.com", null, false);
            using (new StandIn())
            using (Wizard wizard = Start(new List<string>()))
            {
                // The first two text boxes are taken as login and password, in control order.
                TextBox[] fields = wizard.Controls.OfType<TextBox>().ToArray();
                fields[0].Text = StandIn.Login;
                fields[1].Text = "wrong";
                wizard.SignIn();
                Assert.Equal("Wrong login or password.", wizard.Message);
                Assert.False(SignedIn(wizard));
                fields[1].Text = StandIn.Password;
                wizard.SignIn();
                // A successful sign-in clears the message, stores the login as LastLogin and turns
                // AutoLogin on.
                Assert.Equal("", wizard.Message);
                Assert.True(SignedIn(wizard));
                Assert.Equal(StandIn.Login, Config.Instance.LastLogin);
                Assert.True(Config.Instance.AutoLogin);
            }
        }
    }
}
