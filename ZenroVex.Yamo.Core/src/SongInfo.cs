/*
 * A read-only record of one music file's path and tag values. The engine uses it to build target
 * paths and album-art searches.
 */
namespace ZenroVex.Yamo.Core
{
	public class SongInfo
	{
		/// <summary>
		/// The parameter order (title, artist, album, genre, track) differs from the order of the
		/// assignments below.
		/// </summary>
		public SongInfo(string filename, string title, string artist, string album, string genre, int track)
		{
			myFilename = filename;
			myAlbum = album;
			myTrackNumber = track;
			myArtist = artist;
			myGenre = genre;
			myTitle = title;
		}

		public string Filename
		{
			get {return myFilename;}
		}
		
		public string Album
		{
			get {return myAlbum;}
		}

		public string Genre
		{
			get {return myGenre;}
		}
	
		public string Artist
		{
			get {return myArtist;}
		}

		public string Title
		{
			get {return myTitle;}
		}

		public int TrackNumber
		{
			get {return myTrackNumber;}
		}

		public override string ToString()
		{
			// Yields text such as "Song, from Album by Artist  (Rock)", with two spaces before the
			// genre.
			return myTitle + ", from " + myAlbum + " by " + myArtist + "  (" + myGenre + ")";
		}

		private string myAlbum;
		private string myGenre;
		private string myArtist;
		private string myTitle;
		private string myFilename;
		private int myTrackNumber;
	}
}
