/*
 * A property-grid type converter that first hands every conversion question to the edited object
 * when that object implements IDelegatedConvertion. Otherwise it lets strings pass through
 * unchanged, formats floats to text and parses text into float-typed properties, using the
 * supplied culture. Standard values are reported as supported and exclusive. The list comes from
 * an IDelegatedValueListing instance, or is empty. Any case not handled here falls back to
 * ExpandableObjectConverter.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Globalization;
using Ralnevan.Drawing.Base;
using Ralnevan.Drawing.Fields;

namespace Ralnevan.Drawing
{
	public class ExpandableObjectConverterX : ExpandableObjectConverter
	{
		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			// The delegation check comes before every other rule, so an IDelegatedConvertion
			// instance overrides the string and float handling below completely.
			if (context != null && context.Instance is IDelegatedConvertion)
			{
				IDelegatedConvertion dc = (IDelegatedConvertion)context.Instance;
				return dc.CanConvertTo(context, destinationType);
			}

			if (destinationType == typeof(string))
			{
				return true;
			}

			if (destinationType == typeof(float))
			{
				return true;
			}

			return base.CanConvertTo(context, destinationType);
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if (context != null && context.Instance is IDelegatedConvertion)
			{
				IDelegatedConvertion dc = (IDelegatedConvertion)context.Instance;
				return dc.ConvertTo(context, culture, value, destinationType);
			}

			if (destinationType == typeof(string) && value is string)
			{
				return value;
			}

			if (destinationType == typeof(string) && value is float)
			{
				// Uses the supplied culture. For example, 1.5 becomes "1,5" under a culture with a
				// comma decimal separator.
				return ((float)value).ToString(culture);
			}

			return base.ConvertTo(context, culture, value, destinationType);
		}

		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			if (context != null && context.Instance is IDelegatedConvertion)
			{
				IDelegatedConvertion dc = (IDelegatedConvertion)context.Instance;
				return dc.CanConvertFrom(context, sourceType);
			}

			// Strings are accepted for float-typed properties, and ConvertFrom then parses them
			// into float.
			if (sourceType == typeof(string) && context != null && context.PropertyDescriptor != null && context.PropertyDescriptor.PropertyType == typeof(float))
			{
				return true;
			}

			if (sourceType == typeof(string))
			{
				return true;
			}

			return base.CanConvertFrom(context, sourceType);
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			if (context != null && context.Instance is IDelegatedConvertion)
			{
				IDelegatedConvertion dc = (IDelegatedConvertion)context.Instance;
				return dc.ConvertFrom(context, culture, value);
			}

			// Parsing is culture-aware, so "1,5" gives 1.5 under a comma-decimal culture. Text
			// that is not a number makes float.Parse throw a FormatException.
			if (value is string && context != null && context.PropertyDescriptor != null && context.PropertyDescriptor.PropertyType == typeof(float))
			{
				return float.Parse((string)value, culture);
			}

			// Strings for properties of any other type are returned unchanged.
			if (value is string)
			{
				return value;
			}

			return base.ConvertFrom(context, culture, value);
		}

		public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
		{
			return true;
		}

		public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
		{
			if (context != null && context.Instance is IDelegatedValueListing)
			{
				IDelegatedValueListing dvl = (IDelegatedValueListing)context.Instance;
				return dvl.GetStandardValues(context);
			}

			// With no delegate the list is empty, and because the values are also marked
			// exclusive, the drop-down offers nothing to choose.
			return new TypeConverter.StandardValuesCollection(new string[] { });
		}

		public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
		{
			return true;
		}

		public override object CreateInstance(ITypeDescriptorContext context, IDictionary propertyValues)
		{
			return base.CreateInstance(context, propertyValues);
		}

	}
}
