using System;
using System.Collections;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Threading;

namespace ZenroVex.Yamo.Core
{
	/// <summary>
	/// You must provide a method for this delegate if you want to subscribe to
	/// an engine's <see cref="Engine.EngineEvent"/>
	/// </summary>
	public delegate void EngineEventHandler(object sender, EngineEventArgs e);


	/// <summary>
	/// The core of the application.
	/// </summary>
	/// <remarks>
	/// An <b>asynchronous</b> API for managing a MP3 library. Call <see cref="Start"/> and
	/// pass an <see cref="Options"/> instance to get the engine up and running. Poll 
	/// the <see cref="IsRunning"/> read-only property to know whether the engine is
	/// still working or not. The engine always runs on a different thread and will
	/// generate events asynchronously. You can subscribe to the engine events by
	/// adding methods to the <see cref="EngineEvent"/> event. Call <see cref="Stop"/>
	/// to stop the engine.
	/// The engine must be fully shut down (<see cref="IsRunning"/> is <b>false</b>) before
	/// <see cref="Start"/> can succeed.
	/// </remarks>
	public class Engine
	{
		public Engine()
		{
			myDoneRequests = new StringCollection();
			myFilesLeft = new StringCollection();
			myMediaInformationProviders = CollectionsUtil.CreateCaseInsensitiveHashtable();
			// The key matches the names listed in Options.MediaInformationProviders. The table
			// ignores case, so "amazon" also resolves.
			myMediaInformationProviders.Add("Amazon", new AmazonMediaInformationProvider(this));
		}

		/// <summary>
		/// Launch the engine and start working on a new thread.
		/// Subscribe to the <see cref="EngineEvent"/> event to get notifications
		/// from the engine.
		/// </summary>
		/// <param name="options">You must pass an initialized <see cref="Options"/>
		/// instance to tell the engine how to perform work on your library.</param>
		public void Start(Options options)
		{	
			// A finished worker still blocks Start until IsRunning or Stop clears myThread.
			if(myThread == null)
			{
				myThread = new Thread(new ThreadStart(InternalStart));
				// A background thread does not keep the process alive on exit.
				myThread.IsBackground = true;
				// Options are set before the thread starts so the worker never sees them unset.
				myOptions = options;
				myThread.Start();
			}
            else
			{
				throw new InvalidOperationException("Engine is already running");
			}
		}

		/// <summary>
		/// Stop the engine. Your <see cref="EngineEvent"/> subscribers may receive
		/// results from the interrupted work. Stopping the engine is a synchronous operation.
		/// </summary>
		public void Stop()
		{
			if(myThread != null && myThread.IsAlive)
			{
				// The worker loops poll this flag. Join waits for them to return, and the flag is
				// cleared so the next run is not stopped at once.
				myStopRequested = true;
				myThread.Join();
				myStopRequested = false;
				myThread = null;
			}
			else 
			{
				throw new InvalidOperationException("Engine not running");
			}
		}

		private static string[] ourIgnoredStrings = new string[] { ",", ":", "(", ")", "the" };

		public IMediaInformationProvider GetMediaInformationProvider(string name)
		{
			// Unknown names give null, and callers skip those.
			return myMediaInformationProviders[name] as IMediaInformationProvider;
		}

		public ICollection MediaInformationProviders
		{
			get { return myMediaInformationProviders.Values; }
		}

		public Options Options
		{
			get { return myOptions; }
		}

		public bool IsRunning
		{
            get 
			{
				// Reading this property clears a finished thread, which is what lets Start succeed
				// again.
				if(myThread != null && !myThread.IsAlive)
				{
					myThread = null;
				}
				if(myThread == null)
				{
					return false;
				}
				return true;
			}
		}

		public event EngineEventHandler EngineEvent;

		internal void Warn(string message)
		{
			Notify(EngineEventType.Warning, message);
		}

		internal void Say(string message)
		{
			Notify(EngineEventType.Message, message);
		}

		internal void Log(string message)
		{
			Notify(EngineEventType.LogMessage, message);
		}

		private void Notify(EngineEventType eventType,string message)
		{
			// Plain messages only go to subscribers. Every other event type is also written to the
			// log, with a prefix for warnings and errors.
			if(eventType != EngineEventType.Message)
			{
				switch(eventType)
				{
					case EngineEventType.Warning:
						myLog.WriteLine("(!) " + message);
						break;
					case EngineEventType.Error:
						myLog.WriteLine("(*) " + message);
						break;
					default:
						myLog.WriteLine(message);
						break;
				}

			}
			if(EngineEvent != null)
			{
				// Progress is added per file and per provider attempt and can overshoot, so it is
				// capped before truncation, e.g. 100.7 gives 100 and 42.9 gives 42.
				EngineEvent(this,
					new EngineEventArgs(eventType, message,
					(int)Math.Min(myProgress, 100)));
			}
		}


