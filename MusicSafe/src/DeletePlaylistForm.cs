/*
 * A confirmation dialog that keeps the playlist's name and looks it up on the iPod only when Yes
 * is clicked. It then removes and saves the playlist and refreshes the owning MainForm. No or
 * Escape closes without any change.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SharePodLib;

namespace MusicSafe
{
    /// <summary>
    /// Asks before a playlist is deleted from the iPod.
    /// </summary>
    public class DeletePlaylistForm : Form
    {
        private readonly MainForm _mainForm;
        private readonly string _playlistName;

        public DeletePlaylistForm(MainForm mainForm, string playlistName)
        {
            _mainForm = mainForm;
            _playlistName = playlistName;

            Label questionLabel = new Label();
            questionLabel.Text = "Delete the playlist \"" + playlistName + "\" from your iPod? Its tracks stay on the iPod.";
            questionLabel.Location = new Point(12, 12);
            questionLabel.Size = new Size(296, 40);

            Button yesButton = new Button();
            yesButton.Text = "Yes";
            yesButton.Location = new Point(152, 60);
            yesButton.Click += _yesButton_Click;

            Button noButton = new Button();
            noButton.Text = "No";
            noButton.Location = new Point(233, 60);
            noButton.Click += delegate { Close(); };

            Controls.Add(questionLabel);
            Controls.Add(yesButton);
            Controls.Add(noButton);
            CancelButton = noButton;
            ClientSize = new Size(320, 95);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Delete Playlist";
        }

        private void _yesButton_Click(object sender, EventArgs e)
        {
            // The playlist is looked up by name at click time. If no playlist has that name any
            // more, nothing is removed or saved, but the main form is still refreshed.
            Playlist playlist = Program._iPod.Playlists.GetPlaylistByName(_playlistName);
            if (playlist != null)
            {
                Program._iPod.Playlists.Remove(playlist);
                Program._iPod.SaveChanges();
            }
            _mainForm.LoadPlaylists();
            // After any Yes, PlaylistListView is left empty, whether or not a playlist was
            // removed.
            _mainForm.PlaylistListView.Items.Clear();
            Close();
        }
    }
}
