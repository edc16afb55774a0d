/*
 * Holds a column's position before the change together with its old and new format, name and
 * numeric-sort flag; AEPDataTable.ChangeColumnProperties fills one per call for
 * ColumnFormatChanged listeners.
 */
namespace Ralnevan.Data {
    public class AEPColumnInfoEventArgs {

        public int ColumnIndex { get; set; }

        public Ralnevan.SimpleDB.Column.ColumnFormat OldColumnFormat {
            get;
            set;
        }

        public Ralnevan.SimpleDB.Column.ColumnFormat NewColumnFormat {
            get;
            set;
        }

        public string OldColumnName {
            get;
            set;
        }

        public string NewColumnName {
            get;
            set;
        }

        public bool OldSortNumeric {
            get;
            set;
        }

        public bool NewSortNumeric {
            get;
            set;
        }
    }
}
