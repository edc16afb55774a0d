using System;
using System.ComponentModel;
using System.Globalization;
using System.Drawing;

namespace Ralnevan.Drawing
{
	/// <summary>
	/// Shows a PointF as editable "x; y" text and parses it back.
	/// </summary>
	public class LocationConverter:ExpandableObjectConverter
	{
		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType) 
		{
			// Return 'true' if the specified type is the type this converter
			// converts the location object to.
			if ( destinationType == typeof( PointF ) )
			{
				return true;
			}
			// Call the base method
			return base.CanConvertTo( context, destinationType );
		}
		
		/// <summary>
		/// Each coordinate is cast to int, which truncates toward zero. For example, (12.7, -3.9)
		/// is shown as "12; -3".
		/// </summary>
		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType) 
		{
			// Check to see whether the destination type is a string, and
			// that the value is a location object.
			if ( destinationType == typeof(string) && value is PointF ) 
			{
				// Cast the value to a point, because now we are sure that it is one.
				PointF loc = (PointF) value;
				// Return the string value of the point object.
				return string.Format("{0}; {1}", (int)loc.X, (int)loc.Y);
			}
			// Call the base class conversion method.
			return base.ConvertTo( context, culture, value, destinationType );
		}

		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) 
		{
			// Checks to see whether the source type is a string type
			if ( sourceType == typeof( string ) ) 
			{
				return true;
			}
			// Call the base method
			return base.CanConvertFrom( context, sourceType );
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) 
		{
			// Check to see whether the source is a string
			if ( value is string ) 
			{
				try 
				{
					string[] xy = ((string)value).Split(';');
					// float.Parse uses the current culture. Parts after the second ';' are
					// ignored. A missing part or an unparsable part ends up as the
					// ArgumentException below.
					float x = float.Parse(xy[0]);
					float y = float.Parse(xy[1]);
					return new PointF(x, y);
				}
				catch 
				{
					throw ( new ArgumentException( string.Format("Can not convert '{0}' to type pointF", value.ToString()) ) );
				}
			}
			// Call the base converter class.
			return base.ConvertFrom( context, culture, value );
		}
		
		public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
		{
			// Return 'false', because we don't support a list of standard values for the object.
			return false;
		}
		
		
	}
}
