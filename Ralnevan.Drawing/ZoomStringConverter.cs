/*
 * Offers a fixed drop-down list of zoom factors for a float property in a property grid, and
 * converts between the typed string and the float value.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace Ralnevan.Drawing
{
    internal class ZoomStringConverter : StringConverter
    {

        public override bool CanConvertFrom(ITypeDescriptorContext context,
            Type sourceType)
        {
            return base.CanConvertFrom(context, sourceType);
        }



        public override bool CanConvertTo(ITypeDescriptorContext context,
            Type destinationType)
        {
            return base.CanConvertTo(context, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context,
            CultureInfo culture, object value)
        {
            // Strings are parsed with float.Parse, so non-numeric text throws a FormatException.
            // Other values go to the base StringConverter.
            if ((value is string)) {
                return float.Parse(value.ToString());
            }
            return base.ConvertFrom(context, culture, value);
        }



        public override object ConvertTo(ITypeDescriptorContext context,
            CultureInfo culture, object value, Type destinationType)
        {
            // Only a float headed for a string is formatted here, and every other pair is left to
            // the base converter.
            if ((value is float &
                destinationType == typeof(string))) {
                return value.ToString();
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }



        /// <summary>
        /// Returning true limits the editor to the listed values instead of free text.
        /// </summary>
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return true;
        }



        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }



        public override StandardValuesCollection
            GetStandardValues(ITypeDescriptorContext context)
        {

            // There are eight factors, from a quarter up to five times.
            return new StandardValuesCollection(new float[] {
                0.25f,
                0.5f,
                1,
                1.5f,
                2,
                3,
                4,
                5
            });
        }
    }
}
