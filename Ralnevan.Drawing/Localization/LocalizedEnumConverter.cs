/*
 * Shows enum values under localized names in property editing and parses them back. A static table
 * per enum type maps field names to their XmlEnum names and back. ConvertTo turns a value into its
 * XML name, localizes a key built from it and records the resulting display text in a per-instance
 * map. ConvertFrom with a context uses that map to recover the value. Without a context it parses
 * either a field name or an XML name, and ResolveValue exposes the static table to other code.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Xml.Serialization;

namespace Ralnevan.Drawing.Localization
{
    public class LocalizedEnumConverter : EnumConverter
    {
        private Dictionary<string, object> _localLocalizations;

        /// <summary>
        /// Shared by every converter instance and filled once per enum type in the constructor.
        /// </summary>
        private static Dictionary<Type, Dictionary<string, string>> _enumLookupTables;

        public LocalizedEnumConverter(Type type)
            : base(type)
        {
            if (_enumLookupTables == null)
            {
                _enumLookupTables = new Dictionary<Type, Dictionary<string, string>>();
            }

            if (!_enumLookupTables.ContainsKey(EnumType))
            {
                _enumLookupTables.Add(EnumType, GetXmlNameLookup());
            }

            _localLocalizations = new Dictionary<string, object>();
        }

        #region ConvertTo

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // Only display strings that this instance has produced through ConvertTo are
            // recognised here.
            if (value is string && context != null && _localLocalizations.ContainsKey(value.ToString()))
            {
                return _localLocalizations[value.ToString()];
            }
            else if (value is string && context == null) 
            {
                string name = value.ToString();
                string xmlname = name;
                // Example: for a field Left marked XmlEnum("LEFT"), the input LEFT is not a
                // defined name but is a table value, so the entry Left to LEFT yields Left for
                // Enum.Parse.
                if (!Enum.IsDefined(EnumType, name) && _enumLookupTables[EnumType].ContainsValue(name))
                {
                    foreach (KeyValuePair<string, string> kvp in _enumLookupTables[EnumType])
                    {
                        if (kvp.Value.Equals(name))
                        {
                            xmlname = kvp.Key;
                            break;
                        }
                    }
                }
                return Enum.Parse(EnumType, xmlname);
            }

            return base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (value != null && destinationType == typeof(string))
            {
                string xmlname = value.ToString();
                if (_enumLookupTables[EnumType].ContainsKey(value.ToString()))
                {
                    xmlname = _enumLookupTables[EnumType][value.ToString()];
                }

                // The key joins the enum type name with the XML name, for example
                // {type}.LEFT.enumMember, and the XML name is the fallback text.
                string key = string.Format("{0}.{1}.enumMember", value.GetType().Name, xmlname);
                string newValue = Localization.GetLocalizedString(culture, key, xmlname);

                // A repeated display string is re-pointed to the latest value instead of throwing.
                if (_localLocalizations.ContainsKey(newValue))
                {
                    _localLocalizations.Remove(newValue);
                }

                _localLocalizations.Add(newValue, value);

                return newValue;
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }

        #endregion

        private Dictionary<string, string> GetXmlNameLookup()
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();
            foreach (FieldInfo field in EnumType.GetFields(BindingFlags.Static | BindingFlags.GetField | BindingFlags.Public))
            {
                foreach (Attribute attr in field.GetCustomAttributes(true))
                {
                    if (attr is XmlEnumAttribute)
                    {
                        XmlEnumAttribute xml = attr as XmlEnumAttribute;
                        // Each marked field adds a field-name-to-XML-name entry, plus the reverse
                        // unless that XML name is already a key. Unmarked fields are absent and
                        // convert by their plain names.
                        dict.Add(field.Name, xml.Name);
                        if (!dict.ContainsKey(xml.Name))
                        {
                            dict.Add(xml.Name, field.Name);
                        }
                    }
                }
            }

            return dict;
        }

        public static string ResolveValue(Type type, string name)
        {
            // The static table is created in the constructor, so at least one converter must exist
            // before this call. Names that are not in the table come back unchanged.
            if (_enumLookupTables.ContainsKey(type))
            { 
                Dictionary<string, string> lookuptable = _enumLookupTables[type];
                if (lookuptable.ContainsKey(name))
                {
                    return lookuptable[name];
                }
            }
            
            return name;
        }

    }
}
