/*
 * MainForm event handlers that move music between the computer and the iPod. Chosen audio files
 * are read into NewTrack records and handed to a SyncStatusForm on its own thread; the UI thread
 * waits for progressCompleteEvent before saving the iPod database and reloading the track views.
 * Backups gather tracks into _trackList by album, artist, playlist or the whole device and pass
 * that list to the same status form in backup mode, and restore picks a saved database by the path
 * kept in a list item's Tag. Other handlers delete tracks, edit playlists by dragging between two
 * list views, play a track from the iPod with DirectX audio, and run an album-art engine while
 * pumping messages until it stops.
 */
#region

using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Web;
using System.Windows.Forms;
using Manco.Licensing;
using Microsoft.DirectX.AudioVideoPlayback;
using Mp3_Lister;
using SharePodLib;
using SharePodLib.Parsers.iTunesDB;
using ZenroVex.Yamo.Core;
using Options = ZenroVex.Yamo.Core.Options;
using WindowsExplorer;

#endregion

namespace MusicSafe
{
	public partial class MainForm : Form, ILicenseKeyProvider
	{
		/// <summary>
		/// Queues files from the top level of the chosen folder only, not its subfolders. A file is
		/// added when its full path ends in mp3, m4a, m4v or mp4 and is not already in the list.
		/// The suffix match is case-sensitive, so "SONG.MP3" is skipped.
		/// </summary>
		private void _selectFoldersButton_Click(object sender, EventArgs e)
		{
			var folder = new FolderBrowserDialog();
			if (folder.ShowDialog() == DialogResult.Cancel)
				return;
			string path = folder.SelectedPath;
				// The flag is reset at the end of each pass, so one duplicate does not block the
				// files after it.
				var excluded = false;
			foreach (
				var fileName in
					Directory.GetFiles(path, "*.*", SearchOption.TopDirectoryOnly))
			{
				// Rows hold the full path, as added below, so comparing item.Text with fileName
				// catches a file queued earlier.
				foreach (ListViewItem item in _filesToAddListView.Items)
				{
					if (item.Text == fileName)
						excluded = true;
				} // foreach
				if (excluded == false)
				{
					if (fileName.EndsWith("mp3") || fileName.EndsWith("m4a") || fileName.EndsWith("m4v") ||
					    fileName.EndsWith("mp4"))
					{
						var listItem = new ListViewItem(fileName);
						_filesToAddListView.Items.Add(listItem);
					} // if
				} // if
				excluded = false;
			} // foreach
			_filesToAddListView.Sort();
		}

		/// <summary>
		/// Builds one NewTrack per queued path, then uploads them and saves. A missing file or one
		/// whose header cannot be read stops the whole pass with a message, before anything reaches
		/// the iPod.
		/// </summary>
		private void _addFilesButton_Click(object sender, EventArgs e)
		{
			MP3Info mp3;
			// A refused earlier pass left its tracks here; each pass queues the list anew.
			_newTrackList.Clear();
			foreach (ListViewItem item in _filesToAddListView.Items)
			{
				var currentfile = new FileInfo(item.SubItems[0].Text);
				var track = new NewTrack();
				// Any failed check returns before the transfer starts.
				if (!File.Exists(currentfile.FullName))
				{
					MessageBox.Show(currentfile.FullName + " has been moved or deleted from the source drive.  Please remove this file from the list and try again.", "File moved or deleted");
					return;
				}
				// The header reader gives both the validity check and the length used below; the
				// tag fields come from Mp3Reader.
				MP3Header mp3Header = new MP3Header();
				var isMP3 = mp3Header.ReadMP3Information(currentfile.FullName);
				if (!isMP3)
				{
					MessageBox.Show(currentfile.FullName + " is not a valid audio file.  Please remove this file from the list and try again.", "Invalid file detected");
					return;
				}
				mp3 = Mp3Reader.getTagInfo(currentfile.FullName);
				track.FilePath = item.SubItems[0].Text;
				track.Album = mp3.album;
				track.Artist = mp3.artist;
				track.Bitrate = (uint) mp3.bitrate;
				track.Comments = mp3.comment;
				track.Genre = mp3.genre;
				// 192 stands in only when the file gives no bitrate.
				if (track.Bitrate == 0)
					track.Bitrate = 192;
				track.Composer = "";
				track.DescriptionText = "";
				// The header length is taken as whole seconds and stored in milliseconds, so 245
				// seconds becomes 245000.
				int lenSeconds = Convert.ToInt32(mp3Header.intLength);
				track.Length = (uint) lenSeconds * 1000;
				// Without a tag title the file name is used, extension included, for example
				// "song.mp3".
				if (mp3.title == null)
				{
					mp3.title = currentfile.Name;
				}
				track.Title = mp3.title;
				track.TrackNumber = (uint) mp3.track;
				// Every queued track is marked as audio, whatever its extension.
				track.IsVideo = false;
				
				_newTrackList.Add(track);
			}

			if (_newTrackList.Count > 0)
			{
				// The evaluation limit counts only this pass. Returning here saves nothing, and
				// the file list stays as it was.
				if (license.IsEvaluation && _newTrackList.Count > NumTracksForEval)
				{
					var licensemessage = "You currently have " + _newTrackList.Count +
					                     " tracks queued for restore.  The evaluation version of MusicSafe only allows " +
					                     NumTracksForEval +
					                     " songs to be added to your iPod at a time.\n\nTo copy all the music you want to your iPod, buy MusicSafe now!";
					var limitation = new LimitationForm(licensemessage);
					limitation.ShowDialog();
					return;
				}
				// Reset first so that a signal left from an earlier pass cannot release WaitOne at
				// once. WaitOne then blocks this UI thread until the event is set. The status form
				// gets _newTrackList, so the list must not change before the wait returns.
				progressCompleteEvent.Reset();
				var mythread = new Thread(ShowUploadProgress);
				mythread.Name = "Show Upload Progress Thread";
				mythread.Start();
				progressCompleteEvent.WaitOne();

				// The database is written only after the upload has signalled, and the views are
				// then rebuilt from it.
				Program._iPod.SaveChanges();

				_filesToAddListView.Items.Clear();
				_iPodTrackListView.Items.Clear();
				LoadTracksInListView();
			}
			// Drive info and the size label are refreshed even when nothing was queued.
			SetiPodDriveInfo();
			_filesSizeLabel.Text = "0";
		}

