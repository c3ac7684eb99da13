/*
 * Drives the real MainForm against the machine's Root certificate store, the registry, the file
 * system and the process PATH. These are shared by every test, so the tests run one at a time.
 * Each test sets up its own state, such as a registered Firefox folder, a store entry or a wrapped
 * certutil. It then opens the form with a chosen Url setting, presses a button through Click, and
 * checks the message box texts, the status label and the side effects. Dispose runs after every
 * test and removes the certificate, the Firefox registry key and the folder, so the next test
 * starts without them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace InstallRootCACert.Tests
{
    // Runs the program's own MainForm the README's way: under a display, MONO_IOMAP=all, stubs/ first on PATH.
    public class MainFormTests : IDisposable
    {
        /// <summary>
        /// Log names hold the two-digit day, month and year joined by dots, so a test that runs
        /// across midnight looks for the wrong file.
        /// </summary>
        static readonly string Today = DateTime.Now.ToString("dd.MM.yy");
        /// <summary>
        /// Climbs four folders up from the build output to reach stubs/, so this depends on how
        /// deep the output folder sits.
        /// </summary>
        static readonly string Stubs = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "stubs"));
        /// <summary>
        /// A file URI, so the form downloads the certificate from the local stub instead of the
        /// network.
        /// </summary>
        static readonly string CertUrl = new Uri(Path.Combine(Stubs, "ValnobexCA.cer")).AbsoluteUri;
        /// <summary>
        /// Loaded in-process only so its thumbprint can be searched for and removed.
        /// </summary>
        static readonly X509Certificate2 Cert = new X509Certificate2(Path.Combine(Stubs, "ValnobexCA.cer"));
        const string FirefoxKey = "SOFTWARE\\Clients\\StartMenuInternet\\FIREFOX.EXE";

        static string TempLog => Path.Combine(Path.GetTempPath(), "InstallRootCACert", "InstallRootCACert_" + Today + ".log");

        /// <summary>
        /// The second log the form is expected to start, in a Logs folder beside the assembly that
        /// holds TextLogger.
        /// </summary>
        static string ExeLog => Path.Combine(Path.GetDirectoryName(typeof(TextLogger).Assembly.Location), "Logs", "InstallRootCACert_" + Today + ".log");

        readonly string firefoxFolder = Path.Combine(Path.GetTempPath(), "MainFormTests-firefox");

        public void Dispose()
        {
            using (var store = new X509Store(StoreName.Root, StoreLocation.LocalMachine))
            {
                store.Open(OpenFlags.ReadWrite);
                store.Remove(Cert);
            }
            // The false argument keeps a missing key from throwing, since only some tests register
            // Firefox.
            Registry.LocalMachine.DeleteSubKeyTree(FirefoxKey, false);
            if (Directory.Exists(firefoxFolder))
                Directory.Delete(firefoxFolder, true);
        }

        static MainForm Open(string url)
        {
            // The setting is process-wide and never restored, so every test that depends on the
            // address sets it before building the form.
            Properties.Settings.Default["Url"] = url;
            var form = new MainForm();
            form.Show();
            return form;
        }

        /// <summary>
        /// GetField returns null for an unknown name, so a renamed field fails here with a
        /// NullReferenceException.
        /// </summary>
        static object Private(object o, string name) =>
            o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);

        // Clicks the form's button while a timer answers each message box with its first button (Yes, or OK),
        // and returns the boxes' texts.
        static List<string> Click(MainForm form, string button)
        {
            var texts = new List<string>();
            using (var timer = new Timer { Interval = 100 })
            {
                // PerformClick blocks until the form's handler returns, so this UI-thread timer is
                // what keeps ticking inside each modal box's own message loop.
                timer.Tick += (s, e) =>
                {
                    // The type and field names are those of the runtime's own message box form.
                    // ToList copies the boxes first, because clicking one closes it and changes
                    // OpenForms.
                    foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
                    {
                        texts.Add((string)Private(box, "msgbox_text"));
                        ((Button[])Private(box, "buttons"))[0].PerformClick();
                    }
                };
                // Texts are gathered in the order the boxes appear, and the timer is disposed once
                // the click returns.
                timer.Start();
                ((Button)form.Controls.Find(button, true)[0]).PerformClick();
            }
            return texts;
        }

        static string Status(MainForm form) => form.Controls.Find("lblStatus", true)[0].Text;

        static int InRootStore()
        {
            using (var store = new X509Store(StoreName.Root, StoreLocation.LocalMachine))
            {
                store.Open(OpenFlags.ReadOnly);
                // Matches by thumbprint rather than object identity, so a correctly installed
                // certificate counts as 1 and an absent one as 0.
                return store.Certificates.Find(X509FindType.FindByThumbprint, Cert.Thumbprint, false).Count;
            }
        }

        void RegisterFirefox()
        {
            // Waits for the script to exit, so what it registers for the folder is in place before
            // the form looks for Firefox.
            Process.Start("csharp", "\"" + Path.Combine(Stubs, "register-firefox.csx") + "\" -- \"" + firefoxFolder + "\"").WaitForExit();
        }

        [Fact]
        public void Start_LoadsWithStatusHiddenAndStartsBothLogs()
        {
            // Deleting both logs first means the Contains checks prove that this run wrote the
            // line.
            File.Delete(TempLog);
            File.Delete(ExeLog);
            // Built without Open, so the Url setting is whatever an earlier test left behind.
            using (var form = new MainForm())
            {
                form.Show();
                Assert.False(form.Controls.Find("lblStatus", true)[0].Visible);
                Assert.Contains("Application session started", File.ReadAllText(TempLog));
                Assert.Contains("Application session started", File.ReadAllText(ExeLog));
            }
        }

        [Fact]
        public void Install_AddsCertificateToRootStoreWritesFirefoxFilesAndSaysTrusted()
        {
            RegisterFirefox();
            using (var form = Open(CertUrl))
            {
                Assert.Equal(new[] { "Valnobex Certificate successfully installed." }, Click(form, "btnInstall"));
                Assert.Equal("Valnobex Certificate is trusted", Status(form));
            }
            Assert.Equal(1, InRootStore());
            Assert.Contains("pref(\"general.config.filename\", \"mozilla.cfg\");", File.ReadAllText(Path.Combine(firefoxFolder, "defaults", "pref", "ValnobexCA.cer.js")));
            Assert.Contains("lockPref(\"security.enterprise_roots.enabled\", true);", File.ReadAllText(Path.Combine(firefoxFolder, "mozilla.cfg")));
        }

        [Fact]
        public void Install_WithoutFirefoxPrefFolder_ShowsErrorAndStillWritesMozillaCfg()
        {
            RegisterFirefox();
            // Removing defaults takes away the pref folder. The first box is then that error, and
            // mozilla.cfg being written shows the install carries on past it.
            Directory.Delete(Path.Combine(firefoxFolder, "defaults"), true);
            using (var form = Open(CertUrl))
            {
                List<string> boxes = Click(form, "btnInstall");
                Assert.Equal(2, boxes.Count);
                Assert.EndsWith("pref' doesn't exist.", boxes[0]);
            }
            Assert.True(File.Exists(Path.Combine(firefoxFolder, "mozilla.cfg")));
        }

        [Fact]
        public void Install_WithFirefoxRunning_EndsItAfterYesAndUnreachableUrlGivesError()
        {
            Directory.CreateDirectory(firefoxFolder);
            string firefox = Path.Combine(firefoxFolder, "firefox");
            // A copy of sleep named firefox gives a running process that looks like Firefox. Click
            // answers the prompt with Yes, and WaitForExit returning true shows the form ended it.
            File.Copy("/bin/sleep", firefox);
            using (Process running = Process.Start(firefox, "60"))
            using (var form = Open("http://127.0.0.1:1/ValnobexCA.cer"))
            {
                List<string> boxes = Click(form, "btnInstall");
                Assert.Equal("Firefox is running. Would you like to close it?", boxes[0]);
                Assert.True(running.WaitForExit(5000));
                Assert.Equal(2, boxes.Count);
                Assert.Contains("Connection refused", boxes[1]);
            }
            Assert.Equal(0, InRootStore());
        }

        [Fact]
        public void Verify_CertificateNotInStore_SaysNotTrusted()
        {
            using (var form = Open(CertUrl))
            {
                Assert.Empty(Click(form, "btnVerify"));
                Assert.Equal("Valnobex Certificate is not trusted", Status(form));
            }
        }

        [Fact]
        public void Verify_ToolWritesMoreThanThePipeHolds_StillSaysTrusted()
        {
            // Puts the certificate in the store first, so the stub's answer is trusted once the
            // extra output has been read.
            using (var store = new X509Store(StoreName.Root, StoreLocation.LocalMachine))
            {
                store.Open(OpenFlags.ReadWrite);
                store.Add(Cert);
            }
            // A certutil that dumps 100 KB before the stand-in's answer; a blocked run is ended after 30 s.
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "MainFormTests-certutil")).FullName;
            // seq 20000 runs before exec'ing the real stub, which bash passes in as $0 along with
            // the original arguments. A form that waits for exit before reading would block on a
            // full pipe.
            File.WriteAllText(Path.Combine(dir, "certutil"), "#!/bin/bash\nexec timeout 30 bash -c 'seq 20000; \"$0\" \"$@\"' \"" + Path.Combine(Stubs, "certutil") + "\" \"$@\"\n");
            Process.Start("chmod", "+x " + Path.Combine(dir, "certutil")).WaitForExit();
            string path = Environment.GetEnvironmentVariable("PATH");
            // Prepending puts this wrapper ahead of stubs/ on the lookup, and the finally block
            // restores the process-wide PATH for later tests.
            Environment.SetEnvironmentVariable("PATH", dir + ":" + path);
            try
            {
                using (var form = Open(CertUrl))
                {
                    Assert.Empty(Click(form, "btnVerify"));
                    Assert.Equal("Valnobex Certificate is trusted", Status(form));
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
            }
        }
    }
}