		/// <summary>
		/// Counts the number of MP3 and WMA files in the specified directory and all
		/// of its subdirectories.
		/// </summary>
		private int CountMusicFiles(DirectoryInfo dir)
		{
			int fileCount = dir.GetFiles("*.mp3").Length;
			fileCount += dir.GetFiles("*.wma").Length;
			foreach(DirectoryInfo subDir in dir.GetDirectories())
			{
				fileCount += CountMusicFiles(subDir);
			}
			return fileCount;
		}

		private delegate string GetAlbumUrlDelegate(string albumArtist, string albumTitle);

		private delegate void StartDelegate();

		// This is the worker thread's entry point
		private void InternalStart()
		{	
			// Number formatting and casing on the worker follow the invariant culture, not the
			// user's locale.
			Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
			// The log is YamoLog.txt in the library folder, open while the worker runs.
			myLog = new StreamWriter(Path.Combine(myOptions.LibraryRoot, "YamoLog.txt"));
			try
			{
				// Each run counts from 0, and every music file under the root is an equal share of 100.
				myProgress = 0;
				myProgressIncrement = 100f / CountMusicFiles(new DirectoryInfo(myOptions.LibraryRoot));
				// This entry point runs only the album art download, which does its own library scan.
				DownloadAlbumArt();
			}
			finally
			{
				myLog.Close();
			}
		}

		
		private ArrayList ScanLibrary()
		{
			ArrayList songCollection = new ArrayList();
			DirectoryInfo rootDir = new DirectoryInfo(myOptions.LibraryRoot);
			ScanDirectory(rootDir, songCollection);
			return songCollection;
		}

		// recursive helper to ScanLibrary
		private void ScanDirectory(DirectoryInfo dir, ArrayList songCollection)
		{
			if(!myStopRequested)
			{
				// Shows the path relative to the library root, so dir must lie under LibraryRoot.
				Say(dir.FullName.Substring(myOptions.LibraryRoot.Length));
				//create songs
				ITagReader tagReader;
				// Unknown reader values fall back to the Shazam reader. A new reader is created
				// for each directory.
				switch(myOptions.TagReader)
				{
					case TagReaders.WindowsMedia:
						tagReader = new WindowsMediaTagReader();
						break;
					case TagReaders.Shazam:
						tagReader = new ShazamTagReader();
						break;
					default:
						tagReader = new ShazamTagReader();
						break;
				}
				foreach (FileInfo file in dir.GetFiles())
				{
					if (file.Extension.ToLower() == ".mp3" || file.Extension.ToLower() == ".wma")
					{
						try
						{
							// Progress advances before the read, so unreadable files still count.
							myProgress+=myProgressIncrement;
							songCollection.Add(tagReader.ReadTags(file.FullName));
						}
						catch(ArgumentException badFile)
						{
							// Bad files are reported straight to subscribers with 0 percent and
							// are not logged.
							if(EngineEvent != null)
							{
								EngineEvent(this,
									new EngineEventArgs(EngineEventType.Warning, badFile.Message, 0));
							}
						}
					}
				}
				// Files come before subdirectories, so songs are collected depth-first with each
				// folder's own files first.
				foreach(DirectoryInfo subDir in dir.GetDirectories()) 
				{
					ScanDirectory(subDir, songCollection);
				}
			}
		}

		/// <summary>
		/// An empty collection triggers a fresh scan. For root "C:\Music", the file
		/// "C:\Music\Rock\Abba\01Song.mp3" splits into ["Rock","Abba","01Song.mp3"]. index walks
		/// these segments in step with the folder options.
		/// </summary>
		private ArrayList GetInconsistentFiles(ArrayList songCollection)
		{ 		
			 //Scan Library to build music database in songCollection
			if(songCollection.Count == 0)
			{
				songCollection = ScanLibrary();
			}
			ArrayList inconsistentFiles = new ArrayList();
			bool fileFailed = false;
			foreach(SongInfo info in songCollection)
			{
				// Split the filename into its components
				string filename = info.Filename;
				fileFailed = false;
				// The +1 skips the separator after the root, so LibraryRoot must have no trailing
				// separator.
				filename = filename.Substring(Options.LibraryRoot.Length + 1);
				filename = filename.Replace('\\', '/');
				string[] folderNames = filename.Split('/');

				//Go through the library
				int index = 0;
				foreach(FolderOption option in Options.FolderOptions)
				{
					if(!CheckFolderConsistency(info, option, folderNames, ref index))
					{
						inconsistentFiles.Add(info);
						fileFailed = true;
						break;
					}
				}
				if(!fileFailed)
				{
					// Once every folder level has matched, exactly one segment, the file name,
					// must remain.
					if (index != folderNames.Length - 1)
					{
						inconsistentFiles.Add(info);
					}
					else
					{
					//Go through the filename
						if(!CheckFilenameConsistency(folderNames[index], info))
						{
							inconsistentFiles.Add(info);
						}
					}
				}
			}
			return inconsistentFiles;
		}


