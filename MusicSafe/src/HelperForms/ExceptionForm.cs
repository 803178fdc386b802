/*
 * A resizable window that shows error text in a read-only, scrollable text box, which the caller
 * fills through ExceptionTextBox. An OK button closes it with DialogResult.OK.
 */
using System.Drawing;
using System.Windows.Forms;

namespace MusicSafe.HelperForms
{
    /// <summary>
    /// Shows the text of an exception that ended the program.
    /// </summary>
    public class ExceptionForm : Form
    {
        public TextBox ExceptionTextBox;

        public ExceptionForm()
        {
            ExceptionTextBox = new TextBox();
            ExceptionTextBox.Multiline = true;
            ExceptionTextBox.ReadOnly = true;
            ExceptionTextBox.ScrollBars = ScrollBars.Both;
            ExceptionTextBox.Dock = DockStyle.Fill;

            Button okButton = new Button();
            okButton.Text = "OK";
            okButton.Dock = DockStyle.Bottom;
            okButton.DialogResult = DialogResult.OK;

            // The button is added last, so WinForms docks it to the bottom first and the filled
            // text box takes the space that is left.
            Controls.Add(ExceptionTextBox);
            Controls.Add(okButton);
            AcceptButton = okButton;
            ClientSize = new Size(600, 350);
            StartPosition = FormStartPosition.CenterScreen;
            Text = "MusicSafe - An error occurred";
        }
    }
}
