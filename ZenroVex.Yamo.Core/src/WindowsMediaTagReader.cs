namespace ZenroVex.Yamo.Core
{
	/// <summary>
	/// The Windows Media runtime is not available here, so this reader also reads through
	/// TagLibSharp.
	/// </summary>
	public class WindowsMediaTagReader : TagLibSharpTagReader
	{
	}
}