		/// <summary>
		/// Thread body: ShowDialog runs the status form's modal message loop on this non-UI thread.
		/// </summary>
		private void ShowUploadProgress()
		{
			var frmStatus = new SyncStatusForm(this, _trackList, _newTrackList, false);
			frmStatus.ShowDialog();
		}

		/// <summary>
		/// Same as ShowUploadProgress, but takes the list as a thread parameter. Anything other
		/// than a List&lt;NewTrack&gt; throws on the cast.
		/// </summary>
		private void ShowUploadProgressParam(object newtracks)
		{
			var nt = (List<NewTrack>) newtracks;
			var frmStatus = new SyncStatusForm(this, _trackList, nt, false);
			frmStatus.ShowDialog();
		}

		private void _manageIpodButton_Click(object sender, EventArgs e)
		{
			// Each panel button hides all panels and then shows only its own.
			HideAllPanels();
			_manageIpodPanel.Show();
		}

		private void _restoreFilesButton_Click(object sender, EventArgs e)
		{
			HideAllPanels();
			_restoreFilesPanel.Show();
		}

		private void _albumArtButton_Click(object sender, EventArgs e)
		{
			HideAllPanels();
			_organizePanel.Show();
		}

		/// <summary>
		/// Each selected row's fourth column is read as a track id. Tracks that are not found, or
		/// that fail to remove, are skipped silently. The database is saved once, then both views
		/// reload. This button, the Delete key and _deleteFileButton_Click repeat these steps, so a
		/// change to one belongs in all three.
		/// </summary>
		private void deleteFromIPodToolStripMenuItem_Click(object sender, EventArgs e)
		{
			var result = MessageBox.Show("Are you sure you want to delete these file(s)", "Deleting Files...", MessageBoxButtons.YesNo);
			if (result == DialogResult.Yes && _iPodTrackListView.SelectedItems != null)
			{
				foreach (ListViewItem item in _iPodTrackListView.SelectedItems)
				{
					var track = Program._iPod.Tracks.FindById(Convert.ToInt32(item.SubItems[3].Text));
					if (track != null)
						try
						{
							Program._iPod.Tracks.Remove(track);
						}
						catch (Exception)
						{
						} // try
				} // foreach
				Program._iPod.SaveChanges();
				_iPodTrackListView.Items.Clear();
				LoadTracksInListView();
				_playlistListView.Items.Clear();
				LoadTracksInPlaylist();
			} // if
		}

		private void _backupOptionsButton_Click(object sender, EventArgs e)
		{
			HideAllPanels();
			LoadTracksInListView();
			RefreshBackupListViews();
			_backupPanel.Show();
		}

