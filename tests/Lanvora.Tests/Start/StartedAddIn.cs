// Starts the add-in as the host example does (stubs/ExcelHost): the stand-in Excel application, ThisAddIn and its
// Startup, the ribbon through Globals.Factory and its Load; opens workbooks, presses ribbon controls and waits for the
// ribbon's log lines, pumping the WinForms messages its async handlers continue on. A modal dialog (a message box) is
// recorded in Dialogs (its title and texts) and closed, as a user would; the sign-in form after (Try)SignIn is first
// filled in and its Sign In pressed. Signed in at start: a returning user, whose token the sign-in kept on disk. Behind
// the Aspose licence fixture.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using LandeZo;
using Lanvora.Tests.Fixtures;
using Lanvora.Tests.Services;
using Microsoft.Office.Interop.Excel;
using Microsoft.Office.Tools.Excel;
using Microsoft.Office.Tools.Ribbon;
using Newtonsoft.Json.Linq;
using RalmeVel;
using ToolkitUtilities;
using ToolkitUtilities.Logging;

namespace Lanvora.Tests.Start
{
    public sealed class StartedAddIn : IDisposable
    {
        public const string UserName = "Ada Analyst";
        public const string Email = "ada@example.com";
        public const string Password = "ada-pass";

        /// <summary>The example user's claims, as the sign-in service puts them in the user's token.</summary>
        public static JObject Claims => new JObject
        {
            ["first_name"] = "Ada", ["last_name"] = "Analyst", ["email"] = Email, ["company_name"] = "Example Capital", ["is_staff"] = true,
        };

        private readonly ThisAddIn addIn;
        /// <summary>
        /// A WinForms timer ticks only while messages are pumped. That includes the loop a modal
        /// dialog runs, which is how dialogs are closed while they block.
        /// </summary>
        private readonly System.Windows.Forms.Timer dialogCloser = new System.Windows.Forms.Timer { Interval = 100 };
        private string typedPassword;

        public StartedAddIn(bool signedIn, params string[] workbooks)
        {
            AsposeLicence.EnsureSet();
            Directory.CreateDirectory(WellKnownPaths.LanvoraAppDataPath);
            // An earlier test's token is removed, so a signed-out start finds none. A signed-in
            // start writes a fresh one.
            File.Delete(Path.Combine(WellKnownPaths.LanvoraAppDataPath, "toolkit.jwt"));
            if (signedIn)
            {
                File.WriteAllText(Path.Combine(WellKnownPaths.LanvoraAppDataPath, "toolkit.jwt"), ServicesData.Jwt(Claims));
            }

            // The closer starts before Startup and Load, so any dialog shown during them is closed
            // too.
            dialogCloser.Tick += (_, __) => CloseDialogs();
            dialogCloser.Start();
            // Property initializers run before this body, so Excel is already set here.
            addIn = new ThisAddIn(new ApplicationFactoryClass(), new HostServices(Excel));
            addIn.RunStartup();
            Ribbon = addIn.GetRibbons().OfType<ToolkitRibbon>().Single();
            Ribbon.OnLoad();
            if (signedIn)
            {
                // The ribbon reads the token asynchronously, so the label is waited for before any
                // workbook opens.
                WaitFor(() => Control("accountMenu").Label == UserName, "signed in from the token on disk");
            }
            foreach (var workbook in workbooks)
            {
                Excel.Workbooks.Open(workbook);
            }
        }

        public ApplicationClass Excel { get; } = new ApplicationClass();

        public ToolkitRibbon Ribbon { get; }

        /// <summary>
        /// Every read takes a fresh snapshot of the sink. An exception's message is appended to its
        /// line, so tests can match on it.
        /// </summary>
        public IEnumerable<string> Logs =>
            ((InMemorySink)typeof(ToolkitRibbon).GetProperty("InMemoryLogs", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Ribbon))
            .LogEvents.Select(e => e.RenderMessage() + (e.Exception == null ? "" : " " + e.Exception.Message)).ToList();

        public List<string> Dialogs { get; } = new List<string>();

        public RibbonControl Control(string name)
        {
            // Menus are searched recursively. Single throws when no control, or more than one, has
            // the name.
            IEnumerable<RibbonControl> WithItems(RibbonControl control) =>
                new[] { control }.Concat(control is RibbonMenu menu ? menu.Items.SelectMany(WithItems) : Enumerable.Empty<RibbonControl>());
            return Ribbon.Tabs.SelectMany(t => t.Groups).SelectMany(g => g.Items).SelectMany(WithItems).Single(c => c.Name == name);
        }

        /// <summary>
        /// Handlers that continue asynchronously need pumping afterwards, for example through
        /// WaitFor.
        /// </summary>
        public void Press(string name) => Control(name).PerformClick();

