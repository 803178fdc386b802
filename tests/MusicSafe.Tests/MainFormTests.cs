/*
 * Runs the main window's handlers by name against a device folder owned by TestDevice, which is
 * disposed after each test. A typical test adds tracks to the device, opens the form, sets
 * controls directly, and then calls handlers in the order a user would. It checks list texts,
 * files on disk, and the tracks and playlists read back through IPod.GetConnectedIPod or
 * Program._iPod. Where a handler shows a message, the call sits inside a Dialogs block built with
 * a button text, and the test asserts on the messages gathered in Seen. Three libc imports let one
 * test deny access to a folder even when the process runs as root.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.VisualBasic.Compatibility.VB6;
using SharePodLib;
using SharePodLib.Parsers.iTunesDB;
using WindowsExplorer;
using Xunit;

namespace MusicSafe.Tests
{
    /// <summary>
    /// The main window's jobs, run through its own handlers against a device folder.
    /// </summary>
    public class MainFormTests : IDisposable
    {
        private readonly TestDevice _device = new TestDevice();

        public void Dispose()
        {
            _device.Dispose();
        }

        /// <summary>
        /// POSIX chmod. Mode 0 takes away read, write and execute permission from owner, group and
        /// others alike.
        /// </summary>
        [DllImport("libc")]
        private static extern int chmod(string path, int mode);

        [DllImport("libc")]
        private static extern uint geteuid();

        /// <summary>
        /// Changes only the effective id. The real id stays root, which is what allows switching
        /// back to 0 afterwards.
        /// </summary>
        [DllImport("libc")]
        private static extern int seteuid(uint euid);

        /// <summary>
        /// Every test reads the device's track list through this one control.
        /// </summary>
        private static ListView Tracks(MainForm form)
        {
            return Ui.Get<ListView>(form, "_iPodTrackListView");
        }

        [Fact]
        public void StartListsTheDevicesTracksAndUserPlaylists()
        {
            Track intro = _device.AddTrack("Intro", "The Testers", "Blank Album");
            _device.AddTrack("Other", "Placeholder Band", "Silent Songs");
            Program._iPod.Playlists.Add("Road trip");

            MainForm form = _device.OpenMainForm();

            Assert.Equal(new[] { "Intro", "Other" }, Ui.Texts(Tracks(form)));
            // Column 3 of each row holds the track's Id as text.
            Assert.Equal(intro.Id.ToString(), Tracks(form).Items[0].SubItems[3].Text);
            // The combo box holds exactly the one playlist added by name.
            Assert.Equal(new object[] { "Road trip" }, form.PlaylistComboBox.Items.Cast<object>().ToArray());
            // The source list has one row per album, so two tracks on two albums give two rows.
            Assert.Equal(new[] { "Blank Album", "Silent Songs" }, Ui.Texts(Ui.Get<ListView>(form, "_sourceListView")));
        }

        [Fact]
        public void ANewerVersionOnTheUpdatePageIsAnnouncedAtStart()
        {
            using (CoverService service = new CoverService())
            {
                // The version page is written inside the using block, so it exists while the form
                // opens. A version as high as 99 is above the running one and triggers the notice.
                File.WriteAllText(service.VersionPage, "99.0.0.0\n");
                _device.OpenMainForm();
            }

            // Single also proves that exactly one notification opened. It is disposed so it
            // doesn't stay in OpenForms for the next test.
            Notification notice = Application.OpenForms.OfType<Notification>().Single();
            Assert.Equal("Update available!", notice.AlertType);
            // The newline read from the page stays inside the message text.
            Assert.Equal("Update to version 99.0.0.0\n now!", notice.Text);
            notice.Dispose();
        }

        [Fact]
        public void ColumnClickSortsIgnoringCaseAndASecondClickReverses()
        {
            _device.AddTrack("beta", "A", "X");
            _device.AddTrack("Alpha", "B", "X");
            _device.AddTrack("gamma", "C", "X");
            MainForm form = _device.OpenMainForm();

            // The first click on column 0 gives ascending title order, and a second click on the
            // same column reverses it.
            Ui.Call(form, "_iPodTrackListView_ColumnClick", null, new ColumnClickEventArgs(0));
            Assert.Equal(new[] { "Alpha", "beta", "gamma" }, Ui.Texts(Tracks(form)));

            Ui.Call(form, "_iPodTrackListView_ColumnClick", null, new ColumnClickEventArgs(0));
            Assert.Equal(new[] { "gamma", "beta", "Alpha" }, Ui.Texts(Tracks(form)));
        }

        [Fact]
        public void FilterByArtistShowsOnlyThatArtistsTracks()
        {
            _device.AddTrack("Intro", "The Testers", "Blank Album");
            _device.AddTrack("Other", "Placeholder Band", "Silent Songs");
            _device.AddTrack("Second", "The Testers", "Blank Album");
            MainForm form = _device.OpenMainForm();

            Ui.Get<ComboBox>(form, "_searchComboBox").SelectedItem = "Artist";
            ComboBox artists = Ui.Get<ComboBox>(form, "_searchContentsComboBox");
            Timer search = Ui.Get<Timer>(form, "_searchTimer");
            // Typing "Pl" and raising KeyUp begins a timed search. Waiting for the search timer to
            // switch itself off is waiting for the filter to be applied, which leaves only the
            // Placeholder Band track.
            artists.Text = "Pl";
            Ui.Call(form, "_searchContentsComboBox_KeyUp", null, new KeyEventArgs(Keys.L));
            Ui.PumpUntil(() => !search.Enabled);
            Assert.Equal(new[] { "Other" }, Ui.Texts(Tracks(form)));

            // Picking an item raises no KeyUp here, so the test waits two intervals read from the
            // timer. The wait therefore stays right if the interval changes.
            artists.SelectedItem = "The Testers";
            DateTime afterATick = DateTime.Now.AddMilliseconds(search.Interval * 2);
            Ui.PumpUntil(() => DateTime.Now > afterATick);

            Assert.Equal(new[] { "Intro", "Second" }, Ui.Texts(Tracks(form)));
        }

        [Fact]
        public void BackupOfAnAlbumCopiesItsTracksUnderArtistAlbumTitle()
        {
            Track intro = _device.AddTrack("Intro", "The Testers", "Blank Album");
            _device.AddTrack("Second", "The Testers", "Blank Album");
            _device.AddTrack("Other", "Placeholder Band", "Silent Songs");
            MainForm form = _device.OpenMainForm();
            string target = Path.Combine(_device.Computer, "backup");
            // The backup target is taken from this label's text.
            form.SelectedFolderLabel.Text = target;
            form.ArtistAlbumTitleRadioButton.Checked = true;

            // Row 0 is Blank Album. Adding it queues both of its tracks and none from the other
            // album.
            Ui.Select(Ui.Get<ListView>(form, "_sourceListView"), 0);
            Ui.Call(form, "_itemAddButton_Click");
            Ui.Call(form, "_beginBackupButton_Click");

            string album = Path.Combine(target, "The Testers", "Blank Album");
            Assert.Equal(new[] { "Intro.mp3", "Second.mp3" }, Directory.GetFiles(album).Select(Path.GetFileName).OrderBy(n => n).ToArray());
            Assert.Equal(File.ReadAllBytes(Program._iPod.DriveLetter + intro.FilePath), File.ReadAllBytes(Path.Combine(album, "Intro.mp3")));
            // Only the artist folder is created at the top level of the target.
            Assert.Single(Directory.GetFileSystemEntries(target));
        }

        [Fact]
        public void BackupNamesFollowTheCheckedFormatWithInvalidCharactersReplaced()
        {
            _device.AddTrack("Why", "AC/DC", "Live: 1992");
            MainForm form = _device.OpenMainForm();
            // With backup type 3, all device tracks get queued without adding any by hand, as the
            // 26-track test's message shows.
            Ui.Get<ComboBox>(form, "_backupTypeComboBox").SelectedIndex = 3;
            RadioButton[] formats = { form.TitleRadioButton, form.AlbumTitleRadioButton, form.ArtistAlbumDashTitleRadioButton };
            // Slash and colon are each replaced by an underscore: "AC/DC" becomes "AC_DC" and
            // "Live: 1992" becomes "Live_ 1992".
            string[] expected = { "Why.mp3", Path.Combine("Live_ 1992", "Why.mp3"), "AC_DC - Live_ 1992 - Why.mp3" };

            for (int i = 0; i < formats.Length; i++)
            {
                // Each format gets a fresh target folder, so a file left by an earlier format
                // can't satisfy the check.
                form.SelectedFolderLabel.Text = Path.Combine(_device.Computer, "format" + i);
                // PerformClick checks this radio button, which unchecks the others in its group.
                formats[i].PerformClick();
                Ui.Call(form, "_beginBackupButton_Click");
                Assert.True(File.Exists(Path.Combine(form.SelectedFolderLabel.Text, expected[i])), expected[i]);
            }
        }

        [Fact]
        public void TrialBacksUpNoMoreThan25TracksAtATime()
        {
            // 26 tracks is one over the limit of 25.
            for (int i = 0; i < 26; i++)
                _device.AddTrack("Track " + i, "The Testers", "Blank Album", 1);
            MainForm form = _device.OpenMainForm();
            form.SelectedFolderLabel.Text = Path.Combine(_device.Computer, "backup");
            Ui.Get<ComboBox>(form, "_backupTypeComboBox").SelectedIndex = 3;

            // The limit message is answered with OK and the backup never starts, so the target
            // folder is never created.
            using (Dialogs dialogs = new Dialogs("OK"))
            {
                Ui.Call(form, "_beginBackupButton_Click");
                Assert.Contains("You currently have 26 tracks queued for download", dialogs.Seen.Single());
            }
            Assert.False(Directory.Exists(form.SelectedFolderLabel.Text));
        }

        [Fact]
        public void FilesPickedInTheFolderTreeAreCopiedOntoTheDeviceWithTheirTags()
        {
            string source = Path.Combine(_device.Computer, "new");
            Directory.CreateDirectory(source);
            Mp3.Write(source, "Fresh", "New Band", "First Record", 2);
            Mp3.Write(source, "Unpicked", "New Band", "First Record", 1);
            MainForm form = _device.OpenMainForm();
            Ui.Call(form, "_restoreFilesButton_Click");

            Ui.Get<ExplorerTree>(form, "_explorerTree").SelectedPath = source;
            FileListBox files = Ui.Get<FileListBox>(form, "_fileListBox");
            ListView toAdd = Ui.Get<ListView>(form, "_filesToAddListView");
            // Both files are queued and the list is then cleared. The add after that has nothing
            // to copy, so the device stays empty.
            files.SetSelected(files.Items.IndexOf("Unpicked.mp3"), true);
            files.SetSelected(files.Items.IndexOf("Fresh.mp3"), true);
            Ui.Call(form, "_addSelectedFilesButton_Click");
            Ui.Call(form, "_clearListButton_Click");
            Assert.Empty(toAdd.Items);
            Ui.Call(form, "_addFilesButton_Click");
            Assert.Empty(Program._iPod.Tracks);

            files.ClearSelected();
            files.SetSelected(files.Items.IndexOf("Unpicked.mp3"), true);
            Ui.Call(form, "_addSelectedFilesButton_Click");
            Ui.Select(toAdd, 0);
            Ui.Call(form, "removeFileFromListToolStripMenuItem_Click");
            // Removing the only queued file brings the shown size back to zero.
            Assert.Equal("0.00 MB", Ui.Get<Label>(form, "_filesSizeLabel").Text);

            files.ClearSelected();
            files.SetSelected(files.Items.IndexOf("Fresh.mp3"), true);
            Ui.Call(form, "_addSelectedFilesButton_Click");
            // Adding the whole folder after Fresh was already picked gives two rows, not three, so
            // a file that is already queued is not listed again.
            Ui.Call(form, "_addWholeFolderButton_Click");
            Assert.Equal(2, toAdd.Items.Count);
            Ui.Call(form, "_addFilesButton_Click");

            Track fresh = Program._iPod.Tracks.Single(t => t.Title == "Fresh");
            Assert.Equal(new[] { "Fresh", "New Band", "First Record" }, new[] { fresh.Title, fresh.Artist, fresh.Album });
            // The last Mp3.Write argument of 2 shows up as a Length of 2000.
            Assert.Equal(2000u, fresh.Length);
            Assert.True(File.Exists(Program._iPod.DriveLetter + fresh.FilePath));
            // Both copied tracks appear in the device list. The sort is there because the order of
            // the rows isn't asserted.
            Assert.Equal(new[] { "Fresh", "Unpicked" }, Ui.Texts(Tracks(form)).OrderBy(t => t));
            // A successful copy empties the queue.
            Assert.Empty(toAdd.Items);
        }

        [Fact]
        public void WholeFolderWithSubfoldersIsListedAndANonAudioFileStopsTheCopy()
        {
            string source = Path.Combine(_device.Computer, "new");
            Directory.CreateDirectory(Path.Combine(source, "disc2"));
            Mp3.Write(source, "Top", "New Band", "First Record", 1);
            Mp3.Write(Path.Combine(source, "disc2"), "Deep", "New Band", "First Record", 1);
            File.WriteAllText(Path.Combine(source, "fake.mp3"), "not audio");
            MainForm form = _device.OpenMainForm();
            Ui.Call(form, "_restoreFilesButton_Click");

            Ui.Get<ExplorerTree>(form, "_explorerTree").SelectedPath = source;
            // With subfolders on, disc2 is listed as well, and so is the locked folder made below.
            Ui.Get<CheckBox>(form, "SubDirsCheckBox").Checked = true;
            string locked = Path.Combine(source, "locked");
            Directory.CreateDirectory(locked);
            // Mode 0 makes the folder unreadable for any user but root.
            chmod(locked, 0);
            using (Dialogs dialogs = new Dialogs("OK"))
            {
                // Root reads every folder, so the listing runs as an ordinary user for a moment.
                bool root = geteuid() == 0;
                if (root)
                    seteuid(65534);
                try
                {
                    Ui.Call(form, "_addWholeFolderButton_Click");
                }
                finally
                {
                    // This runs in finally so that the process is root again for cleanup, even if
                    // the handler throws.
                    if (root)
                        seteuid(0);
                }
                // The unreadable folder stops the listing with a single message and queues
                // nothing, not even the readable files.
                Assert.Contains("denied", dialogs.Seen.Single());
            }
            Assert.Empty(Ui.Get<ListView>(form, "_filesToAddListView").Items);
            Directory.Delete(locked);
            Ui.Call(form, "_addWholeFolderButton_Click");
            // Top, Deep and fake.mp3 give three rows once the locked folder is gone.
            Assert.Equal(3, Ui.Get<ListView>(form, "_filesToAddListView").Items.Count);

            using (Dialogs dialogs = new Dialogs("OK"))
            {
                Ui.Call(form, "_addFilesButton_Click");
                // One file that isn't audio stops the whole copy before any track reaches the
                // device.
                Assert.Contains("fake.mp3 is not a valid audio file", dialogs.Seen.Single());
            }
            Assert.Empty(Program._iPod.Tracks);

            ListView toAdd = Ui.Get<ListView>(form, "_filesToAddListView");
            // The row is found by its text because the order of the rows isn't fixed.
            Ui.Select(toAdd, Ui.Texts(toAdd).ToList().FindIndex(f => f.EndsWith("fake.mp3")));
            Ui.Call(form, "removeFileFromListToolStripMenuItem_Click");
            Ui.Call(form, "_addFilesButton_Click");
            Assert.Equal(new[] { "Deep", "Top" }, Program._iPod.Tracks.Select(t => t.Title).OrderBy(t => t).ToArray());
        }

        [Fact]
        public void DeletingSelectedTracksRemovesThemAndTheirFilesFromTheDevice()
        {
            Track intro = _device.AddTrack("Intro", "The Testers", "Blank Album");
            _device.AddTrack("Other", "Placeholder Band", "Silent Songs");
            MainForm form = _device.OpenMainForm();

            Ui.Select(Tracks(form), 0);
            // The delete asks for confirmation, and Yes lets it go ahead.
            using (new Dialogs("Yes"))
                Ui.Call(form, "_deleteFileButton_Click");

            Assert.Equal(new[] { "Other" }, Ui.Texts(Tracks(form)));
            // The removal is checked through GetConnectedIPod and on disk, not only in the list
            // view.
            Assert.Null(IPod.GetConnectedIPod().Tracks.FindById(intro.Id));
            Assert.False(File.Exists(Program._iPod.DriveLetter + intro.FilePath));
        }

        [Fact]
        public void PlaylistIsAddedFilledByDropEmptiedAndDeleted()
        {
            Track intro = _device.AddTrack("Intro", "The Testers", "Blank Album");
            MainForm form = _device.OpenMainForm();

            AddPlaylistForm unnamed = new AddPlaylistForm(form);
            // An OK with an empty name adds no playlist, so afterwards the combo box holds only
            // Road trip.
            Ui.Click(unnamed, "OK");
            AddPlaylistForm add = new AddPlaylistForm(form);
            add.Controls.OfType<TextBox>().Single().Text = "Road trip";
            Ui.Click(add, "OK");
            Assert.Equal(new object[] { "Road trip" }, form.PlaylistComboBox.Items.Cast<object>().ToArray());

            form.PlaylistComboBox.SelectedItem = "Road trip";
            Ui.Select(Tracks(form), 0);
            // The drop handler is called directly. Both the selected row and the dropped text
            // refer to Intro, and the target is the playlist chosen in the combo box.
            Ui.Call(form, "_playlistListView_DragDrop", null,
                new DragEventArgs(new DataObject("Intro"), 0, 0, 0, DragDropEffects.Move, DragDropEffects.Move));
            Assert.Equal(new[] { intro.Id }, IPod.GetConnectedIPod().Playlists.GetPlaylistByName("Road trip").Tracks().Select(t => t.Id).ToArray());

            Ui.Select(form.PlaylistListView, 0);
            Ui.Call(form, "removeFromPlaylistToolStripMenuItem_Click");
            Assert.Empty(Program._iPod.Playlists.GetPlaylistByName("Road trip").Tracks());
            Assert.Empty(form.PlaylistListView.Items);

            // Answering Yes deletes the playlist from the device and from the combo box.
            Ui.Click(new DeletePlaylistForm(form, "Road trip"), "Yes");
            Assert.Null(IPod.GetConnectedIPod().Playlists.GetPlaylistByName("Road trip"));
            Assert.Empty(form.PlaylistComboBox.Items);
        }

        [Fact]
        public void EditedTagsAreSavedAndShown()
        {
            Track intro = _device.AddTrack("Intro", "The Testers", "Blank Album");
            MainForm form = _device.OpenMainForm();
            Ui.Select(Tracks(form), 0);

            TagEditForm edit = new TagEditForm(form);
            // The boxes are taken in control order. As the assert below shows, index 0 is the
            // title and index 3 is the genre.
            TextBox[] boxes = edit.Controls.OfType<TextBox>().ToArray();
            boxes[0].Text = "Opening";
            boxes[3].Text = "Rock";
            Ui.Click(edit, "Save");

            Track saved = IPod.GetConnectedIPod().Tracks.FindById(intro.Id);
            // Artist and album keep their values, so the boxes that weren't edited are saved back
            // unchanged.
            Assert.Equal(new[] { "Opening", "The Testers", "Blank Album", "Rock" }, new[] { saved.Title, saved.Artist, saved.Album, saved.Genre });
            Assert.Equal(new[] { "Opening" }, Ui.Texts(Tracks(form)));
        }

        [Fact]
        public void RestoringTheOlderOfTwoBackupsOfOneMinuteBringsBackItsTracks()
        {
            Track intro = _device.AddTrack("Intro", "The Testers", "Blank Album");
            _device.AddTrack("Other", "Placeholder Band", "Silent Songs");
            MainForm form = _device.OpenMainForm();
            // Row 0 is deleted twice, each time confirmed, which removes both tracks. Row 1 of the
            // restore list is then the older backup, taken before the first delete.
            for (int i = 0; i < 2; i++)
            {
                Ui.Select(Tracks(form), 0);
                using (new Dialogs("Yes"))
                    Ui.Call(form, "_deleteFileButton_Click");
            }
            ListView restorePoints = Ui.Get<ListView>(form, "_restoreListView");
            // Restore points are loaded explicitly before the restore view is opened.
            Ui.Call(form, "LoadRestorePoints");
            Ui.Call(form, "_restoreIpodButton_Click");

            Ui.Select(restorePoints, 1);
            using (Dialogs dialogs = new Dialogs("OK"))
            {
                Ui.Call(form, "_restoreButton_Click");
                Assert.Equal(new[] { "Restore successful!" }, dialogs.Seen.ToArray());
            }
            // Both tracks are back, including the one deleted first.
            Assert.Equal(2, IPod.GetConnectedIPod().Tracks.Count());
            Assert.NotNull(IPod.GetConnectedIPod().Tracks.FindById(intro.Id));
        }

        [Fact]
        public void AlbumArtIsDownloadedShownAndAppliedToTheAlbumsTracks()
        {
            Track intro = _device.AddTrack("Intro", "The Testers", "Blank Album");
            _device.AddTrack("Other", "Placeholder Band", "Silent Songs");
            string folder = Path.Combine(_device.Computer, "art");
            Directory.CreateDirectory(folder);
            Mp3.Write(folder, "Intro", "The Testers", "Blank Album", 1);
            MainForm form = _device.OpenMainForm();
            Ui.Call(form, "_albumArtButton_Click");
            Ui.Get<Label>(form, "_albumArtFolderLabel").Text = folder;

            // The service exists only for the download. The status box then lists every step,
            // ending in Finished.
            using (new CoverService())
                Ui.Call(form, "_downloadAlbumArtButton_Click");

            Assert.Equal("Searching cover art for album Blank Album...\r\nDownloading...\r\nDownloaded.\r\nFinished!\r\n",
                Ui.Get<TextBox>(form, "_albumArtStatusTextBox").Text);
            Assert.Equal("Blank Album", Ui.Get<Label>(form, "_downloadedAlbumTitle").Text);
            Assert.NotNull(Ui.Get<PictureBox>(form, "_albumArtPictureBox").Image);
            // Unlike the engine run in the library tests, this download leaves no log in the
            // folder.
            Assert.False(File.Exists(Path.Combine(folder, "YamoLog.txt")));

            Ui.Call(form, "_applyButton_Click");
            // Only Intro, whose album matched, gains one artwork; Other has none.
            Assert.Equal(new[] { 1, 0 }, Program._iPod.Tracks.Select(t => t.Artwork.Count).ToArray());

            // Selecting row 1 first makes the selection of row 0 a change, which loads Intro's
            // label and artwork.
            Ui.Select(Tracks(form), 1);
            Ui.Select(Tracks(form), 0);
            Assert.Equal("Intro", Ui.Get<Label>(form, "_trackPlayingLabel").Text);
            Assert.NotNull(Ui.Get<PictureBox>(form, "_trackArtworkPictureBox").Image);
            Ui.Select(Tracks(form), 1);
            Assert.Null(Ui.Get<PictureBox>(form, "_trackArtworkPictureBox").Image);

            // The second download finds the Folder.jpg saved by the first one and stops, so Apply
            // stays disabled.
            Ui.Call(form, "_downloadAlbumArtButton_Click");
            Assert.EndsWith("there is already a Folder.jpg file in the selected directory\r\n", Ui.Get<TextBox>(form, "_albumArtStatusTextBox").Text);
            Assert.False(Ui.Get<Button>(form, "_applyButton").Enabled);
        }

        [Fact]
        public void PlayedTrackFollowsTheClockAndStopsAtItsEnd()
        {
            _device.AddTrack("Short", "The Testers", "Blank Album", 1);
            _device.AddTrack("Longer", "The Testers", "Blank Album", 3);
            MainForm form = _device.OpenMainForm();
            Timer timer = Ui.Get<Timer>(form, "_playbackTimer");
            // Row 1 is Longer. Play, pause and stop are exercised on it before the short track is
            // played.
            Ui.Select(Tracks(form), 1);
            Ui.Call(form, "_playButton_Click");
            Ui.Call(form, "_pauseButton_Click");
            Ui.Call(form, "_stopButton_Click");

            Ui.Select(Tracks(form), 0);
            Ui.Call(form, "_playButton_Click");
            Assert.True(Ui.Get<TrackBar>(form, "_positionTrackBar").Enabled);
            // The track written with 1 gives the position bar a maximum of 1.
            Assert.Equal(1, Ui.Get<TrackBar>(form, "_positionTrackBar").Maximum);
            Assert.True(timer.Enabled);

            // Pumping lets the playback timer tick until it switches itself off at the track's
            // end. The time label then reads 00:00.
            Ui.PumpUntil(() => !timer.Enabled);
            Assert.False(timer.Enabled);
            Assert.Equal("00:00", Ui.Get<Label>(form, "_currentTimeLabel").Text);
        }

        [Fact]
        public void PlayingAFileThatIsNoAudioSaysSo()
        {
            string junk = Path.Combine(_device.Computer, "junk.mp3");
            File.WriteAllText(junk, "not audio");
            // A text file on the computer side is added straight to the device's track list under
            // the title Junk.
            Program._iPod.Tracks.Add(new NewTrack { FilePath = junk, Title = "Junk" });
            MainForm form = _device.OpenMainForm();
            Ui.Select(Tracks(form), 0);

            using (Dialogs dialogs = new Dialogs("OK"))
            {
                Ui.Call(form, "_playButton_Click");
                Assert.Equal(new[] { "Format of file not suited for playback." }, dialogs.Seen.ToArray());
            }
            // Playback never starts, so the timer stays off.
            Assert.False(Ui.Get<Timer>(form, "_playbackTimer").Enabled);
        }

        [Fact]
        public void HidePlaylistsButtonCollapsesAndRestoresThePlaylistPane()
        {
            MainForm form = _device.OpenMainForm();
            SplitContainer split = Ui.Get<SplitContainer>(form, "_playlistSplitContainer");

            // Kept so the test can check that the divider comes back to the same place.
            int distance = split.SplitterDistance;

            Ui.Call(form, "_hidePlaylistsButton_Click");
            Assert.True(split.Panel2Collapsed);
            Ui.Call(form, "_hidePlaylistsButton_Click");
            Assert.False(split.Panel2Collapsed);
            Assert.Equal(distance, split.SplitterDistance);
        }

        [Fact]
        public void EjectClosesTheWindowAndSavesTheDevice()
        {
            _device.AddTrack("Intro", "The Testers", "Blank Album");
            MainForm form = _device.OpenMainForm();
            // The XML database file is removed before ejecting. Reading back one track afterwards
            // shows that the eject saved the device.
            File.Delete(Path.Combine(_device.Root, "iPod_Control", "iTunes", "iTunesDB.xml"));
            using (new Dialogs("Yes"))
                Ui.Call(form, "_ejectIpodButton_Click");

            Assert.True(form.IsDisposed);
            Assert.Single(IPod.GetConnectedIPod().Tracks);
        }

        [Fact]
        public void UnpluggedDeviceClosesTheWindowWhenTheUserSaysSo()
        {
            MainForm form = _device.OpenMainForm();
            using (Dialogs dialogs = new Dialogs("Yes"))
            {
                // Renaming the control folder makes the device look unplugged. Pumping gives the
                // form time to notice, ask, and close once the answer is Yes.
                Directory.Move(Path.Combine(_device.Root, "iPod_Control"), Path.Combine(_device.Root, "gone"));
                Ui.PumpUntil(() => form.IsDisposed);
                Assert.Contains("The iPod has been disconnected.  Would you like to close MusicSafe?", dialogs.Seen);
            }
            Assert.True(form.IsDisposed);
            // Closing also clears the program's shared device reference.
            Assert.Null(Program._iPod);
        }
    }
}
