using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Ralnevan.Data.DataSources;

namespace Ralnevan.Data.Editors
{
    /// <summary>
    /// Asks for a file and exports a table to it: Excel files through Excel, CSV and Access files through their data connection
    /// </summary>
    public class FormExportData : System.Windows.Forms.Form
    {
        private AEPDataTable _table;
        private bool _success;
        private System.Windows.Forms.TextBox txtFileName;
        private System.Windows.Forms.Button btnOK;

        public bool Success
        {
            get
            {
                return _success;
            }
        }

        public FormExportData(AEPDataTable table)
        {
            _table = table;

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

            this.btnOK = new Button();
            this.btnOK.Location = new Point(235, 64);
            this.btnOK.Size = new Size(75, 23);
            this.btnOK.Text = Localization.Button_OK;
            this.btnOK.Click += new EventHandler(btnOK_Click);

            Button btnCancel = new Button();
            btnCancel.Location = new Point(316, 64);
            btnCancel.Size = new Size(75, 23);
            btnCancel.Text = Localization.Button_Cancel;
            btnCancel.DialogResult = DialogResult.Cancel;

            this.Controls.AddRange(new Control[] { lblFileName, this.txtFileName, btnBrowse, this.btnOK, btnCancel });
            this.AcceptButton = this.btnOK;
            this.CancelButton = btnCancel;
            this.ClientSize = new Size(400, 96);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = Localization.ExportData_ExportToFile;
        }

        private void btnBrowse_Click(object sender, EventArgs e)
        {
            using (SaveFileDialog dialog = new SaveFileDialog())
            {
                dialog.Filter = Localization.ExportData_FileTypes;
                // The suggested file name is the table name.
                dialog.FileName = _table.TableName;
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    this.txtFileName.Text = dialog.FileName;
                }
            }
        }

        /// <summary>
        /// An empty name is ignored. The extension chooses the exporter: .xls and .xlsx use Excel,
        /// .mdb and .accdb use Access, and anything else, including no extension, is written as
        /// CSV.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            string fileName = this.txtFileName.Text.Trim();
            if (fileName.Length == 0)
            {
                return;
            }

            string extension = Path.GetExtension(fileName).ToLower();
            if (extension == ".xls" || extension == ".xlsx")
            {
                // Excel exports on its own thread and reports back through the callback
                this.Enabled = false;
                ExcelInteropWrapper.ExportToFile(fileName, _table, ExcelExportFinished);
                return;
            }

            try
            {
                DataConnection connection;
                if (extension == ".mdb" || extension == ".accdb")
                {
                    connection = new AccessDbDataConnection(fileName);
                }
                else
                {
                    connection = new CsvDataConnection(fileName, true);
                }
                connection.ExportTable(_table, _table.TableName);
                _success = true;
            }
            catch (Exception)
            {
                _success = false;
            }
            this.DialogResult = DialogResult.OK;
        }

        private void ExcelExportFinished(string msg, bool success, Exception exception)
        {
            // The callback can arrive off the UI thread, so the result is marshalled back with
            // BeginInvoke before the form is touched.
            this.BeginInvoke((MethodInvoker)delegate
            {
                _success = success;
                this.DialogResult = DialogResult.OK;
            });
        }
    }
}
