using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Ralnevan.Data.DataSources;

namespace Ralnevan.Data.Editors
{
    /// <summary>
    /// Asks for a CSV or Access file and reads the table from it through its data connection
    /// </summary>
    public class FormImportData : System.Windows.Forms.Form
    {
        private string _tableName;
        private AEPDataTable _table;
        private System.Windows.Forms.TextBox txtFileName;

        public AEPDataTable Table
        {
            get
            {
                return _table;
            }
        }

        public FormImportData(string tableName)
        {
            _tableName = tableName;

            Label lblFileName = new Label();
            lblFileName.AutoSize = true;
            lblFileName.Location = new Point(8, 12);
            lblFileName.Text = Ralnevan.Localization.StringResources.Filename;

            this.txtFileName = new TextBox();
            this.txtFileName.Location = new Point(8, 32);
            this.txtFileName.Size = new Size(300, 20);

            Button btnBrowse = new Button();
            btnBrowse.Location = new Point(316, 30);
            btnBrowse.Size = new Size(75, 23);
            btnBrowse.Text = Ralnevan.Localization.StringResources.Button_Browse;
            btnBrowse.Click += new EventHandler(btnBrowse_Click);

            Button btnOK = new Button();
            btnOK.Location = new Point(235, 64);
            btnOK.Size = new Size(75, 23);
            btnOK.Text = Localization.Button_OK;
            btnOK.Click += new EventHandler(btnOK_Click);

            Button btnCancel = new Button();
            btnCancel.Location = new Point(316, 64);
            btnCancel.Size = new Size(75, 23);
            btnCancel.Text = Localization.Button_Cancel;
            btnCancel.DialogResult = DialogResult.Cancel;

            this.Controls.AddRange(new Control[] { lblFileName, this.txtFileName, btnBrowse, btnOK, btnCancel });
            this.AcceptButton = btnOK;
            this.CancelButton = btnCancel;
            this.ClientSize = new Size(400, 96);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = Localization.ImportData_Title;
        }

        private void btnBrowse_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Filter = Localization.ImportData_FileTypes;
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    this.txtFileName.Text = dialog.FileName;
                }
            }
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            string fileName = this.txtFileName.Text.Trim();
            if (fileName.Length == 0)
            {
                return;
            }

            DataConnection connection;
            string extension = Path.GetExtension(fileName).ToLower();
            if (extension == ".mdb" || extension == ".accdb")
            {
                connection = new AccessDbDataConnection(fileName);
            }
            else
            {
                connection = new CsvDataConnection(fileName, true);
            }

            AEPDataTable table = connection.GetDataAsDataTable(_tableName);
            if (table == null)
            {
                MessageBox.Show(this, Localization.ImportData_Failed, Localization.MsgBoxTitle_Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            _table = table;
            this.DialogResult = DialogResult.OK;
        }
    }
}
