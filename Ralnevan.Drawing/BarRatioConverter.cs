/*
 * Supplies a property editor with a fixed drop-down of ratio strings. Conversion is passed
 * straight to the StringConverter base, so values stay plain strings. The standard-values members
 * offer a three-item list and mark it exclusive, so an editor that honours them only accepts an
 * entry from that list.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace Ralnevan.Drawing
{
	public class BarRatioConverter : StringConverter
	{

		#region TypeConverter Members


		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			return base.CanConvertFrom(context, sourceType);
		}

		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			return base.CanConvertTo(context, destinationType);
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			return base.ConvertFrom(context, culture, value);
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			return base.ConvertTo(context, culture, value, destinationType);
		}


		/// <summary>
		/// Returning true makes the list from GetStandardValues the only valid input, so an editor
		/// refuses any typed ratio that is not one of the three.
		/// </summary>
		public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
		{
			return true;
		}

		public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
		{
			return true;
		}

		public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
		{
			// The same three strings come back on every call, in this order; the context is
			// ignored.
			return new StandardValuesCollection(new string[] { "1:3", "2:5", "1:2" });
		}

		#endregion
	}
}
