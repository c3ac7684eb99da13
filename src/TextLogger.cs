/*
 * Writes console-echoed log lines to a dated text file beside the executable or in a chosen
 * folder. A single shared instance is reached through Instance(), and InitializeLog must run first
 * so that LogFile holds a path. Each public Log method passes its text to a private writer that
 * prints it in a colour chosen by severity and then appends a timestamped line to the file,
 * retrying if the file is busy. Failures while building the file path are stored in OpStatus
 * rather than thrown, and write failures are shown only on the console.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;

namespace InstallRootCACert
{
    public class TextLogger
    {
        /// <summary>
        /// Created on the first call to Instance() and returned unchanged on later calls.
        /// </summary>
        private static TextLogger ThisInstance;

        public static TextLogger Instance()
        {
            return ThisInstance ?? (ThisInstance = new TextLogger());
        }

        /// <summary>
        /// Empty until InitializeLog runs; every public Log method writes to this path.
        /// </summary>
        string LogFile;
        string ErrorLogFile;

        /// <summary>
        /// Holds the details of the last exception caught while building a log file path; it is
        /// never cleared by a successful call.
        /// </summary>
        public static string OpStatus;
        static string AssemblyDirectory
        {
            get
            {
                // CodeBase is a URI, so it is parsed and unescaped (for example %20 back to a
                // space) before the directory part is taken.
                string codeBase = Assembly.GetExecutingAssembly().CodeBase;
                UriBuilder uri = new UriBuilder(codeBase);
                string path = Uri.UnescapeDataString(uri.Path);
                return Path.GetDirectoryName(path);
            }
        }

        public static string AppName
        {
            get
            {
                return Assembly.GetExecutingAssembly().GetName().Name;
            }
        }


        /// <summary>
        /// Initialize log file
        /// </summary>
        /// <param name="tag"> After app name</param>
        public bool InitializeLog(string tag="", string directoryPath = "")
        {
            // The result is true whenever a path string came back, even if creating the folder or
            // file failed afterwards and the failure went to OpStatus instead.
            bool bResult = false;
            LogFile = GetLogFileName(tag, directoryPath);
            bResult = !String.IsNullOrEmpty(LogFile);
            // The separator line marks where one run's entries begin, because a file name holds
            // only the day and runs on the same day share a file.
            LogToFile("********************************", LogFile);
            LogToFile("Application session started", LogFile);
            return bResult;
        }
        /// <summary>
        /// Writes information to log file.
        /// </summary>
        public void LogSuccessMessage(string szMsg, string iacGuid = "")
        {
            LogSuccessToFile(szMsg, LogFile);
        }
        /// <summary>
        /// Writes error message to log file.
        /// </summary>
        public void LogErrorMessage(string szMsg, string iacGuid = "")
        {
            // Goes through LogErrorToFile with printing left on, so the text shows in red and is
            // tagged [Error] in the file.
            LogErrorToFile(szMsg, LogFile);
        }
        /// <summary>
        /// Writes error message to log file.
        /// </summary>
        public void LogErrorMessage(Exception ex, string iacGuid = "")
        {
            // Only the message and the first inner exception's message are kept; the stack trace
            // is dropped.
            string ExceptionDts = GetExceptionDetails(ex);
            LogErrorToFile(ExceptionDts, LogFile);
        }
        /// <summary>
        /// Writes information to log file.
        /// </summary>
        public void LogInfoMessage(string szMsg, string iacGuid = "")
        {
            LogToFile(szMsg, LogFile);
        }
        /// <summary>
        /// Writes warning message to log file.
        /// </summary>
        public void LogWarningMessage(string szMsg, string iacGuid = "")
        {
            LogWarningToFile(szMsg, LogFile);
        }

        static string GetLogFileName(string tag, string directory = "")
        {
            string logFileName = string.Empty;
            string logFilePath = string.Empty;
            string dirPath = string.Empty;
            // The name holds the day, month and two-digit year separated by dots, so a new file
            // starts each calendar day.
            string currentFormattedDate = String.Format("{0:dd.MM.yy}", DateTime.Now);

            try
            {
                // An empty or null tag falls back to the assembly name, giving names of the form
                // AppName_day.month.year.log.
                if (string.IsNullOrEmpty(tag))
                    logFileName = AppName + "_" + currentFormattedDate + ".log";
                else
                    logFileName = tag + "_" + currentFormattedDate + ".log";
                // With no directory given, logs go to a Logs folder next to the executing
                // assembly, joined with a Windows backslash.
                if (string.IsNullOrEmpty(directory))
                    dirPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\Logs";
                else
                {
                    dirPath = directory;
                }

                logFilePath = dirPath + @"\" + logFileName;

                if (!Directory.Exists(dirPath))
                {
                    // CreateDirectory also creates any missing parent folders of a caller-supplied
                    // path.
                    Directory.CreateDirectory(dirPath);
                }

                if (!File.Exists(logFilePath))
                {
                    // The writer returned by CreateText is closed at once so that it does not keep
                    // the new empty file open for later appends.
                    File.CreateText(logFilePath).Close();
                }
                // If the folder is still missing after creation, this exception is caught just
                // below and only recorded in OpStatus.
                if (!Directory.Exists(dirPath)) throw new Exception("Log directory '" + dirPath + "' doesn't exist.");
            }
            catch (Exception ex)
            {

                OpStatus = Helper.GetExceptionDetails(ex);
            }
            // If an exception came before the path was composed, the empty string is returned,
            // which makes InitializeLog report false.
            return logFilePath;
        }
        static string GetErrorLogFileName(string tag)
        {
            string logFileName = string.Empty;
            string logFilePath = string.Empty;
            string dirPath = string.Empty;

            // The hh part adds the hour on a 12-hour clock, so a time of 14:30 contributes 02 and
            // error files roll over hourly.
            string currentFormattedDate = String.Format("{0:dd.MM.yy.hh}", DateTime.Now);

            try
            {
                if (string.IsNullOrEmpty(tag))
                    logFileName = AppName + "Errors_" + currentFormattedDate + ".log";
                else
                    logFileName = tag + "Errors__" + currentFormattedDate + ".log";

                // Unlike GetLogFileName, this always uses the Logs folder beside the assembly and
                // takes no directory argument.
                dirPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\Logs";

                logFilePath = dirPath + @"\" + logFileName;
                if (!Directory.Exists(dirPath))
                {
                    Directory.CreateDirectory(dirPath);
                }

                if (!File.Exists(logFilePath))
                {
                    File.CreateText(logFilePath).Close();
                }
            }
            catch (Exception ex)
            {

                OpStatus = Helper.GetExceptionDetails(ex);
            }
            return logFilePath;
        }
        static void LogToFile(string sText, string sFilePath)
        {
            int i = 0;
            try
            {
                // The console echo comes before the file write, so a message is printed even if
                // every write attempt fails.
                ShowMessage(sText, ConsoleColor.Cyan);
                // Each failed append sleeps 20 ms and counts up; the loop gives up when an attempt
                // fails with the counter already at 11, which is 12 attempts and about 220 ms of
                // waiting in all.
                while (true)
                {
                    try
                    {
                        // The writer is opened and disposed per line, which releases the file
                        // between messages so other writers can reach it.
                        using (StreamWriter logWriter = File.AppendText(sFilePath))
                        {
                            // DateTime.Now.ToString() uses the current culture's date and time
                            // format, so the timestamp layout depends on the machine's settings.
                            logWriter.WriteLine("[" + DateTime.Now.ToString() + "]  " + sText);
                            logWriter.Flush();
                        }
                        break;
                    }
                    catch
                    {
                        if (i > 10)
                        {
                            break;
                        }
                        else
                        {
                            Thread.Sleep(20);
                            i++;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached only by errors outside the retry loop, such as a console failure in
                // ShowMessage, since append failures are swallowed by the inner catch.
                ShowMessage(ex, ConsoleColor.Red);
            }
        }
        /// <summary>
        /// Same retry scheme as LogToFile; only the green console colour differs, and the file line
        /// carries no severity marker.
        /// </summary>
        static void LogSuccessToFile(string sText, string sFilePath)
        {
            int i = 0;
            try
            {
                ShowMessage(sText, ConsoleColor.Green);
                while (true)
                {
                    try
                    {
                        using (StreamWriter logWriter = File.AppendText(sFilePath))
                        {
                            logWriter.WriteLine("[" + DateTime.Now.ToString() + "]  " + sText);
                            logWriter.Flush();
                        }
                        break;
                    }
                    catch
                    {
                        if (i > 10)
                        {
                            break;
                        }
                        else
                        {
                            Thread.Sleep(20);
                            i++;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ShowMessage(ex, ConsoleColor.Red);
            }
        }
        static void ShowMessage(string msg, ConsoleColor color)
        {
            // The previous colour is restored afterwards so later console output from elsewhere is
            // not tinted.
            var prev = Console.ForegroundColor;
            Console.ForegroundColor = color;
            Console.WriteLine(msg);
            Console.ForegroundColor = prev;
        }
        static void ShowMessage(Exception ex, ConsoleColor color)
        {
            var prev = Console.ForegroundColor;
            Console.ForegroundColor = color;
            Console.WriteLine("Exception in LogToFile. " + GetExceptionDetails(ex));
            Console.ForegroundColor = prev;
        }
        static void LogErrorToFile(string sText, string sFilePath, bool doPrint = true)
        {
            int i = 0;
            try
            {
                // Passing false lets an error be recorded in the file without being echoed to the
                // console.
                if (doPrint)
                {
                    ShowMessage(sText, ConsoleColor.Red);
                }
                while (true)
                {
                    try
                    {
                        using (StreamWriter logWriter = File.AppendText(sFilePath))
                        {
                            // The [Error] marker is the one thing in the file that distinguishes
                            // errors, since warning and success lines look like info lines there.
                            logWriter.WriteLine("[" + DateTime.Now.ToString() + "]  [Error] " + sText);
                            logWriter.Flush();
                        }
                        break;
                    }
                    catch
                    {
                        if (i > 10)
                        {
                            break;
                        }
                        else
                        {
                            Thread.Sleep(20);
                            i++;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ShowMessage(ex, ConsoleColor.Red);
            }
        }
        static void LogWarningToFile(string sText, string sFilePath)
        {
            int i = 0;
            try
            {
                // Yellow on the console is the only sign of a warning; the file line matches an
                // info line.
                ShowMessage(sText, ConsoleColor.Yellow);
                while (true)
                {
                    try
                    {
                        using (StreamWriter logWriter = File.AppendText(sFilePath))
                        {
                            logWriter.WriteLine("[" + DateTime.Now.ToString() + "]  " + sText);
                            logWriter.Flush();
                        }
                        break;
                    }
                    catch
                    {
                        if (i > 10)
                        {
                            break;
                        }
                        else
                        {
                            Thread.Sleep(20);
                            i++;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ShowMessage(ex, ConsoleColor.Red);
            }
        }
        static void LogEmptyLineToFile(string sFilePath)
        {
            try
            {
                using (StreamWriter logWriter = File.AppendText(sFilePath))
                {
                    // Writing Environment.NewLine with WriteLine adds two line breaks, leaving one
                    // blank line in the file.
                    logWriter.WriteLine(Environment.NewLine);
                    logWriter.Flush();
                }
            }
            catch (Exception)
            {

            }
        }

        static string GetExceptionDetails(Exception ex)
        {
            string exceptionDts = ex.Message;
            // Only one level of nesting is read; deeper inner exceptions are not included.
            if (ex.InnerException != null)
                exceptionDts += " IE: " + ex.InnerException.Message;
            return exceptionDts;
        }

    }
}
