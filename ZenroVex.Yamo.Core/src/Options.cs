/*
 * Holds the settings that drive an engine run, and saves or loads them as XML with XmlSerializer.
 * The list properties have only getters. On loading, XmlSerializer adds items to the lists created
 * in the constructor. The XmlElement attributes fix each list's item type and write the items as
 * repeated elements without a wrapper.
 */
namespace ZenroVex.Yamo.Core
{
	using System;
	using System.Collections;
	using System.IO;
	using System.Xml.Serialization;

	public class Options
	{
		public Options()
		{
			// These lists must exist before deserialization and before callers add items, because
			// no setter replaces them.
			myFolderOptions = new ArrayList();
			myFilenameOptions = new ArrayList();
			myMediaInformationProviders = new ArrayList();
			myIrrelevantFilesAndFolders = new ArrayList();
			myRelevantFilesAndFolders = new ArrayList();
		}

		public void SaveXml(string filename)
		{
			XmlSerializer serializer = new XmlSerializer(typeof(Options));
			// Passing false overwrites any existing file instead of appending to it.
			StreamWriter writer = new StreamWriter(filename, false);
			serializer.Serialize(writer, this);
			writer.Close();
		}

		[XmlAttribute]
		public string LibraryRoot {
			get { return myLibraryRoot; }
			set { myLibraryRoot = value; }
		}

		/// <summary>
		/// Order matters: the engine builds folder paths level by level in this list's order.
		/// </summary>
		[XmlElement(Type=typeof(FolderOption))]
		public IList FolderOptions {
			get { return myFolderOptions; }
		}

		/// <summary>
		/// The engine appends filename parts in this list's order.
		/// </summary>
		[XmlElement(Type=typeof(FilenameOption))]
		public IList FilenameOptions {
			get { return myFilenameOptions; }
		}
		[XmlElement(Type=typeof(string))]
		public IList IrrelevantFilesAndFolders {
			get { return myIrrelevantFilesAndFolders; }
		}
		[XmlElement(Type=typeof(string))]
		public IList RelevantFilesAndFolders {
			get { return myRelevantFilesAndFolders; }
		}
		/// <summary>
		/// Provider names, looked up in the engine's case-insensitive table and tried in order
		/// until one succeeds.
		/// </summary>
		[XmlElement(Type=typeof(string))]
		public IList MediaInformationProviders 
		{
			get { return myMediaInformationProviders; }
		}

		[XmlAttribute]
		public bool DownloadAlbumArt
		{
			get { return myDownloadAlbumArt; }
			set { myDownloadAlbumArt = value; }
		}

		[XmlAttribute]
		public bool OrganizeMusic {
			get { return myOrganizeMusic; }
			set { myOrganizeMusic = value; }
		}

		[XmlAttribute]
		public TagReaders TagReader
		{
			get { return myTagReader; }
			set { myTagReader = value; }
		}

		public static Options LoadXml(string filename)
		{
			XmlSerializer serializer = new XmlSerializer(typeof(Options));
			StreamReader reader = new StreamReader(filename);
			try
			{
				return (Options) serializer.Deserialize(reader);
			}
			catch(Exception)
			{
				// The exception is rethrown with its original stack, and the finally block closes
				// the reader on both paths.
				throw;
			}
			finally 
			{
				reader.Close();
			}
		}

		private string myLibraryRoot;
		private ArrayList myFolderOptions;
		private ArrayList myFilenameOptions;
		private ArrayList myIrrelevantFilesAndFolders;
		private ArrayList myRelevantFilesAndFolders;
		private ArrayList myMediaInformationProviders;
		private bool myDownloadAlbumArt;
		private bool myOrganizeMusic;
		private TagReaders myTagReader;
	}
}
