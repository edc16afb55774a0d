using System;

namespace Ralnevan.Data.DataSources
{
    /// <summary>
    /// The export file is open in another process
    /// </summary>
    public class FileUsedByAnotherProcessException : ApplicationException
    {
        /// <summary>
        /// The IOException from the exclusive open is kept as innerException.
        /// </summary>
        public FileUsedByAnotherProcessException(string msg, Exception innerException)
            : base(msg, innerException)
        {
        }
    }
}
