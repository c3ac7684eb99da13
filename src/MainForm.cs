/*
 * Runs a form that downloads a certificate from the configured Url into the temp folder, adds it
 * to the local machine's trusted root store, writes browser autoconfig files, and checks trust
 * with certutil. Install and Verify get the same temp file path from GetFilePath, and Install ends
 * by calling Verify on the file it downloaded. Before the download, the user is offered the choice
 * of closing running browsers through taskkill. Messages and errors go through helpers that write
 * to two TextLogger instances; MainForm_Load sets both up before any button can be used.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Net;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Diagnostics;

namespace InstallRootCACert
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// GetFilePath replaces this with the downloaded file's name, and CreateFFConfigs uses it
        /// to name the .js pref file, so its value depends on the last call to GetFilePath.
        /// </summary>
        private string CertName = "ValnobexCA";
        private string Url = Properties.Settings.Default.Url;
        ToolTip tooltip = new ToolTip();
        /// <summary>
        /// Logs uses its default location and TempLogs uses a file under the temp folder; both must
        /// be initialized in MainForm_Load before the logging helpers below are called.
        /// </summary>
        TextLogger Logs = new TextLogger();
        TextLogger TempLogs = new TextLogger();
        public MainForm()
        {
            InitializeComponent();
            // The status icon and label stay hidden until Verify sets them through ShowControls.
            verifyImg.Enabled = false;
            verifyImg.BackColor = System.Drawing.Color.Transparent;
            ShowControls(false);
        }

        /// <summary>
        /// The message-box helpers show a box owned by this form and write the same text to both
        /// logs; LogError and Log only write to the logs.
        /// </summary>
        private void ErrorMsgbox(string msg)
        {
            Helper.Error(msg, this.Text, this);
            Logs.LogErrorMessage(msg);
            TempLogs.LogErrorMessage(msg);
        }
        private void ErrorMsgbox(Exception ex)
        {
            Helper.Error(ex, this.Text, this);
            Logs.LogErrorMessage(ex);
            TempLogs.LogErrorMessage(ex);
        }

        private void InfoMsgbox(string msg)
        {
            Helper.Info(msg, this.Text, this);
            Logs.LogInfoMessage(msg);
            TempLogs.LogInfoMessage(msg);
        }

        private void LogError(string msg)
        {
            Logs.LogErrorMessage(msg);
            TempLogs.LogErrorMessage(msg);
        }

        private void LogError(Exception ex)
        {
            Logs.LogErrorMessage(ex);
            TempLogs.LogErrorMessage(ex);
        }

        private void Log(string msg)
        {
            Logs.LogInfoMessage(msg);
            TempLogs.LogInfoMessage(msg);
        }


        private void MainForm_Load(object sender, EventArgs e)
        {
            string tempFolder = Path.GetTempPath();
            string tempFilePath = Path.Combine(tempFolder, TextLogger.AppName);
            // TempLogs is given an explicit file path built from the temp folder and
            // TextLogger.AppName, while Logs is initialized with its default arguments.
            TempLogs.InitializeLog("", tempFilePath);
            Logs.InitializeLog();

            // A non-admin only gets a warning: the form stays open and both buttons remain usable.
            if (!Helper.IsAdministrator())
            {
                ErrorMsgbox("User '" + Environment.UserDomainName + "\\" + Environment.UserName + "' is not an admin.");
            }
        }

        private void btnInstall_Click(object sender, EventArgs e)
        {
            Cursor = Cursors.WaitCursor;
            // This call also sets CertName from the Url's file name, and the result is used later
            // by CreateFFConfigs.
            string tempFilePath = GetFilePath();
            try
            {
                ShowControls(false);
                // Any stale copy is removed so that the download writes a fresh file; a failed
                // delete is only logged and the download still goes ahead.
                if (File.Exists(tempFilePath))
                {
                    Log("Clearing existing file before download");
                    try
                    {
                        File.Delete(tempFilePath);
                    }
                    catch (Exception ex1)
                    {
                        LogError(ex1);
                    }
                }

  

                Log("Downloading certificate from: " + Url + " to '" + tempFilePath + "'");
                // The user is asked about running browsers before the download; answering No, or a
                // failed kill, doesn't stop the install.
                CheckForBrowserProcesses();

                var webClient = new WebClient();
                webClient.DownloadFile(Url, tempFilePath);

                if (File.Exists(tempFilePath))
                {
                    Log("Installing Certificate '" + tempFilePath + "'");
                    // The certificate is loaded with an empty password and PersistKeySet, then
                    // added to the LocalMachine Root store opened read-write. The store is closed
                    // by its using block before the config files are written.
                    using (var cert = new X509Certificate2(tempFilePath, string.Empty, X509KeyStorageFlags.PersistKeySet))
                    {
                        using (var store = new X509Store(StoreName.Root, StoreLocation.LocalMachine))
                        {
                            store.Open(OpenFlags.ReadWrite);
                            store.Add(cert);
                        }
                        Log("Certificate installed successfully on local machine. Config files are being created.");
                        // The return value is not checked here, so the install goes on and reports
                        // success even when no browser config file was written.
                        CreateFFConfigs();

                        // VerifyCert deletes the file after running certutil, so the delete below
                        // usually finds nothing; any error from that delete is swallowed.
                        Verify(tempFilePath);
                    }

                    InfoMsgbox("Valnobex Certificate successfully installed.");
                    try
                    {
                        File.Delete(tempFilePath);
                    }
                    catch { }
                }
            }
            catch (Exception ex)
            {
                ErrorMsgbox(ex);
            }
            Cursor = Cursors.Default;
        }

        /// <summary>
        /// Writes a .js pref file into defaults\pref and a mozilla.cfg file into the browser's
        /// install folder. It returns true if at least one of the two files was written, and false
        /// when the browser isn't found or an exception is caught and shown.
        /// </summary>
        private bool CreateFFConfigs()
        {
            bool success = false;
            try
            {
                string firefoxPath = Helper.GetFFInstallationLocation(this.Text, this);
                if (!string.IsNullOrEmpty(firefoxPath))
                {
                    string firefoxFolderPath = Path.Combine(firefoxPath, "defaults\\pref");
                    string mozillaConfigFilePath = Path.Combine(firefoxPath, "mozilla.cfg");

                    if (Directory.Exists(firefoxFolderPath))
                    {
                        string firefoxConfigFilePath = Path.Combine(firefoxPath, "defaults\\pref\\" + CertName + ".js");

                        // File.Delete does nothing when the file is absent. If the delete throws,
                        // the error is logged and the existence check below reports the leftover
                        // file instead of overwriting it.
                        try
                        {
                            File.Delete(firefoxConfigFilePath);
                        }
                        catch (Exception ex1)
                        {
                            LogError(ex1);
                        }

                        if (!File.Exists(firefoxConfigFilePath))
                        {
                            using (StreamWriter firefoxConfigFileSW = File.CreateText(firefoxConfigFilePath))
                            {
                                // These two lines load mozilla.cfg from the install folder as the
                                // autoconfig file, read as plain text.
                                firefoxConfigFileSW.WriteLine("pref(\"general.config.obscure_value\", 0);");
                                firefoxConfigFileSW.WriteLine("pref(\"general.config.filename\", \"mozilla.cfg\");");
                            }
                            success = true;
                            Log("'" + firefoxConfigFilePath + "' created successfully");
                        }
                        else
                            InfoMsgbox("'" + firefoxConfigFilePath + "' already exist. Could not recreate. ");

                    }
                    else
                        ErrorMsgbox("'" + firefoxFolderPath + "' doesn't exist.");

                    // The cfg file is handled even when defaults\pref is missing, so success can
                    // come from this file alone.
                    try
                    {
                        File.Delete(mozillaConfigFilePath);
                    }
                    catch (Exception ex1)
                    {
                        LogError(ex1);
                    }
                    if (!File.Exists(mozillaConfigFilePath))
                    {
                        using (StreamWriter mozillaConfigFileSW = File.CreateText(mozillaConfigFilePath))
                        {
                            mozillaConfigFileSW.WriteLine("\\\\");
                            // lockPref sets security.enterprise_roots.enabled to true and locks
                            // it, so the browser uses the operating system's trusted roots, where
                            // the certificate was just added.
                            mozillaConfigFileSW.WriteLine("lockPref(\"security.enterprise_roots.enabled\", true);");
                        }
                        Log("'" + mozillaConfigFilePath + "' created successfully");
                        success = true;
                    }
                    else
                        InfoMsgbox("'" + mozillaConfigFilePath + "' already exist. Could not recreate. ");
                }
                else
                    Log("Firefox is not installed");
            }
            catch (Exception ex)
            {
                ErrorMsgbox(ex);
            }
            return success;
        }


        private string GetFilePath()
        {
            string tempFolder = Path.GetTempPath();

            Uri uri = new Uri(Url);
            string filename = Path.GetFileName(uri.LocalPath);
            if (string.IsNullOrEmpty(filename))
            {
                filename = "certificate.cer";
            }
            CertName = filename;
            string tempFilePath = tempFolder + "\\" + filename;
            return tempFilePath;
        }


        private void CheckForBrowserProcesses()
        {
            try
            {
                // Browsers are found by process name. The prompt text is replaced as each browser
                // is found, so two or three running browsers get the combined wording; for
                // example, firefox and chrome running gives the two-browser question.
                List<string> processList = new List<string>();
                Process[] processListFF = Process.GetProcessesByName("firefox");
                Process[] processListChrome = Process.GetProcessesByName("chrome");
                Process[] processListMSEdge = Process.GetProcessesByName("msedge");
                string msg = "";
                if (processListFF.Length != 0)//process is running
                {
                    processList.Add("firefox");
                    msg = "Firefox is running. Would you like to close it?";
                }
                if (processListChrome.Length != 0)
                {
                    processList.Add("chrome");
                    if (!string.IsNullOrEmpty(msg))
                        msg = "Firefox and Chrome are running. Would you like to close them?";
                    else
                        msg = "Chrome is running. Would you like to close it?";
                }

                if (processListMSEdge.Length != 0)
                {
                    processList.Add("msedge");
                    if (!string.IsNullOrEmpty(msg))
                        msg = "Firefox | Chrome |MS Edge are running. Would you like to close them?";
                    else
                        msg = "MS Edge is running. Would you like to close it?";
                }

                if (!string.IsNullOrEmpty(msg))
                {
                    // Only Yes leads to terminating every browser collected above; No skips the
                    // kills entirely.
                    DialogResult result = MessageBox.Show(this, msg, this.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                    if (result == DialogResult.Yes)
                    {

                        foreach (string p in processList)
                        {
                            try
                            {
                                Log("Terminating process '" + p + "'");
                                EndProcessTree(p + ".exe");
                            }
                            catch (Exception ex)
                            {
                                ErrorMsgbox("Unable to terminate " + p + ". " + Helper.GetExceptionDetails(ex));
                                // Failures other than access-denied are shown, and the loop moves
                                // on to the next browser.
                                if (ex.Message.ToLower().Contains("access") && ex.Message.ToLower().Contains("denied"))
                                {
                                    //no need to try again
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorMsgbox(ex);
            }
        }

        /// <summary>
        /// Runs taskkill /im with /f, which force-ends every process with that image name, and
        /// waits for it to exit. Any text on its standard error produces an error box; the exit
        /// code is not checked.
        /// </summary>
        void EndProcessTree(string imageName)
        {
            Process pr = Process.Start(new ProcessStartInfo
            {
                FileName = "taskkill",
                Arguments = "/im " + imageName +" /f ",
                CreateNoWindow = true,
                UseShellExecute = false,
                RedirectStandardError = true

            });
            pr.WaitForExit();

            // Standard error is read only after the exit, which works while taskkill writes little
            // to that pipe.
            string error = pr.StandardError.ReadToEnd();
            pr.Dispose();
            if (!string.IsNullOrWhiteSpace(error))
                ErrorMsgbox("Could not terminate '" + imageName + "'");
        }

        /// <summary>
        /// Resolves the same temp path as Install; if the file is gone, Verify downloads it again
        /// before checking.
        /// </summary>
        private void btnVerify_Click(object sender, EventArgs e)
        {
            Cursor = Cursors.WaitCursor;
            try
            {
                verifyImg.Enabled = true;
                ShowControls(false);
                string tempFilePath = GetFilePath();
                Verify(tempFilePath);
            }
            catch (Exception ex)
            {
                ErrorMsgbox(ex);
            }
            Cursor = Cursors.Default;
        }

        /// <summary>
        /// Downloads to the path when the file is missing, then sets the status label and icon from
        /// VerifyCert's result. An error box is shown only if the file still doesn't exist after
        /// the download.
        /// </summary>
        private void Verify(string path)
        {
            Log("Verifying the cert at '" + path + "'");
            if (!File.Exists(path))
            {
                //download again
                var webClient = new WebClient();
                webClient.DownloadFile(Url, path);
            }

            if (File.Exists(path))
            {
                if (VerifyCert(path))
                {
                    ShowControls(true, "Valnobex Certificate is trusted");
                    Log("Valnobex Certificate is trusted");
                    verifyImg.Image = global::InstallRootCACert.Properties.Resources.accept;
                }
                else
                {
                    ShowControls(true, "Valnobex Certificate is not trusted");
                    LogError("Valnobex Certificate is not trusted");
                    verifyImg.Image = global::InstallRootCACert.Properties.Resources.cancel;
                }
            }
            else
                ErrorMsgbox("Certifiacte file doesn't exist. '" + path + "'");
        }

        /// <summary>
        /// Passing false hides the icon and label and clears the label's text.
        /// </summary>
        private void ShowControls(bool show, string text = "")
        {
            verifyImg.Visible = show;
            lblStatus.Visible = show;
            lblStatus.Text = text;
        }

        /// <summary>
        /// Runs certutil -verify on the file, logs its output, and returns true only when the
        /// output contains " dwErrorStatus=0". Quotes in the path are removed before it is wrapped
        /// in quotes, so paths with spaces stay one argument. The file is deleted afterwards
        /// whatever the result, and exceptions are logged and give false.
        /// </summary>
        private bool VerifyCert(string path)
        {
            bool success = false;
            try
            {
                Log("Running certutil -verify '" + path + "'");
                Process pr = Process.Start(new ProcessStartInfo
                {
                    FileName = "certutil",
                    Arguments = " -verify \"" + path.Replace("\"", "") + "\" ",
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true
                });

                // Standard error is read asynchronously while standard output is read
                // synchronously, so neither pipe can fill up and block certutil before WaitForExit
                // returns.
                var errorRead = pr.StandardError.ReadToEndAsync();

                string info = pr.StandardOutput.ReadToEnd();
                pr.WaitForExit();

                string error = errorRead.Result;
                pr.Dispose();
                if (!string.IsNullOrWhiteSpace(error))
                {
                    LogError("Error: could not verify the cert '" + path + "'. " + error);
                }

                Log("CertUtil output:");
                Log(info);

                // Any occurrence of this text in the output counts as trusted; error text on
                // standard error is logged but doesn't change the result.
                if (info.Contains(" dwErrorStatus=0"))
                    success = true;

                try
                {
                    File.Delete(path);
                }
                catch { }

            }
            catch (Exception ex)
            {
                LogError(ex);
            }
            return success;
        }



    }
}
