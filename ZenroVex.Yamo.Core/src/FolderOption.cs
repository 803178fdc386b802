/*
 * Describes one folder level of the library layout. It names the tag field that names the folder,
 * and a fallback folder name for files where that field is empty. XML serialization writes both as
 * attributes.
 */
using System.Xml.Serialization;

namespace ZenroVex.Yamo.Core
{
	public class FolderOption
	{
		/// <summary>
		/// XmlSerializer needs this parameterless constructor.
		/// </summary>
		public FolderOption()
		{
		}

		public FolderOption(FolderType folderType)
		{
			myFolderType = folderType;
			// With a null default, files that lack this field get no folder at this level.
			myDefaultFolderName = null;
		}

		public FolderOption(FolderType folderType, string defaultFolderName)
		{
			myFolderType = folderType;
			myDefaultFolderName = defaultFolderName;
		}

		[XmlAttribute]
		public FolderType FolderType
		{
			get { return myFolderType; }
			set { myFolderType = value; }
		}

		[XmlAttribute]
		public string DefaultFolderName
		{
			get { return myDefaultFolderName; }
			set { myDefaultFolderName = value; }
		}

		private FolderType myFolderType;
		private string myDefaultFolderName;
	}
}