		/// <summary>
		/// Clears both backup lists and refills the source list for the chosen mode. Any exception
		/// is swallowed, which can leave the lists only partly filled.
		/// </summary>
		public void RefreshBackupListViews()
		{
			if (_backupTypeComboBox.SelectedItem != null)
			{
				try
				{
                    _sourceListView.Items.Clear();
                    _backupListView.Items.Clear();
                    _selectedSizeLabel.Text = "0.00 MB";
                    var index = (BackupOrder) _backupTypeComboBox.SelectedIndex;

                    // The combo index, read as a BackupOrder, decides the source.
                    // _beginBackupButton_Click uses the same mapping.
                    switch (index)
                    {
                        case BackupOrder.Album:
                            EnableBackupControls();
                            // Empty album and artist names are not offered.
                            foreach (var album in _albums)
                            {
                                if (album != "")
                                {
                                    _sourceListView.Items.Add(album);
                                }
                            }
                            break;
                        case BackupOrder.Artist:
                            EnableBackupControls();
                            foreach (var artist in _artists)
                            {
                                if (artist != "")
                                {
                                    _sourceListView.Items.Add(artist);
                                }
                            }
                            break;
                        // Entire-iPod mode has nothing to pick, so the pick controls are disabled
                        // and only the total size is shown. For example, 5,242,880 bytes adds 5.00
                        // MB.
                        case BackupOrder.EntireIpod:
                            _backupListView.Items.Clear();
                            DisableBackupControls();
                            _backupMB = 0;
                            foreach (var track in Program._iPod.Tracks)
                            {
                                _backupMB += track.FileSize.ByteCount / 1024.0f / 1024.0f;
                            }
                            _selectedSizeLabel.Text = _backupMB.ToString("0.00") + " MB";
                            break;
                        case BackupOrder.Playlists:
                            EnableBackupControls();
                            foreach (var playlist in Program._iPod.Playlists)
                            {
                                // The master playlist, which holds the whole library, is left out.
                                if (!(playlist.IsMaster))
                                {
                                    _sourceListView.Items.Add(playlist.Name);
                                }
                            }
                            break;
                    } // switch
				}
				catch (Exception)
				{
					// don't care
				} // try
			} // if
		}

		private void _selectFolderButton_Click(object sender, EventArgs e)
		{
			var folder = new FolderBrowserDialog();
			// The dialog opens at the folder shown in the label.
			folder.SelectedPath = _selectedFolderLabel.Text;
			if (folder.ShowDialog() == DialogResult.Cancel)
				return;
			string path = folder.SelectedPath;
			_selectedFolderLabel.Text = path;
		}

		/// <summary>
		/// Rebuilds _trackList from the backup list in the current mode. Album and artist names
		/// must match the track fields exactly. A track matched by two chosen entries, such as two
		/// playlists that both hold it, is added twice. Album, artist and playlist modes return
		/// early when nothing has been chosen.
		/// </summary>
		private void _beginBackupButton_Click(object sender, EventArgs e)
		{
			_trackList.Clear();
			var index = (BackupOrder) _backupTypeComboBox.SelectedIndex;
			switch (index)
			{
				case BackupOrder.Album:
					if (_backupListView.Items.Count == 0)
						return;
					foreach (ListViewItem lvitem in _backupListView.Items)
					{
						foreach (var track in Program._iPod.Tracks)
						{
							if (track.Album == lvitem.Text)
							{
								_trackList.Add(track);
							} // if
						} // foreach
					} // foreach
					break;
				case BackupOrder.Artist:
					if (_backupListView.Items.Count == 0)
						return;
					foreach (ListViewItem lvitem in _backupListView.Items)
					{
						foreach (var track in Program._iPod.Tracks)
						{
							if (track.Artist == lvitem.Text)
							{
								_trackList.Add(track);
							} // if
						} // foreach
					} // foreach
					break;

				case BackupOrder.EntireIpod:
					foreach (var track in Program._iPod.Tracks)
					{
						_trackList.Add(track);
					}
					break;
				case BackupOrder.Playlists:
					if (_backupListView.Items.Count == 0)
						return;
					foreach (ListViewItem lvitem in _backupListView.Items)
					{
						var playlist = Program._iPod.Playlists.GetPlaylistByName(lvitem.Text);
						var trackcollection = playlist.Tracks();
						foreach (var track in trackcollection)
						{
							_trackList.Add(track);
						} // foreach
					} // foreach
					break;
			} // switch
			if (license.IsEvaluation && TrackList.Count > NumTracksForEval)
			{
				var licensemessage = "You currently have " + _trackList.Count +
				                     " tracks queued for download.  The evaluation version of MusicSafe only allows " +
				                     NumTracksForEval +
				                     " songs to be backed up at a time.\n\nTo backup all the music you want from your iPod, buy MusicSafe now!";
				var limitation = new LimitationForm(licensemessage);
				limitation.ShowDialog();
				return;
			}
			// Only more than 100 tracks asks for confirmation; exactly 100 goes ahead without
			// asking.
			if (_trackList.Count > 100)
			{
				var warning = MessageBox.Show(
					string.Format(
						"You are about to backup {0} files, which may take some time and can not be canceled.\n\nAre you sure you want to backup these files?",
						_trackList.Count), "Backup Warning", MessageBoxButtons.YesNo);
				if (warning == DialogResult.No)
				{
					return;
				}
			}
			// Unlike the upload, this status form runs modally on the UI thread, with true as the
			// last argument instead of false.
			var frmStatus = new SyncStatusForm(this, _trackList, _newTrackList, true);
			frmStatus.ShowDialog();
			SetHardDriveInfo();
		}

