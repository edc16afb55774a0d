using System;
using System.ComponentModel;
using System.Globalization;

namespace Ralnevan.Drawing.Fields
{
    /// <summary>
    /// Shows the QR code data encoding (0 numeric, 1 alphanumeric, 2 binary, 3 kanji, 4 auto) by its localized name.
    /// </summary>
    public class QrCodeEncodingConverter : Int32Converter
    {
        /// <summary>
        /// The array index is the stored value, so this order must stay 0 numeric, 1 alphanumeric,
        /// 2 binary, 3 kanji, 4 auto.
        /// </summary>
        private static string[] Names()
        {
            return new string[] { StringResources.Encoding_Numeric, StringResources.Encoding_Alphanumeric,
                StringResources.Encoding_Binary, StringResources.Encoding_Kanji, StringResources.Encoding_Auto };
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            string[] names = Names();
            // Values outside 0-4 fall back to plain integer text.
            if (destinationType == typeof(string) && value is int && (int)value >= 0 && (int)value < names.Length)
            {
                return names[(int)value];
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string)
            {
                // A display name maps back to its index. Any other string, e.g. "2", goes to
                // Int32Converter parsing.
                int index = Array.IndexOf(Names(), (string)value);
                if (index >= 0)
                {
                    return index;
                }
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
            return new TypeConverter.StandardValuesCollection(new int[] { 0, 1, 2, 3, 4 });
        }
    }
}
