// Stand-in for SharePodLib's track and playlist collections of a device folder.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SharePodLib.Parsers.iTunesDB;

namespace SharePodLib
{
    public class TrackList : IEnumerable<Track>
    {
        private readonly IPod _iPod;
        internal readonly List<Track> Items = new List<Track>();

        internal TrackList(IPod iPod)
        {
            _iPod = iPod;
        }

        public Track FindById(int id)
        {
            return Items.FirstOrDefault(t => t.Id == id);
        }

        /// <summary>
        /// Copies the file into iPod_Control/Music/Fnn/ under a new name and adds the track to
        /// the master playlist.
        /// </summary>
        public Track Add(NewTrack newTrack)
        {
            int id = Items.Count == 0 ? 1 : Items.Max(t => t.Id) + 1;
            string devicePath = "/iPod_Control/Music/F" + (id % 20).ToString("00") + "/MS" + id.ToString("00000")
                + Path.GetExtension(newTrack.FilePath);
            string fullPath = _iPod.FullPath(devicePath);
            Directory.CreateDirectory(Path.GetDirectoryName(fullPath));
            File.Copy(newTrack.FilePath, fullPath, true);
            Track track = new Track(_iPod, id, devicePath, new FileInfo(fullPath).Length);
            track.Title = newTrack.Title;
            track.Artist = newTrack.Artist;
            track.Album = newTrack.Album;
            track.Genre = newTrack.Genre;
            track.TrackNumber = newTrack.TrackNumber;
            track.Length = newTrack.Length;
            Items.Add(track);
            _iPod.MasterPlaylist.AddTrack(track);
            return track;
        }

        /// <summary>
        /// Deletes the track's file and drops it from every playlist.
        /// </summary>
        public void Remove(Track track)
        {
            foreach (Playlist playlist in _iPod.Playlists)
                playlist.RemoveTrack(track);
            Items.Remove(track);
            File.Delete(_iPod.FullPath(track.FilePath));
        }

        public IEnumerator<Track> GetEnumerator()
        {
            return Items.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class PlaylistList : IEnumerable<Playlist>
    {
        private readonly List<Playlist> _items = new List<Playlist>();

        internal PlaylistList()
        {
        }

        public Playlist GetPlaylistByName(string name)
        {
            return _items.FirstOrDefault(p => p.Name == name);
        }

        public Playlist Add(string name)
        {
            Playlist playlist = new Playlist(name);
            _items.Add(playlist);
            return playlist;
        }

        public void Remove(Playlist playlist)
        {
            _items.Remove(playlist);
        }

        public IEnumerator<Playlist> GetEnumerator()
        {
            return _items.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// A playlist; the master playlist holds every track of the device.
    /// </summary>
    public class Playlist
    {
        private readonly List<Track> _tracks = new List<Track>();

        internal Playlist(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
        public bool IsMaster { get; internal set; }

        public IEnumerable<Track> Tracks()
        {
            return _tracks.ToList();
        }

        public void AddTrack(Track track)
        {
            _tracks.Add(track);
        }

        public void RemoveTrack(Track track)
        {
            _tracks.Remove(track);
        }
    }

    /// <summary>
    /// A file to copy onto the device, with the tags it gets there.
    /// </summary>
    public class NewTrack
    {
        public string FilePath { get; set; }
        public string Title { get; set; }
        public string Artist { get; set; }
        public string Album { get; set; }
        public string Genre { get; set; }
        public string Composer { get; set; }
        public string Comments { get; set; }
        public string DescriptionText { get; set; }
        public uint Bitrate { get; set; }
        public uint Length { get; set; }
        public uint TrackNumber { get; set; }
        public bool IsVideo { get; set; }
    }
}
