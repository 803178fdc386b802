using System;

namespace ZenroVex.Yamo.Core
{
	/// <summary>
	/// Reads tags through TagLibSharp. Missing tags come back as empty strings, which the engine
	/// treats as missing.
	/// </summary>
	public abstract class TagLibSharpTagReader : ITagReader
	{
		public SongInfo ReadTags(string filename)
		{
			TagLib.File file;
			try
			{
				file = TagLib.File.Create(filename);
			}
			catch(Exception e)
			{
				throw new ArgumentException(filename + ": " + e.Message, e);
			}
			using(file)
			{
				TagLib.Tag tag = file.Tag;
				return new SongInfo(filename, tag.Title ?? "", tag.FirstPerformer ?? "",
					tag.Album ?? "", tag.FirstGenre ?? "", (int)tag.Track);
			}
		}
	}
}
