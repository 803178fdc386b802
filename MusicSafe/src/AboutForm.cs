/*
 * Builds a fixed-size About dialog showing the calling MainForm's assembly version, a link that
 * opens the forums page through MainForm.LaunchURL, and an OK button that closes it.
 */
using System.Drawing;
using System.Windows.Forms;

namespace MusicSafe
{
    /// <summary>
    /// The program's version and a link to the forums.
    /// </summary>
    public class AboutForm : Form
    {
        public AboutForm(MainForm mainForm)
        {
            Label versionLabel = new Label();
            // The \n puts the version on its own second line, and the 296 by 40 label is tall
            // enough for both lines.
            versionLabel.Text = "MusicSafe iPod Transfer\nVersion " + mainForm._assemblyName.Version;
            versionLabel.Location = new Point(12, 12);
            versionLabel.Size = new Size(296, 40);

            LinkLabel forumsLink = new LinkLabel();
            forumsLink.Text = "Visit the forums";
            forumsLink.Location = new Point(12, 60);
            forumsLink.AutoSize = true;
            forumsLink.LinkClicked += delegate { MainForm.LaunchURL(MainForm.ForumsLink); };

            Button okButton = new Button();
            okButton.Text = "OK";
            okButton.Location = new Point(232, 90);
            okButton.Click += delegate { Close(); };

            Controls.Add(versionLabel);
            Controls.Add(forumsLink);
            Controls.Add(okButton);
            // Pressing Enter clicks OK, which closes the dialog.
            AcceptButton = okButton;
            ClientSize = new Size(320, 130);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            Text = "About MusicSafe";
        }
    }
}
