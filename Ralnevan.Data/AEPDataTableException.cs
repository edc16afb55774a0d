/*
 * Application exception that AEPDataTable throws for bad start indexes, rejected paste lines and
 * failed column type changes.
 */
using System;

namespace Ralnevan.Data {
    public class AEPDataTableException:ApplicationException {
        public AEPDataTableException(string msg)
            : base(msg) {
        }

        public AEPDataTableException(string msg, Exception innerException)
            : base(msg, innerException) {

        }
    }
}
