/*
 * A dialog that shows the caller's message about the evaluation's limits. Buy now opens the
 * purchase link without closing the dialog, and OK or Enter closes it with DialogResult.OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MusicSafe
{
    /// <summary>
    /// Tells what the evaluation version won't do, with a way to buy.
    /// </summary>
    public class LimitationForm : Form
    {
        public LimitationForm(string message)
        {
            Label messageLabel = new Label();
            messageLabel.Text = message;
            messageLabel.Location = new Point(12, 12);
            // The label has a fixed size, so the message wraps within 396 by 110 pixels and any
            // text beyond that is cut off.
            messageLabel.Size = new Size(396, 110);

            Button buyButton = new Button();
            buyButton.Text = "Buy now";
            buyButton.Location = new Point(232, 130);
            buyButton.Click += delegate(object sender, EventArgs e) { MainForm.LaunchURL(MainForm.BuyLink); };

            Button okButton = new Button();
            okButton.Text = "OK";
            okButton.Location = new Point(320, 130);
            okButton.DialogResult = DialogResult.OK;

            Controls.Add(messageLabel);
            Controls.Add(okButton);
            Controls.Add(buyButton);
            AcceptButton = okButton;
            ClientSize = new Size(420, 170);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            Text = "MusicSafe Evaluation Version";
        }
    }
}
