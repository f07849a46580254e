/*
 * Shows a fixed-size modal form with a prompt label above one text box. AcceptButton and
 * CancelButton map Enter and Escape to the OK and Cancel results. The caller may prefill InputText
 * before showing the form and reads it afterwards. The text comes back as typed, with no trimming
 * and no check for empty input.
 */
using System.Drawing;
using System.Windows.Forms;

namespace LevelEditor
{
    /// <summary>
    /// Asks for one line of text. Enter or OK closes it with DialogResult.OK.
    /// </summary>
    public class TextInputDialog : Form
    {
        private TextBox inputBox;

        public TextInputDialog(string title, string prompt)
        {
            Text = title;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(284, 85);

            inputBox = new TextBox { Location = new Point(12, 25), Size = new Size(260, 20) };
            Button okButton = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(116, 54) };
            Button cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(197, 54) };

            Controls.Add(new Label { Text = prompt, Location = new Point(12, 9), AutoSize = true });
            Controls.AddRange(new Control[] { inputBox, okButton, cancelButton });
            AcceptButton = okButton;
            CancelButton = cancelButton;
        }

        /// <summary>
        /// Works directly on the text box, so a value set before ShowDialog becomes the initial
        /// text. The value read afterwards is whatever the user left, even when the result is
        /// Cancel.
        /// </summary>
        public string InputText
        {
            get { return inputBox.Text; }
            set { inputBox.Text = value; }
        }
    }
}
