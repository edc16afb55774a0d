#region FILE_INFO
//===========================================================================
// Description:
// Designer-capable Label Software.
//===========================================================================
// $NoKeywords: $
//===========================================================================
#endregion

using System;
using System.ComponentModel;
using System.Windows.Forms;

using Ralnevan.Drawing.Base;
using Ralnevan.Drawing.Fonts;
using Ralnevan.Drawing.Source;

namespace Ralnevan.Drawing
{
	/// <summary>
	/// Asks the edited instance first when it implements IDelegatedConvertion, and handles only
	/// string, float and int itself when the owner declines.
	/// </summary>
	public class StringConverterX : StringConverter
	{
		/// <summary>
		/// These remember the owner's last CanConvertTo/CanConvertFrom answer; ConvertTo and
		/// ConvertFrom read them, so their routing depends on the most recent Can call made on this
		/// converter instance.
		/// </summary>
		private bool _delegatedCanConvertTo;
		private bool _delegatedCanConvertFrom;

		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			if (context != null && context.Instance is IDelegatedConvertion)
			{
				IDelegatedConvertion owner = (IDelegatedConvertion) context.Instance;

				_delegatedCanConvertTo = owner.CanConvertTo(context, destinationType);
				if (_delegatedCanConvertTo)
					return _delegatedCanConvertTo;
			}

			if (destinationType == typeof(string))			// the only conversion this class will ever handle
				return (true);

			if (destinationType == typeof(float))			// the only conversion this class will ever handle
				return (true);

			return (base.CanConvertTo(context, destinationType));
		}

		public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
		{
			// Delegates after a positive CanConvertTo from the owner, or for string-to-string even
			// without one.
			if (context != null && (_delegatedCanConvertTo || (destinationType == typeof(string) && value is string)) && context.Instance is IDelegatedConvertion)
			{
				IDelegatedConvertion owner = (IDelegatedConvertion) context.Instance;

				// A null result means the owner did not convert, so the local rules below still
				// apply.
				object convertedObject = owner.ConvertTo(context, culture, value, destinationType);
				if (convertedObject != null)
					return convertedObject;
			}

			if (destinationType == typeof(string) && value is string)				// the only conversion this class will ever handle
				return (value);

			if (destinationType == typeof(string) && value is float)				// the only conversion this class will ever handle
				return (value.ToString());

			if (destinationType == typeof(string) && value is int)					// the only conversion this class will ever handle
				return (value.ToString());

			return base.ConvertTo(context, culture, value, destinationType);
		}

		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			if (context != null && context.Instance is IDelegatedConvertion)
			{
				IDelegatedConvertion owner = (IDelegatedConvertion) context.Instance;

				_delegatedCanConvertFrom = owner.CanConvertFrom(context, sourceType);
				if (_delegatedCanConvertFrom)
					return (_delegatedCanConvertFrom);
			}

			if (sourceType == typeof(string) && context != null && context.PropertyDescriptor != null && context.PropertyDescriptor.PropertyType == typeof(float))
				return (true);

			if (sourceType == typeof(string) && context != null && context.PropertyDescriptor != null && context.PropertyDescriptor.PropertyType == typeof(int))
				return (true);

			if (sourceType == typeof(string))				// the only conversion this class will ever handle
				return (true);

			return (base.CanConvertFrom(context, sourceType));
		}

		public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
		{
			// As in ConvertTo, any string value goes to the owner regardless of the stored
			// CanConvertFrom answer.
			if (context != null && (_delegatedCanConvertFrom || (value is string)) && context.Instance is IDelegatedConvertion)
			{
				IDelegatedConvertion owner = (IDelegatedConvertion) context.Instance;

				object convertedObject = owner.ConvertFrom(context, culture, value);
				if (convertedObject != null)
					return convertedObject;
			}

			// Parse uses the current thread culture, not the culture argument; text that is not a
			// number throws FormatException.
			if (value is string && context != null && context.PropertyDescriptor != null && context.PropertyDescriptor.PropertyType == typeof(float))
				return (float.Parse((string)value));

			// Text outside the int range throws OverflowException.
			if (value is string && context != null && context.PropertyDescriptor != null && context.PropertyDescriptor.PropertyType == typeof(int))
				return (int.Parse((string)value));

			if (value is string)					// the only conversion this class will ever handle
				return (value);

			return base.ConvertFrom(context,culture,value);
		}

		/// <summary>
		/// Reported as supported for every context, even when the instance lists nothing and gets
		/// the empty collection.
		/// </summary>
		public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
		{
			return (true);
		}

		public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
		{
			// NOTE: We'll always call the Delegated version since this piece of code is very old and supports both old and new use
			//		 since we don't support chaining or other means anyway, we can assume the delegate mechanism is preferred and newer

			if (context != null && context.Instance is IDelegatedValueListing)
			{
				IDelegatedValueListing owner = (IDelegatedValueListing) context.Instance;

				return owner.GetStandardValues(context);
			}
			return (new TypeConverter.StandardValuesCollection(new string[] {}));
		}

		public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
		{
			return (true);
		}
	}
}
