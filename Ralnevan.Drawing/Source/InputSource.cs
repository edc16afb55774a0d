using System.ComponentModel;
using Ralnevan.Drawing.Base;

namespace Ralnevan.Drawing.Source
{
    [LocalizedFriendlyName("Source_Input")]

    /// <summary>
    /// Source expression (type). All properties must be stored in string format. The source expression resolve is executed from the formatter function,
    /// the source expression parses its own content and strips the front and back of the expression to leave only the formatter related part of the
    /// expression (tags).
    /// </summary>
	public class InputSource:SourceBase
	{
		/// <summary>
		/// These defaults apply until loading or the property grid sets the values. The input
		/// format starts as "%s".
		/// </summary>
		private bool _inputCheck = false;
		private string _prompt="Prompt";
		private string _inputFormat="%s";
		private string _value="";
		private string _designValue="";
		
        /// <summary>
        /// Construct
        /// </summary>
        /// <param name="parent">Parent class.</param>
		internal InputSource( SourceFieldBase parent ) :
            base(parent)
		{
			_source="input";
		}

		/// <summary>
		/// The PropertySortOrder values 30 to 34 set the order of these properties in the grid.
		/// </summary>
		[DisplayName("Prompt"), PropertySortOrder(30)]
        [XmlNameMapping("prompt", "")]
		public string Prompt 
		{
			get 
			{
				return _prompt;
			}
			set 
			{
				if ( _prompt!=value ) 
				{
					_prompt= value;
					PropertyHasChanged();
				}
			}
		}
		
        
		[DisplayName("Input format"), PropertySortOrder(31)]
        [XmlNameMapping("inputformat", "")]
		public string InputFormat
		{
			get 
			{
				return _inputFormat;
			}
			set 
			{
				if ( _inputFormat!=value ) 
				{
					_inputFormat = value;
					PropertyHasChanged();
				}
			}
		}
		
		/// <summary>
		/// Value and DesignValue give XmlNameMapping a null default, while Prompt and InputFormat
		/// give an empty string.
		/// </summary>
		[Description ("Default value for input."), DisplayName("Default input"), PropertySortOrder(32)]
        [XmlNameMapping("value", null)]
		public string Value
		{
			get 
			{
				return _value;
			}
			set 
			{
				if ( _value!=value ) 
				{
					_value = value;
					PropertyHasChanged();
				}
			}
		}
		
        [Description("Sample value."), DisplayName("Design value"), PropertySortOrder(33)]
		[XmlNameMapping("design_inputValue", null)]
		public string DesignValue
		{
			get 
			{
				return _designValue;
			}
			set 
			{
				if ( _designValue!=value ) 
				{
					_designValue = value;
					PropertyHasChanged();
				}
			}
		}
		
        
		/// <summary>
		/// The XmlNameMapping default of false matches the field initializer.
		/// </summary>
		[DisplayName("Input check"), PropertySortOrder(34)]
        [XmlNameMapping("inputcheck", false)]
		public bool InputCheck
		{
			get 
			{
				return _inputCheck;
			}
			set 
			{
				if ( _inputCheck!=value ) 
				{
					_inputCheck = value;
					PropertyHasChanged();
				}
			}
		}

	}
}
