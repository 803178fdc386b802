// Stand-in for the Mp3_Lister MP3 reader: tags and length read through TagLibSharp.
using System;

namespace Mp3_Lister
{
    /// <summary>
    /// A file's tags; a tag the file doesn't have stays null (numbers 0).
    /// </summary>
    public class MP3Info
    {
        public string album;
        public string artist;
        public int bitrate;
        public string comment;
        public string genre;
        public string title;
        public int track;
    }

    public class MP3Header
    {
        /// <summary>
        /// The length in seconds.
        /// </summary>
        public int intLength;

        /// <summary>
        /// False for a file that is no readable audio.
        /// </summary>
        public bool ReadMP3Information(string path)
        {
            try
            {
                using (TagLib.File file = TagLib.File.Create(path))
                {
                    if ((file.Properties.MediaTypes & TagLib.MediaTypes.Audio) == 0)
                        return false;
                    intLength = (int)file.Properties.Duration.TotalSeconds;
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    public static class Mp3Reader
    {
        public static MP3Info getTagInfo(string path)
        {
            using (TagLib.File file = TagLib.File.Create(path))
            {
                TagLib.Tag tag = file.Tag;
                return new MP3Info
                {
                    album = tag.Album,
                    artist = tag.FirstPerformer,
                    bitrate = file.Properties.AudioBitrate,
                    comment = tag.Comment,
                    genre = tag.FirstGenre,
                    title = tag.Title,
                    track = (int)tag.Track
                };
            }
        }
    }
}
