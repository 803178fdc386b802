namespace ZenroVex.Yamo.Core
{
	/// <summary>
	/// A source of album pictures that the engine asks, by name, for the songs it scans.
	/// </summary>
	public interface IMediaInformationProvider
	{
		/// <summary>
		/// Saves the album's picture as Folder.jpg in dirName; true when a picture was kept.
		/// </summary>
		bool DownloadAlbumArt(string albumArtist, string albumTitle, string dirName);
	}
}
