/*
 * File name parts; UserString stands for literal text, not a tag.
 */
namespace ZenroVex.Yamo.Core
{
	public enum FilenameComponent
	{
		Artist,
		Album,
		Title,
		Genre,
		Track,
		UserString
	}
}
