/*
 * The constructor reads the direction and, for downloads, the folder and naming rule from
 * MainForm's controls only once, so later changes there do not affect a transfer already made.
 * Shown starts Transfer on a worker thread, which posts progress to the UI with BeginInvoke and
 * ends by queueing Close. On upload, the list clearing and the event are in finally, so both
 * happen even after a failure.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using SharePodLib;
using SharePodLib.Parsers.iTunesDB;

namespace MusicSafe
{
    /// <summary>
    /// The transfer dialog. Download copies the tracks' files from the iPod into the chosen
    /// folder, named by the chosen format; upload adds the new tracks to the iPod, empties that
    /// list and then sets the main form's progressCompleteEvent. The work runs off the UI thread
    /// and the dialog closes itself when it is done.
    /// </summary>
    public class SyncStatusForm : Form
    {
        /// <summary>
        /// Each of these characters becomes '_' in a name part, so an artist named AC/DC becomes
        /// AC_DC.
        /// </summary>
        private static readonly char[] InvalidNameChars = Path.GetInvalidFileNameChars().Concat(new[] { '\\', '/', ':', '*', '?', '"', '<', '>', '|' }).ToArray();

        private readonly MainForm _mainForm;
        private readonly List<Track> _tracks;
        private readonly List<NewTrack> _newTracks;
        private readonly bool _download;
        private readonly string _folder;
        private readonly Func<Track, string> _relativeName;
        private readonly int _count;
        private readonly ProgressBar _progressBar;
        private readonly Label _fileLabel;

        public SyncStatusForm(MainForm mainForm, List<Track> tracks, List<NewTrack> newTracks, bool download)
        {
            _mainForm = mainForm;
            _tracks = tracks;
            _newTracks = newTracks;
            _download = download;
            if (download)
            {
                _folder = mainForm.SelectedFolderLabel.Text;
                // The Artist/Album/Title format cleans each part on its own and joins the parts as
                // nested folders. The dash format cleans one joined string, so ' - ' stays and the
                // file lands directly in the chosen folder.
                if (mainForm.ArtistAlbumTitleRadioButton.Checked)
                    _relativeName = t => Path.Combine(Clean(t.Artist), Clean(t.Album), Clean(t.Title));
                else if (mainForm.AlbumTitleRadioButton.Checked)
                    _relativeName = t => Path.Combine(Clean(t.Album), Clean(t.Title));
                else if (mainForm.ArtistAlbumDashTitleRadioButton.Checked)
                    _relativeName = t => Clean(t.Artist + " - " + t.Album + " - " + t.Title);
                else
                    _relativeName = t => Clean(t.Title);
            }

            _fileLabel = new Label();
            _fileLabel.Location = new Point(12, 12);
            _fileLabel.Size = new Size(396, 20);
            _fileLabel.AutoEllipsis = true;

            _progressBar = new ProgressBar();
            _progressBar.Location = new Point(12, 40);
            _progressBar.Size = new Size(396, 23);
            // Upload counts newTracks and download counts tracks.
            _count = download ? tracks.Count : newTracks.Count;
            _progressBar.Maximum = _count;

            Controls.Add(_fileLabel);
            Controls.Add(_progressBar);
            ClientSize = new Size(420, 80);
            ControlBox = false;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            Text = download ? "Copying tracks to your computer..." : "Copying files to your iPod...";
            // The thread starts on Shown, so the window handle exists for its BeginInvoke calls.
            // As a background thread, it does not keep the process alive.
            Shown += delegate { new Thread(Transfer) { IsBackground = true, Name = "Transfer" }.Start(); };
        }

        private static string Clean(string name)
        {
            foreach (char c in InvalidNameChars)
                name = name.Replace(c, '_');
            return name;
        }

        private void Transfer()
        {
            string error = null;
            try
            {
                for (int i = 0; i < _count; i++)
                {
                    if (_download)
                    {
                        Track track = _tracks[i];
                        Report(i, track.Title);
                        // For example, folder D:\Music, the Artist/Album/Title format, artist A,
                        // album B, title C and a file ending in .mp3 give D:\Music\A\B\C.mp3.
                        string target = Path.Combine(_folder, _relativeName(track) + Path.GetExtension(track.FilePath));
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        // The source path is DriveLetter and FilePath joined as plain strings,
                        // with no separator added. An existing target file is overwritten.
                        File.Copy(Program._iPod.DriveLetter + track.FilePath, target, true);
                    }
                    else
                    {
                        Report(i, _newTracks[i].FilePath);
                        Program._iPod.Tracks.Add(_newTracks[i]);
                    }
                }
            }
            catch (Exception e)
            {
                // The first failure stops the loop, so later items are not transferred, and only
                // that failure's message is kept for the UI thread.
                error = e.Message;
            }
            finally
            {
                if (!_download)
                {
                    _newTracks.Clear();
                    _mainForm.progressCompleteEvent.Set();
                }
            }
            // This is queued after every earlier Report, so the error box and Close run on the UI
            // thread after the last progress update.
            BeginInvoke((MethodInvoker)delegate
            {
                if (error != null)
                    MessageBox.Show(error, "Transfer failed");
                Close();
            });
        }

        private void Report(int done, string name)
        {
            BeginInvoke((MethodInvoker)delegate
            {
                // The value is the number of items already finished, so with 3 items the bar shows
                // 0, 1 and 2 before the dialog closes.
                _progressBar.Value = done;
                _fileLabel.Text = name;
            });
        }
    }
}
