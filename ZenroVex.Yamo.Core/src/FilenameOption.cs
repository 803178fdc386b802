using System.Xml.Serialization;

namespace ZenroVex.Yamo.Core
{
	/// <summary>
	/// One part of a song's file name. The parameterless constructor lets XmlSerializer create
	/// instances when options are loaded.
	/// </summary>
	public class FilenameOption
	{
		public FilenameOption()
		{
		}

		public FilenameOption(FilenameComponent component)
		{
			myComponent = component;
			myUserString = null;
		}

		/// <summary>
		/// The user string is the literal text used by the UserString component.
		/// </summary>
		public FilenameOption(FilenameComponent component, string userString)
		{
			myComponent = component;
			myUserString = userString;
		}

		[XmlAttribute]
		public FilenameComponent Component
		{
			get { return myComponent; }
			set { myComponent = value; }
		}

		[XmlAttribute]
		public string UserString
		{
			get { return myUserString; }
			set { myUserString = value; }
		}

		private FilenameComponent myComponent;
		private string myUserString;
	}
}
