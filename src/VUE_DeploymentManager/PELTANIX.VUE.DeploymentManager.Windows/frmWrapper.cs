/*
 * Applies a packaged release and then starts the main deployment program. The constructor reads
 * the ShowAlert setting and looks in the working directory's Releases folder for an HDM_EXE
 * folder, or failing that for HDM_EXE.zip, which it extracts in place. It copies that folder's
 * whole tree over the working directory, starts the main executable and ends the process. Every
 * path ends in Environment.Exit, so the constructor never returns; ShowAlert gates only the
 * informational messages, while exception messages are always shown.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Windows.Forms;

namespace PELTANIX.VUE.DeploymentManager.Windows
{
    public partial class frmWrapper : Form
    {
        /// <summary>
        /// Only the exact string "1" enables the success and missing-file messages; a missing key
        /// falls back to "0".
        /// </summary>
        private string showAlert = string.Empty;

        public frmWrapper()
        {
            HDM_WrapperExe();
        }

        private void HDM_WrapperExe()
        {
            showAlert = ConfigurationSettings.AppSettings["ShowAlert"] != null ? ConfigurationSettings.AppSettings["ShowAlert"] : "0";
            try
            {
                string releasesFolder = Environment.CurrentDirectory + Path.DirectorySeparatorChar + @"Releases";
                string releasesPath = Environment.CurrentDirectory + Path.DirectorySeparatorChar + @"Releases" + Path.DirectorySeparatorChar + @"HDM_EXE.zip";
                if (Directory.Exists(releasesFolder))
                {
                    string extension = Path.GetExtension(releasesPath);
                    // Strips ".zip" to get Releases\HDM_EXE as the source folder; an existing
                    // folder is used before the zip is considered.
                    string folderName = releasesPath.Substring(0, releasesPath.Length - extension.Length);
                    if (Directory.Exists(folderName))
                    {
                        CopyFiles(folderName, Environment.CurrentDirectory);
                        if (showAlert.Equals("1"))
                            MessageBox.Show("Release applied successfully.");
                        Visible = false;
                        RunDeploymentExe();
                    }
                    else if(File.Exists(releasesPath))
                    {
                        // Extracts into Releases itself, so folderName exists afterwards only if
                        // the archive holds a top-level HDM_EXE folder.
                        ZipFile.ExtractToDirectory(releasesPath, releasesFolder);
                        CopyFiles(folderName, Environment.CurrentDirectory);
                        if (showAlert.Equals("1"))
                            MessageBox.Show("Release applied successfully.");
                        Visible = false;
                        RunDeploymentExe();
                    }
                    else
                    {
                        if (showAlert.Equals("1"))
                            MessageBox.Show("Sorry! HDM_EXE Release zip/folder does not exists");
                        Visible = false;
                        Environment.Exit(0);
                    }
                }
                else
                {
                    if (showAlert.Equals("1"))
                        MessageBox.Show("Sorry! Releases folder does not exists");
                    Visible = false;
                    Environment.Exit(0);
                }
                Visible = false;
                Environment.Exit(0);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                Environment.Exit(0);
            }
        }

        private void RunDeploymentExe()
        {
            // The executable is looked up in the current directory, the same place the release
            // files were copied to.
            if (File.Exists(Environment.CurrentDirectory + Path.DirectorySeparatorChar + @"PELTANIX.VUE.DeploymentManager.Windows.Main.exe"))
            {
                Process.Start(Environment.CurrentDirectory + Path.DirectorySeparatorChar + @"PELTANIX.VUE.DeploymentManager.Windows.Main.exe");
            }
            else
            {
                if (showAlert.Equals("1"))
                    MessageBox.Show("Sorry! PELTANIX.VUE.DeploymentManager.Windows.Main.exe does not exists");
                Visible = false;
                Environment.Exit(0);
            }
            // Process.Start does not wait for the child, so the launcher ends right after starting
            // it.
            Environment.Exit(0);
        }

        static void CopyFiles(string SourcePath, string DestinationPath)
        {
            try
            {
                // Directories are created first so File.Copy has target folders; each path is
                // mapped by replacing the source prefix, e.g. Releases\HDM_EXE\bin\a.dll becomes
                // <current>\bin\a.dll, and existing files are overwritten.
                foreach (string dirPath in Directory.GetDirectories(SourcePath, "*", SearchOption.AllDirectories))
                    Directory.CreateDirectory(dirPath.Replace(SourcePath, DestinationPath));

                foreach (string file in Directory.GetFiles(SourcePath, "*.*", SearchOption.AllDirectories))
                    File.Copy(file, file.Replace(SourcePath, DestinationPath), true);
            }
            catch (Exception ex)
            {
                // Any failure ends the process here, leaving whatever was already copied and never
                // starting the main program.
                MessageBox.Show(ex.Message);
                Environment.Exit(0);
            }
        }
    }
}
