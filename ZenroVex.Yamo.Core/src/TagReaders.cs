namespace ZenroVex.Yamo.Core
{
	/// <summary>
	/// The tag reader the engine uses while scanning; values it does not name go to its default.
	/// </summary>
	public enum TagReaders
	{
		WindowsMedia,
		Shazam,
		TagLibSharp
	}
}