		private void _playlistRadioButton_CheckedChanged(object sender, EventArgs e)
		{
			var rb = (RadioButton) sender;
			// ListView.Clear removes the columns as well as the rows. Unlike
			// RefreshBackupListViews, this lists every playlist, the master playlist included.
			_sourceListView.Clear();
			if (rb.Checked)
			{
				foreach (var playlist in Program._iPod.Playlists)
				{
					_sourceListView.Items.Add(playlist.Name);
				} // foreach
			} // if
		}

		private void _restoreIpodButton_Click(object sender, EventArgs e)
		{
			HideAllPanels();
			_restorePanel.Show();
		}

		/// <summary>
		/// Only the first selected backup is restored. When GetBackups returns null, or no backup
		/// path matches the Tag, nothing happens.
		/// </summary>
		private void _restoreButton_Click(object sender, EventArgs e)
		{
			if (_restoreListView.SelectedItems.Count > 0)
			{
				var selectedItem = _restoreListView.SelectedItems[0];
				var backups = IPodBackup.GetBackups(Program._iPod);
				if (backups != null)
				{
					foreach (var info in backups)
					{
						// The list item keeps its backup's full path, so two backups shown with
						// the same minute are told apart.
						if (info.FullName == (string) selectedItem.Tag)
						{
							IPodBackup.RestoreDatabase(Program._iPod, info.FullName);
							Program._iPod.SaveChanges();
							MessageBox.Show("Restore successful!", "Restore complete");
							break;
						} // if
					} // foreach
				} // if
			} // if
		}

		/// <summary>
		/// Each row holds title, artist, album and id, in that order. The remove and delete
		/// handlers read the id from the fourth column. Errors, such as a name with no playlist,
		/// are swallowed and leave the view empty or partly filled.
		/// </summary>
		private void _playlistComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (_playlistComboBox.SelectedItem != null)
			{
				try
				{
					_playlistListView.Items.Clear();
					var playlistName = (string) _playlistComboBox.SelectedItem;
					ListViewItem listitem;
					var playlist = Program._iPod.Playlists.GetPlaylistByName(playlistName);
					var trackcollection = playlist.Tracks();
					foreach (var track in trackcollection)
					{
						listitem = _playlistListView.Items.Add(track.Title);
						listitem.SubItems.Add(track.Artist);
						listitem.SubItems.Add(track.Album);
						listitem.SubItems.Add(Convert.ToString(track.Id));
					} // foreach
				}
				catch (Exception)
				{
				} // try
			} // if
		}

		/// <summary>
		/// Drag state: MouseDown arms the flag and turns off AllowDrop on the source list so it
		/// cannot take its own drop; MouseUp turns both lists back on.
		/// </summary>
		private void _iPodTrackListView_MouseUp(object sender, MouseEventArgs e)
		{
			_trackListMouseDown = false;
			_playlistListView.AllowDrop = true;
			_iPodTrackListView.AllowDrop = true;
		}

		private void _iPodTrackListView_MouseMove(object sender, MouseEventArgs e)
		{
			if (!_trackListMouseDown)
				return;

			if (e.Button == MouseButtons.Right)
				return;

			// The drag carries the first selected row as comma-joined text. The drop handlers act
			// on the other view's SelectedItems, not on this text.
			var strText = GetItemText(_iPodTrackListView);
			if (strText == "")
				return;

			// use the drag&drop operation
			_iPodTrackListView.DoDragDrop(strText, DragDropEffects.Move);
		}

		private void _iPodTrackListView_MouseDown(object sender, MouseEventArgs e)
		{
			_trackListMouseDown = true;
			_iPodTrackListView.AllowDrop = false;
		}

		private void _iPodTrackListView_DragEnter(object sender, DragEventArgs e)
		{
		}

