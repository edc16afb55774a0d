/*
 * Converts barcode symbology values for the property grid using the BarcodeBase tables. Text is
 * mapped through GetBarcodeXmlName, values are displayed through the Symbologies lookup, and the
 * dropdown lists the Symbologies keys. A static flag, shared by every converter instance, decides
 * whether names starting with "jan" appear in that list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;

using Ralnevan.Drawing.Base;
using Ralnevan.Drawing.Source;


namespace Ralnevan.Drawing
{
    public class SymbologyConverter : StringConverter
    {
        /// <summary>
        /// Defaults to false, so jan symbologies are left out of the dropdown until
        /// JanBarcodeSupported is set.
        /// </summary>
        private static bool _janBarcodeSupported;

        public SymbologyConverter()
        {
            
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            if (destinationType == typeof(SourceBase))
            {
                return true;
            }
            return base.CanConvertTo(context, destinationType);
        }


        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value != null)
            {
                // The value's text is looked up as a key in Symbologies, the same table whose keys
                // fill the dropdown.
                return BarcodeBase.Symbologies[value.ToString()];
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



        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            if (value is string)
            {
                try
                {
                    return BarcodeBase.GetBarcodeXmlName((string)value);
                }
                catch
                {
                    // Any failure in the lookup is rethrown as ArgumentException naming the
                    // rejected text; the original exception is not attached.
                    throw new ArgumentException(string.Format("Can not convert '{0}' to type Formatter", value.ToString()));
                }
                
            }
                        
            return base.ConvertFrom(context, culture, value);
            
        }

        public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            List<string> source = new List<string>(BarcodeBase.Symbologies.Keys);

            // Check if Jan barcode is supported
            if (!_janBarcodeSupported)
            {
                // Matches are collected first and removed in a second loop, because removing from
                // a List while enumerating it throws InvalidOperationException. StartsWith is
                // case-sensitive, so from keys {code128, jan13, JAN8} only jan13 is removed.
                List<string> jan = new List<string>();
                foreach (string f in source)
                {
                    if (f.StartsWith("jan"))
                    {
                        jan.Add(f);
                    }
                }

                foreach (string f in jan)
                {
                    source.Remove(f);
                }
            }
            
            // Convert to StandardValueCollection
            return new TypeConverter.StandardValuesCollection(source.ToArray());
        }

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            // Always true, so the grid offers the list built by GetStandardValues.
            return true;
        }

        public static bool JanBarcodeSupported
        {
            get { return _janBarcodeSupported;  }
            set { _janBarcodeSupported = value; }
        }

    }
}
