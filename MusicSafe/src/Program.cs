/*
 * Starts the application: it enables WinForms visual styles, tries to connect to an iPod through
 * SharePodLib and set up automatic backups, and opens MainForm only if an iPod was found. LoadIPod
 * catches its own errors and leaves _iPod null, which makes Main return quietly. Any other startup
 * exception is shown in an ExceptionForm dialog.
 */
using System;
using System.Windows.Forms;
using System.IO;
using MusicSafe;
using System.Runtime.Serialization.Formatters.Binary;

using SharePodLib;

namespace MusicSafe 
{
    static class Program
    {
        /// <summary>
        /// Shared handle to the connected iPod. It stays null until LoadIPod succeeds, and Main
        /// uses that null to decide whether to start the UI.
        /// </summary>
        static public SharePodLib.IPod _iPod = null;

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
        
        
            try
            {
                Application.EnableVisualStyles();
                // This has to run before any window is created, because WinForms throws if it is
                // called afterwards.
                Application.SetCompatibleTextRenderingDefault(false);

                // LoadIPod never throws to here; a failed connection shows up only as _iPod still
                // being null.
                LoadIPod();

                // if we couldn't load an iPod, then just get outta here
              	if (_iPod == null)
                {
                    return;
                } 
            
                bool winnt = false;
                int version = -1;
                GetOSVersion(ref winnt, ref version);

                Application.Run(new MainForm());
            }
            catch(Exception exc)
            {
                // This also catches exceptions thrown by the MainForm constructor, since it is
                // built inside the try.
                MusicSafe.HelperForms.ExceptionForm exForm = new MusicSafe.HelperForms.ExceptionForm();
                exForm.ExceptionTextBox.Text = exc.ToString();
                exForm.ShowDialog();
                return;
            }
        }


        static private void LoadIPod()
        {
            try
            {
                SharePodLib.SharePodLib.SetLicence("Example Licensee", "YOUR-SHAREPODLIB-LICENCE-KEY");
                _iPod = IPod.GetConnectedIPod();

                // always backup
                IPodBackup.NumberBackupsToKeep = 5;
                // Backups go in a "backups" folder beside the executable, and 5 of them are kept.
                IPodBackup.BackupsFolder = Path.Combine(Application.StartupPath, @"backups");
            }
            catch(Exception exc)
            {
                System.Windows.Forms.MessageBox.Show(exc.Message);
            }
        }



        static private void GetOSVersion(ref bool winnt, ref int version)
        {
            OperatingSystem os = System.Environment.OSVersion;
            PlatformID pid = os.Platform;

            // NT versions are read from Major and 9x versions from Minor. An unlisted value leaves
            // version as the caller passed it: an NT major of 10 stays -1 from Main.
            switch(pid)
            {
                case PlatformID.Win32NT:
                    winnt = true;

                    switch(os.Version.Major)
                    {
                        case 3:
                            version = 3;
                            break;
                        case 4:
                            version = 4;
                            break;
                        case 5:
                            version = 5;
                            break;
                        case 6:
                            version = 6;
                            break;
                    }

                    break;

                case PlatformID.Win32Windows:
                    winnt = false;

                    switch(os.Version.Minor)
                    {
                        case 0:
                            version = 0;
                            break;
                        case 10:
                            version = 10;
                            break;
                        case 90:
                            version = 90;
                            break;
                    }

                    break;

                default:
                    break;
            }
        }
    }
}
