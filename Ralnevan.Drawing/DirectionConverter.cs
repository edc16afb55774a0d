/*
 * Converts rotation angles between float degrees and strings for property editing. In fixed mode
 * values snap to quarter turns. isFixed chooses the mode from the context instance: a Text or
 * TextBox is fixed only with a FontBitmap font, and any other instance or a null context is fixed
 * as well. In fixed mode the converter offers 0, 90, 180 and 270 as standard values but still
 * accepts typed input, and both ConvertTo and ConvertFrom snap to a multiple of 90.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Drawing.Design;

using Ralnevan.Drawing.Fields;
using Ralnevan.Drawing.Fonts;

namespace Ralnevan.Drawing
{
    public class DirectionConverter : StringConverter
    {
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            if (destinationType == typeof(float) || destinationType == typeof(int))
            {
                return true;
            }

            return base.CanConvertTo(context, destinationType);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is float)
            {
                if (isFixed(context))
                {
                    float valFloat = (float)value;
                    // Adding 44 and truncating the quotient rounds to the nearest multiple of 90,
                    // with an exact half going down: 45 gives 89/90, so 0, while 46 gives 90/90,
                    // so 90. No wrap is applied here, so 330 is shown as 360.
                    return ((int)(((valFloat + 45) - 1) / 90) * 90).ToString();
                }
                else
                {
                    return value.ToString();
                }
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(string))
            {
                return true;
            }

            return base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string)
            {
                try
                {
                    if (isFixed(context))
                    {
                        float degrees = float.Parse((string)value);
                        // Snapping works as in ConvertTo, so 130 gives 174/90, which truncates to
                        // 1 and yields 90. A result of 360 or more loses one full turn, so 330
                        // snaps to 360 and is returned as 0.
                        degrees = (int)(((degrees + 45) - 1) / 90) * 90;
                        if(degrees >= 360)
                            degrees -= 360;
                        return degrees;
                    }
                    else
                    {
                        return float.Parse((string)value);
                    }

                }
                catch
                {
                    // Any exception from parsing, such as non-numeric text, is replaced by an
                    // ArgumentException that quotes the input.
                    throw new ArgumentException(string.Format("Can not convert '{0}' to degrees.", value));
                }
            }
            else
            {
                return base.ConvertFrom(context, culture, value);
            }
        }

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            if (isFixed(context))
            {
                return true;
            }

            return false;
        }

        public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            // The same four values are returned in either mode. GetStandardValuesSupported limits
            // their display to fixed mode, and the false from GetStandardValuesExclusive lets
            // other values be typed.
            return  new TypeConverter.StandardValuesCollection(new float[] { 0, 90, 180, 270 });
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return false;
        }

        private bool isFixed(ITypeDescriptorContext context)
        {
            // Fixed mode is the default and is cleared only for a Text or TextBox whose Font is
            // not a FontBitmap.
            bool isFixed = true;
            if (context != null)
            {
                if (context.Instance is Text)
                {
                    Text txt = context.Instance as Text;
                    if (txt.Font is FontBitmap)
                    {
                        isFixed = true;
                    }
                    else
                    {
                        isFixed = false;
                    }
                }
                else if (context.Instance is TextBox)
                {
                    TextBox txt = context.Instance as TextBox;
                    if (txt.Font is FontBitmap)
                    {
                        isFixed = true;
                    }
                    else
                    {
                        isFixed = false;
                    }
                }
            }

            return isFixed;
        }
    }
}
