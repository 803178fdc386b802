namespace ZenroVex.Yamo.Core
{
	/// <summary>
	/// Reads a song's tags. A file that cannot be read as a song throws ArgumentException.
	/// </summary>
	public interface ITagReader
	{
		SongInfo ReadTags(string filename);
	}
}
