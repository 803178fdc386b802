/*
 * Three folder kinds; Album has value zero and is the default.
 */
namespace ZenroVex.Yamo.Core
{
	public enum FolderType
	{
		Album,
		Artist,
		Genre
	}
}