		/// <summary>
		/// A missing tag with no default folder consumes no segment. Otherwise the segment must
		/// equal the default name or the tag value, compared case-sensitively, and index moves past
		/// it.
		/// </summary>
		private bool CheckAttributeConsistency(string[] attributeValues, string correctValue, FolderOption option, ref int index)
		{
			if(correctValue == "" || correctValue == null)
			{
				if(option.DefaultFolderName == "" || option.DefaultFolderName == null)
				{
					return true; //This attributeValue doesn't exist for this item
				}
				else if(attributeValues[index] == option.DefaultFolderName)
				{
					index++;
					return true;
				}
			}
			else if(attributeValues[index] == correctValue)
			{
				index++;
				return true;
			}
			return false;
		}

		private bool CheckFolderConsistency(SongInfo info, FolderOption option, string[] folderNames, ref int index)
		{
			switch(option.FolderType)
			{
				case FolderType.Album:
					if(!CheckAttributeConsistency(folderNames, info.Album, option, ref index))
					{
						return false;
					}
					break;
				case FolderType.Artist:
					if(!CheckAttributeConsistency(folderNames, info.Artist, option, ref index))
					{
						return false;
					}
					break;
				case FolderType.Genre:
					if(!CheckAttributeConsistency(folderNames, info.Genre, option, ref index))
					{
						return false;
					}
					break;
			}
			return true;
		}
		
		/// <summary>
		/// Each component must be a prefix of what remains, in option order. Text after the last
		/// component, such as the extension, is not checked. For example, "1 - SOS.mp3" passes
		/// Track, UserString " - ", Title "SOS".
		/// </summary>
		private bool CheckFilenameConsistency(string filename, SongInfo info)
		{
			foreach(FilenameOption fileOption in myOptions.FilenameOptions)
			{
				switch(fileOption.Component)
				{
					case FilenameComponent.Artist:
						if(!filename.StartsWith(info.Artist))
						{
							return false;
						}
						filename = filename.Substring(info.Artist.Length);
						break;
					case FilenameComponent.Album:
						if(!filename.StartsWith(info.Album))
						{
							return false;
						}
						filename = filename.Substring(info.Album.Length);
						break;
					case FilenameComponent.Title:
						if(!filename.StartsWith(info.Title))
						{
							return false;
						}
						filename = filename.Substring(info.Title.Length);
						break;
					case FilenameComponent.Genre:
						if(!filename.StartsWith(info.Genre))
						{
							return false;
						}
						filename = filename.Substring(info.Genre.Length);
						break;
					case FilenameComponent.Track:
						if(!filename.StartsWith(info.TrackNumber.ToString()))
						{
							return false;
						}
						filename = filename.Substring(info.TrackNumber.ToString().Length);
						break;
					case FilenameComponent.UserString:
						if(!filename.StartsWith(fileOption.UserString))
						{
							return false;
						}
						filename = filename.Substring(fileOption.UserString.Length);
						break;
				}
			}
			return true;
		}

		private void OrganizeFiles(ArrayList files)
		{
			foreach(SongInfo info in files)
			{
				if(!myStopRequested)
				{
					// Progress and the shown path are handled per file. An IOException records the
					// file in myFilesLeft and moves on to the next file.
					string filename = GetConsistentFilename(info);
					try
					{
						myProgress += myProgressIncrement;
						string oldDirName = Path.GetDirectoryName(info.Filename);
						string newDirName = Path.GetDirectoryName(filename);
						Directory.CreateDirectory(newDirName);
						Say(filename.Substring(myOptions.LibraryRoot.Length));
						File.Move(info.Filename, filename);
						// Relevant items follow the song only after the song itself has moved.
						foreach(string relevantItem in myOptions.RelevantFilesAndFolders)
						{
							if(File.Exists(oldDirName + "/" + relevantItem))
							{
								File.Move(oldDirName + "/" + relevantItem, newDirName + "/" + relevantItem);
							}
							if(Directory.Exists(oldDirName + "/" + relevantItem))
							{
								Directory.Move(oldDirName + "/" + relevantItem, newDirName + "/" + relevantItem);
							}
						}
					}
					catch(IOException)
					{
						//Add it to our list of files that need love and care
						string partialName = info.Filename.Substring(myOptions.LibraryRoot.Length);
						myFilesLeft.Add(partialName);
					}
				}
				else
				{
					// A stop skips the end message and the leftover warning.
					return;
				}
			
			}
			Say("File reorganization ended");
			if(myFilesLeft.Count != 0)
			{
				Warn("Some files could not be reorganized: see final report for details");
			}
		}

