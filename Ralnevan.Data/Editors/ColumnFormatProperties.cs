/*
 * A dialog form that edits a table column's name, its format string and its sort mode, and it
 * needs the column's "format" extended property to exist. The constructor saves the original
 * format and sort setting and fills the combo boxes. ParseColumnFormat then loads a ColumnFormat
 * into the controls. ParseInput works the other way: it builds a new format from the controls
 * whenever the data type, maximum length or decimal places change. The _parsing flag stops these
 * two from setting each other off while controls are changed from code. The free-text format box
 * is parsed again when it loses focus and again on OK. OK then validates the name and, only if
 * something differs from the original, passes the changes to the column's AEPDataTable.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;

using static Ralnevan.SimpleDB.Column;

namespace Ralnevan.Data.Editors
{
	public class ColumnFormatProperties : System.Windows.Forms.Form
	{
        #region fields
        /// <summary>
        /// Maps localized display names to data types. Its keys fill cmbDataType, so ParseInput
        /// uses the combo text as a lookup key.
        /// </summary>
        private Dictionary<string, ColumnFormat.CFDataType> _dataTypes;
        /// <summary>
        /// Two entries, true for numeric and false for alphabetic; the sort combo's text is
        /// compared against these values.
        /// </summary>
        private Dictionary<bool, string> _sortNumeric;
        /// <summary>
        /// Parsed once from the column's "format" property; on OK its string form is compared with
        /// _newColumnFormat to detect a change.
        /// </summary>
        private Ralnevan.SimpleDB.Column.ColumnFormat _originalColumnFormat;
        /// <summary>
        /// The format currently shown in the dialog. ParseColumnFormat replaces it, and so does
        /// ParseInput when it succeeds.
        /// </summary>
        private Ralnevan.SimpleDB.Column.ColumnFormat _newColumnFormat;
        /// <summary>
        /// Sort mode read from the column's "sort" property at construction; this is the baseline
        /// for newSortNumeric on OK.
        /// </summary>
        private bool _originalSortNumeric;
        /// <summary>
        /// Set only in ParseColumnFormat; btnOK_Click compares the sort combo against it to decide
        /// whether the user flipped the mode.
        /// </summary>
        private bool _columnSortNumeric;
        private string _newColumnName;
        private System.Data.DataColumn _dataColumn;
        /// <summary>
        /// True while controls are being filled from code; ParseInput returns at once while it is
        /// set, so value-changed events raised during filling are ignored.
        /// </summary>
        private bool _parsing;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Panel panelMain;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Label lblColumnName;
        private System.Windows.Forms.TextBox txtColumnName;
        private System.Windows.Forms.GroupBox grpColumnFormat;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
        private System.Windows.Forms.Label lblDataType;
        private System.Windows.Forms.ComboBox cmbDataType;
        private System.Windows.Forms.Label lblMaxLength;
        private System.Windows.Forms.NumericUpDown numMaxLength;
        private System.Windows.Forms.Label lblDecimalPlaces;
        private System.Windows.Forms.NumericUpDown numDecimalPlaces;
        private System.Windows.Forms.Label lblCustomFormatString;
        private System.Windows.Forms.TextBox txtCustomFormatString;
        private GroupBox grpSortMode;
        private TableLayoutPanel tableLayoutPanel1;
        private ComboBox cmbSortMode;
        private Label lblSort;
        #endregion fields

		#region constructor
        /// <summary>
        /// Reached only through the public constructor. The LostFocus handler is wired here because
        /// the designer code does not hook it.
        /// </summary>
        private ColumnFormatProperties()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            //
            // Localize
            //
            this.Text = Localization.ColumnFormatProperties_Title;
            this.lblColumnName.Text = Localization.ColumnFormatProperties_ColumnName;
            this.grpColumnFormat.Text = Localization.ColumnFormatProperties_Format;
            this.lblDataType.Text = Localization.ColumnFormatProperties_DataType;
            this.lblMaxLength.Text = Localization.ColumnFormatProperties_MaxLength;
            this.lblDecimalPlaces.Text = Localization.ColumnFormatProperties_DecimalPlaces;
            this.lblCustomFormatString.Text = Localization.ColumnFormatProperties_CustomFormatString;
            this.grpSortMode.Text = Localization.ColumnFormatProperties_SortMode;
            this.lblSort.Text = Localization.ColumnFormatProperties_Sort;
            this.btnOK.Text = Localization.Button_OK;
            this.btnCancel.Text = Localization.Button_Cancel;

            this.txtCustomFormatString.LostFocus += new EventHandler(txtCustomFormatString_LostFocus);
        }

		public ColumnFormatProperties( DataColumn column) : this()
		{
            // Columns without a "format" entry are rejected before any state is set; columns
            // loaded by CsvDataConnection carry "%s".
            if (column.ExtendedProperties.Count <= 0 || column.ExtendedProperties["format"] == null)
            {
                // "No column format is defined for the specified column";
                string message = Localization.ColumnFormatProperties_NoColumnFormatIsDefinedForTheSpecifiedColumn;
                throw new ApplicationException(message);
            }

            this._dataColumn = column;
            this._originalColumnFormat = new Ralnevan.SimpleDB.Column.ColumnFormat(column.ExtendedProperties["format"].ToString());

            if (this._dataColumn.ExtendedProperties.Contains("sort"))
            {
                // The comparison ignores case, and any value other than "numeric" counts as
                // alphabetic.
                if (this._dataColumn.ExtendedProperties["sort"].ToString().ToLower() == "numeric")
                {
                    this._originalSortNumeric = true;
                }
                else
                {
                    this._originalSortNumeric = false;
                }
            }
            else
            {
                this._originalSortNumeric = false;
            }

            // Initialize must run first, because ParseColumnFormat selects items from _dataTypes
            // and _sortNumeric, which Initialize fills.
            this.Initialize();
            this.ParseColumnFormat(this._originalColumnFormat);
		}

        private void Initialize()
        {
            this._newColumnName = _dataColumn.ColumnName;
            txtColumnName.Text = _newColumnName;

            // Holds the same instance as the original until ParseColumnFormat or ParseInput
            // replaces it.
            _newColumnFormat = _originalColumnFormat;

            _dataTypes = ColumnFormat.GetLocalizedDataTypes();

            _sortNumeric = new Dictionary<bool, string>(2);
            _sortNumeric.Add(true, Localization.ColumnFormatProperties_SortNumeric);
            _sortNumeric.Add(false, Localization.ColumnFormatProperties_SortAlphabetic);
            foreach (string s in _sortNumeric.Values)
            {
                this.cmbSortMode.Items.Add(s);
            }

            // Initialize the combobox with the data types
            foreach (string dcName in _dataTypes.Keys)
            {
                cmbDataType.Items.Add(dcName);
            }
        }

        private void ParseColumnFormat(Ralnevan.SimpleDB.Column.ColumnFormat cf)
        {
            // Setting the combos and numeric boxes below raises their change events. Because the
            // flag is set, ParseInput returns without rebuilding the format.
            _parsing = true;

            _newColumnFormat = cf;
            this.txtCustomFormatString.Text = cf.ToString();

            // Select the correct item in the data type combobox
            foreach (KeyValuePair<string, Ralnevan.SimpleDB.Column.ColumnFormat.CFDataType> datatype in _dataTypes)
            {
                // The first entry with a matching native type and matching IsUnsigned is chosen
                // and ends the loop. If none matches on IsUnsigned, the last entry with the
                // matching native type stays selected.
                if (datatype.Value.GetNativeType() == cf.DataType)
                {
                    // either both types are signed or unsigned
                    // OR this is the last matching type (we assume that the last type with the correct data type returns false
                    // when calling IsUnsigned, thus it is the signed and unsigned version of the type)
                    if (cf.IsUnsigned == datatype.Value.IsUnsigned)
                    {
                        cmbDataType.Text = datatype.Key;
                        break;
                    }
                    cmbDataType.Text = datatype.Key;
                }
            }
            // Negative values are shown as 0. ParseInput turns 0 decimal places back into -1.
            this.numMaxLength.Value = (cf.MaxLength < 0 ? 0 : cf.MaxLength);
            this.numDecimalPlaces.Value = (cf.MaxDigitsAfterDecimalSeparator < 0 ? 0 : cf.MaxDigitsAfterDecimalSeparator);

            // decimal places not for decimal data types!
            if (cf.DataType != typeof(decimal))
            {
                // For non-decimal types the decimal-places box is disabled and hidden together
                // with its label.
                this.numDecimalPlaces.Enabled = false;
                this.numDecimalPlaces.Visible = false;
                this.lblDecimalPlaces.Visible = false;
            }

            // The sort selection comes from the column's stored property, not from cf.
            if (_dataColumn.ExtendedProperties["sort"] == null)
            {
                this.cmbSortMode.SelectedItem = this._sortNumeric[false];
            }
            else if (_dataColumn.ExtendedProperties["sort"].ToString().ToLower() == "numeric")
            {
                _columnSortNumeric = true;
                this.cmbSortMode.SelectedItem = this._sortNumeric[true];
            }
            else
            {
                _columnSortNumeric = false;
                this.cmbSortMode.SelectedItem = this._sortNumeric[false];
            }

            // sort not for string data types
            bool grpSortEnabled = false;
            // The sort group is enabled only for non-string types.
            if (cf.DataType != typeof(string))
            {
                grpSortEnabled = true;
            }
            this.grpSortMode.Enabled = grpSortEnabled;

            _parsing = false;
        }

        private void ParseInput()
        {
            // Prevents re-entry while controls are being set from code, including from this
            // method's own updates.
            if (_parsing)
            {
                return;
            }

            try
            {
                _parsing = true;

                string selectedDataType = this.cmbDataType.Text;
                int maxLength = (int)this.numMaxLength.Value;
                // A value of 0 is stored as -1 in the format, while 2 stays 2.
                int maxDigits = (this.numDecimalPlaces.Value == 0 ? -1 : (int)this.numDecimalPlaces.Value);

                // If the combo text is not a key, for example empty, the lookup throws. The empty
                // catch then leaves _newColumnFormat unchanged.
                ColumnFormat cf = new ColumnFormat(
                    this._dataTypes[selectedDataType].GetNativeType(),
                    maxLength,
                    maxDigits,
                    this._dataTypes[selectedDataType].IsUnsigned
                    );

                // Writing this text does not reparse it, since the box reacts only to LostFocus.
                this.txtCustomFormatString.Text = cf.ToString();

                // no maxdigits for string
                if (cf.DataType == typeof(string))
                {
                    this.numDecimalPlaces.Enabled = false;
                    this.numDecimalPlaces.Visible = false;
                    this.lblDecimalPlaces.Visible = false;
                    // String columns are forced to alphabetic sorting and the sort controls are
                    // locked.
                    this.cmbSortMode.Text = this._sortNumeric[false];
                    this.cmbSortMode.Enabled = false;
                    this.grpSortMode.Enabled = false;
                }
                else
                {
                    // original sort mode
                    if (cf.DataType == typeof(decimal))
                    {
                        this.numDecimalPlaces.Enabled = true;
                        this.numDecimalPlaces.Visible = true;
                        this.lblDecimalPlaces.Visible = true;
                    }
                    else
                    {
                        this.numDecimalPlaces.Enabled = false;
                        this.numDecimalPlaces.Visible = false;
                        this.lblDecimalPlaces.Visible = false;
                    }
                    this.grpSortMode.Enabled = true;
                    this.cmbSortMode.Enabled = true;

                    // For non-string types the sort combo is reset to the column's stored mode.
                    if (_dataColumn.ExtendedProperties["sort"] == null)
                    {
                        this.cmbSortMode.SelectedItem = this._sortNumeric[false];
                    }
                    else if (_dataColumn.ExtendedProperties["sort"].ToString().ToLower() == "numeric")
                    {
                        this.cmbSortMode.SelectedItem = this._sortNumeric[true];
                    }
                    else
                    {
                        this.cmbSortMode.SelectedItem = this._sortNumeric[false];
                    }
                }
                // Reached only if every step above succeeded, so a failed build keeps the previous
                // format.
                _newColumnFormat = cf;
            }
            catch (Exception)
            {
            }
            finally
            {
                _parsing = false;
            }
        }

        private bool ValidateColumnName()
        {
            // The name is checked after trimming, so a name made only of spaces counts as empty.
            string columnName = this.txtColumnName.Text.Trim();

            if (columnName == String.Empty)
            {
                MessageBox.Show(this, Localization.ColumnFormatProperties_EmptyName, Localization.MsgBoxTitle_Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            // check for valid characters
            string pattern = @"[:&\\/!|]";
            System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex(pattern);
            if (r.IsMatch(columnName))
            {
                MessageBox.Show(this, Ralnevan.Localization.StringResources.Item_NameInvalidCharacters, Localization.MsgBoxTitle_Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            // Compares case-insensitively against the table's other columns, so renaming to
            // "amount" fails when "Amount" exists elsewhere.
            foreach (DataColumn dc in this._dataColumn.Table.Columns)
            {
                if (dc != this._dataColumn)
                {
                    if (dc.ColumnName.ToLower() == columnName.ToLower())
                    {
                        MessageBox.Show(this, Localization.ColumnFormatProperties_NameAlreadyExists, Localization.MsgBoxTitle_Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }
                }
            }
            return true;
        }
        #endregion constructor

        #region events

        private void txtCustomFormatString_LostFocus(object sender, EventArgs e)
        {
            // Unchanged text skips parsing, so OK does not show an error for a format the user did
            // not touch.
            if (txtCustomFormatString.Text == this._newColumnFormat.ToString())
            {
                // no changes
                return;
            }

            Ralnevan.SimpleDB.Column.ColumnFormat cf = null;
            try
            {
                // If the constructor throws, cf stays null and the finally block shows the error.
                cf = new Ralnevan.SimpleDB.Column.ColumnFormat(this.txtCustomFormatString.Text);
            }
            catch(Exception)
            {
            }
            finally
            {
                if (cf != null)
                {
                    // everything ok
                    this.ParseColumnFormat(cf);
                }
                else
                {
                    // format invalid
                    MessageBox.Show(this, Localization.ColumnFormatProperties_InvalidColumnFormat, Localization.MsgBoxTitle_Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    // Restores the last valid format so the text box and _newColumnFormat agree
                    // again.
                    txtCustomFormatString.Text = this._newColumnFormat.ToString();
                }
            }
        }
        #endregion events

        private void cmbDataType_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.ParseInput();
        }

        private void numMaxLength_ValueChanged(object sender, EventArgs e)
        {
            this.ParseInput();
        }

        private void numDecimalPlaces_ValueChanged(object sender, EventArgs e)
        {
            this.ParseInput();        
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            if (!this.ValidateColumnName())
            {
                // error message is done by validate function
                return;
            }
            // The name is stored as typed; the trimming happened only during validation.
            this._newColumnName = txtColumnName.Text;

            // txtCustomFormatString may be responsible for editing both the checkboxes as well
            // as the column format text
            // so we call the txtCustomFormat_LostFocus event to make sure the user did not only edit the
            // textbox (without losing focus)
            this.txtCustomFormatString_LostFocus(this, EventArgs.Empty);

            // we may have a problem. Either of these two scenarios occured:
            //  a) the sort mode has been changed and the format has been changed --> exception
            //  b) this.columnFormat.ToString() != this.originalColumnForm.ToString() is true, because the
            //     format has been changed. Then we do not have a problem
            // Thus, we have to make sure the sort mode has not been changed together with the containing datas type.
            // if this check is ok, then either:
            //  a) both, the sort mode and the data type, has been changed --> change both
            //  b) only the sort mode has been changed. in this case we need to do nothing
            //  c) only the data type has been changed. You get it ;)

            try
            {
                // Starts from the original mode and flips only when the combo disagrees with
                // _columnSortNumeric. For example, a column stored as "numeric" and switched to
                // alphabetic gives false, which differs from the original and counts as a change.
                bool newSortNumeric = _originalSortNumeric;
                if (this._columnSortNumeric && cmbSortMode.Text == this._sortNumeric[false])
                {
                    newSortNumeric = false;
                }
                else if (!this._columnSortNumeric && cmbSortMode.Text == this._sortNumeric[true])
                {
                    newSortNumeric = true;
                }

                // The table is updated only if the format string, the name or the sort mode
                // differ; otherwise the dialog just closes with OK.
                if (this._newColumnFormat.ToString() != this._originalColumnFormat.ToString() || this._dataColumn.ColumnName != this._newColumnName || this._originalSortNumeric != newSortNumeric)
                {
                    // If the column's table is not an AEPDataTable, nothing is applied, but the
                    // dialog still returns OK.
                    AEPDataTable t = this._dataColumn.Table as AEPDataTable;
                    if (t != null)
                    {
                        t.ChangeColumnProperties(this._dataColumn, this._newColumnFormat, this._newColumnName, newSortNumeric);
                    }
                }
            }
            catch (AEPDataTableException)
            {
                // On a table error the dialog stays open, so the user can pick another data type.
                string message = Localization.ColumnFormatProperties_CouldNotSetTheColumnFormatPleaseMakeSureThatTheDataTypeIsCorrect;
                MessageBox.Show(this, message, Localization.MsgBoxTitle_Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            } 
            catch (Exception ex)
            {
                // some unknown exception...
                MessageBox.Show(this, ex.Message, Localization.MsgBoxTitle_Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // Reached only after a successful apply or when nothing changed.
            this.DialogResult = DialogResult.OK;
            this.Close();
		}

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // The designer also assigns this button as the CancelButton with DialogResult.Cancel,
            // so the form closes without applying anything.
            this.DialogResult = DialogResult.Cancel;
        }

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Designer components are released only on an explicit Dispose, not from the finalizer
			// path.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ColumnFormatProperties));
            this.panelMain = new System.Windows.Forms.Panel();
            this.grpSortMode = new System.Windows.Forms.GroupBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.cmbSortMode = new System.Windows.Forms.ComboBox();
            this.lblSort = new System.Windows.Forms.Label();
            this.lblColumnName = new System.Windows.Forms.Label();
            this.txtColumnName = new System.Windows.Forms.TextBox();
            this.grpColumnFormat = new System.Windows.Forms.GroupBox();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.lblMaxLength = new System.Windows.Forms.Label();
            this.lblDataType = new System.Windows.Forms.Label();
            this.cmbDataType = new System.Windows.Forms.ComboBox();
            this.numMaxLength = new System.Windows.Forms.NumericUpDown();
            this.lblDecimalPlaces = new System.Windows.Forms.Label();
            this.numDecimalPlaces = new System.Windows.Forms.NumericUpDown();
            this.lblCustomFormatString = new System.Windows.Forms.Label();
            this.txtCustomFormatString = new System.Windows.Forms.TextBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.panelMain.SuspendLayout();
            this.grpSortMode.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.grpColumnFormat.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numMaxLength)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numDecimalPlaces)).BeginInit();
            this.SuspendLayout();
            // 
            // panelMain
            // 
            resources.ApplyResources(this.panelMain, "panelMain");
            this.panelMain.BackColor = System.Drawing.SystemColors.Window;
            this.panelMain.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panelMain.Controls.Add(this.grpSortMode);
            this.panelMain.Controls.Add(this.lblColumnName);
            this.panelMain.Controls.Add(this.txtColumnName);
            this.panelMain.Controls.Add(this.grpColumnFormat);
            this.panelMain.Name = "panelMain";
            // 
            // grpSortMode
            // 
            this.grpSortMode.Controls.Add(this.tableLayoutPanel1);
            resources.ApplyResources(this.grpSortMode, "grpSortMode");
            this.grpSortMode.Name = "grpSortMode";
            this.grpSortMode.TabStop = false;
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.cmbSortMode, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.lblSort, 0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // cmbSortMode
            // 
            this.cmbSortMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbSortMode.FormattingEnabled = true;
            resources.ApplyResources(this.cmbSortMode, "cmbSortMode");
            this.cmbSortMode.Name = "cmbSortMode";
            // 
            // lblSort
            // 
            resources.ApplyResources(this.lblSort, "lblSort");
            this.lblSort.Name = "lblSort";
            // 
            // lblColumnName
            // 
            resources.ApplyResources(this.lblColumnName, "lblColumnName");
            this.lblColumnName.Name = "lblColumnName";
            // 
            // txtColumnName
            // 
            resources.ApplyResources(this.txtColumnName, "txtColumnName");
            this.txtColumnName.Name = "txtColumnName";
            // 
            // grpColumnFormat
            // 
            this.grpColumnFormat.Controls.Add(this.tableLayoutPanel2);
            resources.ApplyResources(this.grpColumnFormat, "grpColumnFormat");
            this.grpColumnFormat.Name = "grpColumnFormat";
            this.grpColumnFormat.TabStop = false;
            // 
            // tableLayoutPanel2
            // 
            resources.ApplyResources(this.tableLayoutPanel2, "tableLayoutPanel2");
            this.tableLayoutPanel2.Controls.Add(this.lblMaxLength, 0, 1);
            this.tableLayoutPanel2.Controls.Add(this.lblDataType, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.cmbDataType, 1, 0);
            this.tableLayoutPanel2.Controls.Add(this.numMaxLength, 1, 1);
            this.tableLayoutPanel2.Controls.Add(this.lblDecimalPlaces, 0, 2);
            this.tableLayoutPanel2.Controls.Add(this.numDecimalPlaces, 1, 2);
            this.tableLayoutPanel2.Controls.Add(this.lblCustomFormatString, 0, 3);
            this.tableLayoutPanel2.Controls.Add(this.txtCustomFormatString, 1, 3);
            this.tableLayoutPanel2.GrowStyle = System.Windows.Forms.TableLayoutPanelGrowStyle.FixedSize;
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            // 
            // lblMaxLength
            // 
            resources.ApplyResources(this.lblMaxLength, "lblMaxLength");
            this.lblMaxLength.Name = "lblMaxLength";
            // 
            // lblDataType
            // 
            resources.ApplyResources(this.lblDataType, "lblDataType");
            this.lblDataType.Name = "lblDataType";
            // 
            // cmbDataType
            // 
            resources.ApplyResources(this.cmbDataType, "cmbDataType");
            this.cmbDataType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbDataType.FormattingEnabled = true;
            this.cmbDataType.Name = "cmbDataType";
            this.cmbDataType.SelectedIndexChanged += new System.EventHandler(this.cmbDataType_SelectedIndexChanged);
            // 
            // numMaxLength
            // 
            resources.ApplyResources(this.numMaxLength, "numMaxLength");
            this.numMaxLength.Name = "numMaxLength";
            this.numMaxLength.ValueChanged += new System.EventHandler(this.numMaxLength_ValueChanged);
            // 
            // lblDecimalPlaces
            // 
            resources.ApplyResources(this.lblDecimalPlaces, "lblDecimalPlaces");
            this.lblDecimalPlaces.Name = "lblDecimalPlaces";
            // 
            // numDecimalPlaces
            // 
            resources.ApplyResources(this.numDecimalPlaces, "numDecimalPlaces");
            this.numDecimalPlaces.Name = "numDecimalPlaces";
            this.numDecimalPlaces.ValueChanged += new System.EventHandler(this.numDecimalPlaces_ValueChanged);
            // 
            // lblCustomFormatString
            // 
            resources.ApplyResources(this.lblCustomFormatString, "lblCustomFormatString");
            this.lblCustomFormatString.Name = "lblCustomFormatString";
            // 
            // txtCustomFormatString
            // 
            resources.ApplyResources(this.txtCustomFormatString, "txtCustomFormatString");
            this.txtCustomFormatString.Name = "txtCustomFormatString";
            // 
            // btnOK
            // 
            resources.ApplyResources(this.btnOK, "btnOK");
            this.btnOK.Name = "btnOK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // ColumnFormatProperties
            // 
            this.AcceptButton = this.btnOK;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.panelMain);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ColumnFormatProperties";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.panelMain.ResumeLayout(false);
            this.panelMain.PerformLayout();
            this.grpSortMode.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.grpColumnFormat.ResumeLayout(false);
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numMaxLength)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numDecimalPlaces)).EndInit();
            this.ResumeLayout(false);

		}
		#endregion
	}
}
