using System;
using System.Drawing;
using System.Windows.Forms;

namespace Ralnevan.Data.Editors
{
    /// <summary>
    /// Asks for the text to find in a table: a new search raises OnFirstFind, then every search raises OnFindNext
    /// </summary>
    public class FindDialog : System.Windows.Forms.Form
    {
        public delegate void FirstFindDelegate(string searchString, bool matchCase);

        public event FirstFindDelegate OnFirstFind;
        public event EventHandler OnFindNext;

        private string _lastSearch;
        private bool _lastMatchCase;
        private System.Windows.Forms.TextBox txtSearch;
        private System.Windows.Forms.CheckBox chkMatchCase;

        public FindDialog()
        {
            Label lblFindWhat = new Label();
            lblFindWhat.AutoSize = true;
            lblFindWhat.Location = new Point(8, 12);
            lblFindWhat.Text = Localization.FindDialog_FindWhat;

            this.txtSearch = new TextBox();
            this.txtSearch.Location = new Point(88, 9);
            this.txtSearch.Size = new Size(192, 20);

            this.chkMatchCase = new CheckBox();
            this.chkMatchCase.AutoSize = true;
            this.chkMatchCase.Location = new Point(88, 36);
            this.chkMatchCase.Text = Localization.FindDialog_MatchCase;

            Button btnFindNext = new Button();
            btnFindNext.Location = new Point(124, 64);
            btnFindNext.Size = new Size(75, 23);
            btnFindNext.Text = Localization.FindDialog_FindNext;
            btnFindNext.Click += new EventHandler(btnFindNext_Click);

            Button btnCancel = new Button();
            btnCancel.Location = new Point(205, 64);
            btnCancel.Size = new Size(75, 23);
            btnCancel.Text = Localization.Button_Cancel;
            btnCancel.DialogResult = DialogResult.Cancel;

            this.Controls.AddRange(new Control[] { lblFindWhat, this.txtSearch, this.chkMatchCase, btnFindNext, btnCancel });
            // Enter runs Find Next. The button has no DialogResult, so the dialog stays open for
            // repeated searches.
            this.AcceptButton = btnFindNext;
            this.CancelButton = btnCancel;
            this.ClientSize = new Size(288, 96);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = Localization.FindDialog_Title;
        }

        private void btnFindNext_Click(object sender, EventArgs e)
        {
            // On the first click _lastSearch is null, so any text, even an empty one, counts as a
            // new search and raises OnFirstFind.
            if (this.txtSearch.Text != _lastSearch || this.chkMatchCase.Checked != _lastMatchCase)
            {
                _lastSearch = this.txtSearch.Text;
                _lastMatchCase = this.chkMatchCase.Checked;
                if (OnFirstFind != null)
                {
                    OnFirstFind(_lastSearch, _lastMatchCase);
                }
            }
            // OnFindNext is raised on every click, whether or not the search is new.
            if (OnFindNext != null)
            {
                OnFindNext(this, EventArgs.Empty);
            }
        }
    }
}