		/// <summary>
		/// Builds folder segments, then filename components in option order, then the original
		/// extension. For Artist and Album folders, and Track, " - ", Title components,
		/// Abba/Gold/1/SOS/x.mp3 gives "&lt;root&gt;/Abba/Gold/1 - SOS.mp3".
		/// </summary>
		private string GetConsistentFilename(SongInfo info)
		{
			string filename = "";
			string name;

			//music info and folder names
			foreach(FolderOption option in myOptions.FolderOptions)
			{
				switch(option.FolderType)
				{
					case FolderType.Album:
						name = ToPathComponent(info.Album);
						filename += GetConsistentFolderName(name, option);
						break;
					case FolderType.Artist:
						name = ToPathComponent(info.Artist);
						filename += GetConsistentFolderName(name, option);
						break;
					case FolderType.Genre:
						name = ToPathComponent(info.Genre);
						filename += GetConsistentFolderName(name, option);
						break;
				}
			}
	
			//music info and filenames
			foreach(FilenameOption option in myOptions.FilenameOptions)
			{
				switch(option.Component)
				{
					case FilenameComponent.Album:
						filename += ToPathComponent(info.Album);
						break;
					case FilenameComponent.Artist:
						filename += ToPathComponent(info.Artist);
						break;
					case FilenameComponent.Track:
						filename += info.TrackNumber.ToString();
						break;
					case FilenameComponent.Genre:
						filename += ToPathComponent(info.Genre);
						break;
					case FilenameComponent.Title:
						filename += ToPathComponent(info.Title);
						break;
					case FilenameComponent.UserString:
						filename += option.UserString;
						break;
				}
			}

			filename += Path.GetExtension(info.Filename);

			// Fix any invalid characters in the name
			filename = FilterInvalidCharacters(filename);

			filename = myOptions.LibraryRoot.Replace('\\','/') + "/" + filename;
			return filename;
		}

		// Turns a tag value into a single path segment: no separators and no
		// segment made only of dots
		private static string ToPathComponent(string value)
		{
			// Null stays null: folder names treat it as missing, and string concatenation adds
			// nothing for it.
			if(value == null)
			{
				return null;
			}
			value = value.Replace('/', ' ').Replace('\\', ' ');
			// Values made only of spaces and dots become empty, so they fall back to the default
			// folder instead of forming "." or ".." segments.
			if(value.Trim(' ', '.').Length == 0)
			{
				return "";
			}
			return value;
		}

		/// <summary>
		/// The trailing "/" lets the next segment be appended directly. An empty result adds no
		/// folder level.
		/// </summary>
		private string GetConsistentFolderName(string definedName, FolderOption option)
		{
			// If this file doesn't have a value for that item
			if(definedName == "" || definedName == null)
			{
				//put it in a default folder
				if(option.DefaultFolderName == "" || option.DefaultFolderName == null) 
				{
					return "";
				}
				else
				{
					return option.DefaultFolderName + "/";
				}
			}
			// Otherwise
			else
			{
				return definedName + "/";
			}
		}

		private void MoveFile(string filename, string sourceDirectoryName, string destinationDirectoryName)
		{
			// Never overwrites an existing file. If the check fails it does nothing.
			if(File.Exists(sourceDirectoryName + "/" + filename) && !File.Exists(destinationDirectoryName + "/" + filename))
			{
				File.Move(sourceDirectoryName + "/" + filename, destinationDirectoryName + "/" + filename);
			}
		}

		private void RemoveEmptyFolders()
		{
			DirectoryInfo rootDir = new DirectoryInfo(myOptions.LibraryRoot);
			RemoveEmptyFolders(rootDir);
		}

