/*
 * Converts between the text typed into a property editor and Function objects, while the
 * ExpandableObjectConverter base lets the value expand into sub-properties. Incoming strings go
 * through Function.Factory. The text "Inline script" is first replaced by the string form of the
 * property's current value. Converting to string uses Function.ToString, and a null value is shown
 * as the text of an empty Factory result. Standard values are reported as unsupported.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using Ralnevan.Drawing.Base;


namespace Ralnevan.Drawing
{
	public class FunctionConverter : ExpandableObjectConverter
	{
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			if (sourceType == typeof(string))
				return true;
			return base.CanConvertFrom(context, sourceType);
		}

		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			return base.CanConvertTo(context, destinationType);
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			
			if (value is string)
			{
				string s = (string) value;
				// The match ignores case under the current culture. This branch needs a context
				// that has a PropertyDescriptor and an Instance.
				if (s.Equals("Inline script", StringComparison.CurrentCultureIgnoreCase))
				{
					object objVal = context.PropertyDescriptor.GetValue(context.Instance);
					
					// When the current value is null, the literal "Inline script" text is what
					// reaches the factory.
					if (objVal != null)
					{
						value = objVal.ToString();
					}
				}

				return Function.Factory((string)value);
			}
			return base.ConvertFrom(context, culture, value);

		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			// Without a context, string conversion falls through to the base converter.
			if (destinationType == typeof(string)
				&& context != null)
			{
				if (value == null)
				{
					return Function.Factory("").ToString();
				}
				else
				{
					// The value is cast to Function, so any other non-null type throws
					// InvalidCastException.
					return ((Function) value).ToString();
				}
				
			}
			else if (destinationType == typeof(Function) && value is string)
			{
				// A string converted to Function is built by FormatterFunction.Factory, not by
				// Function.Factory as in ConvertFrom.
				return FormatterFunction.Factory( (string) value);
			}
			return base.ConvertTo(context, culture, value, destinationType);
		}

		public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
		{
			// Editors that check this show no drop-down. GetStandardValues still builds its list
			// if it is called directly.
			return false;
		}

		public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
		{
			if (context != null && context.PropertyDescriptor.PropertyType == typeof(Function))
			{
				string val = string.Empty;
				object objVal = context.PropertyDescriptor.GetValue(context.Instance);
				
				if (objVal != null)
				{
					val = objVal.ToString();
				}

				List<Function> list = new List<Function>();
				// The single entry wraps the current value's text, or an empty string when the
				// property holds null.
				list.Add(new Function(val));

				return new StandardValuesCollection(list.ToArray());
			}

			return new StandardValuesCollection(new string[0]);
		}

		public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
		{
			return false;
		}

		public override object CreateInstance(ITypeDescriptorContext context, System.Collections.IDictionary propertyValues)
		{
			return base.CreateInstance(context, propertyValues);
		}
	}
}
