/*
 * A data source whose kind is "table", with a column name that is edited in the property grid and
 * mapped to the XML attribute "column".
 */
using Ralnevan.Drawing.Base;
using System.ComponentModel;

namespace Ralnevan.Drawing.Source
{
	[LocalizedFriendlyName("Source_Table")]
	public class TableSource : SourceBase
	{
		internal TableSource(SourceFieldBase parent)
			: base(parent)
		{
			// Marks this source's kind for the base class.
			_source = "table";
		}

		#region Properties

		#region Column

		[BindableBase.PropertySortOrder(31)]
		[DisplayName("Column")]
		[XmlNameMapping("column", "")]
		[TypeConverter(typeof(StringConverterX))]
		public string Column
		{
			get
			{
				return _column;
			}
			set
			{
				// Assigning the same name again raises no change notification.
				if (_column != value)
				{
					_column = value;
					PropertyHasChanged();
				}
			}
		}

		#endregion Column		

		#endregion Properties

		#region Private attributes

		/// <summary>
		/// Starts empty, matching the XML default of an empty string.
		/// </summary>
		private string _column = string.Empty;			// Name of column to use when getting value.

		#endregion Private attributes
	}
}