		private void RemoveEmptyFolders(DirectoryInfo dir)
		{
			// Children are processed first so a parent emptied by their removal can go too. The
			// library root itself is deleted if it ends up empty.
			foreach(DirectoryInfo subDir in dir.GetDirectories())
			{
				RemoveEmptyFolders(subDir);
			}
			// Subfolders that are irrelevant items go with the other irrelevant items below.
			int subDirCount = dir.GetDirectories().Length;
			foreach(string irrelevantItem in myOptions.IrrelevantFilesAndFolders)
			{
				subDirCount -= dir.GetDirectories(irrelevantItem).Length;
			}
			if(subDirCount <= 0) // If there are no subdirs but irrelevant ones
			{
				// Get rid of files in the directory
				foreach(string irrelevantItem in myOptions.IrrelevantFilesAndFolders)
				{
					foreach(FileInfo file in dir.GetFiles(irrelevantItem))
					{
						file.Delete();
					}
					foreach(DirectoryInfo folder in dir.GetDirectories(irrelevantItem))
					{
						folder.Delete(true);
					}
				}
				if(dir.GetFiles().Length == 0) // If there are no files
				{
					dir.Delete();
				}
			}

		}

		private string FilterInvalidCharacters(string name)
		{
			//Special cases
			name = name.Replace(":", " - ");
			name = name.Replace("?", "");
			name = name.Replace("*", "");
			foreach(char oneChar in Path.InvalidPathChars)
			{
				name = name.Replace(oneChar, ' ');
			}
			return name;
		}

		/// <summary>
		/// Only songs directly in the library root are handled, and the loop ends at the first song
		/// outside it. After the first successful download it also stops, so at most one cover is
		/// fetched per run.
		/// </summary>
		private void DownloadAlbumArt()
		{
			ArrayList songCollection = ScanLibrary();
            string rootDir = Options.LibraryRoot;
			
			bool imageDownloaded = false;
			bool albumArtDownloaded = false;
			bool folderImageExists = false;
			if(songCollection.Count > 0)
			{
				foreach(SongInfo info in songCollection) 
				{
					// Only songs with both album and artist equal to "" are skipped.
					if(info.Album == "" && info.Artist == "") 
					{
						//This song doesn't have enough info for us, go to next one
						continue;
					}
					// These public fields are set before the stop check and hold the last song
					// examined.
					downloadedalbum = info.Album;
					downloadedartist = info.Artist;
					if(!myStopRequested)
					{
						string filename = info.Filename;
						filename = filename.Replace('\\','/');
						string dirName = Path.GetDirectoryName(filename);
						downloadeddirname = dirName;
						if(dirName != rootDir)
						{
							break;
						}
						if(!File.Exists(dirName + "/Folder.jpg"))
						{
							myDoneRequests.Add(info.Artist + " " + info.Album);
							Notify(EngineEventType.Message, "Searching cover art for album " + info.Album + "...");

							// Providers are tried in option order, and the first success wins.
							// Each failed provider adds a progress increment on top of the one
							// added per song.
							foreach(string provName in myOptions.MediaInformationProviders)
							{
								IMediaInformationProvider prov = GetMediaInformationProvider(provName);
								if(prov != null)
								{
									if(prov.DownloadAlbumArt(info.Artist, info.Album, dirName))
									{
										Notify(EngineEventType.Message, "Album art downloading ended");
										imageDownloaded = true;
										albumArtDownloaded = true;
										break;
									}
									else 
									{
										Notify(EngineEventType.Message, "Download failed, could not find album art");
										myProgress+=myProgressIncrement;
									}
								}
							}
							if(imageDownloaded)
							{
								break;
							}
						} 
						else 
						{
							folderImageExists = true;
						}
						myProgress+=myProgressIncrement;
					}
					else 
					{
						return;
					}
				}
			} 
			else 
			{
				Notify(EngineEventType.Message, "No files in folder selected");
			}
			// When a download succeeded, both of these checks are skipped and nothing more is
			// reported.
			if(!albumArtDownloaded && !folderImageExists)
			{
				Notify(EngineEventType.Message, "No files found, quitting album art download");
				return;
			}
			if(folderImageExists)
			{
				Notify(EngineEventType.Message, "Download failed, there is already a Folder.jpg file in the selected directory");
				return;
			}
		}

		private Options myOptions;

		private StringCollection myDoneRequests;
		private StreamWriter myLog;

		private StringCollection myFilesLeft;

		private bool myStopRequested;
		private Thread myThread;
		private float myProgressIncrement;
		private float myProgress;

		private Hashtable myMediaInformationProviders;

		// The dest for all the gooodies the engines spits out:
		public string downloadedalbum;
		public string downloadedartist;
		public string downloadeddirname;
	}
}
