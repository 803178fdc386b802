/*
 * Exercises the cover-art engine and the saving of options against a throwaway library folder.
 * Each test instance gets its own directory under the system temp path. The constructor creates
 * that directory, and Dispose deletes it recursively along with the CoverService the instance
 * holds, so no two tests share files. RunEngine starts an Engine on that folder, collects every
 * event it raises, and blocks until the run ends. The tests then check the order of the messages,
 * whether Folder.jpg was written or left alone, and the log file. The last test round-trips
 * Options through an XML file and checks that the ordered folder and filename options survive.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;
using ZenroVex.Yamo.Core;

namespace MusicSafe.Tests
{
    public class LibraryTests : IDisposable
    {
        /// <summary>
        /// Formatting the Guid with "N" gives 32 hex digits and no dashes, so each test instance
        /// gets its own folder. xUnit constructs the class anew for every test.
        /// </summary>
        private readonly string _temp = Path.Combine(Path.GetTempPath(), "musicsafe-tests", Guid.NewGuid().ToString("N"));
        private readonly string _library;
        /// <summary>
        /// Created per test and disposed in Dispose. The download test compares the saved
        /// Folder.jpg with the bytes of the file at its Cover path.
        /// </summary>
        private readonly CoverService _service = new CoverService();

        public LibraryTests()
        {
            _library = Path.Combine(_temp, "library");
            Directory.CreateDirectory(_library);
        }

        public void Dispose()
        {
            _service.Dispose();
            // The delete is recursive, so the library, any Folder.jpg and the options.xml in the
            // temp root all go in one call.
            Directory.Delete(_temp, true);
        }

        private List<EngineEventArgs> RunEngine()
        {
            Engine engine = new Engine();
            List<EngineEventArgs> events = new List<EngineEventArgs>();
            // The handler locks the list so that events raised off the test thread can't corrupt
            // it. The list is read only after the engine has stopped.
            engine.EngineEvent += delegate(object sender, EngineEventArgs e) { lock (events) events.Add(e); };
            Options options = new Options();
            options.LibraryRoot = _library;
            options.TagReader = TagReaders.TagLibSharp;
            options.MediaInformationProviders.Add("amazon");
            engine.Start(options);
            // Start returns while the run goes on. Polling IsRunning every 20 ms blocks until the
            // run finishes, with no timeout.
            while (engine.IsRunning)
                Thread.Sleep(20);
            return events;
        }

        [Fact]
        public void DownloadSavesTheAlbumsCoverAsFolderJpgAndClosesTheLog()
        {
            Mp3.Write(_library, "Intro", "The Testers", "Blank Album", 1);

            List<string> messages = RunEngine().Select(e => e.Message).ToList();

            Assert.Contains("Searching cover art for album Blank Album...", messages);
            // The closing message must come after every search and download message.
            Assert.Equal("Album art downloading ended", messages.Last());
            Assert.Equal(File.ReadAllBytes(_service.Cover), File.ReadAllBytes(Path.Combine(_library, "Folder.jpg")));
            // A completed run leaves this log in the library folder.
            Assert.True(File.Exists(Path.Combine(_library, "YamoLog.txt")));
            File.Delete(Path.Combine(_library, "YamoLog.txt"));
        }

        [Fact]
        public void AlbumMissingFromTheCatalogFailsAndUnreadableFilesAreWarnedOf()
        {
            Mp3.Write(_library, "Lonely", "Nobody Known", "Unknown Record", 1);
            // This text file has an .mp3 name but can't be read as audio. The engine warns about
            // it by file name, while the real file's album fails its lookup.
            File.WriteAllText(Path.Combine(_library, "broken.mp3"), "not audio");

            List<EngineEventArgs> events = RunEngine();

            Assert.Contains(events, e => e.Message == "Download failed, could not find album art");
            Assert.Contains(events, e => e.EventType == EngineEventType.Warning && e.Message.Contains("broken.mp3"));
            Assert.False(File.Exists(Path.Combine(_library, "Folder.jpg")));
        }

        [Fact]
        public void ExistingFolderJpgIsKeptAndNothingIsSearched()
        {
            Mp3.Write(_library, "Intro", "The Testers", "Blank Album", 1);
            // A Folder.jpg that is already present stops the engine before any search, and the
            // file's content stays as written.
            File.WriteAllText(Path.Combine(_library, "Folder.jpg"), "mine");

            List<string> messages = RunEngine().Select(e => e.Message).ToList();

            Assert.Equal("Download failed, there is already a Folder.jpg file in the selected directory", messages.Last());
            Assert.DoesNotContain(messages, m => m.StartsWith("Searching"));
            Assert.Equal("mine", File.ReadAllText(Path.Combine(_library, "Folder.jpg")));
        }

        [Fact]
        public void OptionsSavedAndLoadedKeepTheirFolderAndFilenameOptions()
        {
            Options options = new Options();
            options.LibraryRoot = _library;
            options.TagReader = TagReaders.WindowsMedia;
            options.FolderOptions.Add(new FolderOption(FolderType.Artist, "Unknown Artist"));
            options.FolderOptions.Add(new FolderOption(FolderType.Album));
            options.FilenameOptions.Add(new FilenameOption(FilenameComponent.Track));
            options.FilenameOptions.Add(new FilenameOption(FilenameComponent.UserString, " - "));
            options.MediaInformationProviders.Add("Amazon");
            string file = Path.Combine(_temp, "options.xml");

            // The round trip goes through a file in the temp root. After loading, the folder and
            // filename lists are compared in order.
            options.SaveXml(file);
            Options loaded = Options.LoadXml(file);

            Assert.Equal(_library, loaded.LibraryRoot);
            Assert.Equal(TagReaders.WindowsMedia, loaded.TagReader);
            // FolderOptions and FilenameOptions hand back plain objects, hence the Cast calls here
            // and the casts on single elements below.
            Assert.Equal(new[] { FolderType.Artist, FolderType.Album }, loaded.FolderOptions.Cast<FolderOption>().Select(o => o.FolderType).ToArray());
            Assert.Equal("Unknown Artist", ((FolderOption)loaded.FolderOptions[0]).DefaultFolderName);
            Assert.Equal(new[] { FilenameComponent.Track, FilenameComponent.UserString }, loaded.FilenameOptions.Cast<FilenameOption>().Select(o => o.Component).ToArray());
            Assert.Equal(" - ", ((FilenameOption)loaded.FilenameOptions[1]).UserString);
            Assert.Equal(new[] { "Amazon" }, loaded.MediaInformationProviders.Cast<string>().ToArray());
        }
    }
}
