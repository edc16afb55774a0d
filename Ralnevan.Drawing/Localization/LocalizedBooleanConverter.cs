/*
 * A boolean converter that shows localized text for true and false and maps that text back to the
 * value. ConvertTo records each localized string it produces, together with its value, in a
 * dictionary held by this converter instance. ConvertFrom checks that dictionary before falling
 * back to BooleanConverter parsing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;

namespace Ralnevan.Drawing.Localization
{
	public class LocalizedBooleanConverter : BooleanConverter
	{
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
			// Matches the exact text returned earlier by ConvertTo. Any other text goes to the
			// base, which parses plain "True" or "False".
			if (value != null && _localLocalizations.ContainsKey(value.ToString()))
				return _localLocalizations[value.ToString()];
			return base.ConvertFrom(context, culture, value);
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			// Builds a key such as "Boolean.True.boolMember", with value.ToString() as the
			// fallback text, so value must not be null.
			string memberName = string.Format("{0}.{1}.boolMember", value.GetType().Name, value.ToString());
			string retVal = Localization.GetLocalizedString(culture, memberName, value.ToString());
			// Removing first means a repeated string replaces its entry instead of making
			// Dictionary.Add throw on a duplicate key.
			if (_localLocalizations.ContainsKey(retVal))
				_localLocalizations.Remove(retVal);
			_localLocalizations.Add(retVal, value);
			return retVal;
		}

		public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
		{
			return base.GetStandardValues(context);
		}

		public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
		{
			return base.GetStandardValuesExclusive(context);
		}

		public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
		{
			return base.GetStandardValuesSupported(context);
		}

		/// <summary>
		/// Keyed by localized text and filled only by ConvertTo.
		/// </summary>
		private Dictionary<string, object> _localLocalizations = new Dictionary<string, object>();

	}
}
