/*
 * Extends DataTable with an undo/redo transaction log, copying and pasting rows through the
 * clipboard, checking values against column formats and changing a column's type in place. Each
 * constructor creates an AEPTransactionLog on this table and routes its TransactionAdded event to
 * OnRedo. OnRedo, and OnUndo after an Undo, pass the log's CanUndo and CanRedo to the
 * UndoEnabledChanged and RedoEnabledChanged listeners. CreateFromTable, UpdateDataFromDataTable,
 * InsertRowsAt, RemoveRows, SetMultipleFields and ChangeColumnProperties suspend the log around
 * their direct table edits. The last four of these raise RowsAdding, RowsDeleting, FieldsChanged
 * or ColumnFormatChanged. Column formats are kept as strings in each column's "format" extended
 * property, written by CreateFromTable and ChangeColumnProperties and parsed again in
 * CheckIsValid.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Data;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Globalization;
using Ralnevan.SimpleDB;

namespace Ralnevan.Data {
    public class AEPDataTable : DataTable {
        /// <summary>
        /// Created in each constructor over this table; Undo, Redo, ClearLog and the WithSync
        /// methods delegate to it.
        /// </summary>
        AEPTransactionLog _TransactionLog;
        /// <summary>
        /// Mirrors only what the LoggingEnabled setter last set; methods that call SuspendLogging
        /// on the log directly leave it unchanged, and ChangeColumnProperties reads it to decide
        /// whether to switch logging back on.
        /// </summary>
        bool _LoggingEnabled = true;
        /// <summary>
        /// True while the log commits or rejects changes or UpdateDataFromDataTable imports rows;
        /// OnRowChanged then skips the base call, so RowChanged is not raised for those edits.
        /// </summary>
        bool _isUpdating = false;

        public event EventHandler RequestUpdateBinding;
        public void UpdateBinding() {
            if (RequestUpdateBinding != null) {
                RequestUpdateBinding(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Name stored in the table's "display" extended property, or null when that key is absent;
        /// SetColumnName updates it when that column is renamed.
        /// </summary>
        public string DisplayColumn {
            get {
                object displayColumn = ExtendedProperties["display"];
                if (displayColumn == null) {
                    return null;
                } else {
                    return (string)displayColumn;
                }
            }
        }

        /// <summary>
        /// The events from here on keep their handlers in private delegate fields that the class
        /// invokes directly after a null check; the bool given to UndoEnabledChanged and
        /// RedoEnabledChanged tells whether that action is now available.
        /// </summary>
        public delegate void UndoEnabledChangedDelegate(bool p);
        UndoEnabledChangedDelegate _UndoEnabledChanged = null;
        public event UndoEnabledChangedDelegate UndoEnabledChanged {
            add { _UndoEnabledChanged += value; }
            remove { _UndoEnabledChanged -= value; }
        }

        public delegate void RowsDeletingDelegate(object sender, AEPDataRowsEventArgs args);
        RowsDeletingDelegate _RowsDeleting = null;
        public event RowsDeletingDelegate RowsDeleting {
            add { _RowsDeleting += value; }
            remove { _RowsDeleting -= value; }
        }

        public delegate void RowsAddingDelegate(object sender, AEPDataRowsEventArgs args);
        RowsAddingDelegate _RowsAdding = null;
        public event RowsAddingDelegate RowsAdding {
            add { _RowsAdding += value; }
            remove { _RowsAdding -= value; }
        }

        public delegate void RedoEnabledChangedDelegate(bool p);
        RedoEnabledChangedDelegate _RedoEnabledChanged = null;
        public event RedoEnabledChangedDelegate RedoEnabledChanged {
            add { _RedoEnabledChanged += value; }
            remove { _RedoEnabledChanged -= value; }
        }

        public delegate void ColumnFormatChangingDelegate(object sender, AEPColumnInfoEventArgs args);
        ColumnFormatChangingDelegate _ColumnFormatChanging = null;
        public event ColumnFormatChangingDelegate ColumnFormatChanging {
            add { _ColumnFormatChanging += value; }
            remove { _ColumnFormatChanging -= value; }
        }

        public delegate void ColumnFormatChangedDelegate(object sender, AEPColumnInfoEventArgs args);
        ColumnFormatChangedDelegate _ColumnFormatChanged = null;
        public event ColumnFormatChangedDelegate ColumnFormatChanged {
            add { _ColumnFormatChanged += value; }
            remove { _ColumnFormatChanged -= value; }
        }

        public delegate void ColumnNameChangedDelegate(DataColumn col, string oldName, string newName);
        ColumnNameChangedDelegate _ColumnNameChanged = null;
        public event ColumnNameChangedDelegate ColumnNameChanged {
            add { _ColumnNameChanged += value; }
            remove { _ColumnNameChanged -= value; }
        }

        public delegate void ColumnExtendedPropertyChangedDelegate(DataColumn col, string propertyName, object oldValue, object newValue);
        ColumnExtendedPropertyChangedDelegate _columnExtendedPropertyChanged = null;
        public event ColumnExtendedPropertyChangedDelegate ColumnExtendedPropertyChanged {
            add { _columnExtendedPropertyChanged += value; }
            remove { _columnExtendedPropertyChanged -= value; }
        }

        public delegate void FieldsChangedDelegate(object sender, AEPFieldsChangedEventArgs args);
        FieldsChangedDelegate _FieldsChanged = null;
        public event FieldsChangedDelegate FieldsChanged {
            add { _FieldsChanged += value; }
            remove { _FieldsChanged -= value; }
        }

        public delegate void ColumnRemovingDelegate(DataColumn col, int columnIndex);
        ColumnRemovingDelegate _columnRemoving = null;
        public event ColumnRemovingDelegate ColumnRemoving {
            add { _columnRemoving += value; }
            remove { _columnRemoving -= value; }
        }

        public delegate void ColumnRemovedDelegate();
        ColumnRemovedDelegate _columnRemoved = null;
        public event ColumnRemovedDelegate ColumnRemoved {
            add { _columnRemoved += value; }
            remove { _columnRemoved -= value; }
        }

        /// <summary>
        /// Setting it also suspends or re-enables the log, so it can only be used once a
        /// constructor has created _TransactionLog.
        /// </summary>
        internal bool LoggingEnabled {
            get {
                return _LoggingEnabled;
            }
            set {
                _LoggingEnabled = value;
                if (!_LoggingEnabled) {
                    _TransactionLog.SuspendLogging();
                } else {
                    _TransactionLog.EnableLogging();
                }
            }
        }

        internal AEPTransactionLog TransactionLogger {
            get {
                return _TransactionLog;
            }
        }

        bool _UndoPossible = false;
        /// <summary>
        /// Set to true by OnRedo, which runs after Redo and each time the log raises
        /// TransactionAdded; OnUndo leaves it unchanged.
        /// </summary>
        internal bool UndoPossible {
            get {
                return _UndoPossible;
            }
            private set {
                _UndoPossible = value;
            }
        }

        bool _RedoPossible = false;
        /// <summary>
        /// Becomes true after an Undo and stays so until a Redo or a new logged transaction resets
        /// it through OnRedo.
        /// </summary>
        internal bool RedoPossible {
            get {
                return _RedoPossible;
            }
            private set {
                _RedoPossible = value;
            }
        }

        /// <summary>
        /// Builds a table from a SimpleDB table while logging is off. Table settings become
        /// extended properties, float and double columns become decimal, and each column keeps its
        /// length, format string, indexed flag and numeric sort mode as extended properties. The
        /// rows are then bulk-loaded in column order.
        /// </summary>
        public static AEPDataTable CreateFromTable(Ralnevan.SimpleDB.Table tbl) {
            AEPDataTable aept = new AEPDataTable(tbl.Name);
            aept.LoggingEnabled = false;

            aept.ExtendedProperties.Add("format", tbl.Format);
            aept.ExtendedProperties.Add("display", tbl.Display);
            aept.ExtendedProperties.Add("sort", tbl.Sort);
            aept.ExtendedProperties.Add("timestamp", tbl.Timestamp);
            aept.ExtendedProperties.Add("selectable", tbl.Selectable);
            aept.ExtendedProperties.Add("tag", tbl.Tag);
            aept.ExtendedProperties.Add("locked", tbl.Locked);


            List<DataColumn> cols = new List<DataColumn>();
            DataColumn dc;
            foreach (Column c in tbl.Columns) {
                // Both floating types are held as decimal here; the original type remains visible
                // only through the format string and, for double, the decimals entry.
                if (c.Format.DataType == typeof(float) || c.Format.DataType == typeof(double)) {
                    dc = new DataColumn(c.Name, typeof(decimal));
                } else {
                    dc = new DataColumn(c.Name, c.Format.DataType);
                }
                if (c.Format.DataType == typeof(string)) {
                    dc.ExtendedProperties.Add("length", c.Format.MaxLength.ToString());
                } else if (c.Format.DataType == typeof(double)) {
                    dc.ExtendedProperties.Add("length", c.Format.MaxLength.ToString());
                    dc.ExtendedProperties.Add("decimals", c.Format.MaxDigitsAfterDecimalSeparator.ToString());
                } else {
                    dc.ExtendedProperties.Add("length", c.Format.MaxLength.ToString());
                }
                // CheckIsValid parses this string back into a ColumnFormat to validate edits.
                dc.ExtendedProperties.Add("format", c.Format.ToString());
                dc.ExtendedProperties.Add("indexed", c.Indexed.ToString());

                dc.Unique = c.Unique;
                dc.AllowDBNull = c.AllowNull;
                if (c.SortNumeric) {
                    dc.ExtendedProperties.Add("sort", "numeric");
                }
                cols.Add(dc);
            }
            aept.Columns.AddRange(cols.ToArray());
            // BeginLoadData turns off notifications, index upkeep and constraint checks while the
            // rows go in; EndLoadData checks the constraints again and throws if a row breaks one.
            aept.BeginLoadData();
            foreach (Row r in tbl.Rows) {
                aept.Rows.Add(r.GetItemArray());
            }
            aept.EndLoadData();
            aept.LoggingEnabled = true;
            return aept;
        }

        public AEPDataTable()
            :this("") {
        }

        /// <summary>
        /// _LoggingEnabled is still true from its initializer at this point, so a new table starts
        /// with logging enabled.
        /// </summary>
        public AEPDataTable(string tableName):base(tableName) {
            _TransactionLog = new AEPTransactionLog(this);
            _TransactionLog.TransactionAdded += new AEPTransactionLog.TransactionAddedDelegate(_TransactionLog_TransactionAdded);
            if (_LoggingEnabled) {
                _TransactionLog.EnableLogging();
            } else {
                _TransactionLog.SuspendLogging();
            }
        }

        /// <summary>
        /// Copies the table's and each column's extended properties, column settings and rows from
        /// dt. Float columns become decimal, but double stays double, unlike in CreateFromTable.
        /// </summary>
        public AEPDataTable(DataTable dt)
            : base(dt.TableName) {
            _TransactionLog = new AEPTransactionLog(this);
            _TransactionLog.TransactionAdded += new AEPTransactionLog.TransactionAddedDelegate(_TransactionLog_TransactionAdded);
            if (_LoggingEnabled) {
                _TransactionLog.EnableLogging();
            } else {
                _TransactionLog.SuspendLogging();
            }
            if (dt.ExtendedProperties != null) {
                foreach (object o in dt.ExtendedProperties.Keys) {
                    ExtendedProperties.Add(o, dt.ExtendedProperties[o]);
                }
            }
            foreach (DataColumn col in dt.Columns) {
                DataColumn newCol;
                if (col.DataType== typeof(float)) {
                    newCol= new DataColumn(col.ColumnName, typeof(decimal));
                }else {
                    newCol = new DataColumn(col.ColumnName, col.DataType);
                }
                newCol.AllowDBNull = col.AllowDBNull;
                newCol.Caption = col.Caption;
                newCol.DefaultValue = col.DefaultValue;
                newCol.ReadOnly = col.ReadOnly;
                newCol.MaxLength = col.MaxLength;
                if (col.ExtendedProperties != null) {
                    foreach (object o in col.ExtendedProperties.Keys) {
                        newCol.ExtendedProperties.Add(o, col.ExtendedProperties[o]);
                    }
                }
                Columns.Add(newCol);
            }
            // ImportRow keeps each row's values and RowState. Logging is on during the import, so
            // ClearLog afterwards drops whatever the log recorded and the copy starts with nothing
            // to undo.
            foreach (DataRow row in dt.Rows) {
                ImportRow(row);
            }
            ClearLog();
        }

        /// <summary>
        /// Each new logged transaction goes through OnRedo, which updates both listeners from the
        /// log and marks undo possible and redo not.
        /// </summary>
        private void _TransactionLog_TransactionAdded() {
            OnRedo();
        }

        /// <summary>
        /// After an Undo, redo listeners always get true, while undo listeners get the log's
        /// CanUndo.
        /// </summary>
        private void OnUndo() {
            RedoPossible = true;
            if (_RedoEnabledChanged != null) {
                _RedoEnabledChanged(true);
            }
            if (_UndoEnabledChanged != null) {
                _UndoEnabledChanged(_TransactionLog.CanUndo);
            }
        }

        private void OnRedo() {
            RedoPossible = false;
            if (_RedoEnabledChanged != null) {
                _RedoEnabledChanged(_TransactionLog.CanRedo);
            }
            if (_UndoEnabledChanged != null) {
                _UndoEnabledChanged(_TransactionLog.CanUndo);
            }
            UndoPossible = true;
        }

        /// <summary>
        /// Commits through the log with logging suspended, so the commit itself is not logged, and
        /// with _isUpdating set, so no RowChanged events reach subscribers.
        /// </summary>
        public void AcceptChangesWithSync() {
            _TransactionLog.SuspendLogging();
            _isUpdating = true;
            _TransactionLog.AcceptChanges();
            _isUpdating = false;
            _TransactionLog.EnableLogging();
        }

        /// <summary>
        /// Runs the same guard steps as AcceptChangesWithSync around the log's RejectChanges.
        /// </summary>
        public void RejectChangesWithSync() {
            _TransactionLog.SuspendLogging();
            _isUpdating = true;
            _TransactionLog.RejectChanges();
            _isUpdating = false;
            _TransactionLog.EnableLogging();
        }

        public void ClearLog() {
            if (_TransactionLog != null) {
                _TransactionLog.ClearLog();
            }
        }

        /// <summary>
        /// Does nothing when the log has nothing to undo. Otherwise it undoes, commits the result
        /// through AcceptChangesWithSync and lets OnUndo notify the listeners.
        /// </summary>
        public void Undo() {
            if (_TransactionLog.CanUndo) {
                _TransactionLog.Undo();
                AcceptChangesWithSync();
                OnUndo();
            }
        }

        /// <summary>
        /// Works like Undo. OnRedo afterwards sets RedoPossible to false even if the log still has
        /// steps to redo, while RedoEnabledChanged gets the log's actual CanRedo.
        /// </summary>
        public void Redo() {
            if (_TransactionLog.CanRedo) {
                _TransactionLog.Redo();
                AcceptChangesWithSync();
                OnRedo();
            }
        }

        /// <summary>
        /// Checks a candidate value against the ColumnFormat stored as a string in the column's
        /// "format" extended property; a column without that property accepts any value.
        /// </summary>
        public bool CheckIsValid(object value, int rowIndex, int columnIndex) {
            string cf = (string)Columns[columnIndex].ExtendedProperties["format"];
            if (cf != null) {
                Ralnevan.SimpleDB.Column.ColumnFormat c = new Ralnevan.SimpleDB.Column.ColumnFormat(cf);
                return ValidateData(value, c);
            }
            return true;
        }

        /// <summary>
        /// Chooses the check by the format's DataType: string and decimal have their own checks,
        /// and every other type goes through the integer rules of ValidateNumber.
        /// </summary>
        private bool ValidateData(object value, Ralnevan.SimpleDB.Column.ColumnFormat cf) {
            bool ok = false;
            if (cf.DataType == typeof(string)) {
                ok = ValidateString(value, cf);
            } else if (cf.DataType == typeof(decimal)) {
                ok = ValidateDecimal(value, cf);
            } else {
                ok = ValidateNumber(value, cf);
            }
            return ok;
        }

        /// <summary>
        /// A MaxLength of zero or less means no limit. Otherwise the text length is compared, so
        /// with MaxLength 5, "abcde" passes and "abcdef" fails.
        /// </summary>
        private bool ValidateString(object value, Ralnevan.SimpleDB.Column.ColumnFormat cf) {
            if (cf.MaxLength > 0) {
                if (value.ToString().Length > cf.MaxLength) {
                    return false;
                }
            } else {
                return true;
            }
            return true;
        }

        /// <summary>
        /// Empty text passes. Otherwise the value must parse as a decimal in the current culture
        /// and, for unsigned formats, must not be negative. The regex then allows only digits with
        /// an optional leading minus, so "1.5", "+3" or " 7" fail even though TryParse accepts
        /// them. MaxLength counts the digits without the sign: with MaxLength 3, "-123" passes and
        /// "1234" fails.
        /// </summary>
        private bool ValidateNumber(object value, Ralnevan.SimpleDB.Column.ColumnFormat cf) {
            if (value.ToString().Length == 0) {
                return true;
            }
            decimal v;
            if (!Decimal.TryParse(value.ToString(), out v)) {
                return false;
            }
            if (cf.IsUnsigned && v < 0) {
                return false;
            }
            string regexString;
            if (cf.IsUnsigned) {
                regexString = @"(^(?<match>[0-9]{1,}))$";
            } else {
                regexString = @"^(-??)+(?<match>[0-9]{1,})?$";
            }
            Match m = Regex.Match(value.ToString(), regexString);
            if (m.Success) {
                if (cf.MaxLength > 0) {
                    if (m.Groups["match"].Value.Length > cf.MaxLength) {
                        return false;
                    }
                }
            } else {
                return false;
            }
            return true;
        }


        /// <summary>
        /// Null and empty text pass. After the culture-aware parse and the unsigned check, text
        /// that starts with the culture's decimal separator gets a "0" prefix, so ".5" becomes
        /// "0.5" and matches the regex, which needs integer digits and accepts "." or "," as
        /// separator. Group 2 holds the integer digits and group 5 the fraction digits, and each
        /// limit applies only when it is above zero. With a "." culture, MaxLength 4 and two
        /// decimals, "1234.56" passes while "12.345" and "12345" fail.
        /// </summary>
        private bool ValidateDecimal(object value, Ralnevan.SimpleDB.Column.ColumnFormat cf) {
            if (value == null) {
                return true;
            }
            string decString = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;

            string v = value.ToString();
            if (v.Length == 0) {
                return true;
            }
            decimal test;
            if (!Decimal.TryParse(v, out test)) {
                return false;
            }
            if (cf.IsUnsigned && test < 0) { 
                return false;
            }
            if (v.StartsWith(decString)) {
                v = "0" + v;
            }
            Regex rgx = new Regex(@"^(-??)([0-9]{1,})+((\.|\,)([0-9]{1,}))?$");
            Match m = rgx.Match(v);
            if (m.Success) {
                String beforeList = m.Groups[2].Value;
                String afterList = m.Groups[5].Value;
                if (cf.MaxDigitsAfterDecimalSeparator > 0) {
                    if (afterList.Length > cf.MaxDigitsAfterDecimalSeparator) {
                        return false;
                    }
                }
                if (cf.MaxLength > 0) {
                    if (beforeList.Length > cf.MaxLength) {
                        return false;
                    }
                }
            } else {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Replaces every row with the rows of dt. The log is suspended, load mode is on and
        /// RowChanged is hidden during the import, and afterwards the log is cleared, so neither
        /// the old rows nor the reload can be undone.
        /// </summary>
        public void UpdateDataFromDataTable(DataTable dt) {
            _TransactionLog.SuspendLogging();

            BeginLoadData();
            Clear();
            _isUpdating = true;

            try {
                foreach (DataRow row in dt.Rows) {
                    ImportRow(row);
                }
            } finally {
                _isUpdating = false;
                _TransactionLog.EnableLogging();
                _TransactionLog.ClearLog();
                EndLoadData(); // throws on rows breaking a constraint: the log is in use again before
            }
        }

        /// <summary>
        /// Writes the rows as tab-separated text, one line per row ending in CRLF and in the given
        /// order, which is the layout PasteAt reads back; DBNull fields become empty strings.
        /// Clipboard calls need an STA thread.
        /// </summary>
        public void CopyRowsToClipboard(List<DataRow> rowsToCopy) {
            StringBuilder sb = new StringBuilder();
            foreach (DataRow row in rowsToCopy) {
                int i = 0;
                foreach (Object o in row.ItemArray) {
                    sb.Append(o.ToString());
                    if (i < row.ItemArray.Length - 1) {
                        sb.Append('\t');
                    }
                    i++;
                }
                sb.Append("\r\n");

            }
            Clipboard.SetData(DataFormats.UnicodeText, sb.ToString());
        }

        /// <summary>
        /// Returns the number of lines pasted, or 0 when the clipboard holds no Unicode text or any
        /// step fails. Only the start index check throws to the caller; the catch below swallows
        /// every other exception, including the ones thrown inside the try.
        /// </summary>
        public int PasteAt(int startIndex) {
            if (startIndex < 0 || startIndex > this.Rows.Count) {
                throw new AEPDataTableException("Start index cannot be negative or larger than the row count.");
            }
            int currentRowNumber = 0;
            try {
                IDataObject iData = Clipboard.GetDataObject();
                if (iData != null && iData.GetDataPresent("UnicodeText")) {
                    string pastedText = (string)iData.GetData("UnicodeText");
                    // Empty entries are dropped, so the trailing CRLF written by
                    // CopyRowsToClipboard and any blank lines add no rows; the field split keeps
                    // empty entries so that positions line up with columns.
                    string[] rows = pastedText.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                    List<DataRow> rowsToInsert = new List<DataRow>();
                    _TransactionLog.SuspendLogging();
                    foreach (string row in rows) {
                        currentRowNumber++;
                        string[] data = row.Split(new string[] { "\t" }, StringSplitOptions.None);
                        if (data.Length != this.Columns.Count) {
                            throw new AEPDataTableException("Can't paste from the clipboard, column count does not match the table.");
                        }
                        for (int i = 0; i < data.Length; i++) {
                            // An empty field becomes null, which the ItemArray setter treats as no
                            // value, leaving that column at the new row's default (DBNull unless a
                            // DefaultValue is set).
                            if (data[i].Length == 0) {
                                data[i] = null;
                            }
                        }
                        try {
                            DataRow newRow = this.NewRow();
                            // The ItemArray setter converts each string to the column type; a
                            // failed conversion surfaces as ArgumentException and is rethrown with
                            // the 1-based line number.
                            newRow.ItemArray = data;
                            rowsToInsert.Add(newRow);
                        } catch (ArgumentException) {
                            throw new AEPDataTableException(string.Format("Could not paste values from row {0}. Make sure that the data type is correct.", currentRowNumber));
                        }
                    }
                    // Every line is built before anything is inserted, so a bad line leaves the
                    // table unchanged. Example: "1\tA\r\n2\tB\r\n" on a two-column table inserts
                    // two rows at startIndex, in clipboard order, and returns 2.
                    _TransactionLog.EnableLogging();
                    this.InsertRowsAt(rowsToInsert, startIndex);
                }
            } catch (Exception) {
                _TransactionLog.EnableLogging();
                currentRowNumber = 0;
            }

            return currentRowNumber;
        }

        /// <summary>
        /// RowsDeleting fires before any row is removed, while listeners can still find the rows in
        /// the table; the removal itself runs with the log suspended.
        /// </summary>
        public void RemoveRows(List<DataRow> rows) {
            AEPDataRowsEventArgs rowsargs = new AEPDataRowsEventArgs();
            foreach (DataRow row in rows) {
                rowsargs.Rows.Add(row);
            }
            if (_RowsDeleting != null) {
                _RowsDeleting(this, rowsargs);
            }
            this._TransactionLog.SuspendLogging();
            List<DataRow> problematicRows = new List<DataRow>();
            foreach (DataRow row in rows) {
                try {
                    this.Rows.Remove(row);
                } catch (IndexOutOfRangeException) {
                    problematicRows.Add(row);
                }
            }
            foreach (DataRow row in problematicRows) {
                this.Rows.Add(row);
                this.Rows.Remove(row);
            }
            this._TransactionLog.EnableLogging();

        }

        /// <summary>
        /// The rows must be new rows of this table that are not yet in its collection. RowsAdding
        /// fires with the start index before insertion, and each row then goes one slot after the
        /// previous one, so A, B and C inserted at 2 land at 2, 3 and 4.
        /// </summary>
        public void InsertRowsAt(List<DataRow> rows, int startIndex) {
            if (startIndex < 0 || startIndex > this.Rows.Count) {
                throw new AEPDataTableException("Start index cannot be negative or larger than the row count.");
            }
            AEPDataRowsEventArgs rowsargs = new AEPDataRowsEventArgs();
            rowsargs.StartIndex = startIndex;
            rowsargs.Rows.AddRange(rows);
            if (_RowsAdding != null) {
                _RowsAdding(this, rowsargs);
            }
            this._TransactionLog.SuspendLogging();
            foreach (DataRow row in rows) {
                this.Rows.InsertAt(row, startIndex++);
            }
            this._TransactionLog.EnableLogging();

        }

        /// <summary>
        /// Each pair is a row index (Key) and a column index (Value), and every cell named this way
        /// gets the same newValue. Each old value is recorded in the FieldsChanged args before its
        /// assignment, so a pair listed twice records newValue as its old value the second time.
        /// Example: [(0,2),(3,2)] sets column 2 of rows 0 and 3.
        /// </summary>
        public void SetMultipleFields(List<KeyValuePair<int, int>> fields,object newValue) {
            this._TransactionLog.SuspendLogging();
            AEPFieldsChangedEventArgs args = new AEPFieldsChangedEventArgs();
            try {
                this._TransactionLog.AcceptChanges();
                foreach (KeyValuePair<int, int> kvp in fields) {
                    args.Fields.Add(TransactionRecord.ChangedFieldData.Create(kvp.Value,this.Rows[kvp.Key],this.Rows[kvp.Key][kvp.Value],newValue));
                    this.Rows[kvp.Key][kvp.Value] = newValue;
                }
            } catch (Exception) {
                this._TransactionLog.RejectChanges();
                this._TransactionLog.EnableLogging();
                return;
            }
            this._TransactionLog.EnableLogging();
            if (_FieldsChanged != null) {
                _FieldsChanged(this, args);
            }
        }

        public void ChangeColumnProperties(DataColumn originalColumn, Ralnevan.SimpleDB.Column.ColumnFormat newColumnFormat, string newColumnName, bool sortNumeric) {
            // Logging is switched back on at the end only if the LoggingEnabled flag was on when
            // the method started.
            bool wasLogging = this.LoggingEnabled;
            this._TransactionLog.SuspendLogging();
            // These are for the logging events
            string oldColumnFormat = "";
            string oldColumnName = originalColumn.ColumnName;
            int oldColumnIndex = this.Columns.IndexOf(originalColumn);

            DataColumn newColumn = originalColumn;
            if (originalColumn.ExtendedProperties.Contains("format")) {
                oldColumnFormat = originalColumn.ExtendedProperties["format"].ToString();
            }

            // A DataColumn holding data can't change its type, so for a new format a replacement
            // column of the new type is built and swapped in; otherwise newColumn stays the
            // original.
            if (oldColumnFormat != newColumnFormat.ToString()) {
                this.BeginLoadData();
                // A GUID name cannot clash with the existing column names; SetOrdinal then puts
                // the replacement at the original's position and shifts the original one place to
                // the right.
                newColumn = this.Columns.Add(System.Guid.NewGuid().ToString(), newColumnFormat.DataType);
                newColumn.SetOrdinal(originalColumn.Ordinal);
                foreach (DictionaryEntry extendedProp in originalColumn.ExtendedProperties) {
                    newColumn.ExtendedProperties.Add(extendedProp.Key, extendedProp.Value);
                }
                if (newColumn.ExtendedProperties.ContainsKey("format")) {
                    newColumn.ExtendedProperties["format"] = newColumnFormat.ToString();
                } else {
                    newColumn.ExtendedProperties.Add("format", newColumnFormat.ToString());
                }
                try {
                    foreach (DataRow row in this.Rows) {
                        // DataRow converts each value to the new type. A value that can't be
                        // converted raises ArgumentException, after which the replacement is
                        // removed and the table keeps its original column.
                        row[newColumn] = row[originalColumn];
                    }
                } catch (ArgumentException exc) {
                    this.Columns.Remove(newColumn);
                    this.EndLoadData();
                    this._TransactionLog.EnableLogging();
                    string errMsg = "Failed to update column format";
                    throw new AEPDataTableException(errMsg, exc);
                }
                // The original must be removed before the replacement takes its name, because
                // column names must be unique within a table.
                this.Columns.Remove(originalColumn);
                newColumn.ColumnName = oldColumnName;
                this.EndLoadData();
            }

            bool oldIsSortNumeric;
            // The original column's properties can still be read after it has left the table, so
            // the old sort mode is taken from it.
            if (originalColumn.ExtendedProperties.Contains("sort")) {
                if (originalColumn.ExtendedProperties["sort"].ToString().ToLower() == "numeric") {
                    oldIsSortNumeric = true;
                } else {
                    oldIsSortNumeric = false;
                }
            } else {
                oldIsSortNumeric = false;
            }
            // Renaming and sort mode apply to the replacement, or to the original when the format
            // did not change.
            SetColumnName(newColumn, newColumnName);
            SetColumnSortMode(newColumn, sortNumeric);
            if (wasLogging) {
                this._TransactionLog.EnableLogging();
            }
            if (_ColumnFormatChanged != null) {
                AEPColumnInfoEventArgs args = new AEPColumnInfoEventArgs();
                args.ColumnIndex = oldColumnIndex;
                args.NewColumnFormat = newColumnFormat;
                // OldColumnFormat stays null when the original column had no format property.
                if (originalColumn.ExtendedProperties["format"] != null) {
                    args.OldColumnFormat = new Ralnevan.SimpleDB.Column.ColumnFormat(originalColumn.ExtendedProperties["format"].ToString());
                }
                args.OldColumnName = oldColumnName;
                args.NewColumnName = newColumnName;
                args.OldSortNumeric = oldIsSortNumeric;
                args.NewSortNumeric = sortNumeric;
                _ColumnFormatChanged(this, args);
            }
            return;
        }

        /// <summary>
        /// ColumnRemoving gets the column's index in its own table before the removal, and
        /// ColumnRemoved fires once the column is gone.
        /// </summary>
        public void RemoveColumn(DataColumn column) {
            if (_columnRemoving != null) {
                _columnRemoving(column, column.Table.Columns.IndexOf(column));
            }
            this.Columns.Remove(column);
            if (_columnRemoved != null) {
                _columnRemoved();
            }
        }

        /// <summary>
        /// Raises the same events in the same order as RemoveColumn, but finds the column by
        /// position.
        /// </summary>
        public void RemoveColumnAt(int id) {
            if (_columnRemoving != null) {
                _columnRemoving(Columns[id], id);
            }
            this.Columns.RemoveAt(id);
            if (_columnRemoved != null) {
                _columnRemoved();
            }
        }

        /// <summary>
        /// Leaves the name unchanged when it already equals newColumnName or when a column with
        /// that name exists. After a rename it also updates the table's "display" property if that
        /// property named this column, so DisplayColumn follows the change.
        /// </summary>
        private void SetColumnName(DataColumn col, string newColumnName) {
            string oldColumnName=col.ColumnName;
            if (newColumnName == oldColumnName) {
                return;
            }
            if (Columns.Contains(newColumnName)) {
                return;
            }
            col.ColumnName = newColumnName;
            if (ExtendedProperties.Contains("display") && oldColumnName == ExtendedProperties["display"].ToString()) {
                ExtendedProperties["display"] = newColumnName;
            }
        }

        /// <summary>
        /// True stores "numeric" under "sort", adding the key if it is missing; false removes the
        /// "sort" key whatever its value.
        /// </summary>
        private void SetColumnSortMode(DataColumn col, bool sortNumeric) {
            if (sortNumeric) {
                if (col.ExtendedProperties.ContainsKey("sort")) {
                    if (col.ExtendedProperties["sort"].ToString().ToLower() != "numeric") {
                        col.ExtendedProperties["sort"] = "numeric";
                    }
                }else {
                    col.ExtendedProperties.Add("sort", "numeric");
                }
                return;
            }else {
                if (col.ExtendedProperties.ContainsKey("sort")) {
                    col.ExtendedProperties.Remove("sort");
                }
            }
        }

        /// <summary>
        /// While _isUpdating is set the base handler is skipped, so RowChanged subscribers miss
        /// those changes.
        /// </summary>
        protected override void OnRowChanged(DataRowChangeEventArgs e) {
            if (_isUpdating) {
                return;
            }
            base.OnRowChanged(e);
        }
    }
}
