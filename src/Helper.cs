/*
 * Shows message boxes, reads the machine's registered browsers from the registry, and checks for
 * admin rights, all for use by the form code. GetBrowsers goes through the StartMenuInternet
 * subkeys and builds one Browser per entry, with its display name, launch path, icon path and file
 * version. A failure on one entry is shown through Error and the scan moves on to the next entry.
 * GetFFInstallationLocation uses that list to find the folder of the browser whose launch path
 * contains firefox.exe, and returns an empty string when nothing matches or the lookup throws.
 * StripQuotes removes one pair of surrounding quotes from registry command values.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Windows.Forms;

namespace InstallRootCACert
{
    public class Helper
    {
        public static void Info(string message, string title, Form form = null)
        {
            MessageBox.Show(form, message, title, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
        public static void Error(string message, string title, Form form = null)
        {
            MessageBox.Show(form, message, title, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Shows the exception's text as built by GetExceptionDetails, which includes the inner
        /// exception's message.
        /// </summary>
        public static void Error(Exception ex, string title, Form form = null)
        {
            MessageBox.Show(form, GetExceptionDetails(ex), title, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// The inner exception's message is added on a new line only when the outer message doesn't
        /// already contain it, so a wrapper that repeats its cause shows that text once; exceptions
        /// nested deeper than one level are not read.
        /// </summary>
        public static string GetExceptionDetails(Exception ex)
        {
            string message = ex.Message;
            if (ex.InnerException != null)
            {
                if (!ex.Message.Contains(ex.InnerException.Message))
                    message = message + Environment.NewLine + ex.InnerException.Message;
            }
            return message;
        }


        public static List<Browser> GetBrowsers(string title, Form form = null)
        {
            // The WOW6432Node path is tried first, and the native path is used only when that key
            // is absent.
            RegistryKey oKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\WOW6432Node\\Clients\\StartMenuInternet");
            if (oKey == null)
                oKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Clients\\StartMenuInternet");
            string[] strBrowsers = oKey.GetSubKeyNames();
            List<Browser> lstBrowsers = new List<Browser>();

            for (int i = 0; i <= strBrowsers.Length - 1; i++)
            {
                try
                {
                    Browser bro = new Browser();

                    // Each subkey's default value gives the display name, the shell\open\command
                    // default value gives the executable path, and the DefaultIcon default value
                    // gives the icon path. A missing key or value throws into the catch below.
                    RegistryKey subKey = oKey.OpenSubKey(strBrowsers[i]);
                    bro.Name = (string)subKey.GetValue(null);
                    RegistryKey key = subKey.OpenSubKey("shell\\open\\command");
                    bro.Path = key.GetValue(null).ToString().StripQuotes();
                    key.Close();
                    RegistryKey key2 = subKey.OpenSubKey("DefaultIcon");
                    bro.IconPath = key2.GetValue(null).ToString().StripQuotes();
                    key2.Close();
                    subKey.Close();
                    // The entry is added to the list before its version is read, so an exception
                    // from GetVersionInfo still leaves the entry in the result with Version unset.
                    lstBrowsers.Add(bro);
                    if (bro.Path != null)
                        bro.Version = FileVersionInfo.GetVersionInfo(bro.Path).FileVersion;
                    else
                        bro.Version = "unknown";
                }

                catch (Exception ex)
                {
                    Error(ex, title, form);
                }
            }
            oKey.Close();
            return lstBrowsers;
        }

        public static string GetFFInstallationLocation(string title, Form form = null)
        {
            string firefoxPath = string.Empty;
            try
            {
                List<Browser> browsers = GetBrowsers(title, form);

                // The match is made on the lower-cased full launch path, and the first matching
                // entry is used.
                Browser firefox = browsers.FirstOrDefault(b => b.Path.ToLower().Contains("firefox.exe"));

                if (firefox != null)
                {
                    // Only the folder is kept: a path like C:\Apps\Browser\firefox.exe gives
                    // C:\Apps\Browser.
                    firefoxPath = Path.GetDirectoryName(firefox.Path);
                }
            }
            catch (Exception ex)
            {
                Error(ex, title, form);
            }
            return firefoxPath;
        }

        #region Administrative
        /// <summary>
        /// True only when the current Windows identity is in the built-in Administrators role; the
        /// identity is disposed after the check.
        /// </summary>
        public static bool IsAdministrator()
        {
            using (WindowsIdentity id = WindowsIdentity.GetCurrent())
            {
                WindowsPrincipal p = new WindowsPrincipal(id);
                return p.IsInRole(WindowsBuiltInRole.Administrator);
            }
        }

        #endregion
    }

    static class Extensions
    {
        /// <summary>
        /// The quotes are removed only when the string both starts and ends with one. For example,
        /// "C:\a b\x.exe" in quotes becomes C:\a b\x.exe, while a value with arguments after the
        /// closing quote is returned unchanged.
        /// </summary>
        internal static string StripQuotes(this string s)
        {
            if (s.EndsWith("\"") && s.StartsWith("\""))
            {
                return s.Substring(1, s.Length - 2);
            }
            else
            {
                return s;
            }
        }
    }

    /// <summary>
    /// Holds the registry values read for one browser entry, plus the version of the file at Path.
    /// </summary>
    public class Browser
    {
        public string Name { get; set; }

        public string Path { get; set; }

        public string IconPath { get; set; }

        public string Version { get; set; }
    }


}
