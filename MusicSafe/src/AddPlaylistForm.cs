/*
 * A dialog that takes a playlist name and adds it to the shared iPod in Program._iPod. It then
 * saves and asks the owning MainForm to reload its playlists. OK and Enter run that path, while
 * Cancel and Escape only close.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MusicSafe
{
    /// <summary>
    /// Asks for a name and adds that playlist to the iPod.
    /// </summary>
    public class AddPlaylistForm : Form
    {
        private readonly MainForm _mainForm;
        private readonly TextBox _nameTextBox;

        public AddPlaylistForm(MainForm mainForm)
        {
            _mainForm = mainForm;

            Label nameLabel = new Label();
            nameLabel.Text = "Playlist name:";
            nameLabel.Location = new Point(12, 15);
            nameLabel.AutoSize = true;

            _nameTextBox = new TextBox();
            _nameTextBox.Location = new Point(100, 12);
            _nameTextBox.Size = new Size(208, 20);

            Button okButton = new Button();
            okButton.Text = "OK";
            okButton.Location = new Point(152, 45);
            okButton.Click += _okButton_Click;

            Button cancelButton = new Button();
            cancelButton.Text = "Cancel";
            cancelButton.Location = new Point(233, 45);
            cancelButton.Click += delegate { Close(); };

            Controls.Add(nameLabel);
            Controls.Add(_nameTextBox);
            Controls.Add(okButton);
            Controls.Add(cancelButton);
            AcceptButton = okButton;
            CancelButton = cancelButton;
            ClientSize = new Size(320, 80);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            Text = "New Playlist";
        }

        private void _okButton_Click(object sender, EventArgs e)
        {
            // Trimming makes a name of only spaces empty, so such a name closes the dialog without
            // adding anything. No check for an existing playlist of the same name is made here.
            string name = _nameTextBox.Text.Trim();
            if (name.Length > 0)
            {
                // SaveChanges comes before LoadPlaylists, so the list is refreshed only after the
                // new playlist has been written.
                Program._iPod.Playlists.Add(name);
                Program._iPod.SaveChanges();
                _mainForm.LoadPlaylists();
            }
            Close();
        }
    }
}