		/// <summary>
		/// Moves selected playlist rows into the track view only. The playlist on the iPod is not
		/// changed here, and nothing is saved.
		/// </summary>
		private void _iPodTrackListView_DragDrop(object sender, DragEventArgs e)
		{
			try
			{
				foreach (ListViewItem item in _playlistListView.SelectedItems)
				{
					_playlistListView.Items.Remove(item);
					_iPodTrackListView.Items.Add(item);
				} // foreach	
			} // try
			catch (Exception ex)
			{
			} // catch
			_trackListMouseDown = false;
			_playlistMouseDown = false;
		}

		private void _playlistListView_MouseUp(object sender, MouseEventArgs e)
		{
			_playlistMouseDown = false;
			_playlistListView.AllowDrop = true;
			_iPodTrackListView.AllowDrop = true;
		}

		private void _playlistListView_MouseMove(object sender, MouseEventArgs e)
		{
			if (!_playlistMouseDown)
				return;

			if (e.Button == MouseButtons.Right)
				return;

			var strText = GetItemText(_playlistListView);
			if (strText == "")
				return;

			// use the drag&drop operation
			_playlistListView.DoDragDrop(strText, DragDropEffects.Move);
		}

		private void _playlistListView_MouseDown(object sender, MouseEventArgs e)
		{
			_playlistMouseDown = true;
			_playlistListView.AllowDrop = false;
		}

		/// <summary>
		/// Only text data, which is what both MouseMove handlers drag, gets the Move effect.
		/// </summary>
		private void _playlistListView_DragEnter(object sender, DragEventArgs e)
		{
			if ((e.Data.GetDataPresent(DataFormats.Text)))
				e.Effect = DragDropEffects.Move;
			else
				e.Effect = DragDropEffects.None;
		}


		/// <summary>
		/// Adds each selected iPod track to the playlist named in the combo box and saves once at
		/// the end. On an error the message is shown, and tracks added before the failure stay in
		/// both the playlist and the view.
		/// </summary>
		private void _playlistListView_DragDrop(object sender, DragEventArgs e)
		{
			try
			{
				var playlist = Program._iPod.Playlists.GetPlaylistByName((string) _playlistComboBox.SelectedItem);
				foreach (ListViewItem item in _iPodTrackListView.SelectedItems)
				{
					// A ListViewItem can belong to only one ListView, so the row is cloned before
					// it is added to the second view.
					var item2 = (ListViewItem) item.Clone();
					var track = Program._iPod.Tracks.FindById(Convert.ToInt32(item.SubItems[3].Text));
					playlist.AddTrack(track);
					// The row is shown only once its track is in the playlist.
					_playlistListView.Items.Add(item2);
				} // foreach	
				Program._iPod.SaveChanges();
			} // try
			catch (Exception ex)
			{
				MessageBox.Show("The tracks could not be added to the playlist: " + ex.Message, "Tracks not added");
			} // catch
			_playlistMouseDown = false;
			_trackListMouseDown = false;
		}

		/// <summary>
		/// Returns the first selected row's subitem texts joined by commas, for example
		/// "Song,Artist,Album,42". It returns "" when nothing is selected. A row always has at
		/// least one subitem, so trimming the last comma is always possible.
		/// </summary>
		public string GetItemText(ListView listView)
		{
			var selectedCount = listView.SelectedIndices.Count;
			if (selectedCount <= 0)
				return "";

			//Item(s) are selected...
			//Create an enumerator to easily loop through the SelectedItems collection
			var selectedItems = listView.SelectedItems.GetEnumerator();

			//Retrieve the first item
			selectedItems.MoveNext();
			var item = (ListViewItem) selectedItems.Current;
			var text = "";

			//Iterate through the subitems of this item
			//And get the text value of each subitem
			for (var column = 0; column < item.SubItems.Count; column++)
			{
				text = text + item.SubItems[column].Text + ",";
			}
			text = text.Substring(0, text.Length - 1);
			return text;
		}

