/*
 * A small, centered tool window filled by one bold, centered label. AlertType reads and sets that
 * label's text, and no window title is set here.
 */
using System.Drawing;
using System.Windows.Forms;

namespace MusicSafe
{
    /// <summary>
    /// A small notice: the alert text under the title.
    /// </summary>
    public class Notification : Form
    {
        private readonly Label _alertLabel;

        public Notification(MainForm mainForm)
        {
            MainForm = mainForm;
            _alertLabel = new Label();
            _alertLabel.Dock = DockStyle.Fill;
            _alertLabel.TextAlign = ContentAlignment.MiddleCenter;
            _alertLabel.Font = new Font("Microsoft Sans Serif", 10F, FontStyle.Bold);

            Controls.Add(_alertLabel);
            ClientSize = new Size(300, 90);
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            StartPosition = FormStartPosition.CenterScreen;
        }

        public MainForm MainForm { get; set; }

        public string AlertType
        {
            get { return _alertLabel.Text; }
            set { _alertLabel.Text = value; }
        }
    }
}
