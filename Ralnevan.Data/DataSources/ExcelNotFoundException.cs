using System;

namespace Ralnevan.Data.DataSources
{
    /// <summary>
    /// Excel is not installed: the export to an Excel file cannot start
    /// </summary>
    public class ExcelNotFoundException : ApplicationException
    {
        /// <summary>
        /// Raised when creating the Excel COM class reports the class as not registered.
        /// </summary>
        public ExcelNotFoundException()
            : base("Excel is not installed.")
        {
        }
    }
}