        /// <summary>Signs the example user in, as a user does: Sign In on the account menu, then the e-mail and password in
        /// the sign-in form and its Sign In button (against the sign-in service the add-in is pointed at: SignInService).</summary>
        public void SignIn()
        {
            TrySignIn(Password);
            WaitFor(() => Control("accountMenu").Label == UserName, "signed in");
        }

        /// <summary>Presses Sign In and types the example user's e-mail and this password in the sign-in form.</summary>
        public void TrySignIn(string password)
        {
            // The password is used once, by CloseDialogs, when the sign-in form next shows.
            typedPassword = password;
            Press("signInOutButton");
        }

        /// <summary>Pumps messages until the condition holds.</summary>
        public void WaitFor(Func<bool> condition, string what, int seconds = 30)
        {
            var watch = Stopwatch.StartNew();
            // The condition is checked before the first pump. On timeout the message lists every
            // log line.
            while (!condition())
            {
                if (watch.Elapsed.TotalSeconds > seconds)
                {
                    throw new TimeoutException($"Not {what}:{Environment.NewLine}{string.Join(Environment.NewLine, Logs)}");
                }
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        /// <summary>Pumps messages until a log line contains the text; returns that line.</summary>
        public string WaitForLog(string text, int seconds = 30)
        {
            var watch = Stopwatch.StartNew();
            // All lines are searched, including those logged before this call, so an earlier match
            // returns at once.
            while (watch.Elapsed.TotalSeconds < seconds)
            {
                var line = Logs.FirstOrDefault(l => l.Contains(text));
                if (line != null)
                {
                    return line;
                }
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(20);
            }
            throw new TimeoutException($"No log line with \"{text}\":{Environment.NewLine}{string.Join(Environment.NewLine, Logs)}");
        }

        private void CloseDialogs()
        {
            // ToList is needed because closing a form changes OpenForms during the loop.
            foreach (var form in System.Windows.Forms.Application.OpenForms.Cast<System.Windows.Forms.Form>().Where(f => f.Modal).ToList())
            {
                System.Windows.Forms.Control Find(string name) => form.Controls.Find(name, true).Single();
                // A disabled Sign In button means a sign-in is in progress, so the form is left
                // open.
                if (form is SSOEnabledAuthenticationForm && !Find("signInButton").Enabled)
                {
                    continue; // signing in
                }
                // The form is filled at most once per TrySignIn. Because typedPassword is cleared,
                // a later showing of the form is recorded and closed, as a cancel would be.
                if (form is SSOEnabledAuthenticationForm && typedPassword != null)
                {
                    Find("emailBox").Text = Email;
                    Find("passwordBox").Text = typedPassword;
                    typedPassword = null;
                    ((System.Windows.Forms.Button)Find("signInButton")).PerformClick();
                    continue;
                }
                string Texts(System.Windows.Forms.Control c) => string.Join(" ", new[] { c.Text }.Concat(c.Controls.Cast<System.Windows.Forms.Control>().Select(Texts)).Where(t => !string.IsNullOrEmpty(t)));
                // Forms without this private field add nothing, since a null joins as an empty
                // string.
                var message = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(form);
                Dialogs.Add(Texts(form) + " " + message);
                form.Close();
            }
        }

        /// <summary>Pumps messages until a dialog's texts contain the text; returns them.</summary>
        public string WaitForDialog(string text, int seconds = 30)
        {
            var watch = Stopwatch.StartNew();
            while (watch.Elapsed.TotalSeconds < seconds)
            {
                // Dialogs is never cleared, so a dialog recorded earlier also matches.
                var dialog = Dialogs.FirstOrDefault(d => d.Contains(text));
                if (dialog != null)
                {
                    return dialog;
                }
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(20);
            }
            throw new TimeoutException($"No dialog with \"{text}\":{Environment.NewLine}{string.Join(Environment.NewLine, Dialogs)}");
        }

        public void Dispose()
        {
            dialogCloser.Dispose();
            // Leftover forms are closed before shutdown. ToList copies OpenForms first, since
            // closing changes it.
            foreach (System.Windows.Forms.Form form in System.Windows.Forms.Application.OpenForms.Cast<System.Windows.Forms.Form>().ToList())
            {
                form.Close();
            }
            addIn.RunShutdown();
        }

        private class HostServices : IServiceProvider
        {
            private readonly ApplicationClass excel;

            public HostServices(ApplicationClass excel) => this.excel = excel;

            /// <summary>
            /// Only the Application service is answered. Every other request gets null.
            /// </summary>
            public object GetService(Type serviceType) => serviceType == typeof(Application) ? excel : null;
        }
    }
}
