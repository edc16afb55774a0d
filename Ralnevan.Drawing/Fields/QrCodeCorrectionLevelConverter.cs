using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;

namespace Ralnevan.Drawing.Fields
{
    /// <summary>
    /// Shows the QR code correction level ("L", "M", "Q", "H") by its localized name.
    /// </summary>
    public class QrCodeCorrectionLevelConverter : StringConverter
    {
        /// <summary>
        /// Keys are the stored codes and values are the localized display names. The map is rebuilt
        /// on every call, so the names are read from resources each time.
        /// </summary>
        private static Dictionary<string, string> Names()
        {
            Dictionary<string, string> names = new Dictionary<string, string>();
            names.Add("L", StringResources.Correction_HighDensity);
            names.Add("M", StringResources.Correction_Standard);
            names.Add("Q", StringResources.Correction_HighReliability);
            names.Add("H", StringResources.Correction_UltraHighReliability);
            return names;
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            Dictionary<string, string> names = Names();
            // Codes outside L/M/Q/H go to the base conversion and are shown as they are.
            if (destinationType == typeof(string) && value is string && names.ContainsKey((string)value))
            {
                return names[(string)value];
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string)
            {
                foreach (KeyValuePair<string, string> kvp in Names())
                {
                    // Either the display name or the raw code is accepted, so both map back to the
                    // code. The comparison is case-sensitive, so "m" is rejected.
                    if (kvp.Value.Equals(value) || kvp.Key.Equals(value))
                    {
                        return kvp.Key;
                    }
                }
                // Any other string throws instead of being stored.
                throw new ArgumentException(string.Format(StringResources.Error_InvalidValue, value));
            }
            return base.ConvertFrom(context, culture, value);
        }

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return true;
        }

        public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            // The grid lists the codes and shows them through ConvertTo. Being exclusive, it
            // allows no free text.
            return new TypeConverter.StandardValuesCollection(new string[] { "L", "M", "Q", "H" });
        }
    }
}
