/*
 * Checks that TextLogger creates a dated log in the folder it is given, or in Logs beside its
 * assembly when given no folder, and checks the layout of each kind of line.
 */
using System;
using System.IO;
using Xunit;

namespace InstallRootCACert.Tests
{
    public class TextLoggerTests
    {
        static readonly string Today = DateTime.Now.ToString("dd.MM.yy");

        [Fact]
        public void Log_WithTagAndFolder_WritesHeaderAndEachKindOfLine()
        {
            string folder = Path.Combine(Path.GetTempPath(), "TextLoggerTests");
            // Deleting the folder first shows that InitializeLog creates it.
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
            var log = new TextLogger();

            Assert.True(log.InitializeLog("tag", folder));
            log.LogInfoMessage("info text");
            log.LogErrorMessage("error text");
            log.LogErrorMessage(new Exception("outer", new Exception("inner", new Exception("deepest"))));

            string[] lines = File.ReadAllLines(Path.Combine(folder, "tag_" + Today + ".log"));
            // A star header and the session-start line come from InitializeLog, followed by one
            // line for each message. The three-level exception gives a single line.
            Assert.Equal(5, lines.Length);
            Assert.Matches(@"^\[.+\]  \*+$", lines[0]);
            Assert.Matches(@"^\[.+\]  Application session started$", lines[1]);
            Assert.Matches(@"^\[.+\]  info text$", lines[2]);
            Assert.Matches(@"^\[.+\]  \[Error\] error text$", lines[3]);
            // Only the first inner message follows " IE: ", so "deepest" does not appear.
            Assert.Matches(@"^\[.+\]  \[Error\] outer IE: inner$", lines[4]);
        }

        [Fact]
        public void InitializeLog_WithDefaults_MakesLogBesideExeAndLeavesOpStatusEmpty()
        {
            string folder = Path.Combine(Path.GetDirectoryName(typeof(TextLogger).Assembly.Location), "Logs");
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);

            Assert.True(new TextLogger().InitializeLog());
            Assert.True(File.Exists(Path.Combine(folder, "InstallRootCACert_" + Today + ".log")));
            // OpStatus is static, and its value is passed as the failure message so a wrong value
            // shows in the test output.
            Assert.True(string.IsNullOrEmpty(TextLogger.OpStatus), TextLogger.OpStatus);
        }
    }
}
