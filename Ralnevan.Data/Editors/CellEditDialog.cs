using System;
using System.Drawing;
using System.Windows.Forms;

namespace Ralnevan.Data.Editors
{
    /// <summary>
    /// Edits a cell's text in a box of several lines
    /// </summary>
    public class CellEditDialog : System.Windows.Forms.Form
    {
        private System.Windows.Forms.TextBox txtValue;

        /// <summary>
        /// Value returns the box's current text however the dialog was closed, so the DialogResult
        /// decides whether the edit is kept.
        /// </summary>
        public string Value
        {
            get
            {
                return this.txtValue.Text;
            }
        }

        public CellEditDialog(string value)
        {
            this.txtValue = new TextBox();
            // AcceptsReturn lets Enter insert a line break. No AcceptButton is set, so the user
            // must click OK to confirm.
            this.txtValue.AcceptsReturn = true;
            this.txtValue.Location = new Point(8, 8);
            this.txtValue.Multiline = true;
            this.txtValue.ScrollBars = ScrollBars.Vertical;
            this.txtValue.Size = new Size(344, 144);
            this.txtValue.Text = value;

            Button btnOK = new Button();
            btnOK.Location = new Point(196, 160);
            btnOK.Size = new Size(75, 23);
            btnOK.Text = Localization.Button_OK;
            btnOK.DialogResult = DialogResult.OK;

            Button btnCancel = new Button();
            btnCancel.Location = new Point(277, 160);
            btnCancel.Size = new Size(75, 23);
            btnCancel.Text = Localization.Button_Cancel;
            btnCancel.DialogResult = DialogResult.Cancel;

            this.Controls.AddRange(new Control[] { this.txtValue, btnOK, btnCancel });
            // CancelButton lets Escape close the dialog with DialogResult.Cancel.
            this.CancelButton = btnCancel;
            this.ClientSize = new Size(360, 192);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = Localization.CellEditDialog_Title;
        }
    }
}
