using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using Ralnevan.Drawing.Base;

namespace Ralnevan.Drawing.Source
{
    /// <summary>
    /// A source of type "fix". The text is stored under the XML name "value".
    /// </summary>
    [LocalizedFriendlyName("Source_Fixed")]

    /// <summary>
    /// Source expression (type). All properties must be stored in string format. The source expression resolve is executed from the formatter function,
    /// the source expression parses its own content and strips the front and back of the expression to leave only the formatter related part of the
    /// expression (tags).
    /// </summary>
    public class FixSource:SourceBase
	{
		/// <summary>
		/// This is the default text when the internal constructor is used.
		/// </summary>
		private string _text="text";
		
        
        /// <summary>
        /// A default constructor, the text content is loaded afterwards.
        /// </summary>
        /// <param name="parent">Parent class.</param>
		internal FixSource( SourceFieldBase parent ) :
            base(parent)
		{
			_source="fix";
		}

        /// <summary>
        /// Construct.
        /// </summary>
        /// <param name="parent">Parent class</param>
        /// <param name="text">The source text</param>
		public FixSource( SourceFieldBase parent, string text ) :
            base(parent)
		{
			// This assigns the field directly, so no change notification is raised.
			_text = text;
		}

        /// <summary>
        /// Text property. The multiline string editor allows the property grid to edit text spanning several rows.
        /// Otherwise the default editing is a one line box when clicking once on the (field) value.
        /// </summary>
		[DisplayName("Text"), PropertySortOrder(30)]
		[Editor(typeof(MultilineStringEditor), typeof(UITypeEditor)), Description("")]
        [XmlNameMapping("value", "")]
		public string Text 
		{
			get 
			{
				return _text;
			}
			set 
			{
				// Assigning the current value again does not notify.
				if ( _text != value ) 
				{
					_text = value;
					PropertyHasChanged();
				}
			}
		}
		
	}
}
