/*
 * A borderless, centered window kept out of the taskbar, showing a fixed loading message in large
 * bold text. It has no control or border that closes it, so whoever shows it must close it.
 */
using System.Drawing;
using System.Windows.Forms;

namespace MusicSafe
{
    /// <summary>
    /// Shown while the main window is built.
    /// </summary>
    public class SplashScreenForm : Form
    {
        public SplashScreenForm()
        {
            Label title = new Label();
            title.Text = "MusicSafe iPod Transfer\n\nLoading your iPod...";
            title.Font = new Font("Microsoft Sans Serif", 14F, FontStyle.Bold);
            title.TextAlign = ContentAlignment.MiddleCenter;
            title.Dock = DockStyle.Fill;

            Controls.Add(title);
            FormBorderStyle = FormBorderStyle.None;
            ClientSize = new Size(360, 160);
            StartPosition = FormStartPosition.CenterScreen;
            ShowInTaskbar = false;
            Text = "MusicSafe";
        }
    }
}
