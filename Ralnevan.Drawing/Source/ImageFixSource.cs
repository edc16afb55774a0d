/*
 * An image source whose image name is a fixed value, shown in the editor and mapped to the XML
 * "value" attribute through Text.
 */
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;

using System.IO;
using Ralnevan.Drawing.Fields;
using Ralnevan.Drawing.Base;

namespace Ralnevan.Drawing.Source
{
	[LocalizedFriendlyName("Source_ImageFixed")]
	public class ImageFixSource : SourceBase
	{
		private string	_text				= "text";

		internal ImageFixSource(SourceFieldBase parent) : base(parent)
		{
			// Only this constructor sets _source to "fix"; the public one sets only the text.
			_source = "fix";
		}

		public ImageFixSource(SourceFieldBase parent, string text) : base(parent)
		{
			_text = text;
		}

		#region Properties

		[XmlNameMapping("value","")]
		[DisplayName("Image name")]
		[PropertySortOrder(30)]
		[TypeConverter(typeof (StringConverterX))]
		public string Text 
		{
			get {return _text;}
			set 
			{
				// The extension of the current name fills in a missing one. For example, with
				// "logo.png" stored, setting "banner" gives "banner.png".
				string ext = Path.GetExtension(_text);

				// Handling missing file extension
				if (string.IsNullOrEmpty(Path.GetExtension(value)))
					value += ext;

				// Notification fires only when the completed name differs from the stored one.
				if (_text != value)
				{
					_text = value;
					PropertyHasChanged();
				}
			}		
		}
		#endregion
	}
}
