// Stand-in for SharePodLib's device: the folder named by IPOD_ROOT, holding iPod_Control/.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using SharePodLib.Parsers.iTunesDB;

namespace SharePodLib
{
    /// <summary>
    /// The device's database is an XML file, iPod_Control/iTunes/iTunesDB.xml; its music lies
    /// under iPod_Control/Music/Fnn/. A device with no database has one empty master playlist.
    /// </summary>
    public class IPod
    {
        public const string RootVariable = "IPOD_ROOT";
        private readonly string _root;

        private IPod(string root)
        {
            _root = root;
            if (File.Exists(DatabasePath))
                Load(XDocument.Load(DatabasePath));
            else
            {
                DeviceId = Guid.NewGuid().ToString("N");
                Tracks = new TrackList(this);
                Playlists = new PlaylistList();
                Playlists.Add("iPod").IsMaster = true;
            }
        }

        /// <summary>
        /// The device folder named by IPOD_ROOT; it must hold iPod_Control.
        /// </summary>
        public static IPod GetConnectedIPod()
        {
            string root = DeviceRoot();
            if (root == null)
                throw new IOException("No iPod is connected. Set " + RootVariable + " to the device folder, which must hold iPod_Control.");
            return new IPod(root);
        }

        internal static string DeviceRoot()
        {
            string root = Environment.GetEnvironmentVariable(RootVariable);
            if (string.IsNullOrEmpty(root) || !Directory.Exists(Path.Combine(root, "iPod_Control")))
                return null;
            return Path.GetFullPath(root).TrimEnd(Path.DirectorySeparatorChar);
        }

        public TrackList Tracks { get; private set; }
        public PlaylistList Playlists { get; private set; }
        internal string DeviceId { get; private set; }

        /// <summary>
        /// The device root, so that DriveLetter + track.FilePath is the file's full path.
        /// </summary>
        public string DriveLetter
        {
            get { return _root; }
        }

        internal string DatabasePath
        {
            get { return Path.Combine(_root, "iPod_Control", "iTunes", "iTunesDB.xml"); }
        }

        internal string FullPath(string devicePath)
        {
            return _root + devicePath;
        }

        /// <summary>
        /// Writes the database, after backing the previous one up when backups are enabled.
        /// </summary>
        public void SaveChanges()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(DatabasePath));
            if (IPodBackup.EnableBackups && File.Exists(DatabasePath))
                IPodBackup.Backup(this);
            ToXml().Save(DatabasePath);
        }

        /// <summary>
        /// A folder can't be unmounted: the device stays usable.
        /// </summary>
        public void Eject()
        {
        }

        internal void Load(XDocument document)
        {
            XElement db = document.Root;
            DeviceId = (string)db.Attribute("device");
            Tracks = new TrackList(this);
            foreach (XElement t in db.Elements("Track"))
                Tracks.Items.Add(Track.FromXml(this, t));
            Playlists = new PlaylistList();
            foreach (XElement p in db.Elements("Playlist"))
            {
                Playlist playlist = Playlists.Add((string)p.Attribute("name"));
                playlist.IsMaster = (bool)p.Attribute("master");
                foreach (XElement i in p.Elements("Item"))
                {
                    Track track = Tracks.FindById((int)i.Attribute("id"));
                    if (track != null)
                        playlist.AddTrack(track);
                }
            }
        }

        private XDocument ToXml()
        {
            XElement db = new XElement("iTunesDB", new XAttribute("device", DeviceId));
            foreach (Track track in Tracks)
                db.Add(track.ToXml());
            foreach (Playlist playlist in Playlists)
                db.Add(new XElement("Playlist",
                    new XAttribute("name", playlist.Name),
                    new XAttribute("master", playlist.IsMaster),
                    playlist.Tracks().Select(t => new XElement("Item", new XAttribute("id", t.Id)))));
            return new XDocument(db);
        }

        internal Playlist MasterPlaylist
        {
            get { return Playlists.First(p => p.IsMaster); }
        }
    }
}
