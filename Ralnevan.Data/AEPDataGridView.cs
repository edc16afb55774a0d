/*
 * A DataGridView bound through its own BindingSource to an AEPDataTable, which users edit in
 * place, through context menus and through keyboard shortcuts. SetSourceTable points the binding
 * source at a new table and moves the subscriptions (column changes, format changes, removed
 * columns, deleted rows, rebind requests) from the old table to the new one. Those table events
 * and the column menu actions raise Changed, and moves of the binding source raise
 * PositionChanged. Deletes, pastes, row inserts, find, undo and import go through the table's own
 * methods, addressing rows by their index in the table's Rows rather than their grid position.
 * Several overrides change current-cell, new-row and focus handling when running outside Windows
 * NT, and custom painting draws a bold display-column header, red markers on cells whose text does
 * not fit, and row numbers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Runtime.Serialization;

using Ralnevan.Data.Editors;
using Ralnevan.Data;

namespace Ralnevan.Data {
    //===========================
    [Serializable]
    public class AEPDataGridView : DataGridView, ISerializable {
    //===========================

        public event EventHandler PositionChanged;
        public event EventHandler Changed;

        /// <summary>
        /// Cleared by SetSourceTable and set at the end of the first DataBindingComplete, so column
        /// widths are auto-fitted once per table and later rebindings keep the widths the user has
        /// set.
        /// </summary>
        private bool _columnWidthInitialized = false;
        /// <summary>
        /// Cap in pixels for auto-fitted column widths: DataBindingComplete clamps a measured width
        /// to it, and AutoSizeColumns clamps to one less than it.
        /// </summary>
        private const int MAX_COLUMN_AUTOWIDTH = 250;
        /// <summary>
        /// Row height saved when a cell edit begins and restored when it ends, because
        /// OnCellBeginEdit resizes the row to show the whole text while editing; -1 until the first
        /// edit starts.
        /// </summary>
        private int _oldRowHeight = -1;
        /// <summary>
        /// Read only by OnMouseDown: a locked grid shows no column-header menu, so its columns
        /// cannot be formatted, added or removed from there.
        /// </summary>
        private bool _locked = false;
        /// <summary>
        /// The handlers are kept in fields and created once in the constructor, so SetSourceTable
        /// can remove exactly the delegate instances it added to the previous table.
        /// </summary>
        private DataGridViewRowsAddedEventHandler _rowsAddedHandler = null;
        private AEPDataTable.ColumnFormatChangedDelegate _columnFormatChangedHandler = null;
        private DataColumnChangeEventHandler _sourceTableChangedHandler = null;
        private EventHandler _sourceTableRequestUpdateBinding = null;
        private AEPDataTable.ColumnRemovedDelegate _columnRemovedHandler = null;

        /// <summary>
        /// Neither the table nor the binding source is serialized; the deserializing constructor
        /// chains to the default one, which makes a new binding source, and a table must then be
        /// assigned through SourceTable.
        /// </summary>
        [NonSerialized]
        private AEPDataTable _SourceTable;
        [NonSerialized]
        private BindingSource _BindingSource = null;
        /// <summary>
        /// Menus built once in Initialize; OnMouseDown assigns one of them to ContextMenuStrip on
        /// each right-click according to what was hit, and OnKeyDown and other clicks clear it
        /// again.
        /// </summary>
        private ContextMenuStrip _mnuRowHeaderContextMenu = null;
        private ContextMenuStrip _mnuCellContextMenu = null;
        private ContextMenuStrip _mnuColumnHeaderContextMenu = null;

        private bool _autoValidateAll = true;
        /// <summary>
        /// When false, OnRowPostPaint neither draws row numbers nor widens the row headers.
        /// </summary>
        private bool _displayRowNumbers = true;

        /// <summary>
        /// Index into _fontSizeZoomList; the default 2 selects 8.25 points. ZoomIn and ZoomOut keep
        /// it within 0 to Count-1, and SetZoom accepts 0 to 6, the seven listed sizes.
        /// </summary>
        private int _zoomLevel = 2;
        private List<float> _fontSizeZoomList = new List<float>() { 6.0f, 7.0f, 8.25f, 10.0f, 12.0f, 14.0f, 16.0f };

        /// <summary>
        /// FindNext's cursor: _findRowOffset counts matched rows in the dictionary's enumeration
        /// order, _findColumnOffset counts matched columns within that row. Find and OnSorted reset
        /// both to 0.
        /// </summary>
        private int _findRowOffset = 0;
        private int _findColumnOffset = 0;
        /// <summary>
        /// Result of the last Find: each matching DataRow mapped to the columns in which it
        /// matched, in column order. Null before the first Find and after a sort, in which case
        /// FindNext does nothing.
        /// </summary>
        private Dictionary<DataRow, List<DataColumn>> _dictFoundObjects = null;

        /// <summary>
        /// Row height in pixels used for the row template, as the floor when AutoSizeRowHeight
        /// shrinks a row, and by ToggleAutoSizeRowsMode when it resets rows.
        /// </summary>
        private int DEFAULT_ROW_HEIGHT = 20;
        /// <summary>
        /// True after ToggleAutoSizeRowsMode has grown the rows, so its next call resets them to
        /// DEFAULT_ROW_HEIGHT.
        /// </summary>
        private bool _toggleExpand = false;
        /// <summary>
        /// Nesting depth of SetCurrentCellAddressCore: 1 during an outermost move of the current
        /// cell, 2 or more when a move starts while another is running, as from inside CancelEdit.
        /// OnUserAddedRow drops additions reported at depth 2 or more.
        /// </summary>
        private int _currentCellChanges = 0;
        /// <summary>
        /// True on every platform other than Windows NT, evaluated once per process.
        /// </summary>
        private static readonly bool _mono = Environment.OSVersion.Platform != PlatformID.Win32NT; // the grid work-arounds below are for Mono's

        public bool Locked {
            get {
                return _locked;
            }
            set {
                _locked = value;
            }
        }

        public bool AutoValidateAll {
            get {
                return _autoValidateAll;
            }
            set {
                _autoValidateAll = value;
            }
        }

        public bool DisplayRowNumbers {
            get {
                return _displayRowNumbers;
            }
            set {
                _displayRowNumbers = value;
            }
        }

        public int ZoomLevel {
            get {
                return _zoomLevel;
            }
        }

        public float CurrentFontSize {
            get {
                return _fontSizeZoomList[_zoomLevel];
            }
        }

        /// <summary>
        /// Reports the current row as an index into the table's Rows, not the grid: with the
        /// DefaultView sorted, grid row 0 may be table row 5. An empty grid, a binding position
        /// outside the grid's rows, or a row without a bound item all report 0. The setter writes
        /// the binding-source position directly, which is a position in the view.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int Position {
            get {
                if (Rows.Count == 0 || _BindingSource.Position >= Rows.Count || _BindingSource.Position < 0) {
                    return 0;
                }
                else {
                    DataRowView rv = ((DataRowView)(Rows[_BindingSource.Position].DataBoundItem));
                    if (rv == null) return 0;

                    DataRow drRow = rv.Row;
                    return (_SourceTable.Rows.IndexOf(drRow));
                }
            }
            set {
                _BindingSource.Position = value;
            }
        }

        /// <summary>
        /// Assigning null is ignored and keeps the current table; any other value goes through
        /// SetSourceTable, which rebinds the grid and moves the event subscriptions.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public AEPDataTable SourceTable {
            get {
                return _SourceTable;
            }
            set {
                if (value == null) {
                    return;
                }

                SetSourceTable (value);
            }
        }

        //===========================
        public AEPDataGridView() {
        //===========================
            Initialize();

            // Initialize has already built the context menus. The grid is bound to its private
            // BindingSource here, and that stays the DataSource, while SetSourceTable only changes
            // what the binding source points at.
            this.SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            _BindingSource = new BindingSource();
            _BindingSource.PositionChanged +=
                new EventHandler(BindingSource_PositionChanged);
            // When each binding completes, column widths are fitted and header tooltips set; see
            // AEPDataGridView_DataBindingComplete.
            DataBindingComplete += AEPDataGridView_DataBindingComplete;

            this.DataSource = _BindingSource;
            // The grid never deletes rows by itself; DeleteAction, from the Delete key or the
            // menus, removes them through the table.
            this.AllowUserToDeleteRows = false;
            // The placeholder row at the bottom stays; when an edit in it ends, OnCellEndEdit adds
            // its detached DataRow to the table.
            this.AllowUserToAddRows = true;
            this.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.None;
            this.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.None;

            // Wrapped, top-left text matches the custom cell painting, which draws each text from
            // the top-left of an inset rectangle.
            this.DefaultCellStyle.WrapMode = DataGridViewTriState.True;
            this.DefaultCellStyle.Alignment = DataGridViewContentAlignment.TopLeft;
            this.AlternatingRowsDefaultCellStyle.Alignment = DataGridViewContentAlignment.TopLeft;
            this.RowTemplate.Height = DEFAULT_ROW_HEIGHT;

            // Created once and kept, so that SetSourceTable can later remove these same instances
            // from a table it replaces.
            _sourceTableChangedHandler = new DataColumnChangeEventHandler(SourceTable_ColumnChanged);
            _rowsAddedHandler = new DataGridViewRowsAddedEventHandler(AEPDataGridView_RowsAdded);
            _columnFormatChangedHandler = new AEPDataTable.ColumnFormatChangedDelegate(SourceTable_ColumnFormatChanged);
            _sourceTableRequestUpdateBinding = new EventHandler(SourceTable_RequestUpdateBinding);
            _columnRemovedHandler = new AEPDataTable.ColumnRemovedDelegate(SourceTable_ColumnRemoved);
        }

        //===========================
        public AEPDataGridView(SerializationInfo info, StreamingContext context) : this() {
        //===========================
            int zoom = info.GetInt32("_zoomLevel");
            // Only the zoom level is read back from the stream. SetZoom ignores values outside 0
            // to 6, which leaves the default level 2.
            SetZoom(zoom);
        }
        //---------------------------

        private void Initialize() {
            // Menu icons come from this type's resources. The items get fixed names, so
            // OnMouseDown can find the edit and copy items by key.
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Ralnevan.Data.AEPDataGridView));

            // A ToolStripItem belongs to one strip at a time, so each menu gets its own separator.
            ToolStripSeparator menuItemSeparator1 = new ToolStripSeparator();
            ToolStripSeparator menuItemSeparator2 = new ToolStripSeparator();
            menuItemSeparator1.Name = "menuItemSeparator1";
            menuItemSeparator2.Name = "menuItemSeparator2";

            #region _mnuRowHeaderContextMenu
            _mnuRowHeaderContextMenu = new ContextMenuStrip();
            ToolStripMenuItem menuItemCopyRows = new ToolStripMenuItem();
            ToolStripMenuItem menuItemDeleteRows = new ToolStripMenuItem();
            ToolStripMenuItem menuItemInsertCopiedRows = new ToolStripMenuItem();
            ToolStripMenuItem menuItemInsertNewRow = new ToolStripMenuItem();

            this._mnuRowHeaderContextMenu.Items.AddRange(new ToolStripItem[] { menuItemCopyRows, menuItemInsertCopiedRows, menuItemSeparator1, menuItemInsertNewRow, menuItemDeleteRows });
            this._mnuRowHeaderContextMenu.Name = "mnuRowHeaderMenu";

            menuItemCopyRows.Image = ((Image)(resources.GetObject("CopyHS")));
            menuItemCopyRows.Name = "menuItemCopyRows";
            menuItemCopyRows.Text = Localization.ContextMenu_RowHeaderCopyRows;
            menuItemCopyRows.Click += menuItemCopyRows_Click;

            menuItemDeleteRows.Name = "menuItemDeleteRows";
            menuItemDeleteRows.Text = Localization.ContextMenu_RowHeaderDeleteRows;
            menuItemDeleteRows.Click += menuItemDeleteRows_Click;

            menuItemInsertCopiedRows.Name = "menuItemInsertCopiedRows";
            menuItemInsertCopiedRows.Text = Localization.ContextMenu_RowHeaderInsertCopiedRows;
            menuItemInsertCopiedRows.Click += menuItemInsertCopiedRows_Click;

            menuItemInsertNewRow.Name = "menuItemInsertNewRow";
            menuItemInsertNewRow.Text = Localization.ContextMenu_RowHeaderInsertNewRow;
            menuItemInsertNewRow.Click += menuItemInsertNewRow_Click;
            #endregion

            #region _mnuCellContextMenu
            _mnuCellContextMenu = new ContextMenuStrip();
            ToolStripMenuItem menuItemEditCellValue = new ToolStripMenuItem();
            ToolStripMenuItem menuItemCopyCellValue = new ToolStripMenuItem();
            ToolStripMenuItem menuItemInsertCopiedCellValue = new ToolStripMenuItem();
            ToolStripMenuItem menuItemDeleteCellValue = new ToolStripMenuItem();

            this._mnuCellContextMenu.Items.AddRange(new ToolStripItem[] { menuItemEditCellValue, menuItemCopyCellValue, menuItemInsertCopiedCellValue, menuItemSeparator2, menuItemDeleteCellValue });
            this._mnuCellContextMenu.Name = "mnuCellContextMenu";

            menuItemEditCellValue.Image = ((Image)(resources.GetObject("EditTableHS")));
            menuItemEditCellValue.Name = "menuItemEditCellValue";
            menuItemEditCellValue.Text = Localization.ContextMenu_CellEditCellValue;
            menuItemEditCellValue.Click += menuItemEditCellValue_Click;

            menuItemCopyCellValue.Image = ((Image)(resources.GetObject("CopyHS")));
            menuItemCopyCellValue.Name = "menuItemCopyCellValue";
            menuItemCopyCellValue.Text = Localization.ContextMenu_CellCopyCellValue;
            menuItemCopyCellValue.Click += menuItemCopyCellValue_Click;

            menuItemInsertCopiedCellValue.Image = ((Image)(resources.GetObject("PasteHS")));
            menuItemInsertCopiedCellValue.Name = "menuItemInsertCopiedCellValue";
            menuItemInsertCopiedCellValue.Text = Localization.ContextMenu_CellPaste;
            menuItemInsertCopiedCellValue.Click += menuItemInsertCopiedCellValue_Click;

            menuItemDeleteCellValue.Name = "menuItemDeleteCellValue";
            menuItemDeleteCellValue.Text = Localization.ContextMenu_CellDelete;
            menuItemDeleteCellValue.Click += menuItemDeleteCellValue_Click;
            #endregion

            #region _mnuColumnHeaderContextMenu
            _mnuColumnHeaderContextMenu = new ContextMenuStrip();
            ToolStripMenuItem menuItemColumnFormat = new ToolStripMenuItem();
            ToolStripMenuItem menuItemAddColumn = new ToolStripMenuItem();
            ToolStripMenuItem menuItemRemoveColumn = new ToolStripMenuItem();

            // OnMouseDown sets this menu's Tag to the clicked column before the menu opens; the
            // format, add and remove handlers read the column back from it.
            this._mnuColumnHeaderContextMenu.Items.AddRange(new ToolStripItem[] { menuItemColumnFormat, menuItemAddColumn, menuItemRemoveColumn });
            this._mnuColumnHeaderContextMenu.Name = "mnuColumnHeaderContextMenu";

            menuItemColumnFormat.Image = ((Image)(resources.GetObject("PropertiesHS")));
            menuItemColumnFormat.Name = "menuItemColumnFormat";
            menuItemColumnFormat.Text = Localization.ContextMenu_ColumnHeaderColumnProperties;
            menuItemColumnFormat.Click += menuItemColumnFormat_Click;

            menuItemAddColumn.Name = "menuItemAddColumn";
            menuItemAddColumn.Text = Localization.ContextMenu_ColumnHeaderAddColumn;
            menuItemAddColumn.Click += menuItemAddColumn_Click;

            menuItemRemoveColumn.Name = "menuItemRemoveColumn";
            menuItemRemoveColumn.Text = Localization.ContextMenu_ColumnHeaderRemoveColumn;
            menuItemRemoveColumn.Click += menuItemRemoveColumn_Click;
            #endregion
        }

        private void InitializeComponent() {
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            this.SuspendLayout();
            
            this.BackgroundColor = SystemColors.Window;

            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
            this.ResumeLayout(false);
        }

        //===========================
        private void BindingSource_PositionChanged(object sender, EventArgs e) {
        //===========================
            if (PositionChanged != null) {
                // Forwards the binding source's own sender, so subscribers receive the
                // BindingSource, not the grid, as sender here.
                PositionChanged(sender, e);
            }
        }
        //---------------------------

        private void AEPDataGridView_RowsAdded(object sender, DataGridViewRowsAddedEventArgs e) {
        }

        /// <summary>
        /// On the first binding after a table is set, each column is measured by switching it to
        /// AllCells auto-size for a moment, reading its width and then fixing it, capped at
        /// MAX_COLUMN_AUTOWIDTH: a 400-pixel column becomes 250 and a 90-pixel one stays 90. On
        /// every binding, a column whose table column has a "format" extended property shows that
        /// format as its header tooltip.
        /// </summary>
        private void AEPDataGridView_DataBindingComplete(object sender, DataGridViewBindingCompleteEventArgs e) {
            // fit columns widths
            int autoWidth;
            foreach (DataGridViewColumn col in this.Columns) {
                // Grid and table columns are matched by position; the loop ends at the first grid
                // column that has no table column at its index.
                if (col.Index >= _SourceTable.Columns.Count) break;

                if (_SourceTable.Columns[col.Index] == null) continue;
                if (!_columnWidthInitialized) {
                    col.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
                    autoWidth = col.Width;
                    col.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
                    col.Width = Math.Min (autoWidth, MAX_COLUMN_AUTOWIDTH);
                    // Runs inside the loop, so the last column is refitted after each column;
                    // UpdateLastColumnWidth does nothing until the grid has as many columns as the
                    // table.
                    UpdateLastColumnWidth();
                }

                if (_SourceTable.Columns[col.Index].ExtendedProperties["format"] != null) {
                    col.ToolTipText = _SourceTable.Columns[col.Index].ExtendedProperties["format"].ToString();
                }
            }
            _columnWidthInitialized = true;

            // Scroll bars are set again after every binding, including rebindings from
            // RequestUpdateBinding.
            this.ScrollBars = ScrollBars.Both;
        }

        private void SourceTable_ColumnFormatChanged(object sender, AEPColumnInfoEventArgs args) {
            // The table reports a column index, and the grid column is found by that table
            // column's name. Only a format change on the last grid column refits it, the only
            // column set to fill the remaining width.
            var column = Columns[_SourceTable.Columns[args.ColumnIndex].ColumnName];
            if (column != null && Columns.IndexOf(column) == (Columns.Count - 1)) {
                UpdateLastColumnWidth();
            }
        }

        /// <summary>
        /// Deleted rows and changed values both come out as Changed, with the table's sender and
        /// event args passed on.
        /// </summary>
        private void SourceTable_RowDeleted(object sender, DataRowChangeEventArgs e) {
            if (Changed != null) {
                Changed(sender, e);
            }
        }

        private void SourceTable_ColumnChanged(object sender, DataColumnChangeEventArgs e) {
            if (Changed != null) {
                Changed(sender, e);
            }
        }

        /// <summary>
        /// The grid is unbound, its columns cleared and the binding source attached again, so
        /// AutoGenerateColumns (set by SetSourceTable) builds the column set anew from the table's
        /// current columns; the last column is then refitted.
        /// </summary>
        private void SourceTable_RequestUpdateBinding(object sender, EventArgs e) {
            this.DataSource = null;
            this.Columns.Clear();
            this.DataSource = _BindingSource;
            UpdateLastColumnWidth();
        }

        /// <summary>
        /// Removing a table column changes which grid column is last, so the fill sizing is applied
        /// again.
        /// </summary>
        private void SourceTable_ColumnRemoved() {
            UpdateLastColumnWidth();
        }

        /// <summary>
        /// The row height is saved and the row resized to its texts before editing (GrowOnly false,
        /// so it may also shrink, but not below DEFAULT_ROW_HEIGHT); OnCellEndEdit puts the saved
        /// height back.
        /// </summary>
        protected override void OnCellBeginEdit(DataGridViewCellCancelEventArgs e) {
            _oldRowHeight = Rows[e.RowIndex].Height;

            AutoSizeRow(e.RowIndex, false);
            base.OnCellBeginEdit(e);
        }

        protected override void OnCellEndEdit(DataGridViewCellEventArgs e) {
            // Restored before the base call, so the row is back at its earlier height when the
            // base ends the edit.
            Rows[e.RowIndex].Height = _oldRowHeight;

            // add new row if not empty
            base.OnCellEndEdit(e);

            // While a row typed into the placeholder is new, its DataRow is detached; when an edit
            // on it ends, the row is added to the table here, so one committed value is enough to
            // make a table row. Only this Add runs with the changed RaiseListChangedEvents
            // setting.
            if (Rows[e.RowIndex] != null && Rows[e.RowIndex].DataBoundItem != null) {
                DataRowView drv = Rows[e.RowIndex].DataBoundItem as DataRowView;
                if (drv != null) {
                    DataRow dr = drv.Row;
                    if (dr != null && dr.RowState == DataRowState.Detached) {
                        _BindingSource.RaiseListChangedEvents = !_mono; // Mono's grid took the list's second ItemAdded for this row as one more row
                        _SourceTable.Rows.Add(dr);
                        _BindingSource.RaiseListChangedEvents = true;
                    }
                }
            }
        }

        /// <summary>
        /// Every move of the current cell passes through here. The depth counter goes up on entry
        /// and down in finally, so an exception from the base call or from CancelEdit leaves it
        /// balanced for the next move and for OnUserAddedRow.
        /// </summary>
        protected override bool SetCurrentCellAddressCore(int columnIndex, int rowIndex, bool setAnchorCellAddress, bool validateCurrentCellAddress, bool throughMouseClick) {
            _currentCellChanges++;
            try {
                // Mono adds the new row as soon as the current cell enters it and may keep it when the cell leaves it:
                // left with no value typed in, it is cancelled (also for another of its cells: Mono's own cancel then entered the removed row)
                DataRowView drv = CurrentRow == null ? null : CurrentRow.DataBoundItem as DataRowView;
                // The && binds tighter than ||. Example: the new row is current in column 0 with
                // no open editor, and the user clicks column 1 of the same row: rowIndex equals
                // NewRowIndex but the column differs, so the add is cancelled. Moving to any other
                // row always cancels it.
                if (_mono && _currentCellChanges == 1 && drv != null && CurrentRow.IsNewRow && drv.IsNew && drv.Row.RowState == DataRowState.Detached
                    && (rowIndex != NewRowIndex || columnIndex != CurrentCell.ColumnIndex && !IsCurrentCellInEditMode)) {
                    try {
                        CancelEdit();
                    }
                    catch (NullReferenceException) { // Mono's CancelEdit loses its current cell with the new row when that was the only row: it is cancelled all the same
                    }
                }
                return base.SetCurrentCellAddressCore(columnIndex, rowIndex, setAnchorCellAddress, validateCurrentCellAddress, throughMouseClick);
            }
            finally {
                _currentCellChanges--;
            }
        }

        /// <summary>
        /// The base is not called for additions reported during a nested move (depth 2 or more), so
        /// no UserAddedRow event is raised for them.
        /// </summary>
        protected override void OnUserAddedRow(DataGridViewRowEventArgs e) {
            // Mono's cancel of the new row enters it again while the current cell moves on: that entry adds no row
            if (_currentCellChanges < 2) {
                // Mono removes the * row to add the new row: a current cell still on it moved off it, cancelling the add
                if (_mono && CurrentCell != null && CurrentCell.OwningRow == e.Row && e.Row.Index > 0) {
                    // The base method is called directly, so this move bypasses the new-row cancel
                    // logic in the override above. validateCurrentCellAddress is false and the
                    // move is not a mouse click. Row 0 has no row above it, so the cell is left
                    // where it is.
                    base.SetCurrentCellAddressCore(CurrentCell.ColumnIndex, e.Row.Index - 1, true, false, false);
                }
                base.OnUserAddedRow(e);
            }
        }

        /// <summary>
        /// The base handler is not called, so the grid's own header-click sorting does not run; the
        /// sort is read from and written to the table's DefaultView.Sort instead.
        /// </summary>
        protected override void OnColumnHeaderMouseClick(DataGridViewCellMouseEventArgs e) {
            if (e.Button == MouseButtons.Left) {
                if (SelectionMode != DataGridViewSelectionMode.FullColumnSelect && SelectionMode != DataGridViewSelectionMode.ColumnHeaderSelect) {
                    DataGridViewColumn newColumn = this.Columns[e.ColumnIndex];

                    // If the automatic sort order is determined by the SortMode
                    // property, determine the sort order from the user's mouse clicks.
                    if (newColumn.SortMode == DataGridViewColumnSortMode.Automatic) {
                        // If the data source is not virtual, allow automatic sorting
                        if (!this.VirtualMode || newColumn.IsDataBound) {
                            // If automatic sorting is permitted, sort the selected column.
                            string strCurrentSort = _SourceTable.DefaultView.Sort;
                            string strCurrentSortCol = string.Empty;
                            string strCurrentSortDir = string.Empty;
                            SortOrder currentSortOrder = SortOrder.Ascending;
                            ListSortDirection newSortOrder = ListSortDirection.Ascending;

                            if (!strCurrentSort.Equals(string.Empty)) {
                                // The sort string is read as "[Column] DIR": the name lies between
                                // the first character and the last ']', and the direction, if
                                // present, starts two characters after that bracket. Example:
                                // "[Price] DESC" has ']' at 6, giving column "Price" and direction
                                // "DESC"; "[Price]" alone gives no direction, which counts as
                                // ascending.
                                int nIndexSpace = strCurrentSort.LastIndexOf("]");
                                strCurrentSortCol = strCurrentSort.Substring(1, nIndexSpace - 1);
                                if ((nIndexSpace + 2) < strCurrentSort.Length) {
                                    strCurrentSortDir = strCurrentSort.Substring(nIndexSpace + 2, (strCurrentSort.Length - nIndexSpace - 2));
                                }

                                if (strCurrentSortDir.Equals(string.Empty)) {
                                    currentSortOrder = SortOrder.Ascending;
                                }
                                else if (strCurrentSortDir.ToUpper().Equals("ASC")) {
                                    currentSortOrder = SortOrder.Ascending;
                                }
                                else if (strCurrentSortDir.ToUpper().Equals("DESC")) {
                                    currentSortOrder = SortOrder.Descending;
                                }
                            }

                            // if same column, toggle between ascending, descending & no sort mode
                            // else use default Ascending
                            if (strCurrentSortCol == newColumn.Name) {
                                if (currentSortOrder == SortOrder.Ascending) {
                                    currentSortOrder = SortOrder.Descending;
                                    newSortOrder = ListSortDirection.Descending;
                                }
                                else if (currentSortOrder == SortOrder.Descending) {
                                    currentSortOrder = SortOrder.None;
                                    // newSortOrder not set
                                }
                                else {
                                    currentSortOrder = SortOrder.Ascending;
                                    newSortOrder = ListSortDirection.Ascending;
                                }
                            }

                            // The grid's own Sort applies a direction. The unsorted state is made
                            // by emptying DefaultView.Sort and clearing the header's sort glyph.
                            if (_SourceTable != null && newColumn.IsDataBound) {
                                if (currentSortOrder != SortOrder.None)
                                    Sort(newColumn, newSortOrder);
                                else {
                                    newColumn.HeaderCell.SortGlyphDirection = SortOrder.None;
                                    _SourceTable.DefaultView.Sort = "";
                                }
                            }
                        }
                    }
                    // Raised after every left click on a column header outside the column
                    // selection modes, whether or not the order changed, since the table index of
                    // the current row depends on the order.
                    if (PositionChanged != null) {
                        PositionChanged(this, EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Every data error shows the same message and is cancelled. ThrowException false keeps the
        /// grid from rethrowing, and the base is not called, so DataError subscribers of this grid
        /// are not notified.
        /// </summary>
        protected override void OnDataError(Boolean displayErrorDialogIfNoHandler, DataGridViewDataErrorEventArgs e) {
            MessageBox.Show(Localization.Input_ErrorInvalidValue, Localization.MsgBoxTitle_Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
            e.ThrowException = false;
            e.Cancel = true;
        }

        /// <summary>
        /// Each validated cell is checked with the table's CheckIsValid for the grid's row index
        /// and column index. A failure sets the cell's ErrorText, and a pass clears it, removing
        /// the error icon.
        /// </summary>
        protected override void OnCellValidated(DataGridViewCellEventArgs e) {
            base.OnCellValidated(e);

            KeyValuePair<int, int> p = new KeyValuePair<int, int>(e.ColumnIndex, e.RowIndex);
            if (_SourceTable != null) {
                // Mono raises CellValidated before it stores the value being committed (a new row's cell has none yet)
                DataGridViewCell cell = this[e.ColumnIndex, e.RowIndex];
                // ParseFormattedValue turns the editor's text into the cell's value type with the
                // cell's inherited style, so the check sees the value that is about to be stored.
                object value = _mono && cell.IsInEditMode ? cell.ParseFormattedValue(cell.EditedFormattedValue, cell.InheritedStyle, null, null) : cell.Value;
                if (!_SourceTable.CheckIsValid(value, e.RowIndex, e.ColumnIndex)) {
                    string errMsg = "Invalid value";
                    this[e.ColumnIndex, e.RowIndex].ErrorText = errMsg;
                }
                else {
                    this[e.ColumnIndex, e.RowIndex].ErrorText = null;
                }
            }
        }

        /// <summary>
        /// After any font change, including zooming, rows size to their displayed cells without
        /// headers, so their heights follow the new font. ToggleAutoSizeRowsMode and
        /// AutoSizeColumns set the mode back to None.
        /// </summary>
        protected override void OnFontChanged(EventArgs e) {
            base.OnFontChanged(e);
            AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.DisplayedCellsExceptHeaders;
        }

        protected override void OnKeyDown(KeyEventArgs e) {
            base.OnKeyDown(e);
            this.ContextMenuStrip = null;

            if (e.KeyCode == Keys.Delete) { //delete key
                DeleteAction();
            }
            else if (e.KeyCode == Keys.C && e.Control) {//copy
                CopyCellAction();
            }
            else if (e.KeyCode == Keys.V && e.Control) {//paste
                PasteAction();
            }
            else if (e.KeyCode == Keys.F && e.Control) {//show find
                // The dialog's first-find callback rebuilds the match set and its find-next
                // callback steps through it. The dialog is disposed once it closes, while the
                // matches stay in place for F3.
                FindDialog fd = new FindDialog();
                fd.OnFirstFind += (string strSearch, bool matchCase) => {
                    Find(strSearch, matchCase);
                };
                fd.OnFindNext += (object sender, EventArgs ea) => {
                    FindNext();
                };

                fd.ShowDialog(this);
                fd.Dispose();
                fd = null;
            }
            else if (e.KeyCode == Keys.Z && e.Control) {    // undo
                Undo();
            }
            else if (e.KeyCode == Keys.Y && e.Control) {    // redo
                Redo();
            }
            else if (e.KeyCode == Keys.F3) {  // continue find
                FindNext();
            }
            else if (e.KeyCode == Keys.E && e.Control) { // export
                this.ShowExportDialog();
            }
            else if (e.KeyCode == Keys.I && e.Control) { // import
                this.ShowImportDialog();
            }
        }

        protected override bool ProcessDataGridViewKey(KeyEventArgs e) {
            // The base result is returned unchanged; the only change is giving focus back to the
            // grid after Escape.
            bool processed = base.ProcessDataGridViewKey(e);
            if (e.KeyCode == Keys.Escape && !Focused) {
                Focus(); // Mono's CancelEdit removes the focused edit box without giving the grid the focus back
            }
            return processed;
        }

        protected override void OnMouseDown(MouseEventArgs e) {
            // The hit test and the settings below come before the base handler, so SelectionMode
            // and ContextMenuStrip are already set when the grid processes the press and the
            // right-click menu opens.
            DataGridView.HitTestInfo hit = this.HitTest(e.X, e.Y);

            // display command menu
            if (e.Button == MouseButtons.Left) {
                switch (hit.Type) {
                    case DataGridViewHitTestType.RowHeader:
                        SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;
                        break;
                    case DataGridViewHitTestType.Cell:
                        // ModifierKeys must be exactly Control: Ctrl+left click on a cell switches
                        // back to cell selection, but Ctrl+Shift does not.
                        if (Control.ModifierKeys == Keys.Control) {
                            SelectionMode = DataGridViewSelectionMode.CellSelect;
                        }
                        break;
                    default:
                        break;
                }
            }
            else if (e.Button == MouseButtons.Right) {
                switch (hit.Type) {
                    case DataGridViewHitTestType.RowHeader:
                        // A right-click on a header outside the selection, or while the current
                        // row is not selected, makes that row current and selected. A right-click
                        // inside a selection that holds the current row keeps the selection for
                        // the row menu.
                        if (!SelectedRows.Contains(Rows[hit.RowIndex]) || !SelectedRows.Contains(CurrentRow)) { // Mono's left click selects a row without making it current
                            CurrentCell = Rows[hit.RowIndex].Cells[0];
                            Rows[hit.RowIndex].Selected = true;
                        }
                        this.ContextMenuStrip = _mnuRowHeaderContextMenu;
                        if (_mono) {
                            return; // Mono's grid would select the clicked row alone: the menu acts on the rows selected, as on Windows
                        }
                        break;
                    case DataGridViewHitTestType.ColumnHeader:
                        if (Locked) {
                            this.ContextMenuStrip = null;
                            break;
                        }

                        // The clicked column is stored in the menu's Tag for the format, add and
                        // remove handlers.
                        _mnuColumnHeaderContextMenu.Tag = Columns[hit.ColumnIndex];
                        this.ContextMenuStrip = _mnuColumnHeaderContextMenu;
                        break;
                    case DataGridViewHitTestType.Cell:
                        // The placeholder row gets no menu. Edit and copy are enabled only when at
                        // most one cell is selected, because both act on the current cell alone.
                        if (!Rows[hit.RowIndex].IsNewRow) {
                            // enable/disable cell edit for multiple cells
                            if (_mnuCellContextMenu.Items.ContainsKey("menuItemEditCellValue")) {
                                _mnuCellContextMenu.Items["menuItemEditCellValue"].Enabled = (SelectedCells.Count <= 1);
                            }
                            if (_mnuCellContextMenu.Items.ContainsKey("menuItemCopyCellValue")) {
                                _mnuCellContextMenu.Items["menuItemCopyCellValue"].Enabled = (SelectedCells.Count <= 1);
                            }

                            // The right-clicked cell becomes current, so the menu actions work on
                            // it.
                            CurrentCell = Rows[hit.RowIndex].Cells[hit.ColumnIndex];

                            this.ContextMenuStrip = _mnuCellContextMenu;
                        }
                        else {
                            this.ContextMenuStrip = null;
                        }
                        break;
                    default:
                        this.ContextMenuStrip = null;
                        break;
                }
            }
            else {
                this.ContextMenuStrip = null;
            }

            base.OnMouseDown(e);
        }

        /// <summary>
        /// Sorting reorders the rows, so the find state is dropped; F3 does nothing until Find runs
        /// again.
        /// </summary>
        protected override void OnSorted(EventArgs e) {
            base.OnSorted(e);

            //Reset find variables
            _findColumnOffset = 0;
            _findRowOffset = 0;
            _dictFoundObjects = null;
        }

        /// <summary>
        /// Two paint paths replace the grid's drawing by setting Handled: a header whose text
        /// equals the table's DisplayColumn is drawn in bold, and every data cell with a non-null
        /// value outside the placeholder row is drawn by hand. All other cells keep the default
        /// painting.
        /// </summary>
        protected override void OnCellPainting(DataGridViewCellPaintingEventArgs e) {
            base.OnCellPainting(e);

            if (_SourceTable == null) return;

            //paint the display column header in bold
            if (e.RowIndex == -1 && e.ColumnIndex != -1) {
                bool matchesDisplayColumn = false;

                string displayColumn = _SourceTable.DisplayColumn;
                if (displayColumn != null) {
                    matchesDisplayColumn = Columns[e.ColumnIndex].HeaderText == displayColumn;
                }

                if (matchesDisplayColumn) {
                    // Paints the background and borders without the text, then draws the header
                    // text in bold.
                    e.Paint(e.CellBounds, DataGridViewPaintParts.All & ~DataGridViewPaintParts.ContentForeground);

                    Font boldFont = new Font(this.Font, FontStyle.Bold);
                    SizeF textSize = e.Graphics.MeasureString(Columns[e.ColumnIndex].HeaderText, boldFont);
                    // Centres the text vertically: a 23-pixel header gives 11 from integer
                    // division, and 14.6-pixel text gives 7.3, so y = 3.7, drawn 2 pixels lower at
                    // 5.7.
                    float fYCoord = e.CellBounds.Height / 2 - textSize.Height / 2;
                    e.Graphics.DrawString(Columns[e.ColumnIndex].HeaderText, boldFont, new SolidBrush(Color.Black), e.CellBounds.X + 2, fYCoord + 2);

                    e.Handled = true;
                }
            }
                //paint cell text to not highlight when in edit mode and text is too big
            else if (e.Value != null && !Rows[e.RowIndex].IsNewRow) {
                if (e.ColumnIndex >= 0 && e.RowIndex >= 0) {
                    Color cellBackgroundColor, cellTextColor;
                    // Even grid rows use the style's back colour and odd rows a fixed light grey
                    // (0xE0 per channel); a selected cell uses the selection colour in both.
                    if (e.RowIndex % 2 == 0) {
                        cellBackgroundColor = ((e.State & DataGridViewElementStates.Selected)
                            == DataGridViewElementStates.Selected) ?
                            e.CellStyle.SelectionBackColor :
                            e.CellStyle.BackColor;
                    }
                    else {
                        cellBackgroundColor = ((e.State & DataGridViewElementStates.Selected)
                            == DataGridViewElementStates.Selected) ?
                            e.CellStyle.SelectionBackColor :
                            Color.FromArgb(0xe0, 0xe0, 0xe0);
                    }
                    cellTextColor = ((e.State & DataGridViewElementStates.Selected)
                        == DataGridViewElementStates.Selected) ?
                        e.CellStyle.SelectionForeColor :
                        e.CellStyle.ForeColor;

                    Brush cellBackgroundBrush = new SolidBrush(cellBackgroundColor);
                    Brush cellTextBrush = new SolidBrush(cellTextColor);
                    Brush cellGridBrush = new SolidBrush(this.GridColor);
                    Pen cellGridPen = new Pen(cellGridBrush);

                    try {
                        // The text rectangle is inset from the cell: 1 pixel in from the left, 4
                        // down from the top, 5 narrower and 1 shorter, so a 100x20 cell at (x, y)
                        // gives 95x19 at (x+1, y+4).
                        Rectangle r = e.CellBounds;
                        r.X += 1;
                        r.Y += 4;
                        r.Width -= 5;
                        r.Height -= 1;

                        string strValue = e.Value.ToString();

                        DataGridViewCell cell = this[e.ColumnIndex, e.RowIndex];
                        // Each painted cell's tooltip holds its full text, so text that is cut off
                        // can be read by hovering.
                        cell.ToolTipText = strValue;

                        e.Graphics.FillRectangle(cellBackgroundBrush, e.CellBounds);

                        // The text is measured wrapped to the inset width; if it is at least as
                        // wide or as tall as the rectangle, a filled red triangle in the top-right
                        // corner marks that it does not fit.
                        SizeF szText = e.Graphics.MeasureString(strValue, this.DefaultCellStyle.Font, r.Width, new StringFormat(StringFormatFlags.NoClip));
                        if (szText.Width >= r.Width || szText.Height >= r.Height) {
                            //draw triangle for cell that's too small
                            Point[] pTriSide = new Point[]{new Point(e.CellBounds.Right - 9, e.CellBounds.Y),
                                    new Point(e.CellBounds.Right - 2, e.CellBounds.Y),
                                    new Point(e.CellBounds.Right - 2, e.CellBounds.Y + 7)};
                            e.Graphics.DrawPolygon(new Pen(Color.Red), pTriSide);
                            e.Graphics.FillPolygon(new SolidBrush(Color.Red), pTriSide);
                        }

                        // Drawn with DefaultCellStyle.Font, not the cell's own style, so a zoom
                        // reaches every custom-painted cell.
                        e.Graphics.DrawString(strValue, this.DefaultCellStyle.Font, cellTextBrush, r, new StringFormat(StringFormatFlags.NoClip));

                        //paint cell grid
                        e.Graphics.DrawLine(cellGridPen, e.CellBounds.Right - 1, e.CellBounds.Top, e.CellBounds.Right - 1, e.CellBounds.Bottom - 1); //right side line
                        // Bottom grid line; together with the right-side line above it, it stands
                        // in for the cell border that the bypassed default painting would draw.
                        e.Graphics.DrawLine(cellGridPen, e.CellBounds.Left, e.CellBounds.Bottom - 1, e.CellBounds.Right - 1, e.CellBounds.Bottom - 1);

                        // Validity is checked here with the row's index in the table, found
                        // through its DataRowView. This path only sets ErrorText on failure and
                        // leaves clearing to OnCellValidated. The error icon is then painted over
                        // the custom drawing.
                        DataRow row = ((DataRowView)(Rows[e.RowIndex].DataBoundItem)).Row;
                        bool valid = _SourceTable.CheckIsValid(e.Value, _SourceTable.Rows.IndexOf(row), e.ColumnIndex);
                        if (!valid) {
                            string errMsg = "Invalid";
                            this[e.ColumnIndex, e.RowIndex].ErrorText = errMsg;
                        }

                        e.Paint(e.ClipBounds, DataGridViewPaintParts.ErrorIcon);
                        e.Handled = true;
                    }
                    catch (Exception ex) {
                        throw ex;
                    }
                    finally {
                        // The brushes and the pen are disposed in finally, so they are released
                        // even when painting throws.
                        cellBackgroundBrush.Dispose();
                        cellTextBrush.Dispose();
                        cellGridBrush.Dispose();
                        cellGridPen.Dispose();

                        cellBackgroundBrush =
                            cellTextBrush =
                            cellGridBrush = null;
                        cellGridPen = null;
                    }
                }
            }
        }

        /// <summary>
        /// Numbers are grid row indexes from 0, centred in the row header. The header widens when a
        /// number needs text width plus 10 pixels, and this method never narrows it: a 2-digit
        /// number 18 pixels wide makes the header at least 28.
        /// </summary>
        protected override void OnRowPostPaint(DataGridViewRowPostPaintEventArgs e) {
            base.OnRowPostPaint(e);

            if (!this._displayRowNumbers) return;

            string strRowIndex = e.RowIndex.ToString();
            SizeF stringMeasurements = e.Graphics.MeasureString(strRowIndex, this.Font);

            if (RowHeadersWidth < (int)(stringMeasurements.Width + 10)) {
                RowHeadersWidth = (int)(stringMeasurements.Width + 10);
            }
            Brush bRowText = SystemBrushes.ControlText;

            e.Graphics.DrawString(strRowIndex, this.Font, bRowText, e.RowBounds.Location.X + ((RowHeadersWidth / 2) - (stringMeasurements.Width / 2)) + 5, e.RowBounds.Location.Y + ((e.RowBounds.Height - stringMeasurements.Height) / 2));
        }

        //-----------------------
        // context menu handlers
        //-----------------------
        private void menuItemCopyRows_Click(object sender, EventArgs e) {
            CopyRowAction();
        }

        private void menuItemInsertNewRow_Click(object sender, EventArgs e) {
            // Inserts one blank table row in place of the current row's table row, which moves
            // down. When the current row is the placeholder, its pending add is cancelled and the
            // blank row goes at the end. A row still new is committed first, so that it has a
            // table index.
            List<DataRow> newRows = new List<DataRow>();
            DataRow newRow = _SourceTable.NewRow();
            newRows.Add(newRow);

            int indexToInsert;

            // empty set handling
            if (this.CurrentRow.IsNewRow) {
                CancelEdit();
                indexToInsert = _SourceTable.Rows.Count;
            }
            else {
                indexToInsert = _SourceTable.Rows.Count;
                DataRowView rowView = this.CurrentRow.DataBoundItem as DataRowView;
                if (rowView != null) {
                    if (rowView.IsNew) {
                        EndEdit();
                    }
                    indexToInsert = _SourceTable.Rows.IndexOf(rowView.Row);
                }
            }

            // Adding rows is switched off while the row is inserted and made current, so there is
            // no placeholder row during those steps; the earlier setting is then restored. The new
            // row becomes current in column 0 at that index.
            bool oldAllowUserToAddRows = AllowUserToAddRows;
            AllowUserToAddRows = false;
            _SourceTable.InsertRowsAt(newRows, indexToInsert);
            this.CurrentCell = this[0, indexToInsert];
            AllowUserToAddRows = oldAllowUserToAddRows;
        }

        private void menuItemInsertCopiedRows_Click(object sender, EventArgs e) {
            // The table pastes its clipboard rows in place of the current row's table row, or at
            // the end when there is no current row or it has no bound item.
            int indexToInsert = _SourceTable.Rows.Count;

            if (this.CurrentRow != null && this.CurrentRow.DataBoundItem != null) {
                indexToInsert = _SourceTable.Rows.IndexOf(((DataRowView)CurrentRow.DataBoundItem).Row);
            }

            _SourceTable.PasteAt(indexToInsert);
        }

        private void menuItemDeleteRows_Click(object sender, EventArgs e) {
            DeleteAction();
        }

        private void menuItemEditCellValue_Click(object sender, EventArgs e) {
            EditCellAction();
        }

        private void menuItemCopyCellValue_Click(object sender, EventArgs e) {
            CopyCellAction();
        }

        private void menuItemInsertCopiedCellValue_Click(object sender, EventArgs e) {
            PasteAction();
        }

        private void menuItemDeleteCellValue_Click(object sender, EventArgs e) {
            DeleteAction();
        }

        private void menuItemColumnFormat_Click(object sender, EventArgs e) {
            // Opens the format dialog for the table column at the clicked grid column's position.
            // EndEdit on the binding source afterwards commits any pending row edit.
            DataGridViewColumn headerCell = _mnuColumnHeaderContextMenu.Tag as DataGridViewColumn;
            if (headerCell != null) {
                DataColumn selectedColumn = _SourceTable.Columns[headerCell.Index];
                ColumnFormatProperties cfp = new ColumnFormatProperties(selectedColumn);
                cfp.ShowDialog();
                _BindingSource.EndEdit();
            }
        }

        private void menuItemAddColumn_Click(object sender, EventArgs e) {
            // Adds a string column with format "%s", named with the localized prefix and the first
            // unused number: if prefix1 exists the name is prefix2. Then it opens the format
            // dialog with logging switched off. On Cancel the column is removed and the
            // transaction log's last entry popped; the column was added while logging was still
            // on.
            DataGridViewColumn headerCell = _mnuColumnHeaderContextMenu.Tag as DataGridViewColumn;
            if (headerCell != null) {
                string newColumnName;
                int nColCount = 1;
                newColumnName = Localization.NewColumnNameString + nColCount.ToString();
                while (_SourceTable.Columns.Contains(newColumnName)) {
                    newColumnName = Localization.NewColumnNameString + (++nColCount).ToString();
                }
                DataColumn newColumn = new DataColumn(newColumnName, typeof(string));
                newColumn.ExtendedProperties.Add("format", "%s");
                _SourceTable.Columns.Add(newColumn);

                _SourceTable.LoggingEnabled = false;
                ColumnFormatProperties columnFormatProp = new ColumnFormatProperties(newColumn);

                columnFormatProp.StartPosition = FormStartPosition.CenterParent;
                DialogResult result = columnFormatProp.ShowDialog(this);
                if (result == DialogResult.Cancel) {
                    _SourceTable.Columns.Remove(newColumn);
                    _SourceTable.TransactionLogger.Pop();
                }

                _BindingSource.EndEdit();
                _SourceTable.LoggingEnabled = true;
                UpdateLastColumnWidth();

                if (Changed != null) {
                    Changed(this, EventArgs.Empty);
                }
            }
        }

        private void menuItemRemoveColumn_Click(object sender, EventArgs e) {
            // A grid with a single column refuses removal with a message. Otherwise the table
            // column at the clicked column's position is removed through the table, and the new
            // last column refitted.
            if (Columns.Count == 1) {
                MessageBox.Show(this, Localization.Column_CannotRemove, Localization.MsgBoxTitle_Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            DataGridViewColumn headerCell = _mnuColumnHeaderContextMenu.Tag as DataGridViewColumn;
            if (headerCell != null) {
                DataColumn selectedColumn = _SourceTable.Columns[headerCell.Index];
                _SourceTable.RemoveColumn (selectedColumn);
                UpdateLastColumnWidth();
                _BindingSource.EndEdit();

                if (Changed != null) {
                    Changed(this, EventArgs.Empty);
                }
            }
        }
        //---------------------------

        //------------------
        // Helper functions
        //------------------
        private void DeleteAction() {
            // Two modes: when the selected cells are exactly the cells of the selected rows, those
            // rows are removed from the table; otherwise every selected cell of a table row is set
            // to DBNull in one SetMultipleFields call. With 4 columns, 2 selected rows and 8
            // selected cells delete the rows, while 2 rows and 9 cells clear cells.
            List<KeyValuePair<int, int>> fieldsToDelete = new List<KeyValuePair<int, int>>();

            // check if multiple selection
            int numRowsSelected = SelectedRows.Count;
            int numCellsSelected = SelectedCells.Count;

            if (numRowsSelected > 0 && numCellsSelected == (numRowsSelected * Columns.Count)) { // multiple rows selected
                List<DataRow> rowsToDelete = new List<DataRow> (numRowsSelected);
                foreach (DataGridViewRow row in SelectedRows) {
                    DataRowView drv = row.DataBoundItem as DataRowView;
                    // A placeholder or still-new row has its pending edit cancelled first; every
                    // row with a DataRowView is then collected for removal.
                    if (row.IsNewRow || drv != null && drv.IsNew) {
                        CancelEdit();
                    }
                    if (drv != null) {
                        rowsToDelete.Add(drv.Row);
                    }
                }
                _SourceTable.RemoveRows(rowsToDelete);
            }
            else {
                foreach (DataGridViewCell cell in SelectedCells) {
                    DataRowView drv = cell.OwningRow.DataBoundItem as DataRowView;
                    if (drv == null || drv.Row.RowState == DataRowState.Detached) {
                        continue; // the new (*) row: no row of the table yet
                    }
                    // Coordinates are (row index in the table, column index in the table), the
                    // column found by the grid column's Name.
                    int rowIndex = _SourceTable.Rows.IndexOf(drv.Row);
                    int columnIndex = _SourceTable.Columns.IndexOf(cell.OwningColumn.Name);
                    KeyValuePair<int, int> coord = new KeyValuePair<int, int>(rowIndex, columnIndex);
                    fieldsToDelete.Add(coord);
                }
                _SourceTable.SetMultipleFields(fieldsToDelete, DBNull.Value);
            }
        }

        private void EditCellAction() {
            // Only a string column with a non-null current value opens the edit dialog. On OK the
            // text is written to the current cell, becomes its tooltip, and the table's changes
            // are accepted through AcceptChangesWithSync.
            if (this.CurrentCell != null && this.CurrentCell.Value != null && this.CurrentCell.OwningColumn.ValueType == typeof(string)) {
                string str = this.CurrentCell.Value.ToString();

                CellEditDialog aed = new CellEditDialog(str);
                DialogResult result = aed.ShowDialog(this);
                if (result == DialogResult.OK) {
                    EndEdit(); // ends the cell edit Mono starts on the right click, which would write the old text back
                    this.CurrentCell.Value = aed.Value;
                    this.CurrentCell.ToolTipText = aed.Value;
                    _SourceTable.AcceptChangesWithSync();
                }
            }
        }

        private void CopyCellAction() {
            // Copies only the current cell, as Unicode text of its value's ToString. The clipboard
            // is cleared first, so no other formats remain on it.
            if (this.CurrentCell != null && this.CurrentCell.Value != null) {
                Clipboard.Clear();
                Clipboard.SetData(DataFormats.UnicodeText, this.CurrentCell.Value.ToString());
            }
        }

        private void CopyRowAction() {
            // Collects the table rows behind the selected grid rows in SelectedRows order and lets
            // the table put them on the clipboard.
            List<DataRow> rowsToCopy = new List<DataRow>();
            foreach (DataGridViewRow row in SelectedRows) {
                DataRowView drv = row.DataBoundItem as DataRowView;
                if (drv == null || drv.Row.RowState == DataRowState.Detached) {
                    continue; // the new (*) row: no row of the table yet
                }
                DataRow dataRow = drv.Row;
                rowsToCopy.Add(dataRow);
            }
            _SourceTable.CopyRowsToClipboard(rowsToCopy);
        }

        private void PasteAction() {
            // The same clipboard text goes into every selected cell. Each selected cell of an
            // unbound row gets a new table row of its own, so two selected cells of the
            // placeholder row make two new rows, each filled in one column.
            if (Clipboard.ContainsData(DataFormats.UnicodeText)) {
                object pasteData = Clipboard.GetData(DataFormats.UnicodeText);
                if (pasteData == null)
                    return;

                List<KeyValuePair<int, int>> fieldsToPaste = new List<KeyValuePair<int, int>>();
                foreach (DataGridViewCell cell in SelectedCells) {
                    if (cell.OwningRow.DataBoundItem == null) { //empty row
                        if (cell.OwningRow.IsNewRow) {
                            CancelEdit();
                        }
                        DataRow newRow = _SourceTable.NewRow();
                        _SourceTable.Rows.Add(newRow);

                        KeyValuePair<int, int> coord = new KeyValuePair<int, int>(_SourceTable.Rows.IndexOf(newRow), _SourceTable.Columns.IndexOf(cell.OwningColumn.Name));
                        fieldsToPaste.Add(coord);
                    }
                    else {
                        int rowIndex = _SourceTable.Rows.IndexOf(((DataRowView)cell.OwningRow.DataBoundItem).Row);
                        int columnIndex = _SourceTable.Columns.IndexOf(cell.OwningColumn.Name);
                        KeyValuePair<int, int> coord = new KeyValuePair<int, int>(rowIndex, columnIndex);
                        fieldsToPaste.Add(coord);
                    }
                }
                _SourceTable.SetMultipleFields(fieldsToPaste, pasteData);
            }
        }

        private void SetSourceTable(AEPDataTable value) {
            // Order matters: the old table's handlers are removed through _SourceTable before the
            // field is replaced. Then the binding source is pointed at the new table, which
            // regenerates the columns and completes a binding while _columnWidthInitialized is
            // already cleared, so the widths are fitted anew.
            _columnWidthInitialized = false;

            RowsAdded -= _rowsAddedHandler;
            this.AutoGenerateColumns = true;
            this.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.None;
            this.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.None;
            this.AllowUserToOrderColumns = false;

            // unregister event handlers
            if (_SourceTable != null) {
                _SourceTable.ColumnChanged -= _sourceTableChangedHandler;
                _SourceTable.ColumnFormatChanged -= _columnFormatChangedHandler;
                _SourceTable.RequestUpdateBinding -= _sourceTableRequestUpdateBinding;
                _SourceTable.ColumnRemoved -= _columnRemovedHandler;
                _SourceTable.RowDeleted -= SourceTable_RowDeleted;
            }
            _SourceTable = value;

            _BindingSource.DataSource = _SourceTable;
            RowsAdded += _rowsAddedHandler;

            Columns.CollectionChanged += Columns_CollectionChanged;

            _SourceTable.ColumnFormatChanged += _columnFormatChangedHandler;
            _SourceTable.ColumnChanged += _sourceTableChangedHandler;
            _SourceTable.RequestUpdateBinding += _sourceTableRequestUpdateBinding;
            _SourceTable.ColumnRemoved += _columnRemovedHandler;
            _SourceTable.RowDeleted += SourceTable_RowDeleted;
            ScrollBars = ScrollBars.Both;

            // Changed is raised once the new table is fully wired.
            if (Changed != null) {
                Changed(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Each column added to the grid applies the last-column fill sizing again.
        /// </summary>
        private void Columns_CollectionChanged(object sender, CollectionChangeEventArgs e) {
            if (e.Action == CollectionChangeAction.Add) {
                UpdateLastColumnWidth();
            }
        }
        #region Find

        //==============================================
        public void Find(string strSearch, bool matchCase) {
        //==============================================
            if (strSearch.Equals(string.Empty)) return; // if no search string, just return

            // Builds the match set column by column with DataTable.Select. Int32, decimal and
            // double columns match by equality when the search text parses as that type; every
            // other column matches by LIKE substring, with wildcards and quotes escaped. A column
            // whose filter expression fails is skipped. Example: "42" selects [Qty] = 42 on an
            // Int32 column and [Name] LIKE '%42%' on a string column.
            DataRow[] rowsFound = null;
            _dictFoundObjects = new Dictionary<DataRow, List<DataColumn>>();
            _findRowOffset = 0;
            _findColumnOffset = 0;

            foreach (DataColumn dc in _SourceTable.Columns) {
                // CaseSensitive is switched on only for a case-sensitive search, and is restored
                // after each column, also when Select throws an EvaluateException.
                bool oldCaseSensitivity = _SourceTable.CaseSensitive;
                rowsFound = null;

                try {
                    if (matchCase) {
                        _SourceTable.CaseSensitive = matchCase;
                    }

                    // The switch key is the CLR type name in lower case, for example "int32" for
                    // System.Int32 and "decimal" for System.Decimal.
                    switch (dc.DataType.Name.ToLower()) {
                        case "int32":
                            int i = 0;
                            if (int.TryParse(strSearch, out i))
                                rowsFound = _SourceTable.Select("[" + dc.ColumnName + "] = " + i.ToString());
                            break;
                        case "decimal":
                            decimal numd = 0;
                            if (decimal.TryParse(strSearch, out numd))
                                rowsFound = _SourceTable.Select("[" + dc.ColumnName + "] = " + numd.ToString(System.Globalization.CultureInfo.InvariantCulture));
                            break;
                        case "double":
                            double numdb = 0;
                            if (double.TryParse(strSearch, out numdb))
                                rowsFound = _SourceTable.Select("[" + dc.ColumnName + "] = " + numdb.ToString(System.Globalization.CultureInfo.InvariantCulture));
                            break;
                        case "float":
                            double numf = 0;
                            if (double.TryParse(strSearch, out numf))
                                rowsFound = _SourceTable.Select("[" + dc.ColumnName + "] = " + numf.ToString(System.Globalization.CultureInfo.InvariantCulture));
                            break;
                        default:
                            rowsFound = _SourceTable.Select("[" + dc.ColumnName + "] LIKE '%" + EscapeLikeValue(strSearch) + "%'");
                            break;
                    }

                    _SourceTable.CaseSensitive = oldCaseSensitivity;
                }
                catch (EvaluateException) {
                    _SourceTable.CaseSensitive = oldCaseSensitivity;
                    continue;
                }

                // Each row found is mapped to the list of columns it matched in, so a row matching
                // in two columns is visited twice by FindNext.
                if (rowsFound != null) {
                    foreach (DataRow dr in rowsFound) {
                        if (!_dictFoundObjects.ContainsKey(dr))
                            _dictFoundObjects.Add(dr, new List<DataColumn>());

                        _dictFoundObjects[dr].Add(dc);
                    }
                }
            }
        }
        //---------------------------

        private static string EscapeLikeValue(string value) {
            // Makes the text literal inside a LIKE pattern: '[', ']', '%' and '*' are wrapped in
            // brackets and a single quote is doubled. Example: 50%'s becomes 50[%]''s.
            StringBuilder sb = new StringBuilder(value.Length);
            foreach (char c in value) {
                switch (c) {
                    case '[':
                    case ']':
                    case '%':
                    case '*':
                        sb.Append('[').Append(c).Append(']');
                        break;
                    case '\'':
                        sb.Append("''");
                        break;
                    default:
                        sb.Append(c);
                        break;
                }
            }
            return sb.ToString();
        }

        //==================
        public void FindNext() {
        //==================
            if (_dictFoundObjects != null && _dictFoundObjects.Count > 0) {
                // Steps to the next match: it reaches the current row entry, selects that row's
                // next matching column, and moves on to the next entry once the columns are used
                // up, wrapping to the first. With two entries matching in {A} and {B, C},
                // successive calls select first.A, second.B, second.C, then first.A again.
                Dictionary<DataRow, List<DataColumn>>.Enumerator matchEnumerator = _dictFoundObjects.GetEnumerator();
                if (_findRowOffset >= _dictFoundObjects.Count) {
                    _findRowOffset = 0;
                }

                // Starting at -1, the loop calls MoveNext _findRowOffset + 1 times, so offset 0
                // lands on the first entry.
                for (int i = -1; i < _findRowOffset; i++) {
                    matchEnumerator.MoveNext();
                }

                List<DataColumn> dataColumns = matchEnumerator.Current.Value;

                if (dataColumns == null) {
                    return;
                }

                if (_findColumnOffset >= dataColumns.Count) {
                    _findColumnOffset = 0;
                    _findRowOffset++;
                    FindNext();
                    return;
                }

                DataRow dataRow = matchEnumerator.Current.Key;

                if (dataRow != null) {
                    // Grid rows are scanned for the one bound to the matched DataRow and that grid
                    // row's cell becomes current, which works while sorted too. The scan stops at
                    // whichever of the table's and the grid's row counts is smaller.
                    for (int i = 0; i < _SourceTable.Rows.Count; i++) {
                        if (i >= Rows.Count) {
                            break;
                        }
                        DataRowView drv = Rows[i].DataBoundItem as DataRowView;
                        if (drv != null && drv.Row.Equals(dataRow)) {
                            CurrentCell = this[dataColumns[_findColumnOffset].ColumnName, Rows[i].Index];
                        }
                    }
                    _findColumnOffset++;
                }
            }
        }
        #endregion

        #region Data change
        //==================
        public void AcceptChanges() {
        //==================
            _SourceTable.AcceptChangesWithSync();
        }

        //==================
        public void RejectChanges() {
        //==================
            _SourceTable.RejectChangesWithSync();
        }

        public void Undo() {
            // Any cell edit in progress is cancelled first, so the table's undo works on committed
            // values.
            this.CancelEdit();
            _SourceTable.Undo();
        }

        public void Redo() {
            _SourceTable.Redo();
        }
        #endregion

        //=========================
        // Helper UI functions
        //=========================

        //=========================
        public void ShowExportDialog() {
        //=========================
            FormExportData fed = new FormExportData(this.SourceTable);
            // A result message appears only when the dialog closes with OK, chosen by its Success
            // flag; cancelling shows nothing.
            fed.StartPosition = FormStartPosition.CenterParent;
            fed.ShowDialog(this);

            if (fed.DialogResult == DialogResult.OK) {
                if (fed.Success) {
                    MessageBox.Show(this, Localization.ExportData_Completed, Localization.ExportData_ExportToFile, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
                else {
                    MessageBox.Show(this, Localization.ExportData_Failed, Localization.ExportData_ExportToFile, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        //=========================
        public void ShowImportDialog() {
        //=========================
            FormImportData fso = new FormImportData (this.SourceTable.TableName);
            // The imported table is accepted only with the same number of columns and the same
            // names, compared in order and ignoring case; otherwise an error is shown and the
            // table is left as it was. If the dialog returns no table, the import ends without a
            // message.
            fso.StartPosition = FormStartPosition.CenterParent;
            fso.ShowDialog(this);

            if (fso.Table == null) {
                return;
            }

            if (SourceTable.Columns.Count != fso.Table.Columns.Count) {
                MessageBox.Show(this, Localization.ImportData_ColumnCountNotMatching, Localization.MsgBoxTitle_Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // validate table's column names
            for (int i = 0; i < SourceTable.Columns.Count; ++i) {
                if (!SourceTable.Columns[i].ColumnName.Equals(fso.Table.Columns[i].ColumnName, StringComparison.InvariantCultureIgnoreCase)) {
                    MessageBox.Show(this, Localization.ImportData_ColumnNamesNotMatching, Localization.MsgBoxTitle_Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
            }

            // load the imported rows into the open table, with its columns and formats
            this.DataSource = null; // unbound while the table reloads: Mono's grid would add a new row when its rows are cleared
            // A full copy of the rows before the load lets a failed import restore them.
            // UpdateBinding is called on both paths, after the grid was unbound above.
            DataTable rowsBefore = SourceTable.Copy();
            try {
                SourceTable.UpdateDataFromDataTable(fso.Table);
            }
            catch (Exception) { // a value or row the table's columns refuse: the table gets its rows back
                SourceTable.UpdateDataFromDataTable(rowsBefore);
                SourceTable.UpdateBinding();
                MessageBox.Show(this, Localization.ImportData_Failed, Localization.MsgBoxTitle_Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            SourceTable.UpdateBinding();

            MessageBox.Show(this, Localization.ImportData_Completed, Localization.ImportData_Title, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }

        /// <summary>
        /// Alternates between growing every row to fit its text (GrowOnly, so no row shrinks) and
        /// switching row auto-sizing off with every row reset to DEFAULT_ROW_HEIGHT.
        /// </summary>
        public void ToggleAutoSizeRowsMode() {
            if (_toggleExpand) {
                AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.None;
                foreach (DataGridViewRow row in this.Rows) {
                    row.Height = DEFAULT_ROW_HEIGHT;
                }
            }
            else {
                foreach (DataGridViewRow row in this.Rows) {
                    AutoSizeRowHeight(row.Index, true);
                }
            }
            _toggleExpand = !_toggleExpand;
        }

        //=========================
        public void ZoomIn() {
        //=========================
            if (_zoomLevel < _fontSizeZoomList.Count - 1) {
                // Steps one entry up the size list, for example from 8.25 to 10 points, keeping
                // the font family; at the last entry nothing changes. DefaultCellStyle.Font drives
                // custom cell painting and measuring, and the control's Font drives the headers
                // and row numbers. Setting Font also runs OnFontChanged, which resizes the rows.
                _zoomLevel++;
                Font f = this.DefaultCellStyle.Font;
                f = new Font(f.FontFamily, _fontSizeZoomList[_zoomLevel]);

                this.DefaultCellStyle.Font = f;
                this.Font = f;
            }
        }
        //-------------------------

        //=========================
        public void ZoomOut() {
        //=========================
            if (_zoomLevel > 0) {
                // Steps one entry down the size list; at level 0 nothing changes.
                _zoomLevel--;
                Font f = this.DefaultCellStyle.Font;
                f = new Font(f.FontFamily, _fontSizeZoomList[_zoomLevel]);

                this.DefaultCellStyle.Font = f;
                this.Font = f;
            }
        }
        //-------------------------

        //=========================
        public void SetZoom(int zoomLevel) {
        //=========================
            if (zoomLevel < 0 || zoomLevel > 6) return;
            // Accepts 0 to 6, the indexes of the seven sizes; other values change nothing.
            _zoomLevel = zoomLevel;

            Font f = this.DefaultCellStyle.Font;
            f = new Font(f.FontFamily, _fontSizeZoomList[_zoomLevel]);

            this.DefaultCellStyle.Font = f;
            this.Font = f;
        }
        //-------------------------

        //==============================================================
        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context) {
        //==============================================================
            #region serializing

            SerializationUtils.GetObjectData (this, ref info);
            #endregion
        }
        //--------------------------------------------------------------

        private void UpdateLastColumnWidth() {
            // Lets the last column fill the remaining width without becoming narrower than its
            // content: it is sized to all its cells, that width becomes its minimum, then it is
            // set to Fill. Nothing happens while the grid's column count differs from the table's.
            if (Columns.Count > 0 && Columns.Count == _SourceTable.Columns.Count) {
                Columns[Columns.Count - 1].AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
                Columns[Columns.Count - 1].MinimumWidth = Columns[Columns.Count - 1].Width;
                Columns[Columns.Count - 1].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            }
        }
        #region Auto size
        /// <summary>
        /// Same as ToggleAutoSizeRowsMode, so successive calls alternate between growing and
        /// resetting the rows.
        /// </summary>
        public void AutoSizeAll() {
            ToggleAutoSizeRowsMode();
        }

        public void AutoSizeColumns() {
            // Every column is made not sortable, then given its measured width plus 20 pixels,
            // capped at 249, without ever shrinking; the last column then fills the rest with its
            // width as its minimum.
            this.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.ColumnHeader;

            int[] preferredWidths = new int[Columns.Count];
            foreach (DataGridViewColumn column in Columns) {
                column.SortMode = DataGridViewColumnSortMode.NotSortable;
            }

            preferredWidths = CalculatePreferredColumnWidth();
            for (int i = 0; i < Columns.Count; i++) {
                Columns[i].AutoSizeMode = DataGridViewAutoSizeColumnMode.None;

                // Example: a measured 100 gives 120, and a measured 240 would give 260, so it
                // becomes 249; a column already 150 wide with a preferred 120 stays 150.
                if (preferredWidths[i] + 20 > MAX_COLUMN_AUTOWIDTH) {
                    preferredWidths[i] = MAX_COLUMN_AUTOWIDTH - 1;
                }
                else {
                    preferredWidths[i] += 20;
                }
                Columns[i].Width = Columns[i].Width > preferredWidths[i] ? Columns[i].Width : preferredWidths[i];
            }

            int nIndex = Columns.Count;
            if (nIndex > 0) {
                Columns[nIndex - 1].MinimumWidth = Columns[nIndex - 1].Width;
                Columns[nIndex - 1].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            }

            AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.None;
            this.AllowUserToResizeRows = true;
        }

        /// <summary>
        /// Measures every cell's text unwrapped in DefaultCellStyle.Font and keeps the widest per
        /// column, truncated plus one pixel: 87.4 gives 88. A column reaching MAX_COLUMN_AUTOWIDTH
        /// is set to it and not measured again, and the scan ends once all columns are capped, at
        /// once if there are none.
        /// </summary>
        private int[] CalculatePreferredColumnWidth() {
            int[] preferredColumnWidth = new int[Columns.Count];
            bool[] maxWidthReached = new bool[Columns.Count];
            int numColumnMaxedOut = 0;

            // initialize
            for (int i = 0; i < Columns.Count; ++i) {
                preferredColumnWidth[i] = 0;
                maxWidthReached[i] = false;
            }

            foreach (DataGridViewRow row in Rows) {
                if (numColumnMaxedOut == maxWidthReached.Length) { // all columns reached maximum width
                    break;
                }

                for (int i = 0; i < Columns.Count; ++i) {
                    if (!maxWidthReached[i]) {
                        DataGridViewCell cell = this[i, row.Index];
                        Rectangle r = cell.ContentBounds;
                        r.X += 3;
                        r.Y += 4;
                        r.Height -= 5;
                        r.Width -= 8;

                        Graphics g = CreateGraphics();

                        try {
                            // The continue is inside the try, so the finally still runs and the
                            // Graphics is disposed for null cells too.
                            if (cell.Value == null) continue;

                            float sz = g.MeasureString(cell.Value.ToString(), this.DefaultCellStyle.Font, new PointF(r.X, r.Y), new StringFormat(StringFormatFlags.NoWrap | StringFormatFlags.NoClip)).Width;

                            if (sz >= MAX_COLUMN_AUTOWIDTH) {
                                preferredColumnWidth[i] = MAX_COLUMN_AUTOWIDTH;
                                maxWidthReached[i] = true;
                                ++numColumnMaxedOut;

                                continue;
                            }

                            if (sz >= preferredColumnWidth[i]) {
                                preferredColumnWidth[i] = (int)(sz) + 1;
                            }
                        }
                        finally {
                            if (g != null) {
                                g.Dispose();
                            }
                        }
                    }
                }
            }

            return preferredColumnWidth;
        }

        /// <summary>
        /// Measures each cell's text wrapped to its content width and returns the row height. A
        /// cell taller than the row grows the row at once. Text wider than the cell or taller than
        /// one line plus 2 pixels adds one font line of extra height. Without GrowOnly, a row
        /// taller than needed shrinks to the preferred height but not below DEFAULT_ROW_HEIGHT.
        /// </summary>
        private int AutoSizeRowHeight(int RowIndex, bool GrowOnly) {
            int preferredRowHeight = 0;

            using (Graphics g = this.CreateGraphics()) {
                foreach (DataGridViewCell cell in Rows[RowIndex].Cells) {
                    Rectangle r = cell.ContentBounds;
                    r.X += 3;
                    r.Y += 4;
                    r.Height -= 5;
                    r.Width -= 8;

                    bool textTooLarge = false;
                    string strText = cell.Value == null ? string.Empty : cell.Value.ToString();
                    SizeF sz = g.MeasureString(strText, this.DefaultCellStyle.Font, new SizeF(r.Width, r.Height), new StringFormat(StringFormatFlags.NoClip));

                    if (sz.Width > r.Width || sz.Height > this.DefaultCellStyle.Font.GetHeight(g) + 2) {
                        textTooLarge = true;
                    }

                    //if cell text is larger than cell width, need an extra height for horizontal scroll bar
                    float height = g.MeasureString(strText, this.DefaultCellStyle.Font, r.Width).Height;
                    // Example: a row 20 high, text measuring 45 pixels high that does not fit, and
                    // a font line of 13.6 pixels truncated to 13: the row becomes 45 + 13 = 58.
                    if (height > Rows[RowIndex].Height) {
                        int nScrollBarHeight = textTooLarge ? (int)this.DefaultCellStyle.Font.GetHeight(g) : 0;
                        Rows[RowIndex].Height = (int)height + nScrollBarHeight;
                        preferredRowHeight = (int)height + nScrollBarHeight;
                    }
                    else if (height > preferredRowHeight) {
                        int nScrollBarHeight = textTooLarge ? (int)this.DefaultCellStyle.Font.GetHeight(g) : 0;
                        preferredRowHeight = (int)height + nScrollBarHeight;
                    }
                }

                // reset to min size if heights are smaller
                if (preferredRowHeight < Rows[RowIndex].Height && !GrowOnly) {
                    // Example without GrowOnly: a preferred 12 on a 40-pixel row gives
                    // DEFAULT_ROW_HEIGHT, 20, and a preferred 30 gives 30.
                    if (preferredRowHeight < DEFAULT_ROW_HEIGHT) {
                        Rows[RowIndex].Height = DEFAULT_ROW_HEIGHT;
                    }
                    else {
                        Rows[RowIndex].Height = preferredRowHeight;
                    }
                }
            }

            return Rows[RowIndex].Height;
        }

        public void AutoSizeRow(int RowIndex, bool GrowOnly) {
            // AutoSizeRowHeight has already set the row's Height, so the returned value assigned
            // here leaves the height the same.
            Rows[RowIndex].Height = AutoSizeRowHeight(RowIndex, GrowOnly);
        }
        #endregion
    }
}
