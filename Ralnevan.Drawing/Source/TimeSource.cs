/*
 * Defines a date/time source for source-based fields. It marks itself with the source text "time"
 * and carries an offset in seconds, mapped to the XML name dateadd with a default of 0.
 */
using Ralnevan.Drawing.Base;
using System.ComponentModel;

namespace Ralnevan.Drawing.Source
{
    /// <summary>
    /// Date/time source for SourceBased fields.
    /// </summary>
    [LocalizedFriendlyName("Source_Time")]
    public class TimeSource : SourceBase
    {
        #region Member variables

        private int _dateAdd;

        #endregion

        #region Constructors

        /// <summary>
        /// Time source instance constructor
        /// </summary>
        /// <param name="parent"></param>
        internal TimeSource(SourceFieldBase parent)
            : base(parent)
        {
            this._source = "time";            
        }
        
        #endregion

        #region Public properties

        /// <summary>
        /// Date adding (in seconds).
        /// </summary>
        [PropertySortOrder(30)]
        [XmlNameMapping("dateadd", 0)]
        [Description("Time offset in seconds.")]
        [DisplayName("Time offset")]
        public int DateAdd
        {
            get { return this._dateAdd; }
            set
            {
                // Only an actual change raises PropertyHasChanged, so setting the same offset
                // again is silent.
                if (this._dateAdd != value)
                {
                    this._dateAdd = value;
                    this.PropertyHasChanged();
                }
            }
        }
        #endregion
    }
}