		private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			// save changes after the drag and drop operation; none once the iPod was let go
			if (Program._iPod != null)
				Program._iPod.SaveChanges();
		}

		/// <summary>
		/// The playlist is looked up from the combo selection. Saving and reloading happen even
		/// when no rows are selected.
		/// </summary>
		private void removeFromPlaylistToolStripMenuItem_Click(object sender, EventArgs e)
		{
			var playlist = Program._iPod.Playlists.GetPlaylistByName((string) _playlistComboBox.SelectedItem);
			if (_playlistListView.SelectedItems != null)
			{
				foreach (ListViewItem item in _playlistListView.SelectedItems)
				{
					var track = Program._iPod.Tracks.FindById(Convert.ToInt32(item.SubItems[3].Text));
					if (track != null)
						try
						{
							playlist.RemoveTrack(track);
						}
						catch (Exception)
						{
						} // try
				} // foreach
			} // if
			Program._iPod.SaveChanges();
			_playlistListView.Items.Clear();
			LoadTracksInPlaylist();
		}

		private void _addPlaylistButton_Click(object sender, EventArgs e)
		{
			var playlistform = new AddPlaylistForm(this);
			playlistform.Show();
		}

		private void _deletePlaylistButton_Click(object sender, EventArgs e)
		{
			if (_playlistComboBox.SelectedItem != null)
			{
				var deletePlaylist = new DeletePlaylistForm(this, (string) _playlistComboBox.SelectedItem);
				deletePlaylist.Show();
			}
		}

		/// <summary>
		/// After removal, DetermineFileStats recomputes the size shown for the remaining files.
		/// </summary>
		private void removeFileFromListToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (_filesToAddListView.SelectedItems != null)
			{
				foreach (ListViewItem item in _filesToAddListView.SelectedItems)
					_filesToAddListView.Items.RemoveAt(item.Index);

				DetermineFileStats();
			}
		}

		private void _clearListButton_Click(object sender, EventArgs e)
		{
			// Here the size label is simply reset, because the list is now empty.
			_filesToAddListView.Items.Clear();
			_filesSizeLabel.Text = "0";
		}

		private void _deleteFileButton_Click(object sender, EventArgs e)
		{
			// The same remove, save and reload steps as the context-menu delete, guarded here by a
			// non-empty track list.
			if (_iPodTrackListView.SelectedItems != null && _iPodTrackListView.Items.Count > 0)
			{
				var result = MessageBox.Show("Are you sure you want to delete these file(s)", "Deleting files...",
				                             MessageBoxButtons.YesNo);
				if (result == DialogResult.Yes)
				{
					foreach (ListViewItem item in _iPodTrackListView.SelectedItems)
					{
						var track = Program._iPod.Tracks.FindById(Convert.ToInt32(item.SubItems[3].Text));
						if (track != null)
							try
							{
								Program._iPod.Tracks.Remove(track);
							}
							catch (Exception)
							{
							} // try
					} // foreach
					Program._iPod.SaveChanges();
					_iPodTrackListView.Items.Clear();
					LoadTracksInListView();
					_playlistListView.Items.Clear();
					LoadTracksInPlaylist();
				} // if
			} // if
		}

		private void editTrackTagsToolStripMenuItem_Click(object sender, EventArgs e)
		{
			var editForm = new TagEditForm(this);
			editForm.ShowDialog();
		}

		/// <summary>
		/// The Delete key repeats the context-menu delete on the selected rows.
		/// </summary>
		private void _iPodTrackListView_KeyUp(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Delete)
			{
				var result = MessageBox.Show("Are you sure you want to delete these file(s)", "Deleting files...",
				                             MessageBoxButtons.YesNo);
				if (result == DialogResult.Yes && _iPodTrackListView.SelectedItems != null)
				{
					foreach (ListViewItem item in _iPodTrackListView.SelectedItems)
					{
						var track = Program._iPod.Tracks.FindById(Convert.ToInt32(item.SubItems[3].Text));
						if (track != null)
							try
							{
								Program._iPod.Tracks.Remove(track);
							}
							catch (Exception)
							{
							} // try
					} // foreach
					Program._iPod.SaveChanges();
					_iPodTrackListView.Items.Clear();
					LoadTracksInListView();
					_playlistListView.Items.Clear();
					LoadTracksInPlaylist();
				} // if
			} // if
		}

		/// <summary>
		/// When paused, this resumes the same Audio object. Otherwise it disposes any current one
		/// and opens the first selected track at drive letter plus file path. Audio.Duration is in
		/// seconds, so the track bar counts seconds; Convert.ToInt32 rounds, so 215.6 becomes 216.
		/// A DirectXException on opening or playing only shows a message.
		/// </summary>
		private void _playButton_Click(object sender, EventArgs e)
		{
			if (paused)
			{
				audiofile.Play();
				paused = false;
				_pauseButton.Enabled = true;
			} // if
			else
			{
				if (audiofile != null)
				{
					audiofile.Stop();
					audiofile.Dispose();
					audiofile = null;
				} // if
				if (_iPodTrackListView.SelectedItems.Count > 0)
				{
					var item = _iPodTrackListView.SelectedItems[0];
					var track = Program._iPod.Tracks.FindById(Convert.ToInt32(item.SubItems[3].Text));
					try
					{
						audiofile = new Audio(Program._iPod.DriveLetter + track.FilePath);
						// When the track ends, Ending runs the stop handler, which resets the
						// controls.
						audiofile.Ending += new EventHandler(OnEnding);
						audiofile.SeekCurrentPosition(0, SeekPositionFlags.SeekToKeyFrame);
						audiofile.Play();
                        _pauseButton.Enabled = true;
						paused = false;
						_positionTrackBar.Minimum = 0;
						_positionTrackBar.Maximum = Convert.ToInt32(audiofile.Duration);
                        _playbackTimer.Enabled = true;
                        _positionTrackBar.Enabled = true;
					} // try
					catch (Microsoft.DirectX.DirectXException ex)
					{
						MessageBox.Show("Format of file not suited for playback.", "Malformed audio file");
					} // catch
				} // if
			} // else
		}

		public void OnEnding(object sender, EventArgs e)
		{
			_stopButton_Click(sender, e);
		}

		/// <summary>
		/// Stop keeps the Audio object. The next play without a pause disposes it and opens the
		/// selection again.
		/// </summary>
		private void _stopButton_Click(object sender, EventArgs e)
		{
			if (audiofile != null)
			{
				audiofile.Stop();
				paused = false;
			    _pauseButton.Enabled = false;
                _playbackTimer.Enabled = false;
                _positionTrackBar.Value = 0;
                _positionTrackBar.Enabled = false;
                _currentTimeLabel.Text = "00:00";
			} // if
		}

		/// <summary>
		/// The play paths enable this button once audiofile exists; stop and this handler disable
		/// it.
		/// </summary>
		private void _pauseButton_Click(object sender, EventArgs e)
		{
			audiofile.Pause();
			_pauseButton.Enabled = false;
			paused = true;
		}

		private void _positionTrackBar_Scroll(object sender, EventArgs e)
		{
			// Set while the user drags, so _playbackTimer_Tick does not move the thumb under the mouse.
			_scrolling = true;
		}

		/// <summary>
		/// The track bar value is in seconds, and the seek takes 100-nanosecond units, so 30
		/// seconds becomes 300,000,000. The label uses "mm" of a DateTime, so 75 seconds shows
		/// "01:15" and 3700 seconds shows "01:40".
		/// </summary>
		private void _positionTrackBar_MouseUp(object sender, MouseEventArgs e)
		{
			if (_scrolling)
			{
				var newvalue = (double) _positionTrackBar.Value;
				audiofile.SeekCurrentPosition(newvalue*10000000, SeekPositionFlags.AbsolutePositioning);
				var currentPosition = DateTime.MinValue.AddSeconds(audiofile.CurrentPosition);
				_currentTimeLabel.Text = currentPosition.ToString("mm:ss");
				_scrolling = false;
			} // if
		}

		/// <summary>
		/// While no drag is under way, each tick moves the thumb to the rounded position in seconds
		/// and updates the time label.
		/// </summary>
		private void _playbackTimer_Tick(object sender, EventArgs e)
		{
			if (!_scrolling)
			{
				_positionTrackBar.Value = Convert.ToInt32(audiofile.CurrentPosition);
				var currentPosition = DateTime.MinValue.AddSeconds(audiofile.CurrentPosition);
				_currentTimeLabel.Text = currentPosition.ToString("mm:ss");
			}
		}

		private void _albumArtFolderButton_Click(object sender, EventArgs e)
		{
			var folder = new FolderBrowserDialog();
            
			if (folder.ShowDialog() == DialogResult.Cancel)
				return;
			string path = folder.SelectedPath;
			_albumArtFolderLabel.Text = path;
			// The last run's album and cover belong to the old folder.
			_applyButton.Enabled = false;
		}

		/// <summary>
		/// Runs the album-art engine on the chosen folder and polls IsRunning every 500 ms.
		/// engine_EngineEvent posts status through Invoke, which needs this thread to process
		/// messages; DoEvents in the loop lets those updates run. When the run ends, the engine's
		/// YamoLog.txt in that folder is deleted, and a failed delete is ignored.
		/// </summary>
		private void _downloadAlbumArtButton_Click(object sender, EventArgs e)
		{
			var options = new Options();
			var engine = new Engine();
            
			_albumArtStatusTextBox.Clear();
			// "None" in the label means no folder has been chosen yet.
			if (_albumArtFolderLabel.Text == "None")
			{
				MessageBox.Show("No folder selected", "Please select a folder");
				return;
			}
			_downloadAlbumArtButton.Enabled = false;
			// Enabled again only when this run saves a cover.
			_applyButton.Enabled = false;
			engine.EngineEvent += new EngineEventHandler(engine_EngineEvent);
			options.LibraryRoot = _albumArtFolderLabel.Text;
			options.TagReader = TagReaders.TagLibSharp;
			options.DownloadAlbumArt = true;
			options.MediaInformationProviders.Add("Amazon");
			_albumArtStatusTextBox.Clear();
			engine.Start(options);
			while (engine.IsRunning)
			{
				Application.DoEvents();
				Thread.Sleep(500);
			} // while
			_downloadAlbumArtButton.Enabled = true;
			downloadedalbum = engine.downloadedalbum;
			string logpath = _albumArtFolderLabel.Text + "\\YamoLog.txt";
			if (File.Exists(logpath))
			{
				try
				{
					File.Delete(logpath);
				} // try
				catch (Exception)
				{
				} // catch
			} // if
		}


		/// <summary>
		/// Records the engine's current album and hands the message to UpdateAlbumArtStatus on the
		/// UI thread.
		/// </summary>
		private void engine_EngineEvent(object sender, EngineEventArgs args)
		{
			Console.WriteLine(args.Message);
			downloadedalbum = ((Engine) sender).downloadedalbum;
			_albumArtStatusTextBox.Invoke(
				new UpdateAlbumArtStatusDelegate(UpdateAlbumArtStatus), new object[] {args.Message});
		}

		/// <summary>
		/// Only messages with the listed prefixes are shown. One starting with "Album" counts as
		/// finished: it shows Folder.jpg, if present, and enables Apply.
		/// </summary>
		private void UpdateAlbumArtStatus(string status)
		{
			if (status.StartsWith("Searching") || status.StartsWith("Download") || status.StartsWith("Album") ||
			    status.StartsWith("Service temporarily") || status.StartsWith("No files"))
			{
				if (status.StartsWith("Album"))
				{
					_albumArtStatusTextBox.Text += "Finished!\r\n";
					if (File.Exists(_albumArtFolderLabel.Text + "\\Folder.jpg"))
					{
						// A Bitmap loaded from a file keeps that file locked until the Bitmap is
						// disposed.
						_albumArtPictureBox.Image = new Bitmap(Path.Combine(_albumArtFolderLabel.Text, "Folder.jpg"));
						_applyButton.Enabled = true;
						_downloadedAlbumTitle.Text = downloadedalbum;
					} // if
				} // if
				else
				{
					_albumArtStatusTextBox.Text += status + "\r\n";
				} // else
			} // if
		}

        /// <summary>
        /// Unlike RefreshBackupListViews, this lists every album and artist name, empty ones
        /// included.
        /// </summary>
        private void _albumRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            var rb = (RadioButton)sender;
            _sourceListView.Clear();
            if (rb.Checked)
            {
                foreach (var album in _albums)
                {
                    _sourceListView.Items.Add(album);
                } // foreach
            } // if
        }

        private void _artistRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            var rb = (RadioButton) sender;
            _sourceListView.Clear();
            if (rb.Checked)
            {
                foreach (var artist in _artists)
                {
                    _sourceListView.Items.Add(artist);
                } // foreach
            } // if
        }

		private void _backupTypeComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Changing the backup mode rebuilds both lists and, for the entire iPod, the size
			// total.
			RefreshBackupListViews();
		}

		private void EnableBackupControls()
		{
            _sourceListView.Enabled = true;
            _backupListView.Enabled = true;
			_itemAddButton.Enabled = true;
			_removeButton.Enabled = true;
			_clearButton.Enabled = true;
		}

		/// <summary>
		/// Entire-iPod mode turns these off, because every track is backed up and there is nothing
		/// to choose.
		/// </summary>
		private void DisableBackupControls()
		{
            _sourceListView.Enabled = false;
            _backupListView.Enabled = false;
			_itemAddButton.Enabled = false;
			_removeButton.Enabled = false;
			_clearButton.Enabled = false;
		}

		/// <summary>
		/// Copies each selected source name into the backup list unless that name is already there.
		/// The duplicate flag is cleared after each name, and the backup size is recomputed
		/// afterwards.
		/// </summary>
		private void _itemAddButton_Click(object sender, EventArgs e)
		{
			bool duplicate = false;
			if (_sourceListView.SelectedItems != null)
			{
				try
				{
				foreach (ListViewItem selected in _sourceListView.SelectedItems)
				{
					foreach (ListViewItem current in _backupListView.Items)
					{
						if (current.Text == selected.Text)
						{
							duplicate = true;
							break;
						}
					} // foreach
					if (!duplicate)
					{
						var current = new ListViewItem(selected.Text);
						_backupListView.Items.Add(current);
					}
					duplicate = false;
				} // foreach
				} catch (Exception ex)
				{
					// swallow
				}
			}
			DetermineBackupFileSize();
		}
    }
}
