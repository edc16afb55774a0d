using System.ComponentModel;
using Ralnevan.Drawing.Base;

namespace Ralnevan.Drawing.Source
{
    /// <summary>
    /// "NullSource" provides text stored in its properties to be used by a field as source.
    /// </summary>
    /// <remarks>
    /// Property Name = "Null"
    /// </remarks>

    [Browsable(false)]
    [LocalizedFriendlyName("Source_Null")]
    public class NullSource : SourceBase
    {

        private string _text = string.Empty;

        /// <summary>
        /// Constructor is Internal use only!.
        /// </summary>
        /// <remarks>
        /// No text source is provided 
        /// </remarks>
        internal NullSource(SourceFieldBase parent) : base (parent)
        { 
            // Because the text constructor chains to this one, every instance gets this source
            // identifier before any text is assigned.
            _source = "null";
        }

        /// <summary>
        ///   Specialized constructor is used by the user to initialize source object.
        /// </summary>
        /// <remarks>
        ///   Providing the text string to be used as source.
        /// </remarks>
        public NullSource(SourceFieldBase parent, string text) : this(parent)
        {
            // This is not checked for null, so passing null makes Text and GetText return null
            // instead of the empty default.
            _text = text;

        }

        /// <summary>
        ///   Text provided by Null Source.
        /// </summary>
        /// <value>string: The text string to be provided to the field as source</value>
        /// <returns>string: Actual null source text string</returns>
        [BindableBase.PropertySortOrder(30)]        // prefixed to leave room for the barcode type in behaviour
        [DisplayName("Value")]
        [XmlNameMapping("value", "")]
        public string Text
        {
            get { return _text; }
            set
            {
                // Change notification fires only on a real change. Assigning an equal string does
                // nothing.
                if (_text != value)
                {
                    _text = value;
                    PropertyHasChanged();
                }
            }
        }

        /// <summary>
        /// Gets source data.
        /// </summary>
        /// <returns>string with source text</returns>
        public override string GetText()
        {
            return (_text);
        }

    }

}
