/*
 * A property-grid converter that turns formatter functions into friendly names and builds
 * formatters from names. Parsing a name maps it through FormatterFunction.FormatterTemplates when
 * it is a key, then calls the factory. The dropdown offers one formatter per template, each built
 * with the format, date format, prefix and postfix of the edited source's current formatter, so
 * switching type keeps those settings. Only a fixed list is allowed, and listing throws if no
 * templates are loaded.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing.Design;
using Ralnevan.Drawing.Base;
using System.Globalization;


namespace Ralnevan.Drawing
{
    public class FormatterFunctionConverter : ExpandableObjectConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(string))
                return true;
            return base.CanConvertFrom(context, sourceType);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            // Adds nothing to the base, yet ConvertTo still handles string output when a context
            // is present.
            return base.CanConvertTo(context, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string)
            {
                string friendlyName = (string)value;
                // A name found as a template key is replaced by that entry's value before the
                // factory is called; any other string goes to the factory unchanged.
                if (FormatterFunction.FormatterTemplates.ContainsKey(friendlyName))
                {
                    friendlyName = FormatterFunction.FormatterTemplates[friendlyName];
                }


                return FormatterFunction.Factory(friendlyName);
            }

            return base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            // Requires a non-null context; a call without one, e.g. outside the grid, falls to the
            // base conversion.
            if (destinationType == typeof(string) && context != null && value != null)
            {
                return ((FormatterFunction)value).FriendlyName;
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            // Always true, and with GetStandardValuesExclusive also true, the grid offers a closed
            // dropdown.
            return true;
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            if (context != null && context.PropertyDescriptor.PropertyType == typeof(FormatterFunction))
            {
                List<FormatterFunction> list = new List<FormatterFunction>();
                if (FormatterFunction.FormatterTemplates.Count == 0)
                    throw new ApplicationException("Formatter templates not loaded");
                // When several objects are selected the grid passes an array; only the first
                // selected source supplies the current settings.
                SourceBase source = context.Instance is object[]
                    ? (SourceBase)((object[])context.Instance)[0]
                    : (SourceBase)context.Instance;
                FormatterFunction formatter = source.Formatter;
                
                // Four empty strings stand in for format, date format, prefix and postfix when the
                // source has no formatter.
                string[] vars = new string[] { String.Empty, String.Empty, String.Empty, String.Empty };
                if (source.Formatter != null)
                    vars = new string[] { formatter.Format, formatter.DateFormat, formatter.Prefix, formatter.Postfix };

                Dictionary<string, string> dict = FormatterFunction.FormatterTemplates;
                foreach (KeyValuePair<string, string> kvp in dict)
                {
                    // Skips any template whose key also appears as a value. For example, with X→Y
                    // and Y→Z, X is listed, but Y is skipped because it is X's value.
                    if ( ! dict.ContainsValue(kvp.Key))
                        list.Add(FormatterFunction.Factory(kvp.Key, kvp.Value, vars[0],vars[1],vars[2],vars[3]));
                }
 
                return new StandardValuesCollection(list.ToArray());
            }
            else
                return new StandardValuesCollection(new string[] { } );
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return true;
        }

        public override object CreateInstance(ITypeDescriptorContext context, System.Collections.IDictionary propertyValues)
        {
            return base.CreateInstance(context, propertyValues);
        }
    }
}
