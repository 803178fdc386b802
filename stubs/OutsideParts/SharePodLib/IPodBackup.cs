// Stand-in for SharePodLib's database backups of a device folder.
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace SharePodLib
{
    /// <summary>
    /// Copies of a device's database, named after the device and the time they were made.
    /// </summary>
    public static class IPodBackup
    {
        public static int NumberBackupsToKeep { get; set; }
        public static string BackupsFolder { get; set; }
        public static bool EnableBackups { get; set; }

        /// <summary>
        /// This device's backups, newest first.
        /// </summary>
        public static FileInfo[] GetBackups(IPod iPod)
        {
            if (BackupsFolder == null || !Directory.Exists(BackupsFolder))
                return new FileInfo[0];
            return new DirectoryInfo(BackupsFolder).GetFiles("iTunesDB_" + iPod.DeviceId + "_*.xml")
                .OrderByDescending(f => f.Name).ToArray();
        }

        /// <summary>
        /// Loads that backup as the device's database.
        /// </summary>
        public static void RestoreDatabase(IPod iPod, string path)
        {
            iPod.Load(XDocument.Load(path));
        }

        internal static void Backup(IPod iPod)
        {
            Directory.CreateDirectory(BackupsFolder);
            string name = "iTunesDB_" + iPod.DeviceId + "_" + System.DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".xml";
            File.Copy(iPod.DatabasePath, Path.Combine(BackupsFolder, name), true);
            foreach (FileInfo old in GetBackups(iPod).Skip(NumberBackupsToKeep))
                old.Delete();
        }
    }
}
