/*
 * A dialog that finds the iPod track for the row selected in MainForm.IPodTrackListView and shows
 * its title, artist, album and genre in four text boxes. Save writes all four back, saves the iPod
 * and reloads the main track list. Cancel or Escape discards the edits.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SharePodLib.Parsers.iTunesDB;

namespace MusicSafe
{
    /// <summary>
    /// Edits the title, artist, album and genre of the track selected in the main track list.
    /// </summary>
    public class TagEditForm : Form
    {
        private readonly MainForm _mainForm;
        private readonly Track _track;
        private readonly TextBox[] _boxes = new TextBox[4];

        public TagEditForm(MainForm mainForm)
        {
            _mainForm = mainForm;
            // Needs a selected row whose fourth column holds the track's id as an integer. With no
            // selection, SelectedItems[0] throws.
            ListViewItem item = mainForm.IPodTrackListView.SelectedItems[0];
            _track = Program._iPod.Tracks.FindById(Convert.ToInt32(item.SubItems[3].Text));

            string[] names = { "Title:", "Artist:", "Album:", "Genre:" };
            string[] values = { _track.Title, _track.Artist, _track.Album, _track.Genre };
            for (int i = 0; i < names.Length; i++)
            {
                Label label = new Label();
                label.Text = names[i];
                // Rows are 28 pixels apart, and each label sits 3 pixels below its box. For
                // example, Genre (i = 3) has its label at y 99 and its box at y 96.
                label.Location = new Point(12, 15 + 28 * i);
                label.AutoSize = true;
                _boxes[i] = new TextBox();
                _boxes[i].Location = new Point(70, 12 + 28 * i);
                _boxes[i].Size = new Size(238, 20);
                _boxes[i].Text = values[i];
                Controls.Add(label);
                Controls.Add(_boxes[i]);
            }

            Button saveButton = new Button();
            saveButton.Text = "Save";
            saveButton.Location = new Point(152, 130);
            saveButton.Click += _saveButton_Click;

            Button cancelButton = new Button();
            cancelButton.Text = "Cancel";
            cancelButton.Location = new Point(233, 130);
            cancelButton.Click += delegate { Close(); };

            Controls.Add(saveButton);
            Controls.Add(cancelButton);
            AcceptButton = saveButton;
            CancelButton = cancelButton;
            ClientSize = new Size(320, 165);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Edit Tags";
        }

        private void _saveButton_Click(object sender, EventArgs e)
        {
            // All four fields are written even if unchanged, and an emptied box stores an empty
            // string.
            _track.Title = _boxes[0].Text;
            _track.Artist = _boxes[1].Text;
            _track.Album = _boxes[2].Text;
            _track.Genre = _boxes[3].Text;
            Program._iPod.SaveChanges();
            _mainForm.LoadTracksInListView();
            Close();
        }
    }
}
