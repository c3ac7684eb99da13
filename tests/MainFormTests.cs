using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace InstallRootCACert.Tests
{
    // Runs the program's own MainForm the README's way: under a display, MONO_IOMAP=all, stubs/ first on PATH.
    public class MainFormTests
    {
        static readonly string Today = DateTime.Now.ToString("dd.MM.yy");

        static string TempLog => Path.Combine(Path.GetTempPath(), "InstallRootCACert", "InstallRootCACert_" + Today + ".log");

        static string ExeLog => Path.Combine(Path.GetDirectoryName(typeof(TextLogger).Assembly.Location), "Logs", "InstallRootCACert_" + Today + ".log");

        [Fact]
        public void Start_LoadsWithStatusHiddenAndStartsBothLogs()
        {
            File.Delete(TempLog);
            File.Delete(ExeLog);
            using (var form = new MainForm())
            {
                form.Show();
                Assert.False(form.Controls.Find("lblStatus", true)[0].Visible);
                Assert.Contains("Application session started", File.ReadAllText(TempLog));
                Assert.Contains("Application session started", File.ReadAllText(ExeLog));
            }
        }
    }
}
