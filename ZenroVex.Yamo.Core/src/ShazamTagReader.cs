namespace ZenroVex.Yamo.Core
{
	/// <summary>
	/// The engine's default tag reader; it reads through TagLibSharp.
	/// </summary>
	public class ShazamTagReader : TagLibSharpTagReader
	{
	}
}
