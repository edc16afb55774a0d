/*
 * Records edits to an AEPDataTable as TransactionRecord entries and replays them backwards for
 * undo or forwards for redo. The constructor subscribes handlers to the table's row, field and
 * column events. While logging is enabled, each handler pushes a record onto the undo stack, and
 * most also clear the redo stack and raise TransactionAdded. Undo pops a record, reverses it in
 * the table with logging suspended so the reversal is not logged too, and pushes it onto the redo
 * stack; Redo does the mirror image. Rows created by NewRow but not yet added are tracked by the
 * undo-stack positions of their provisional records, so those records can be completed on add or
 * dropped before an undo.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.CodeDom;

namespace Ralnevan.Data
{
    public class AEPTransactionLog
    {
        /// <summary>
        /// Raised after ClearLog, after RejectChanges and after most logged changes, so listeners
        /// can re-read CanUndo and CanRedo.
        /// </summary>
        public delegate void TransactionAddedDelegate();
        public event TransactionAddedDelegate TransactionAdded;

        /// <summary>
        /// Checked first by every logging handler; it starts false, so nothing is recorded until
        /// EnableLogging is called. Undo and Redo clear it while they replay.
        /// </summary>
        bool _doLog;
        /// <summary>
        /// Checked only by OnColumnPropertiesChanged; Undo and Redo set it just for the duration of
        /// their ChangeColumnProperties call.
        /// </summary>
        bool _disableLog;
        /// <summary>
        /// Stack depths saved by AcceptChanges; RejectChanges pops each stack back down to its
        /// saved depth.
        /// </summary>
        int _undoCountOnLastAcceptChanges = 0;
        int _redoCountOnLastAcceptChanges = 0;

        AEPDataTable _sourceTable;

        /// <summary>
        /// Maps a row seen by TableNewRow to the undo-stack positions of its provisional NewRow
        /// records. The entry is removed when the row is really added (OnRowChanged) or when
        /// CollectUncommitedRows discards those records.
        /// </summary>
        Dictionary<DataRow, List<int>> _uncommitedRows = new Dictionary<DataRow, List<int>>();

        /// <summary>
        /// StackList rather than a plain stack because OnRowChanged reads records by position and
        /// CollectUncommitedRows removes them from arbitrary positions.
        /// </summary>
        StackList<TransactionRecord> _undoStack = new StackList<TransactionRecord>();
        StackList<TransactionRecord> _redoStack = new StackList<TransactionRecord>();

        public bool CanUndo
        {
            get { return _undoStack.Count > 0; }
        }

        public bool CanRedo
        {
            get { return _redoStack.Count > 0; }
        }

        /// <summary>
        /// Handlers are kept in fields so UnHook can detach the same delegate instances that Hook
        /// attached.
        /// </summary>
        DataTableNewRowEventHandler _newRowEventHandler;
        AEPDataTable.RowsAddingDelegate _rowsAddingDelegate;
        AEPDataTable.RowsDeletingDelegate _rowsDeletingDelegate;

        DataRowChangeEventHandler _dataRowDeletingEventHandler;
        DataRowChangeEventHandler _dataRowChangeEventHandler;
        DataColumnChangeEventHandler _dataColumnChangeEventHandler;
        AEPDataTable.FieldsChangedDelegate _fieldsChangedDelegate;
        AEPDataTable.ColumnFormatChangedDelegate _columnFormatChangedDelegate;
        AEPDataTable.ColumnNameChangedDelegate _columnNameChangedDelegate;
        AEPDataTable.ColumnExtendedPropertyChangedDelegate _columnExtendedPropertyChangedDelegate;
        AEPDataTable.ColumnRemovingDelegate _columnRemovingDelegate;
        System.ComponentModel.CollectionChangeEventHandler _columnCollectionChanged;

        /// <summary>
        /// Subscribes immediately, but records nothing until EnableLogging sets _doLog.
        /// </summary>
        public AEPTransactionLog(AEPDataTable sourceTable)
        {
            _sourceTable = sourceTable;
            Hook();
        }

        void Hook()
        {
            _newRowEventHandler = new DataTableNewRowEventHandler(OnTableNewRow);
            _rowsAddingDelegate = new AEPDataTable.RowsAddingDelegate(OnRowsAdding);
            _rowsDeletingDelegate = new AEPDataTable.RowsDeletingDelegate(OnRowsDeleting);
            _dataRowChangeEventHandler = new System.Data.DataRowChangeEventHandler(OnRowChanged);
            _dataRowDeletingEventHandler = new System.Data.DataRowChangeEventHandler(OnRowDeleting);
            _dataColumnChangeEventHandler = new System.Data.DataColumnChangeEventHandler(OnColumnChanging);
            _fieldsChangedDelegate = new AEPDataTable.FieldsChangedDelegate(OnFieldsChanged);
            _columnFormatChangedDelegate = new AEPDataTable.ColumnFormatChangedDelegate(OnColumnPropertiesChanged);
            _columnNameChangedDelegate = new AEPDataTable.ColumnNameChangedDelegate(OnColumnNameChanged);
            _columnExtendedPropertyChangedDelegate = new AEPDataTable.ColumnExtendedPropertyChangedDelegate(OnColumnExtendedPropertyChanged);
            _columnRemovingDelegate = new AEPDataTable.ColumnRemovingDelegate(OnColumnRemoving);
            _columnCollectionChanged = new System.ComponentModel.CollectionChangeEventHandler(Columns_CollectionChanged);

            _sourceTable.TableNewRow += _newRowEventHandler;
            _sourceTable.RowsAdding += _rowsAddingDelegate;
            _sourceTable.RowChanged += _dataRowChangeEventHandler;
            _sourceTable.RowsDeleting += _rowsDeletingDelegate;
            _sourceTable.RowDeleting += _dataRowDeletingEventHandler;
            _sourceTable.ColumnChanging += _dataColumnChangeEventHandler;
            _sourceTable.FieldsChanged += _fieldsChangedDelegate;
            _sourceTable.ColumnFormatChanged += _columnFormatChangedDelegate;
            _sourceTable.ColumnNameChanged += _columnNameChangedDelegate;
            _sourceTable.ColumnExtendedPropertyChanged += _columnExtendedPropertyChangedDelegate;
            _sourceTable.ColumnRemoving += _columnRemovingDelegate;
            _sourceTable.Columns.CollectionChanged += _columnCollectionChanged;
        }

        /// <summary>
        /// Detaches each subscription made by Hook, one for one.
        /// </summary>
        void UnHook()
        {
            _sourceTable.TableNewRow -= _newRowEventHandler;
            _sourceTable.RowsAdding -= _rowsAddingDelegate;
            _sourceTable.RowChanged -= _dataRowChangeEventHandler;
            _sourceTable.RowsDeleting -= _rowsDeletingDelegate;
            _sourceTable.RowDeleting -= _dataRowDeletingEventHandler;
            _sourceTable.ColumnChanging -= _dataColumnChangeEventHandler;
            _sourceTable.FieldsChanged -= _fieldsChangedDelegate;
            _sourceTable.ColumnFormatChanged -= _columnFormatChangedDelegate;
            _sourceTable.ColumnNameChanged -= _columnNameChangedDelegate;
            _sourceTable.ColumnExtendedPropertyChanged -= _columnExtendedPropertyChangedDelegate;
            _sourceTable.ColumnRemoving -= _columnRemovingDelegate;
            _sourceTable.Columns.CollectionChanged -= _columnCollectionChanged;
        }

        /// <summary>
        /// Empties both stacks and notifies listeners; the table itself is left as it is.
        /// </summary>
        public void ClearLog()
        {
            _undoStack.Clear();
            _redoStack.Clear();
            if (TransactionAdded != null)
                TransactionAdded();
        }

        /// <summary>
        /// Discards the newest undo record without reverting it in the table, without touching the
        /// redo stack and without raising TransactionAdded. Throws if the undo stack is empty.
        /// </summary>
        public void Pop()
        {
            _undoStack.Pop();
        }

        public void EnableLogging()
        {
            _doLog = true;
        }

        public void SuspendLogging()
        {
            _doLog = false;
        }

        #region AcceptChanges and RejectChanges
        /// <summary>
        /// Saves both stack depths as the commit point before committing the table, so
        /// RejectChanges can tell how many records were logged since. Undo and Redo also call this
        /// after reinserting rows, which moves the commit point to the depths at that moment.
        /// </summary>
        public void AcceptChanges()
        {
            _undoCountOnLastAcceptChanges = _undoStack.Count;
            _redoCountOnLastAcceptChanges = _redoStack.Count;

            _sourceTable.AcceptChanges();
        }

        public void RejectChanges()
        {
            // Example: undo depth 3 at the last accept and 5 now gives 2 pops. If a stack has
            // shrunk below its saved depth, the difference is zero or negative and the loop does
            // not run.
            int undoStepsCount = _undoStack.Count - _undoCountOnLastAcceptChanges;
            int redoStepsCount = _redoStack.Count - _redoCountOnLastAcceptChanges;

            for (int i = 0; i < undoStepsCount; i++)
            {
                // Guard keeps Pop from throwing if the stack runs out before the count does.
                if (_undoStack.Count > 0)
                    _undoStack.Pop();
            }

            for (int i = 0; i < redoStepsCount; i++)
            {
                if (_redoStack.Count > 0)
                    _redoStack.Pop();
            }

            _sourceTable.RejectChanges();

            if (TransactionAdded != null)
                TransactionAdded();
        }

        #endregion AcceptChanges and RejectChanges

        #region Undo and Redo
        /// <summary>
        /// Drops every provisional NewRow record whose row was never added, and empties
        /// _uncommitedRows. Returns true when the newest undo record was among those dropped.
        /// Example: depth 5, pending positions {2, 4}; 4 is removed first, so position 2 still
        /// points at the same record, and because 4 was the top, the result is true.
        /// </summary>
        bool CollectUncommitedRows()
        {
            if (_uncommitedRows.Count == 0)
                return false;

            // Put all row indexes in a single list
            bool deleteUndoBlocked = false;
            List<int> allIndexes = new List<int>();
            foreach (KeyValuePair<DataRow, List<int>> keyPair in _uncommitedRows)
            {
                if (keyPair.Value != null)
                {
                    // Sorts each row's own list in descending order; the merged list is sorted
                    // again below, so only allIndexes decides the removal order.
                    keyPair.Value.Sort(delegate(int i1, int i2) { return i2.CompareTo(i1); });
                    foreach (int id in keyPair.Value)
                    {
                        // A position shared by several rows is removed once.
                        if (!allIndexes.Contains(id))
                            allIndexes.Add(id);
                    }
                }
            }

            // Descending order means each removal only shifts positions above the ones still
            // waiting, so those stay valid.
            allIndexes.Sort(delegate(int i1, int i2) { return i2.CompareTo(i1); });
            foreach (int id in allIndexes)
            {
                // Positions that no longer exist on the stack are skipped rather than passed to
                // RemoveAt, which would throw.
                if (id >= 0 && id < _undoStack.Count)
                {
                    if (id == _undoStack.Count - 1)
                        deleteUndoBlocked = true;
                    _undoStack.RemoveAt(id);
                }
            }

            _uncommitedRows.Clear();
            return deleteUndoBlocked;
        }

        /// <summary>
        /// Reverts the newest logged change and moves its record to the redo stack. Throws when
        /// there is nothing to undo.
        /// </summary>
        public void Undo()
        {
            if (_undoStack.Count == 0)
                throw new System.Exception("Nothing to undo.");

            // If the newest record was a provisional one, dropping it counts as the whole undo
            // step.
            if (CollectUncommitedRows())
            {
                return;
            }

            // Dropping provisional records may have emptied the stack.
            if (_undoStack.Count == 0)
                return;

            // Suspended so that the table edits made below raise events that the handlers ignore.
            SuspendLogging();
            TransactionRecord t = _undoStack.Pop();
            switch (t.Type)
            {
                // Descending order removes higher indexes first. Example: rows at 3 and 5 are
                // removed as 5 then 3, so 3 has not shifted.
                case TransactionRecord.TransactionType.NewRow:
                    // Remove newly added rows
                    t.Rows.Sort(delegate(TransactionRecord.RowData r1, TransactionRecord.RowData r2)
                                    {
                                        return r2.RowIndex.CompareTo(r1.RowIndex);
                                    });
                    foreach (TransactionRecord.RowData rec in t.Rows)
                    {
                        if (rec.RowIndex == -1 || rec.RowIndex >= _sourceTable.Rows.Count)
                        {
                            //ad-hoc fix for Transaction Logging -> RowsAdding
                            //  For some reason new rows are sometimes logged before actually being inserted to table
                            rec.DataRow.Delete();
                            continue;
                        }
                        _sourceTable.Rows.RemoveAt(rec.RowIndex);
                    }
                    break;
                // Ascending order puts each row back at its original index after the rows before
                // it. Example: rows deleted from 2 and 4 are inserted at 2 and then at 4.
                case TransactionRecord.TransactionType.DeletedRows:
                    // Insert back deleted rows
                    t.Rows.Sort(delegate(TransactionRecord.RowData r1, TransactionRecord.RowData r2)
                                    {
                                        return r1.RowIndex.CompareTo(r2.RowIndex);
                                    });
                    foreach (TransactionRecord.RowData rec in t.Rows)
                    {
                        // Rows whose index was unknown when logged are not restored.
                        if (rec.RowIndex == -1)
                            continue;
                        DataRow row = _sourceTable.NewRow();
                        row.ItemArray = rec.ColumnItems;
                        _sourceTable.Rows.InsertAt(row, rec.RowIndex);
                        // Commits each reinserted row and also moves the RejectChanges commit
                        // point to the current depths, with this record already popped.
                        AcceptChanges();
                    }
                    break;
                // Each cell is located by the row and column index stored when it was logged.
                case TransactionRecord.TransactionType.ChangeFields:
                    // Set changed fields to original values
                    foreach (TransactionRecord.ChangedFieldData rec in t.Fields)
                        _sourceTable.Rows[rec.RowIndex][rec.ColumnIndex] = rec.OldValue;
                    break;
                case TransactionRecord.TransactionType.ChangeColumnProperties:
                    // _doLog is already false here; _disableLog is the flag
                    // OnColumnPropertiesChanged also checks. The cast relies on the
                    // ChangeColumnProperties constructor storing the sort flag as a boolean.
                    _disableLog = true;
                    _sourceTable.ChangeColumnProperties(_sourceTable.Columns[t.Column.ColumnIndex], t.Column.OldColumnFormat, t.Column.OldColumnName, (bool)t.Column.OldPropertyValue);
                    _disableLog = false;
                    break;
                case TransactionRecord.TransactionType.ChangeColumnExtendedProperty:
                    DataColumn col = _sourceTable.Columns[t.Column.ColumnIndex];
                    if (col != null)
                    {
                        // A null old value means the property is removed; otherwise it is added
                        // when missing or overwritten when present.
                        if (t.Column.OldPropertyValue == null)
                            col.ExtendedProperties.Remove(t.Column.PropertyName);
                        else if (!col.ExtendedProperties.Contains(t.Column.PropertyName))
                            col.ExtendedProperties.Add(t.Column.PropertyName, t.Column.OldPropertyValue);
                        else
                            col.ExtendedProperties[t.Column.PropertyName] = t.Column.OldPropertyValue;
                    }
                    break;
                // Rebuilds the column from the stored column's name, type and extended properties
                // at its old ordinal, then refills one stored value per row. BeginLoadData and
                // EndLoadData bracket the bulk fill.
                case TransactionRecord.TransactionType.ColumnRemoved:
                    _sourceTable.BeginLoadData();

                    DataColumn column = t.Column.DataColumnObject;
                    // RowItems holds one value per row captured at removal time, so the row count
                    // must still match before values are copied by position.
                    if (t.Column.RowItems != null && t.Column.RowItems.Length != _sourceTable.Rows.Count)
                        throw new System.Exception("Row count does not match");

                    DataColumn newColumn = _sourceTable.Columns.Add(column.ColumnName, column.DataType);
                    newColumn.SetOrdinal(t.Column.ColumnIndex);
                    foreach (System.Collections.DictionaryEntry c in column.ExtendedProperties)
                    {
                        newColumn.ExtendedProperties.Add(c.Key, c.Value);
                    }

                    if (t.Column.RowItems != null)
                    {
                        int i = 0;
                        foreach (DataRow row in _sourceTable.Rows)
                        {
                            row[newColumn] = t.Column.RowItems[i++];
                        }
                    }
                    // Later Undo and Redo cycles of this record now refer to the live column
                    // instead of the removed one.
                    t.Column.DataColumnObject = newColumn;
                    _sourceTable.EndLoadData();
                    _sourceTable.UpdateBinding();
                    break;
                case TransactionRecord.TransactionType.ColumnAdded:
                    // Captures the live column before removal so Redo can rebuild it with the same
                    // name, type and extended properties.
                    t.Column.DataColumnObject = _sourceTable.Columns[t.Column.ColumnIndex];
                    _sourceTable.RemoveColumnAt(t.Column.ColumnIndex);
                    break;
            }
            // The record moves to the redo stack whatever its kind.
            _redoStack.Push(t);
            // Leaves logging enabled even if it was suspended before Undo was called.
            EnableLogging();
        }

        /// <summary>
        /// Reapplies the newest undone change and moves its record back to the undo stack. Throws
        /// when there is nothing to redo.
        /// </summary>
        public void Redo()
        {
            if (_redoStack.Count == 0)
                throw new System.Exception("Nothing to redo.");

            SuspendLogging();

            TransactionRecord t = _redoStack.Pop();
            switch (t.Type)
            {
                // Ascending order puts each row back at its logged index after the rows before it.
                case TransactionRecord.TransactionType.NewRow:
                    // Insert back the added rows
                    t.Rows.Sort(delegate(TransactionRecord.RowData r1, TransactionRecord.RowData r2)
                                    {
                                        return r1.RowIndex.CompareTo(r2.RowIndex);
                                    });
                    foreach (TransactionRecord.RowData rec in t.Rows)
                    {
                        DataRow row = _sourceTable.NewRow();
                        row.ItemArray = rec.ColumnItems;
                        // A row logged with index -1 is created but never inserted.
                        if (rec.RowIndex != -1)
                            _sourceTable.Rows.InsertAt(row, rec.RowIndex);
                    }
                    // Commits the reinserted rows and sets the commit point to the current depths,
                    // with this record already popped from the redo stack and not yet pushed back
                    // onto the undo stack.
                    AcceptChanges();
                    break;
                // Descending order keeps lower indexes valid while higher ones are removed.
                case TransactionRecord.TransactionType.DeletedRows:
                    // Remove the deleted rows again
                    t.Rows.Sort(delegate(TransactionRecord.RowData r1, TransactionRecord.RowData r2)
                                    {
                                        return r2.RowIndex.CompareTo(r1.RowIndex);
                                    });
                    foreach (TransactionRecord.RowData rec in t.Rows)
                    {
                        if (rec.RowIndex == -1)
                            continue;
                        _sourceTable.Rows.RemoveAt(rec.RowIndex);
                    }
                    break;
                case TransactionRecord.TransactionType.ChangeFields:
                    // Set changed fields to new values
                    foreach (TransactionRecord.ChangedFieldData rec in t.Fields)
                        _sourceTable.Rows[rec.RowIndex][rec.ColumnIndex] = rec.NewValue;
                    break;
                case TransactionRecord.TransactionType.ChangeColumnProperties:
                    _disableLog = true;
                    _sourceTable.ChangeColumnProperties(_sourceTable.Columns[t.Column.ColumnIndex], t.Column.NewColumnFormat, t.Column.NewColumnName, (bool)t.Column.NewPropertyValue);
                    _disableLog = false;
                    break;
                case TransactionRecord.TransactionType.ChangeColumnExtendedProperty:
                    DataColumn col = _sourceTable.Columns[t.Column.ColumnIndex];
                    if (col != null)
                    {
                        if (t.Column.NewPropertyValue == null)
                            col.ExtendedProperties.Remove(t.Column.PropertyName);
                        else if (!col.ExtendedProperties.Contains(t.Column.PropertyName))
                            col.ExtendedProperties.Add(t.Column.PropertyName, t.Column.NewPropertyValue);
                        else
                            col.ExtendedProperties[t.Column.PropertyName] = t.Column.NewPropertyValue;
                    }
                    break;
                // Removal by index; the ColumnRemoving handler ignores it because logging is
                // suspended.
                case TransactionRecord.TransactionType.ColumnRemoved:
                    _sourceTable.RemoveColumnAt(t.Column.ColumnIndex);
                    break;
                // Records created by Columns_CollectionChanged have null RowItems, so the
                // row-count check and the value copy are skipped and the column comes back without
                // restored values.
                case TransactionRecord.TransactionType.ColumnAdded:
                    _sourceTable.BeginLoadData();

                    DataColumn column = t.Column.DataColumnObject;
                    if (t.Column.RowItems != null && t.Column.RowItems.Length != _sourceTable.Rows.Count)
                        throw new System.Exception("Row count does not match");

                    DataColumn newColumn = _sourceTable.Columns.Add(column.ColumnName, column.DataType);
                    newColumn.SetOrdinal(t.Column.ColumnIndex);
                    foreach (System.Collections.DictionaryEntry c in column.ExtendedProperties)
                    {
                        newColumn.ExtendedProperties.Add(c.Key, c.Value);
                    }

                    if (t.Column.RowItems != null)
                    {
                        int i = 0;
                        foreach (DataRow row in _sourceTable.Rows)
                        {
                            row[newColumn] = t.Column.RowItems[i++];
                        }
                    }
                    t.Column.DataColumnObject = newColumn;
                    _sourceTable.EndLoadData();
                    _sourceTable.UpdateBinding();
                    break;

            }
            // Pushed back onto the undo stack, so the next Undo reverts the same change again.
            _undoStack.Push(t);
            EnableLogging();
        }

        #endregion Undo and Redo

        #region Logging event handlers
        /// <summary>
        /// Logs a row created by NewRow before it belongs to the table. The record is pushed at
        /// position stepIndex (the depth before the push), and that position is remembered against
        /// the row. Example: depth 3 means the record sits at position 3. This handler neither
        /// clears the redo stack nor raises TransactionAdded.
        /// </summary>
        void OnTableNewRow(object sender, DataTableNewRowEventArgs e)
        {
            if (!_doLog)
                return;

            List<DataRow> rows = new List<DataRow>();
            rows.Add(e.Row);

            int stepIndex = _undoStack.Count;
            TransactionRecord t = new TransactionRecord(rows, -1);

            if (!_uncommitedRows.ContainsKey(e.Row))
            {
                List<int> indexList = new List<int>();
                indexList.Add(stepIndex);
                _uncommitedRows.Add(e.Row, indexList);
            }
            else
            {
                // An existing entry may hold a null list, so one is created before appending.
                if (_uncommitedRows[e.Row] == null)
                    _uncommitedRows[e.Row] = new List<int>();
                _uncommitedRows[e.Row].Add(stepIndex);
            }
            _undoStack.Push(t);
        }

        /// <summary>
        /// Only Add actions matter. When a pending row is really added, its real index and values
        /// are written into each of its provisional records. The row is then forgotten, so
        /// CollectUncommitedRows no longer drops those records.
        /// </summary>
        void OnRowChanged(object sender, DataRowChangeEventArgs e)
        {
            if (!_doLog || e.Action != DataRowAction.Add)
                return;

            if (_uncommitedRows.ContainsKey(e.Row))
            {
                foreach (int index in _uncommitedRows[e.Row])
                {
                    // Stops if the stack was emptied in the meantime.
                    if (_undoStack.Count == 0)
                        break;
                    foreach (TransactionRecord.RowData rowdata in _undoStack.PeekAt(index).Rows)
                    {
                        if (e.Row == rowdata.DataRow)
                        {
                            rowdata.RowIndex = e.Row.Table.Rows.IndexOf(e.Row);
                            rowdata.ColumnItems = e.Row.ItemArray;
                            break;
                        }
                    }
                }

                _uncommitedRows.Remove(e.Row);
            }
        }

        /// <summary>
        /// One NewRow record covers the whole batch, with consecutive indexes from StartIndex; for
        /// example, StartIndex 7 with 3 rows gives 7, 8, 9.
        /// </summary>
        void OnRowsAdding(object sender, AEPDataRowsEventArgs args)
        {
            if (!_doLog)
                return;

            TransactionRecord t = new TransactionRecord(args.Rows, args.StartIndex);
            _undoStack.Push(t);
            _redoStack.Clear();

            if (TransactionAdded != null)
                TransactionAdded();
        }

        /// <summary>
        /// Routes a single-row delete through the bulk-delete path. The index is read while the row
        /// is still in the table.
        /// </summary>
        void OnRowDeleting(object sender, DataRowChangeEventArgs e)
        {
            if (!_doLog || e.Action != DataRowAction.Delete)
                return;

            AEPDataRowsEventArgs ea = new AEPDataRowsEventArgs();
            ea.Rows.Add(e.Row);
            ea.StartIndex = e.Row.Table.Rows.IndexOf(e.Row);
            OnRowsDeleting(sender, ea);
        }

        /// <summary>
        /// The DeletedRows constructor snapshots each row's current index and values, so one undo
        /// restores the whole batch.
        /// </summary>
        void OnRowsDeleting(object sender, AEPDataRowsEventArgs e)
        {
            if (!_doLog)
                return;

            TransactionRecord t = new TransactionRecord(e.Rows);
            _undoStack.Push(t);
            _redoStack.Clear();

            if (TransactionAdded != null)
                TransactionAdded();
        }

        /// <summary>
        /// Rows not yet in a table are skipped. The old value is read from the row before the
        /// change is applied, and the proposed value is logged as the new one.
        /// </summary>
        void OnColumnChanging(object sender, DataColumnChangeEventArgs e)
        {
            if (!_doLog || e.Row.RowState == DataRowState.Detached)
                return;

            int columnIndex = _sourceTable.Columns.IndexOf(e.Column);
            List<TransactionRecord.ChangedFieldData> fields = new List<TransactionRecord.ChangedFieldData>();
            fields.Add(TransactionRecord.ChangedFieldData.Create(e.Column.Table.Columns.IndexOf(e.Column), e.Row, e.Row[columnIndex], e.ProposedValue));

            TransactionRecord t = new TransactionRecord(fields);
            _undoStack.Push(t);
            _redoStack.Clear();
            if (TransactionAdded != null)
                TransactionAdded();
        }

        /// <summary>
        /// A multi-cell change arrives as one event, so it is logged as one record and one Undo
        /// reverts all of its cells.
        /// </summary>
        void OnFieldsChanged(object sender, AEPFieldsChangedEventArgs args)
        {
            if (!_doLog)
                return;

            TransactionRecord t = new TransactionRecord(args.Fields);
            _undoStack.Push(t);
            _redoStack.Clear();

            if (TransactionAdded != null)
                TransactionAdded();
        }

        /// <summary>
        /// Ignored during Undo and Redo through either flag.
        /// </summary>
        void OnColumnPropertiesChanged(object sender, AEPColumnInfoEventArgs args)
        {
            if (!_doLog || _disableLog)
                return;

            TransactionRecord t = new TransactionRecord(args.ColumnIndex, args.OldColumnFormat, args.NewColumnFormat, args.OldColumnName, args.NewColumnName, args.OldSortNumeric, args.NewSortNumeric);
            _undoStack.Push(t);
            _redoStack.Clear();

            if (TransactionAdded != null)
                TransactionAdded();
        }

        /// <summary>
        /// Logs a column rename by index and both names.
        /// </summary>
        void OnColumnNameChanged(DataColumn col, string oldName, string newName)
        {
            if (!_doLog)
                return;

            TransactionRecord t = new TransactionRecord(_sourceTable.Columns.IndexOf(col), oldName, newName);
            _undoStack.Push(t);
            _redoStack.Clear();

            if (TransactionAdded != null)
                TransactionAdded();
        }

        /// <summary>
        /// A null old or new value is later treated by Undo or Redo as the property being absent.
        /// </summary>
        void OnColumnExtendedPropertyChanged(DataColumn col, string propertyName, object oldValue, object newValue)
        {
            if (!_doLog)
                return;

            TransactionRecord t = new TransactionRecord(_sourceTable.Columns.IndexOf(col), propertyName, oldValue, newValue);
            _undoStack.Push(t);
            _redoStack.Clear();

            if (TransactionAdded != null)
                TransactionAdded();
        }

        /// <summary>
        /// Only additions are logged. The index is read after the column is in the collection, and
        /// RowItems is null because a new column has no values to keep.
        /// </summary>
        void Columns_CollectionChanged(object sender, System.ComponentModel.CollectionChangeEventArgs e)
        {
            if (!_doLog || e.Action != System.ComponentModel.CollectionChangeAction.Add)
                return;

            DataColumn newCol = e.Element as DataColumn;

            TransactionRecord t = new TransactionRecord(newCol, newCol.Table.Columns.IndexOf(newCol), null, TransactionRecord.TransactionType.ColumnAdded);
            _undoStack.Push(t);
            _redoStack.Clear();
        }

        /// <summary>
        /// Snapshots every row's value in this column, in row order, before removal, so Undo of
        /// ColumnRemoved can refill the values by position.
        /// </summary>
        void OnColumnRemoving(DataColumn col, int index)
        {
            if (!_doLog)
                return;

            List<object> items = new List<object>();
            foreach (DataRow row in _sourceTable.Rows)
            {
                items.Add(row[col]);
            }

            TransactionRecord t = new TransactionRecord(col, index, items.ToArray(), TransactionRecord.TransactionType.ColumnRemoved);
            _undoStack.Push(t);
            _redoStack.Clear();
        }
        #endregion Logging event handlers
    }
}
