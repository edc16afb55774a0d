/*
 * Holds one undoable change as a kind tag plus the payload that kind uses: row snapshots in Rows,
 * per-cell old and new values in Fields, or column details in Column. Each public constructor
 * fixes the kind from the shape of its arguments and chains to the private constructor, which
 * assigns a sequential ID from a static counter shared by all records. All three payload holders
 * exist on every record, so consumers read the one that matches Type and ignore the others.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Ralnevan.SimpleDB;

namespace Ralnevan.Data
{
    public class TransactionRecord
    {
        /// <summary>
        /// Shared by all instances; incremented before use, so the first record gets ID 1.
        /// </summary>
        static int _transactionID;
        int _id;

        static TransactionRecord()
        {
        }

        public int TransactionID
        {
            get { return _id; }
        }

        public enum TransactionType
        {
            NewRow,
            DeletedRows,
            ChangeFields,
            ChangeColumnProperties,
            ChangeColumnName,
            ChangeColumnExtendedProperty,
            ColumnAdded,
            ColumnRemoved,
        };

        TransactionType _transactionType;

        /// <summary>
        /// RowIndex is the row's position in its table, which is -1 when the row is not in the
        /// table's row collection.
        /// </summary>
        public class RowData
        {
            public int RowIndex { get; set; }
            public object[] ColumnItems { get; set; }
            public DataRow DataRow { get; set; }

            public static RowData CreateFromDataRow(DataRow row)
            {
                // ItemArray returns a new array, so later edits to the row do not alter this
                // snapshot.
                return new RowData()
                           {
                               RowIndex = row.Table.Rows.IndexOf(row),
                               ColumnItems = row.ItemArray,
                               DataRow = row
                           };
            }
        }

        // Complete list of rows affected by the transaction
        List<RowData> _rows = new List<RowData>();

        public List<RowData> Rows
        {
            get { return _rows; }
        }

        /// <summary>
        /// One cell change: the row and column positions with the values before and after it.
        /// </summary>
        public class ChangedFieldData
        {
            public int RowIndex { get; set; }
            public DataRow DataRow { get; set; }
            public int ColumnIndex { get; set; }
            public object OldValue { get; set; }
            public object NewValue { get; set; }

            public static ChangedFieldData Create(int columnID, DataRow row, object oldVal, object newVal)
            {
                ChangedFieldData data = new ChangedFieldData();
                data.ColumnIndex = columnID;

                // For a row without a table, RowIndex keeps its default of 0.
                if (row.Table != null)
                    data.RowIndex = row.Table.Rows.IndexOf(row);
                data.DataRow = row;
                data.OldValue = oldVal;
                data.NewValue = newVal;

                return data;
            }
        }

        List<ChangedFieldData> _fields = new List<ChangedFieldData>();
        public List<ChangedFieldData> Fields
        {
            get { return _fields; }
        }

        /// <summary>
        /// Column payload. The property pair, rename and add/remove constructors each fill only
        /// their own subset of these properties.
        /// </summary>
        public class ColumnInfo
        {
            public DataColumn DataColumnObject { get; set; }
            public int ColumnIndex { get; set; }
            public Ralnevan.SimpleDB.Column.ColumnFormat OldColumnFormat { get; set; }
            public Ralnevan.SimpleDB.Column.ColumnFormat NewColumnFormat { get; set; }
            public string OldColumnName { get; set; }
            public string NewColumnName { get; set; }
            public string PropertyName { get; set; }
            public object OldPropertyValue { get; set; }
            public object NewPropertyValue { get; set; }
            public object[] RowItems { get; set; }
        }

        ColumnInfo _columnInfo = new ColumnInfo();
        public ColumnInfo Column
        {
            get { return _columnInfo; }
        }


        private TransactionRecord()
        {
            _id = ++_transactionID;
        }

        /// <summary>
        /// Snapshots each row's current index and values as a DeletedRows record.
        /// </summary>
        public TransactionRecord(List<DataRow> affectedRows)
            : this()
        {
            _transactionType = TransactionType.DeletedRows;
            foreach (DataRow row in affectedRows)
                _rows.Add(RowData.CreateFromDataRow(row));
        }

        /// <summary>
        /// Overrides each row's own index with consecutive positions from startIndex; for example,
        /// startIndex 4 with two rows gives 4 and 5, and a single row with -1 stays -1.
        /// </summary>
        public TransactionRecord(List<DataRow> affectedRows, int startIndex)
            : this()
        {
            _transactionType = TransactionType.NewRow;
            foreach (DataRow row in affectedRows)
            {
                RowData rd = RowData.CreateFromDataRow(row);
                rd.RowIndex = startIndex;
                _rows.Add(rd);
                startIndex++;
            }
        }

        public TransactionRecord(List<ChangedFieldData> fields)
            : this()
        {
            _transactionType = TransactionType.ChangeFields;
            _fields.AddRange(fields);
        }

        /// <summary>
        /// The sort flags are stored boxed in Old/NewPropertyValue, which Undo and Redo cast back
        /// to bool.
        /// </summary>
        public TransactionRecord(int columnIndex, Ralnevan.SimpleDB.Column.ColumnFormat oldCF, Ralnevan.SimpleDB.Column.ColumnFormat newCF, string oldColumnName, string newColumnName, bool oldSortNumeric, bool newSortNumeric)
            : this()
        {
            _transactionType = TransactionType.ChangeColumnProperties;
            _columnInfo.ColumnIndex = columnIndex;
            _columnInfo.OldColumnFormat = oldCF;
            _columnInfo.NewColumnFormat = newCF;
            _columnInfo.OldColumnName = oldColumnName;
            _columnInfo.NewColumnName = newColumnName;
            _columnInfo.OldPropertyValue = oldSortNumeric;
            _columnInfo.NewPropertyValue = newSortNumeric;
        }

        public TransactionRecord(int columnIndex, string oldName, string newName)
            : this()
        {
            _transactionType = TransactionType.ChangeColumnName;
            _columnInfo.ColumnIndex = columnIndex;
            _columnInfo.OldColumnName = oldName;
            _columnInfo.NewColumnName = newName;
        }

        /// <summary>
        /// Accepts only ColumnAdded or ColumnRemoved and throws ArgumentException for any other
        /// kind. The column object itself is kept so that Undo or Redo can rebuild it.
        /// </summary>
        public TransactionRecord(DataColumn column, int colIndex, object[] rowItems, TransactionType type)
            : this()
        {
            if (type != TransactionType.ColumnAdded && type != TransactionType.ColumnRemoved)
                throw new ArgumentException("TransactionType argument must be either ColumnAdded or ColumnRemoved.");

            _transactionType = type;
            _columnInfo.ColumnIndex = colIndex;
            _columnInfo.RowItems = rowItems;
            _columnInfo.OldColumnName = column.ColumnName;
            _columnInfo.DataColumnObject = column;
        }

        /// <summary>
        /// The old and new values are stored as given, including null.
        /// </summary>
        public TransactionRecord(int columnIndex, string propertyName, object oldValue, object newValue)
            : this()
        {
            _transactionType = TransactionType.ChangeColumnExtendedProperty;
            _columnInfo.ColumnIndex = columnIndex;
            _columnInfo.PropertyName = propertyName;
            _columnInfo.OldPropertyValue = oldValue;
            _columnInfo.NewPropertyValue = newValue;
        }

        public TransactionType Type
        {
            get { return _transactionType; }
        }
    }
}
