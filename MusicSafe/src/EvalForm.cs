/*
 * An evaluation notice whose text is built from License when the form loads. Buy now opens the
 * purchase link and keeps the dialog open, while Continue or Enter closes it with DialogResult.OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MusicSafe
{
    /// <summary>
    /// Says how many evaluation days are left, or that the evaluation has expired.
    /// </summary>
    public class EvalForm : Form
    {
        private readonly Label _messageLabel;

        /// <summary>
        /// Must be set before the form is shown, because Message reads it during Load, not in the
        /// constructor.
        /// </summary>
        public Manco.Licensing.License License { get; set; }

        public EvalForm()
        {
            _messageLabel = new Label();
            _messageLabel.Location = new Point(12, 12);
            _messageLabel.Size = new Size(356, 70);

            Button buyButton = new Button();
            buyButton.Text = "Buy now";
            buyButton.Location = new Point(192, 90);
            buyButton.Click += delegate(object sender, EventArgs e) { MainForm.LaunchURL(MainForm.BuyLink); };

            Button continueButton = new Button();
            continueButton.Text = "Continue";
            continueButton.Location = new Point(280, 90);
            continueButton.DialogResult = DialogResult.OK;

            Controls.Add(_messageLabel);
            Controls.Add(continueButton);
            Controls.Add(buyButton);
            AcceptButton = continueButton;
            ClientSize = new Size(380, 130);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "MusicSafe Evaluation Version";
            Load += delegate(object sender, EventArgs e) { _messageLabel.Text = Message(); };
        }

        private string Message()
        {
            // An expired license gives only the expiry text. Otherwise the text combines the Days
            // part of DaysLeft with MainForm.NumTracksForEval, for example 12 days left and that
            // many tracks per copy.
            if (License.IsExpired)
                return "Your evaluation of MusicSafe has expired.\n\nBuy MusicSafe to keep using it.";
            return "You have " + License.DaysLeft.Days + " days left in your evaluation of MusicSafe.\n\n" +
                   "The evaluation version copies " + MainForm.NumTracksForEval + " tracks at a time.";
        }
    }
}
