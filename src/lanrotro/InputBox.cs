/*
 * A fixed-size modal dialog that asks for one line of text. The caller sets Label to the prompt,
 * then calls showDialog. showDialog clears and focuses the text box and shows the form. It returns
 * the typed text only when the dialog closes with OK.
 */
using System.Windows.Forms;

namespace lanrotro
{
    //Petite boite de dialogue qui demande un texte
    class InputBox : Form
    {
        private System.Windows.Forms.Label label;
        private TextBox textBox;

        public InputBox()
        {
            label = new System.Windows.Forms.Label();
            label.Dock = DockStyle.Top;
            textBox = new TextBox();
            textBox.Dock = DockStyle.Top;
            Button ok = new Button();
            ok.Text = "OK";
            ok.DialogResult = DialogResult.OK;
            ok.Dock = DockStyle.Bottom;
            Button cancel = new Button();
            cancel.Text = "Cancel";
            cancel.DialogResult = DialogResult.Cancel;
            cancel.Dock = DockStyle.Bottom;

            // Docked controls added later are laid out first, so the label sits above the text box
            // and Cancel sits below OK.
            this.Controls.Add(textBox);
            this.Controls.Add(label);
            this.Controls.Add(ok);
            this.Controls.Add(cancel);
            // Enter closes the dialog with OK and Escape closes it with Cancel.
            this.AcceptButton = ok;
            this.CancelButton = cancel;
            this.ClientSize = new System.Drawing.Size(300, 100);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.StartPosition = FormStartPosition.CenterScreen;
        }

        /// <summary>
        /// Write-only: it only sets the prompt shown above the text box.
        /// </summary>
        public string Label
        {
            set { label.Text = value; }
        }

        //Renvoie le texte saisi, ou "" si la saisie est annulée
        public string showDialog()
        {
            // Clearing the box keeps a reused dialog from showing the previous entry.
            textBox.Text = "";
            ActiveControl = textBox;
            // Cancel or closing the window returns "", the same as an empty entry.
            if (ShowDialog() != DialogResult.OK)
                return "";
            return textBox.Text;
        }
    }
}
