/*
 * Carries one ChangedFieldData for each cell that AEPDataTable.SetMultipleFields changed, added
 * through Fields, whose list the constructor creates empty.
 */
using System.Collections.Generic;

namespace Ralnevan.Data {
    public class AEPFieldsChangedEventArgs {
        private List<TransactionRecord.ChangedFieldData> _fields;
        public List<TransactionRecord.ChangedFieldData> Fields {
            get {
                return _fields;
            }
        }

        public AEPFieldsChangedEventArgs() {
            _fields = new List<TransactionRecord.ChangedFieldData>();
        }
    }
}
