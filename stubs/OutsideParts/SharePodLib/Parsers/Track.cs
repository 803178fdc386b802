// Stand-in for SharePodLib's track record of a device folder.
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Xml.Linq;

namespace SharePodLib.Parsers.iTunesDB
{
    public class Track
    {
        private readonly IPod _iPod;

        internal Track(IPod iPod, int id, string filePath, long byteCount)
        {
            _iPod = iPod;
            Id = id;
            FilePath = filePath;
            FileSize = new FileSize(byteCount);
            Artwork = new List<ArtworkImage>();
        }

        public int Id { get; private set; }
        public string Title { get; set; }
        public string Artist { get; set; }
        public string Album { get; set; }
        public string Genre { get; set; }
        public uint TrackNumber { get; set; }

        /// <summary>
        /// In milliseconds.
        /// </summary>
        public uint Length { get; set; }

        /// <summary>
        /// The file's path from the device root.
        /// </summary>
        public string FilePath { get; private set; }

        public FileSize FileSize { get; private set; }
        public List<ArtworkImage> Artwork { get; private set; }

        /// <summary>
        /// Copies the JPEG onto the device as this track's artwork.
        /// </summary>
        public void SetArtwork(string jpegPath)
        {
            string devicePath = "/iPod_Control/Artwork/" + Id + ".jpg";
            Directory.CreateDirectory(Path.GetDirectoryName(_iPod.FullPath(devicePath)));
            File.Copy(jpegPath, _iPod.FullPath(devicePath), true);
            Artwork.Clear();
            Artwork.Add(new ArtworkImage(_iPod.FullPath(devicePath)));
        }

        internal static Track FromXml(IPod iPod, XElement e)
        {
            Track track = new Track(iPod, (int)e.Attribute("id"), (string)e.Attribute("path"), (long)e.Attribute("size"));
            track.Title = (string)e.Attribute("title");
            track.Artist = (string)e.Attribute("artist");
            track.Album = (string)e.Attribute("album");
            track.Genre = (string)e.Attribute("genre");
            track.TrackNumber = (uint)e.Attribute("number");
            track.Length = (uint)e.Attribute("length");
            string artwork = (string)e.Attribute("artwork");
            if (artwork != null)
                track.Artwork.Add(new ArtworkImage(iPod.FullPath(artwork)));
            return track;
        }

        internal XElement ToXml()
        {
            XElement e = new XElement("Track",
                new XAttribute("id", Id), new XAttribute("path", FilePath), new XAttribute("size", FileSize.ByteCount),
                new XAttribute("title", Title ?? ""), new XAttribute("artist", Artist ?? ""),
                new XAttribute("album", Album ?? ""), new XAttribute("genre", Genre ?? ""),
                new XAttribute("number", TrackNumber), new XAttribute("length", Length));
            if (Artwork.Count > 0)
                e.Add(new XAttribute("artwork", Artwork[0].FilePath.Substring(_iPod.DriveLetter.Length)));
            return e;
        }
    }

    public class FileSize
    {
        internal FileSize(long byteCount)
        {
            ByteCount = byteCount;
        }

        public long ByteCount { get; private set; }
    }

    public class ArtworkImage
    {
        internal ArtworkImage(string filePath)
        {
            FilePath = filePath;
        }

        internal string FilePath { get; private set; }

        /// <summary>
        /// The picture, read into memory so the file stays free.
        /// </summary>
        public Image LoadFromFile()
        {
            return Image.FromStream(new MemoryStream(File.ReadAllBytes(FilePath)));
        }
    }
}
