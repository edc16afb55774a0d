/*
 * Holds the rows given to AEPDataTable.RemoveRows or InsertRowsAt for RowsDeleting and RowsAdding;
 * only insertions set StartIndex, and callers fill Rows through its getter.
 */
using System.Collections.Generic;
using System.Data;

namespace Ralnevan.Data {
    public class AEPDataRowsEventArgs {
        private int _startIndex;

        public List<DataRow> Rows {
            get {
                return _rowsAffected;
            }
        }

        private List<DataRow> _rowsAffected = new List<DataRow>();

        public int StartIndex {
            get {
                return _startIndex;
            }
            set {
                _startIndex = value;
            }
        }
    }
}
