/*
 * Backs the main window of a tool that works on the track library held in Program._iPod. At load
 * it checks the licence and an online version number, and while running it totals the size of
 * tracks queued for backup, filters the track list by title, album or artist, queues local audio
 * files with a running size total, and sets track artwork. The fourth column of the track list
 * carries each track's id, which the selection, artwork and search handlers rely on. Three list
 * views share one column sorter, so sort state carries from one view to another. LoadCustomFonts
 * must run before SetCustomFonts, which reads the first loaded family.
 */
using System;
using System.IO;
using System.Reflection;
using System.ComponentModel;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Text;
using SharePodLib.Parsers.iTunesDB;
using ZenroVex.Yamo.Core;
using System.Linq;
using System.Text;
using System.Net;
using Manco.Licensing;

namespace MusicSafe
{
    public partial class MainForm : System.Windows.Forms.Form, ILicenseKeyProvider
    {
        /// <summary>
        /// Recomputes the backup total from zero on each call, so it stays correct after any edit
        /// to the backup list. The combo box text picks which track field is compared with each
        /// row's text; a null selection or any other text leaves the total at zero. Every track is
        /// checked against every row, so a track is added once per row whose text equals its field,
        /// and an album row adds all tracks of that album. Any exception ends the summing early,
        /// and the label then shows what was added up to that point.
        /// </summary>
        private void DetermineBackupFileSize()
        {
            _backupMB = 0;

            try
            {
                // These choices are compared as exact strings, and here they are "Title", "Albums"
                // and "Artists"; the search combo box uses the singular "Album" and "Artist".
                if (_backupTypeComboBox.SelectedItem as string == "Title") // Titles
                {
                    foreach (Track t in Program._iPod.Tracks)
                    {
                        foreach (ListViewItem item in _backupListView.Items)
                        {
                            if (t.Title == item.Text)
                            {
                                // Bytes become megabytes by dividing by 1024 twice in float
                                // arithmetic: 5,242,880 bytes add 5.0 and 1,572,864 bytes add 1.5.
                                _backupMB += ((float)t.FileSize.ByteCount) / 1024 / 1024;
                            }
                        }
                    }
                }
                else if (_backupTypeComboBox.SelectedItem as string == "Albums") // Albums
                {
                    foreach (Track t in Program._iPod.Tracks)
                    {
                        foreach (ListViewItem item in _backupListView.Items)
                        {
                            if (t.Album == item.Text)
                            {
                                _backupMB += ((float)t.FileSize.ByteCount) / 1024 / 1024;
                            }
                        }
                    }
                }
                else if (_backupTypeComboBox.SelectedItem as string == "Artists") // Artists
                {
                    foreach (Track t in Program._iPod.Tracks)
                    {
                        foreach (ListViewItem item in _backupListView.Items)
                        {
                            if (t.Artist == item.Text)
                            {
                                _backupMB += ((float)t.FileSize.ByteCount) / 1024 / 1024;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }

            // The total is shown with two decimals, so 6.5 shows as "6.50 MB" and an empty list as
            // "0.00 MB".
            _selectedSizeLabel.Text = _backupMB.ToString("0.00") + " MB";
        }

        /// <summary>
        /// Removes every selected row, then totals the remaining rows again rather than
        /// subtracting, so the label matches what is left.
        /// </summary>
        private void _removeButton_Click(object sender, EventArgs e)
        {
            if (_backupListView.SelectedItems != null)
            {
                foreach (ListViewItem item in _backupListView.SelectedItems)
                {
                    _backupListView.Items.Remove(item);
                }
            }           

            DetermineBackupFileSize();
        }

        /// <summary>
        /// No recount is needed because an empty list totals zero, so the field and label are set
        /// directly.
        /// </summary>
        private void _clearButton_Click(object sender, EventArgs e)
        {
            _backupListView.Items.Clear();

            // Reset Display
            _backupMB = 0;
            _selectedSizeLabel.Text = "0.00 MB";
        }

        /// <summary>
        /// Runs once when the window loads. An expired or evaluation licence first shows the
        /// evaluation dialog, which receives the same licence object; IsExpired is read again after
        /// that dialog closes, so the licence's state at that point decides whether the program
        /// quits. Only a valid licence reaches the splitter save, the splash close and the version
        /// check; otherwise an error box is shown and the application exits.
        /// </summary>
        private void MainForm_Load(object sender, System.EventArgs e)
        {
            // Check license
            if (license.IsExpired || license.IsEvaluation)
            {
                EvalForm evalform = new EvalForm();
                evalform.License = license;
                evalform.ShowDialog();

                if (license.IsExpired)
                {
                    MessageBox.Show("License  is expired", "MusicSafe", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    System.Windows.Forms.Application.Exit();
                    // A further dialog would take the quit that ends the program.
                    return;
                }
            }

            if (license.IsValid)
            {
                // Only an evaluation licence puts the Days value of DaysLeft into the window
                // title; a full licence keeps the existing title.
                if (license.IsEvaluation)
                    this.Text = "Tunewell Labs - " + license.DaysLeft.Days + " days left in evaluation";

                // Save initial width so it will be restored later
                _savedPlaylistWidth2 = _playlistSplitContainer.SplitterDistance;
                // The splash screen is closed only on this valid path. The version check after it
                // runs on the UI thread, so loading waits until the download finishes or fails.
                splashScreen.Close();
                CheckForNewVersion();
            }
            else
            {
                MessageBox.Show("License is not valid", "MusicSafe", MessageBoxButtons.OK, MessageBoxIcon.Error);
                System.Windows.Forms.Application.Exit();
            }
        }


        /// <summary>
        /// With UseShellExecute set, the file name is handed to the shell, which opens a web
        /// address with its default handler instead of treating it as a program path.
        /// </summary>
        public static void LaunchURL(string link)
        {
            Process browser = new Process();
            browser.StartInfo.UseShellExecute = true;
            browser.StartInfo.FileName = link;
            browser.Start();
        }

        /// <summary>
        /// Gives the same result as the remove button, but each row is removed by its current
        /// index. The total is recomputed afterwards from the rows that remain.
        /// </summary>
        private void removeFromListToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (_backupListView.SelectedItems != null)
            {
                foreach (ListViewItem item in _backupListView.SelectedItems)
                {
                    _backupListView.Items.RemoveAt(item.Index);
                }

                DetermineBackupFileSize();
            }
        }

        /// <summary>
        /// Downloads a version string from the address in the settings and shows a notification
        /// when it is newer than this assembly's version. Every line of the response is joined with
        /// a newline after it, and the whole text is parsed, so the response is expected to hold
        /// only the version. Any download or parse failure is caught and ends the check silently,
        /// so startup goes on without a message.
        /// </summary>
        public void CheckForNewVersion()
        {
            WebClient wc = new WebClient();
            // The request carries a fixed browser-style user-agent header.
            wc.Headers.Add("user-agent", "Mozilla/5.0 (Windows; U; Windows NT 6.0; en-US; rv:1.8.1.4) Gecko/20070515 Firefox/2.0.0.4");
            // The address is parsed before the try, so a malformed setting throws out of this
            // method instead of being caught below.
            Uri uri = new Uri(Properties.Settings.Default.VersionCheckUrl);
            Stream stream = null;

            try
            {
                stream = wc.OpenRead(uri);
                System.IO.StreamReader sr =
                   new System.IO.StreamReader(stream);
                StringBuilder sb = new StringBuilder();
                string ln;
                while ((ln = sr.ReadLine()) != null)
                {
                    sb.Append(ln);
                    sb.Append("\n");
                }

                stream.Close();
                sr.Close();

                // Text that does not parse as a version throws here and is handled by the catch,
                // so no notification appears.
                Version newVersion = new Version(sb.ToString());

                // Versions compare part by part as numbers, so 1.10 is newer than 1.9, and an
                // assembly at 1.2.0 treats a server value of 1.3 as newer.
                if (_assemblyName.Version < newVersion)
                {   
                    // Alert the user
                    Notify("Update available!", "Update to version " + sb.ToString() + " now!");
                }
            }
            catch (Exception ex)
            {
            }
            finally
            {
               // Runs on every path, including a failed download or parse. The reader holds only
               // the stream, so closing the stream releases both.
               if (stream != null)
                   stream.Close();
               wc.Dispose();
            }
        }

        /// <summary>
        /// Builds a notification window and shows it without waiting for it to close. The first
        /// argument goes to AlertType and the second becomes the window text, so the update check
        /// passes its short heading first and its longer message second.
        /// </summary>
        public void Notify(string alertType, string title)
        {
            Notification form = new Notification(this);
            form.AlertType = alertType;
            form.Text = title;
            form.MainForm = this;
            
            form.Show();
        }

        /// <summary>
        /// Toggles the playlist panel. The button image shows what the next click will do:
        /// restoring the panel sets the "hide" image and hiding it sets the "show" image. Both
        /// images are read from embedded resources whose names must match exactly.
        /// </summary>
        private void _hidePlaylistsButton_Click(object sender, EventArgs e)
        {
            Stream icon;
            Assembly myAssembly = Assembly.GetExecutingAssembly();

            if (_playlistSplitContainer.Panel2Collapsed == true)
            {
                icon = myAssembly.GetManifestResourceStream("MusicSafe.buttons.HidePlaylists.png");
                _hidePlaylistsButton.BackgroundImage = new System.Drawing.Bitmap(icon);

                _playlistSplitContainer.Panel2.Show();
                _playlistSplitContainer.Panel2Collapsed = false;

                // Reposition the splitter distance, once Panel2 is no longer collapsed (Mono
                // ignores it before).
                _playlistSplitContainer.SplitterDistance = _savedPlaylistWidth;
            }
            else
            {
                icon = myAssembly.GetManifestResourceStream("MusicSafe.buttons.ShowPlaylists.png");
                _hidePlaylistsButton.BackgroundImage = new System.Drawing.Bitmap(icon);

                // The width is saved before the splitter moves, so the later restore brings the
                // panel back to the size it had.
                _savedPlaylistWidth = _playlistSplitContainer.SplitterDistance;
                // Pushing the splitter out to the form's width leaves no room for the second panel
                // before it is hidden, and the resulting distance is kept in the second saved
                // field.
                _playlistSplitContainer.SplitterDistance = this.Width;
                _savedPlaylistWidth2 = _playlistSplitContainer.SplitterDistance;
                _playlistSplitContainer.Panel2.Hide();
                _playlistSplitContainer.Panel2Collapsed = true;

            }
        }

        /// <summary>
        /// Updates the now-playing labels and artwork only when exactly one row is selected; with
        /// none or several selected, the previous details stay. The track is found by the id in the
        /// fourth column, which the list-filling code writes as a decimal number.
        /// </summary>
        private void _iPodTrackListView_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_iPodTrackListView.SelectedItems.Count == 1)
            {
                Track t = Program._iPod.Tracks.FindById(Convert.ToInt32(_iPodTrackListView.SelectedItems[0].SubItems[3].Text));

                if (t != null)
                {                    
                    try
                    {
                        _trackPlayingLabel.Text = t.Title;
                        // The labels are set before the artwork is loaded, so a track with no
                        // artwork still shows its title, artist, album and length. The exception
                        // from Artwork[0] is caught here, and the picture box, cleared first,
                        // then stays empty.
                        _artistPlayingLabel.Text = t.Artist;
                        _albumPlayingLabel.Text = t.Album;
                        _trackDurationLabel.Text = t.Length.ToString();
                        _trackArtworkPictureBox.Image = null;
                        _trackArtworkPictureBox.Image = t.Artwork[0].LoadFromFile();
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// The id column at index 3 cannot be widened. Any change to a width above zero is
        /// cancelled, so the only drag that takes effect is one down to zero.
        /// </summary>
        private void _iPodTrackListView_ColumnWidthChanging(object sender, ColumnWidthChangingEventArgs e)
        {
            if (e.ColumnIndex == 3)
            {
                if (e.NewWidth > 0)
                {
                    e.Cancel = true;
                }
            }
        }

        private void _iPodTrackListView_ColumnWidthChanged(object sender, ColumnWidthChangedEventArgs e)
        {
            switch (e.ColumnIndex)
            {
                case 3:
                    break;
            }
        }

        /// <summary>
        /// Sorts the add list by the clicked column using the shared string sorter. Clicking column
        /// 0 when column 1 was sorted last gives column 0 ascending, and a second click on column 0
        /// gives descending.
        /// </summary>
        private void _filesToAddListView_ColumnClick(object sender, ColumnClickEventArgs e)
  
        {
            // The sorter instance is shared with the other list views, so the same column number
            // continues from whatever order the last clicked view left; another column starts
            // ascending.
            this._filesToAddListView.ListViewItemSorter = lvwColumnSorterString;

            // Reverse the current sort direction for this column.
            if (e.Column == lvwColumnSorterString.SortColumn)
            {
                // Reverse the current sort direction for this column.
                if (lvwColumnSorterString.Order == SortOrder.Ascending)
                {
                    lvwColumnSorterString.Order = SortOrder.Descending;
                }
                else
                {
                    lvwColumnSorterString.Order = SortOrder.Ascending;
                }
            }
            else
            {
                // Set the column number that is to be sorted; default to
                // ascending.
                lvwColumnSorterString.SortColumn = e.Column;
                lvwColumnSorterString.Order = SortOrder.Ascending;
            }

            // Perform the sort with these new sort options.
            _filesToAddListView.Sort();
        }

        private void _sourceListView_ColumnClick(object sender, ColumnClickEventArgs e)
  
        {
            // Each list view assigns the shared sorter to itself before sorting, so the sort
            // applies to the view that was clicked even though the column and order fields are
            // common to all three.
            this._sourceListView.ListViewItemSorter = lvwColumnSorterString;

            // Reverse the current sort direction for this column.
            if (e.Column == lvwColumnSorterString.SortColumn)
            {
                // Reverse the current sort direction for this column.
                if (lvwColumnSorterString.Order == SortOrder.Ascending)
                {
                    lvwColumnSorterString.Order = SortOrder.Descending;
                }
                else
                {
                    lvwColumnSorterString.Order = SortOrder.Ascending;
                }
            }
            else
            {
                // Set the column number that is to be sorted; default to
                // ascending.
                lvwColumnSorterString.SortColumn = e.Column;
                lvwColumnSorterString.Order = SortOrder.Ascending;
            }

            // Perform the sort with these new sort options.
            _sourceListView.Sort();
        }

        private void _backupListView_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            // The backup list follows the same flow, so a column number sorted last in another
            // view continues from that view's direction here.
            this._backupListView.ListViewItemSorter = lvwColumnSorterString;

            // Reverse the current sort direction for this column.
            if (e.Column == lvwColumnSorterString.SortColumn)
            {
                // Reverse the current sort direction for this column.
                if (lvwColumnSorterString.Order == SortOrder.Ascending)
                {
                    lvwColumnSorterString.Order = SortOrder.Descending;
                }
                else
                {
                    lvwColumnSorterString.Order = SortOrder.Ascending;
                }
            }
            else
            {
                // Set the column number that is to be sorted; default to
                // ascending.
                lvwColumnSorterString.SortColumn = e.Column;
                lvwColumnSorterString.Order = SortOrder.Ascending;
            }

            // Perform the sort with these new sort options.
            _backupListView.Sort();
        }

        /// <summary>
        /// Layout is suspended while the user drags the window edge and resumed when the drag ends,
        /// so controls are laid out once at the end instead of at every step.
        /// </summary>
        private void MainForm_ResizeBegin(object sender, EventArgs e)
        {
            this.SuspendLayout();
        }

        private void MainForm_ResizeEnd(object sender, EventArgs e)
        {
            // ResumeLayout with no argument also performs the layout that was put off during the
            // drag.
            this.ResumeLayout();
        }

        /// <summary>
        /// The track menu opens only when at least one row is selected, so its commands never start
        /// with an empty selection.
        /// </summary>
        private void _iPodTrackContextMenuStrip_Opening(object sender, CancelEventArgs e)
        {
            if (_iPodTrackListView.SelectedItems.Count == 0)
            {
                e.Cancel = true;
                return;
            }

            // Cancel is set back to false explicitly, so the menu opens whenever rows are
            // selected.
            e.Cancel = false;
        }

        /// <summary>
        /// The playlist menu follows the same rule as the track menu.
        /// </summary>
        private void _playlistContextMenuStrip_Opening(object sender, CancelEventArgs e)
        {
            if (_playlistListView.SelectedItems.Count == 0)
            {
                e.Cancel = true;
                return;
            }

            e.Cancel = false;
        }

        /// <summary>
        /// The add-list menu needs at least one selected file row to open.
        /// </summary>
        private void _filesToAddContextMenuStrip_Opening(object sender, CancelEventArgs e)
        {
            if (_filesToAddListView.SelectedItems.Count == 0)
            {
                e.Cancel = true;
                return;
            }

            e.Cancel = false;
        }

        /// <summary>
        /// The backup menu needs at least one selected row, which its remove command then works on.
        /// </summary>
        private void _toBackupContextMenuStrip_Opening(object sender, CancelEventArgs e)
        {
            if (_backupListView.SelectedItems.Count == 0)
            {
                e.Cancel = true;
                return;
            }

            e.Cancel = false;
        }

        /// <summary>
        /// Checking the box only enables the search controls, and the list changes once a value is
        /// picked. Unchecking disables them and reloads the full track list, which undoes any
        /// filter.
        /// </summary>
        private void _filterCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (_filterCheckBox.Checked == true)
            {
                _searchComboBox.Enabled = true;
                _searchContentsComboBox.Enabled = true;
                _searchLabel.Enabled = true;
                _forLabel.Enabled = true;
            }
            else // List the songs
            {
                _searchComboBox.Enabled = false;
                _searchContentsComboBox.Enabled = false;
                _searchLabel.Enabled = false;
                _forLabel.Enabled = false;

                LoadTracksInListView();
            }

        }

        /// <summary>
        /// Disables the controls in the same way as unchecking the filter box, but without
        /// reloading the list, so any current filter stays on screen.
        /// </summary>
        private void DisableSearchControls()
        {
            _searchComboBox.Enabled = false;
            _searchContentsComboBox.Enabled = false;
            _searchLabel.Enabled = false;
            _forLabel.Enabled = false;
        }

        /// <summary>
        /// Fills the value box with the cached title, album or artist names for the chosen field.
        /// The box is cleared first, so switching fields replaces the values instead of adding to
        /// them, and any other field text leaves it empty. Errors while filling are swallowed.
        /// </summary>
        private void _searchComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_searchComboBox.SelectedItem != null)
            {
                try
                {

                    _searchContentsComboBox.Items.Clear();

                    if (_searchComboBox.SelectedItem as string == "Title") // Titles
                    {
                            foreach (string title in _titles)
                            {
                                _searchContentsComboBox.Items.Add(title);
                            }
                    }
                        else if (_searchComboBox.SelectedItem as string == "Album") // Albums
                        {
                            foreach (string album in _albums)
                            {
                                _searchContentsComboBox.Items.Add(album);
                            }
                        }
                        else if (_searchComboBox.SelectedItem as string == "Artist") // Artists
                        {
                            foreach (string artist in _artists)
                            {
                                _searchContentsComboBox.Items.Add(artist);
                            }
                        }
                }
                catch (Exception ex)
                {
                }
            }              
        }

        // Display tracks based on search
        private void _searchContentsComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Rebuilds the track list with only the tracks whose chosen field equals the picked
            // value exactly and case-sensitively. Each row holds title, artist, album and id in
            // that order; the id at index 3 is what the selection, artwork and column-width
            // handlers read.
            if (_searchContentsComboBox.SelectedItem != null)
            {
                try
                {
                    _iPodTrackListView.Items.Clear();

                    if (_searchComboBox.SelectedItem as string == "Title") // Title
                    {
                        foreach (Track track in Program._iPod.Tracks)
                        {
                                if (track.Title == _searchContentsComboBox.SelectedItem as string)
                                {
                                        ListViewItem item = _iPodTrackListView.Items.Add(track.Title);
                                        item.SubItems.Add(track.Artist);
                                        item.SubItems.Add(track.Album);
                                        item.SubItems.Add(Convert.ToString(track.Id));
                                }
                        }
                    }
                    else if (_searchComboBox.SelectedItem as string == "Album") // Albums
                    {
                        foreach (Track track in Program._iPod.Tracks)
                        {
                            if (track.Album == _searchContentsComboBox.SelectedItem as string)
                            {
                                ListViewItem item = _iPodTrackListView.Items.Add(track.Title);
                                item.SubItems.Add(track.Artist);
                                item.SubItems.Add(track.Album);
                                item.SubItems.Add(Convert.ToString(track.Id));
                            }
                        }
                    }
                    else if (_searchComboBox.SelectedItem as string == "Artist") // Artists
                    {
                        foreach (Track track in Program._iPod.Tracks)
                        {
                            if (track.Artist == _searchContentsComboBox.SelectedItem as string)
                            {

                                ListViewItem item = _iPodTrackListView.Items.Add(track.Title);
                                item.SubItems.Add(track.Artist);
                                item.SubItems.Add(track.Album);
                                item.SubItems.Add(Convert.ToString(track.Id));
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                }
            }
        }

        /// <summary>
        /// Each key release saves the typed text and restarts the timer, so a tick comes only once
        /// the timer's interval passes with no further key. Typing "bea" quickly gives one tick for
        /// "bea" instead of three.
        /// </summary>
        private void _searchContentsComboBox_KeyUp(object sender, KeyEventArgs e)
        {
            searchstr = _searchContentsComboBox.Text;
            _searchTimer.Stop();
            _searchTimer.Start();
        }

        private void _searchTimer_Tick(object sender, EventArgs e)
        {
            // Runs once after typing pauses; KeyUp starts it again.
            _searchTimer.Stop();
            // A single character is not searched. FindString returns the index of the first entry
            // that starts with the text, ignoring case, or -1 when none does, which clears the
            // selection. A change of index raises the value box's selection handler, which filters
            // the track list.
            if (searchstr.Length > 1)
            {
                _searchContentsComboBox.SelectedIndex = this._searchContentsComboBox.FindString(this.searchstr);
            }
        }

        /// <summary>
        /// The about window is shown modelessly, so the main window stays usable and each click
        /// opens another one.
        /// </summary>
        private void _aboutButton_Click(object sender, EventArgs e)
        {
            AboutForm f = new AboutForm(this);
            f.Show();
        }

        private void _explorerTree_PathChanged(object sender, EventArgs e)
        {
            // Keeps the file list showing the folder selected in the tree.
            _fileListBox.Path = _explorerTree.SelectedPath;
        }

        /// <summary>
        /// Adds the file names selected in the file list to the add list as full paths, built from
        /// the tree's folder and a separator; for folder C:\Music and file a.mp3 the row is
        /// C:\Music\a.mp3. A path that is already present, compared exactly as text, is skipped, so
        /// adding the same files twice adds nothing new. The list is then sorted and the size total
        /// recomputed.
        /// </summary>
        private void _addSelectedFilesButton_Click(object sender, EventArgs e)
        {
            bool exists = false;
            string path = _explorerTree.SelectedPath + Path.DirectorySeparatorChar;

            foreach (string item in _fileListBox.SelectedItems)
            {
                // Check to see if it already exists in the To Add ListView
                foreach (ListViewItem listviewitem in _filesToAddListView.Items)
                {
                    if (listviewitem.Text == (path + item))
                    {
                        exists = true;
                        break; // No need to keep checking
                    }
                }

                // Add it if it does not exsit
                if (!exists)
                {
                    ListViewItem lvitem = new ListViewItem(path + item);
                    _filesToAddListView.Items.Add(lvitem);
                }

                // Reset it
                exists = false;
            }

            // Sorting uses whatever sorter or sort setting the list has at this point; the shared
            // sorter is attached only after a column click.
            _filesToAddListView.Sort();

            // Determine stats of added items 
            DetermineFileStats();
        }

        /// <summary>
        /// Sums the on-disk size of every queued path. A path whose file no longer exists adds
        /// nothing, so the total can be lower than what was queued. A 1,572,864-byte file adds 1.5,
        /// because the length is divided by 1024f twice as a float.
        /// </summary>
        private void DetermineFileStats()
        {
            float totalMB = 0;

            if (_filesToAddListView.Items.Count > 0)
            {
                foreach (ListViewItem listviewitem in _filesToAddListView.Items)
                {
                    if (File.Exists(listviewitem.Text))
                    {
                        totalMB += (new FileInfo(listviewitem.Text)).Length / 1024f / 1024f;
                    }
                }
            }            

            // Set for an empty list too, so it shows 0.00 MB.
            _filesSizeLabel.Text = totalMB.ToString("0.00") + " MB";
        }

        private void _registerButton_Click(object sender, EventArgs e)
        {
            // BuyLink is static, and nothing happens when it is null or empty.
            string link = MainForm.BuyLink;
            if (link != null && link.Length > 0)
            {
                MainForm.LaunchURL(link);
            }
        }

        /// <summary>
        /// Copies an embedded font file into memory allocated with AllocCoTaskMem and registers it
        /// with fontCollection, so the font can be used without installing it.
        /// GetManifestResourceStream returns null for an unknown name, and the first read of Length
        /// then throws. This must run before SetCustomFonts.
        /// </summary>
        public void LoadCustomFonts()
        {
            Stream manifestResourceStream = base.GetType().Assembly.GetManifestResourceStream("MusicSafe.Fonts.Forgotte.ttf");
            IntPtr data = System.Runtime.InteropServices.Marshal.AllocCoTaskMem(System.Convert.ToInt32(manifestResourceStream.Length));
            byte[] numArray = new byte[manifestResourceStream.Length];
            manifestResourceStream.Read(numArray, 0, (int)manifestResourceStream.Length);
            System.Runtime.InteropServices.Marshal.Copy(numArray, 0, data, System.Convert.ToInt32(manifestResourceStream.Length));
            // The collection reads the font from this memory for as long as it lives, so it stays allocated.
            fontCollection.AddMemoryFont(data, System.Convert.ToInt32(manifestResourceStream.Length));
            manifestResourceStream.Close();
        }

        /// <summary>
        /// Builds a 12-point regular font from the first loaded family and stores it in the static
        /// customFont field, where any code that reads it later picks it up.
        /// </summary>
        private void SetCustomFonts()
        {
            // Needs at least one family in fontCollection, or indexing Families[0] throws.
            FontFamily family = fontCollection.Families[0];
            MainForm.customFont = new Font(family, 12f, FontStyle.Regular);
        }

        /// <summary>
        /// Queues every file with one of five audio or video extensions in the tree's selected
        /// folder, searching subfolders too when the check box is set. Files are gathered one
        /// extension at a time, so the list holds all mp3 files first, then m4a, m4v, mp4 and wav.
        /// Only access denial is caught here.
        /// </summary>
        private void _addWholeFolderButton_Click(object sender, EventArgs e)
        {
            List<string> ListOfSongs = new List<string>();

            try
            {
                // if user wants to include songs in all subdirs
                if (SubDirsCheckBox.Checked)
                {
                    // With a three-letter extension, GetFiles also matches longer extensions that
                    // begin with the same three letters, so "*.mp3" can also return a ".mp3x"
                    // file.
                    foreach (string file in Directory.GetFiles(_explorerTree.SelectedPath, "*.mp3", SearchOption.AllDirectories))
                        ListOfSongs.Add(file);

                    foreach (string file in Directory.GetFiles(_explorerTree.SelectedPath, "*.m4a", SearchOption.AllDirectories))
                        ListOfSongs.Add(file);

                    foreach (string file in Directory.GetFiles(_explorerTree.SelectedPath, "*.m4v", SearchOption.AllDirectories))
                        ListOfSongs.Add(file);

                    foreach (string file in Directory.GetFiles(_explorerTree.SelectedPath, "*.mp4", SearchOption.AllDirectories))
                        ListOfSongs.Add(file);

                    foreach (string file in Directory.GetFiles(_explorerTree.SelectedPath, "*.wav", SearchOption.AllDirectories))
                        ListOfSongs.Add(file);
                   }
                else
                {
                    foreach (string file in Directory.GetFiles(_explorerTree.SelectedPath, "*.mp3", SearchOption.TopDirectoryOnly))
                        ListOfSongs.Add(file);

                    foreach (string file in Directory.GetFiles(_explorerTree.SelectedPath, "*.m4a", SearchOption.TopDirectoryOnly))
                        ListOfSongs.Add(file);

                    foreach (string file in Directory.GetFiles(_explorerTree.SelectedPath, "*.m4v", SearchOption.TopDirectoryOnly))
                        ListOfSongs.Add(file);

                    foreach (string file in Directory.GetFiles(_explorerTree.SelectedPath, "*.mp4", SearchOption.TopDirectoryOnly))
                        ListOfSongs.Add(file);

                    foreach (string file in Directory.GetFiles(_explorerTree.SelectedPath, "*.wav", SearchOption.TopDirectoryOnly))
                        ListOfSongs.Add(file);
                }
            }
            catch (UnauthorizedAccessException exc)
            {
                // One unreadable folder fails the whole listing, so nothing is added.
                MessageBox.Show(exc.Message + "  Please choose a folder that can be read and try again.", "Folder not readable");
                return;
            }
            

            // It can take a long time to sum all of the file sizes, so confirm first
            if (ListOfSongs.Count > 100)
            {
                DialogResult result = MessageBox.Show("You have chosen to add over 100 files, which may take a long time to copy.  Are you sure you want to do this?", "Many files selected", MessageBoxButtons.YesNo);
                if (result == DialogResult.No)
                {
                    return;
                }
            }
           
            // Let's add all of the songs to the listview
            bool exists =false;
            // Each found path is added unless an identical row is already queued, so the whole
            // list is searched again for every file.
            foreach (string song in ListOfSongs)
            {
                exists = false;
                // Check to see if it already exists in the To Add ListView
                foreach (ListViewItem listviewitem in _filesToAddListView.Items)
                {
                    if (listviewitem.Text == song)
                    {
                        exists = true;
                        break; // No need to keep checking
                    }
                }

                // Add it if it does not exsit
                if (!exists)
                {
                    _filesToAddListView.Items.Add(song);
                }

                // Reset it
                exists = false;
            }

            // The list is sorted and the total refreshed in the same way as when selected files
            // are added.
            _filesToAddListView.Sort();

            // Determine stats of added items 
            DetermineFileStats();
        }

        /// <summary>
        /// Asks for a JPEG file, starting in the folder shown in the label, and sets it as artwork
        /// on each selected track. Cancelling the dialog returns before anything changes, and with
        /// no selection the chosen file is not used.
        /// </summary>
        private void setTrackArtworkToolStripMenuItem_Click(object sender, EventArgs e)
        {
            OpenFileDialog openFileDialog1 = new OpenFileDialog();
            openFileDialog1.InitialDirectory = _selectedFolderLabel.Text;
            openFileDialog1.Filter = "JPEG|*.jpeg;*.jpg";
            if (openFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.Cancel)
            {
                return;
            }

            string newartwork = openFileDialog1.FileName;

            if (IPodTrackListView.SelectedItems.Count > 0)
            {

                // The same image is applied to every selected track. A failure on one track is
                // reported and the rest are still processed.
                foreach (ListViewItem item in _iPodTrackListView.SelectedItems)
                {
                    // Each track is found by the id at column index 3, and a row whose id matches
                    // no track is skipped.
                    Track track = Program._iPod.Tracks.FindById(System.Convert.ToInt32(item.SubItems[3].Text));

                    if (track != null)
                    {
                        try
                        {
                            track.SetArtwork(newartwork);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("The artwork of " + track.Title + " could not be set: " + ex.Message, "Artwork not set");
                        }
                    }
                }
            }


        }

        /// <summary>
        /// Applies Folder.jpg from the folder shown in the label as artwork to every track whose
        /// album equals downloadedalbum exactly. If that file does not exist, nothing happens and
        /// no message is shown. The path is joined with a backslash.
        /// </summary>
        private void _applyButton_Click(object sender, EventArgs e)
        {
            if (File.Exists(_albumArtFolderLabel.Text + @"\Folder.jpg"))
            {
                foreach (Track track in Program._iPod.Tracks)
                {
                    if (track.Album == downloadedalbum)
                    {
                        track.SetArtwork(_albumArtFolderLabel.Text + @"\Folder.jpg");
                    }
                }
            }

        }

        #region Windows Form generated code
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Disposing is true when the call comes from Dispose rather than from a finalizer, so
            // the component container is released only then. The base class then releases the form
            // itself.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        #endregion
    }
}
