using System;
using System.Collections.Generic;

namespace Ralnevan.Drawing.Base
{
    /// <summary>
    /// Represent a <see cref="SourceFieldBase"/> formatter function.
    /// </summary>
    [System.ComponentModel.TypeConverter(typeof(FormatterFunctionConverter))]
    public class FormatterFunction : FunctionBase
    {
        /// <summary>
        /// Created lazily by FormatterTemplates. This class only reads it; entries come in through
        /// the public dictionary. While it is empty, GetFriendlyName finds nothing and Factory
        /// builds every call-like script as a Custom formatter.
        /// </summary>
        private static Dictionary<string, string> _formatterTemplates = null;
        /// <summary>
        /// Write-once through DefaultFormatterKey; null means not set yet.
        /// </summary>
        private static string _defaultFormatterKey = null;
        private SourceBase _parent;
        private string _friendlyName;
        private string _format;
        private string _dateformat;
        private string _prefix;
        private string _postfix;
        /// <summary>
        /// Built on the first call to GetLocalizedFriendlyName. Keys are the internal friendly
        /// names, matched case-sensitively.
        /// </summary>
        private static Dictionary<string, string> _localizedFriendlyNames;

        #region classes
        /// <summary>
        /// Date/Time formatter.
        /// </summary>
        public class DateFormatterFunction : FormatterFunction
        {
            /// <summary>
            /// Creates new instance of <see cref="DateFormatterFunction"/> class.
            /// </summary>
            /// <param name="script">Script containing formatter function definition.</param>
            public DateFormatterFunction(string script): base(script)
            {
            }

            /// <summary>
            /// Creates new instance of <see cref="DateFormatterFunction"/> class.
            /// </summary>
            /// <param name="friendlyName">Friendly name of the formatter template.</param>
            /// <param name="script">Script containing formatter function definition.</param>
            public DateFormatterFunction(string friendlyName, string script): base(friendlyName, script)
            {
            }

            /// <summary>
            /// Creates new instance of <see cref="DateFormatterFunction"/> class.
            /// </summary>
            /// <param name="friendlyName">Friendly name of the formatter template.</param>
            /// <param name="script">Script containing formatter function definition.</param>
            /// <param name="date">Date representation definition.</param>
            /// <param name="dateformat">Date/Time representation definition.</param>
            /// <param name="prefix">Leading text.</param>
            /// <param name="postfix">Trailing text.</param>
            public DateFormatterFunction(string friendlyName, string script, string date, string dateformat, string prefix, string postfix) : base(friendlyName, script, date, dateformat, prefix, postfix)
            {
            }

            /// <summary>
            /// Function script definition.
            /// </summary>
            [System.ComponentModel.ReadOnly(true)]
            public override string Script
            {
                // These overrides only pass through to the base; they exist to carry per-type
                // attributes. Script is read-only and Format is hidden. DateFormat is shown under
                // the name Format with XML default "%c", the same default Factory applies.
                get
                {
                    return base.Script;
                }
                set
                {
                    base.Script = value;
                }
            }

            /// <summary>
            /// Formatter definition.
            /// </summary>
            [System.ComponentModel.Browsable(false)]
            public override string Format
            {
                get
                {
                    return base.Format;
                }
                set
                {
                    base.Format = value;
                }
            }

            /// <summary>
            /// Formatter definition.
            /// </summary>
            [System.ComponentModel.Editor(typeof(DateFormattingUITypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
            [System.ComponentModel.Browsable(true)]
            [System.ComponentModel.DisplayName("Format")]
            [XmlNameMapping("dateformat", "%c")]
            public override string DateFormat
            {
                get
                {
                    return base.DateFormat;
                }
                set
                {
                    base.DateFormat = value;
                }
            }

            /// <summary>
            /// String representation of this funstion.
            /// </summary>
            /// <returns></returns>
            public override string ToString()
            {
                return base.ToString();
            }
        }

        /// <summary>
        /// Default formatter.
        /// </summary>
        public class DefaultFormatterFunction : FormatterFunction
        {
            /// <summary>
            /// Creates new instance of <see cref="DefaultFormatterFunction"/> class.
            /// </summary>
            /// <param name="script">Script containing formatter function definition.</param>
            public DefaultFormatterFunction(string script): base(script)
            {
            }

            /// <summary>
            /// Creates new instance of <see cref="DefaultFormatterFunction"/> class.
            /// </summary>
            /// <param name="friendlyName">Friendly name of the formatter template.</param>
            /// <param name="script">Script containing formatter function definition.</param>
            public DefaultFormatterFunction(string friendlyName, string script): base(friendlyName, script)
            {
            }

            /// <summary>
            /// Creates new instance of <see cref="DefaultFormatterFunction"/> class.
            /// </summary>
            /// <param name="friendlyName">Friendly name of the formatter template.</param>
            /// <param name="script">Script containing formatter function definition.</param>
            /// <param name="format">Format representation definition.</param>
            /// <param name="dateformat">Date/Time representation definition.</param>
            /// <param name="prefix">Leading text.</param>
            /// <param name="postfix">Trailing text.</param>
            public DefaultFormatterFunction(string friendlyName, string script, string format, string dateformat, string prefix, string postfix) : base(friendlyName, script, format, dateformat, prefix, postfix)
            {
            }

            /// <summary>
            /// Function script definition.
            /// </summary>
            [System.ComponentModel.ReadOnly(true)]
            public override string Script
            {
                // Pass-through overrides that carry attributes only: Script is read-only, Format
                // is the visible, editable value with XML default "%s", and DateFormat is hidden.
                get
                {
                    return base.Script;
                }
                set
                {
                    base.Script = value;
                }
            }

            /// <summary>
            /// Formatter definition.
            /// </summary>
            [System.ComponentModel.Browsable(true)]
            [System.ComponentModel.Editor(typeof(DefaultFormattingUITypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
            [XmlNameMapping("format", "%s")]
            [System.ComponentModel.DisplayName("Format")]
            public override string Format
            {
                get
                {
                    return base.Format;
                }
                set
                {
                    base.Format = value;
                }
            }

            /// <summary>
            /// Formatter definition.
            /// </summary>
            [System.ComponentModel.Browsable(false)]
            public override string DateFormat
            {
                get
                {
                    return base.DateFormat;
                }
                set
                {
                    base.DateFormat = value;
                }
            }

            /// <summary>
            /// String representation of this funstion.
            /// </summary>
            /// <returns></returns>
            public override string ToString()
            {
                return base.ToString();
            }
        }

        /// <summary>
        /// Number formatter.
        /// </summary>
        public class NumericFormatterFunction : FormatterFunction
        {
            /// <summary>
            /// Creates new instance of <see cref="NumericFormatterFunction"/> class.
            /// </summary>
            /// <param name="script">Script containing formatter function definition.</param>
            public NumericFormatterFunction(string script) : base(script)
            {
            }

            /// <summary>
            /// Creates new instance of <see cref="NumericFormatterFunction"/> class.
            /// </summary>
            /// <param name="friendlyName">Friendly name of the formatter template.</param>
            /// <param name="script">Script containing formatter function definition.</param>
            public NumericFormatterFunction(string friendlyName, string script): base(friendlyName, script)
            {
            }

            /// <summary>
            /// Creates new instance of <see cref="NumericFormatterFunction"/> class.
            /// </summary>
            /// <param name="friendlyName">Friendly name of the formatter template.</param>
            /// <param name="script">Script containing formatter function definition.</param>
            /// <param name="format">Format representation definition.</param>
            /// <param name="dateformat">Date/Time representation definition.</param>
            /// <param name="prefix">Leading text.</param>
            /// <param name="postfix">Trailing text.</param>
            public NumericFormatterFunction(string friendlyName, string script, string format, string dateformat, string prefix, string postfix) : base(friendlyName, script, format, dateformat, prefix, postfix)
            {
            }

            /// <summary>
            /// Function script definition.
            /// </summary>
            [System.ComponentModel.ReadOnly(true)]
            public override string Script
            {
                // Format and DateFormat are both hidden for this type, and Script stays read-only,
                // so only the inherited Prefix and Postfix remain editable.
                get
                {
                    return base.Script;
                }
                set
                {
                    base.Script = value;
                }
            }

            /// <summary>
            /// Formatter definition.
            /// </summary>
            [System.ComponentModel.Browsable(false)]
            public override string Format
            {
                get
                {
                    return base.Format;
                }
                set
                {
                    base.Format = value;
                }
            }

            /// <summary>
            /// Formatter definition.
            /// </summary>
            [System.ComponentModel.Browsable(false)]
            public override string DateFormat
            {
                get
                {
                    return base.DateFormat;
                }
                set
                {
                    base.DateFormat = value;
                }
            }

            /// <summary>
            /// String representation of this funstion.
            /// </summary>
            /// <returns></returns>
            public override string ToString()
            {
                return base.ToString();
            }
        }

        /// <summary>
        /// Custom formatter.
        /// </summary>
        public class CustomFormatterFunction : FormatterFunction
        {
            /// <summary>
            /// Creates new instance of <see cref="CustomFormatterFunction"/> class.
            /// </summary>
            /// <param name="script">Script containing formatter function definition.</param>
            public CustomFormatterFunction(string script): base(script)
            {
                // The single-argument base constructor leaves the friendly name null. This keeps
                // FriendlyName set for custom formatters built straight from a script; the other
                // subclasses' single-argument constructors leave it null.
                _friendlyName = "Custom";
            }

            /// <summary>
            /// Creates new instance of <see cref="CustomFormatterFunction"/> class.
            /// </summary>
            /// <param name="friendlyName">Friendly name of the formatter template.</param>
            /// <param name="script">Script containing formatter function definition.</param>
            public CustomFormatterFunction(string friendlyName, string script): base(friendlyName, script)
            {
            }

            /// <summary>
            /// Creates new instance of <see cref="CustomFormatterFunction"/> class.
            /// </summary>
            /// <param name="friendlyName">Friendly name of the formatter template.</param>
            /// <param name="script">Script containing formatter function definition.</param>
            /// <param name="format">Format representation definition.</param>
            /// <param name="dateformat">Date/Time representation definition.</param>
            /// <param name="prefix">Leading text.</param>
            /// <param name="postfix">Trailing text.</param>
            public CustomFormatterFunction(string friendlyName, string script, string format, string dateformat, string prefix, string postfix): base(friendlyName, script, format, dateformat, prefix, postfix)
            {
            }

            /// <summary>
            /// Custom script definition.
            /// </summary>
            [System.ComponentModel.Browsable(true)]
            [System.ComponentModel.ReadOnly(false)]
            public override string Script
            {
                // Unlike the other formatters, here the script itself is the editable part, so
                // Script is browsable and writable.
                get
                {
                    return base.Script;
                }
                set
                {
                    base.Script = value;
                }
            }

            /// <summary>
            /// Formatter definition.
            /// </summary>
            [System.ComponentModel.Browsable(false)]
            public override string Format
            {
                get
                {
                    return base.Format;
                }
                set
                {
                    base.Format = value;
                }
            }

            /// <summary>
            /// Formatter definition.
            /// </summary>
            [System.ComponentModel.Browsable(false)]
            public override string DateFormat
            {
                get
                {
                    return base.DateFormat;
                }
                set
                {
                    base.DateFormat = value;
                }
            }

            /// <summary>
            /// String representation of this funstion.
            /// </summary>
            /// <returns></returns>
            public override string ToString()
            {
                return base.ToString();
            }
        }
        #endregion
        /// <summary>
        /// Creates new instance of <see cref="FormatterFunction"/> class.
        /// </summary>
        /// <param name="script"></param>
        protected FormatterFunction(string script) : base(script)
        {
        }

        /// <summary>
        /// Creates new instance of <see cref="FormatterFunction"/> class.
        /// </summary>
        /// <param name="friendlyName"></param>
        /// <param name="script"></param>
        protected FormatterFunction(string friendlyName, string script) : this(script)
        {
            // Assigned after this(script) has run the base constructor. FriendlyName has no
            // setter, so this line and the Custom constructor are the only places the name is
            // assigned.
            _friendlyName = friendlyName;
        }

        /// <summary>
        /// Creates new instance of <see cref="FormatterFunction"/> class.
        /// </summary>
        /// <param name="friendlyName">Friendly name of the formatter template.</param>
        /// <param name="script">Script containing formatter function definition.</param>
        /// <param name="format">Format representation definition.</param>
        /// <param name="dateformat">Date/Time representation definition.</param>
        /// <param name="prefix">Leading text.</param>
        /// <param name="postfix">Trailing text.</param>
        protected FormatterFunction(string friendlyName, string script, string format, string dateformat, string prefix, string postfix) : this(friendlyName, script)
        {
            // Fields are written directly rather than through the setters, so construction raises
            // no PropertyHasChanged. Null values stay null here; Factory fills in the defaults
            // afterwards.
            _format = format;
            _dateformat = dateformat;
            _prefix = prefix;
            _postfix = postfix;
        }

        /// <summary>
        /// Attached source reference.
        /// </summary>
        internal SourceBase Parent
        {
            get
            {
                return _parent;
            }
            // Plain assignment; re-attaching to another source raises no change notification.
            set
            {
                _parent = value;
            }
        }

        /// <summary>
        /// User friendly name of the formatter template.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public string FriendlyName
        {
            get
            {
                return _friendlyName;
            }
        }

        /// <summary>
        /// Formatter definition.
        /// </summary>
        public virtual string Format
        {
            get
            {
                return _format;
            }
            set
            {
                // PropertyHasChanged is raised only on a real change. Strings compare by value, so
                // assigning an equal string does nothing. The other setters follow the same rule.
                if (_format != value)
                {
                    _format = value;
                    PropertyHasChanged();
                }
            }
        }

        /// <summary>
        /// Formatter definition.
        /// </summary>
        public virtual string DateFormat
        {
            get
            {
                return _dateformat;
            }
            set
            {
                if (_dateformat != value)
                {
                    _dateformat = value;
                    PropertyHasChanged();
                }
            }
        }

        /// <summary>
        /// Script containing function definition.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public override string Script
        {
            get
            {
                return base.Script;
            }
            set
            {
                base.Script = value;
            }
        }

        /// <summary>
        /// String representation of this funstion.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // The script text alone; Format, DateFormat, Prefix and Postfix are not part of it.
            return Script;
        }

        /// <summary>
        /// Leading text of the formatted output of this function.
        /// </summary>
        [XmlNameMapping("prefix", "")]
        [System.ComponentModel.DisplayName("Prefix")]
        public string Prefix
        {
            get
            {
                return _prefix;
            }
            set
            {
                if (_prefix != value)
                {
                    _prefix = value;
                    PropertyHasChanged();
                }
            }
        }

        /// <summary>
        /// Trailing text of the formatted output of this function.
        /// </summary>
        [XmlNameMapping("postfix", "")]
        [System.ComponentModel.DisplayName("Postfix")]
        public string Postfix
        {
            get
            {
                return _postfix;
            }
            set
            {
                if (_postfix != value)
                {
                    _postfix = value;
                    PropertyHasChanged();
                }
            }
        }

        /// <summary>
        /// Copy values from one FormatterFunction to another.
        /// </summary>
        /// <param name="function"></param>
        public void CopyValueFrom(FormatterFunction function)
        {
            // Copies only the formatting values, read through the source's possibly overridden
            // getters. It writes fields directly, so no PropertyHasChanged is raised. Script,
            // FriendlyName and Parent are left untouched. A null argument throws
            // NullReferenceException.
            _prefix = function.Prefix;
            _postfix = function.Postfix;
            _format = function.Format;
            _dateformat = function.DateFormat;
        }

        /// <summary>
        /// Attempts to construct the right formatter type.
        /// </summary>
        /// <param name="script"></param>
        /// <returns></returns>
        public static FormatterFunction Factory(string script)
        {
            // A null or empty script yields null rather than a formatter, so callers must handle
            // null.
            if (String.IsNullOrEmpty(script))
            {
                return null;
            }
            // All other values are null, so the friendly name comes from the templates, and
            // Format, DateFormat, Prefix and Postfix receive their defaults.
            return FormatterFunction.Factory(null, script, null, null, null, null);
        }

        /// <summary>
        /// Attempts to construct specific <see cref="FormatterFunction"/>. If no friendly name is
        /// given, it is looked up in the formatter templates. Returns null if script is not set.
        /// </summary>
        /// <param name="friendlyName">Friendly name of the formatter template.</param>
        /// <param name="script">Script containing formatter function definition.</param>
        /// <param name="format">Format representation definition.</param>
        /// <param name="dateformat">Date/Time representation definition.</param>
        /// <param name="prefix">Leading text.</param>
        /// <param name="postfix">Trailing text.</param>
        /// <returns></returns>
        public static FormatterFunction Factory(string friendlyName, string script, string format, string dateformat, string prefix, string postfix)
        {
            if (String.IsNullOrEmpty(script))
            {
                return null;
            }

            FormatterFunction result = null;
            System.Text.RegularExpressions.Match expMatch;
            // Finds the first call-like text anywhere in the script, such as
            // "fmt(value.format,2)": group 1 holds "fmt" and group 2 holds "value.format,2".
            // Arguments may contain only word characters, dots, commas, % and single quotes. So
            // "fmt(a, b)", with a space, does not match and goes to the branches below.
            expMatch = System.Text.RegularExpressions.Regex.Match(script, @"\b([\w\.]+)\s*\(([\w,\.%']*)\)", System.Text.RegularExpressions.RegexOptions.Singleline);
            if (expMatch.Success)
            {
                string name = expMatch.Groups[1].Value;
                string paramlist = expMatch.Groups[2].Value;
                // An empty list "()" gives one empty argument, since Split always returns at least
                // one element.
                string[] args = paramlist.Split(',');

                
                // A name passed in, even an empty one, is used as is; only null triggers the
                // template lookup.
                if (friendlyName == null)
                {
                    friendlyName = GetFriendlyName(script);
                }

                // No template value equals this script, so it is treated as user-written.
                if (friendlyName == null)
                {

                    friendlyName = "Custom";
                    result = new CustomFormatterFunction(friendlyName, script, format, dateformat, prefix, postfix);
                } else
                {

                    // The first argument alone picks the type. "fmt(v.dateformat)" gives a date
                    // formatter, "fmt(v.format)" a default one, and anything else, including
                    // "fmt()", a numeric one. A caller-supplied "Custom" name with a call-like
                    // script therefore does not produce a CustomFormatterFunction.
                    if (args.Length > 0)
                    {
                        if (args[0].IndexOf(".dateformat") > -1)
                        {
                            result = new DateFormatterFunction(friendlyName, script, format, dateformat, prefix, postfix);
                        }
                        else if (args[0].IndexOf(".format") > -1)
                        {
                            result = new DefaultFormatterFunction(friendlyName, script, format, dateformat, prefix, postfix);
                        }
                        else
                        {
                            result = new NumericFormatterFunction(friendlyName, script, format, dateformat, prefix, postfix);
                        }
                    }
                }
            }
            else if (String.IsNullOrEmpty(friendlyName))
            {
                // A script that is not call-like is accepted only with no friendly name, or with
                // "custom" in any letter case.
                friendlyName = "Custom";
                if (String.IsNullOrEmpty(script))
                {
                    script = FormatterTemplates[friendlyName].ToString();
                }
                result = new CustomFormatterFunction(friendlyName, script, format, dateformat, prefix, postfix);
            } else if (friendlyName.ToLower() == "custom")
            {
                if (String.IsNullOrEmpty(script))
                {
                    script = FormatterTemplates[friendlyName].ToString();
                }
                result = new CustomFormatterFunction(friendlyName, script, format, dateformat, prefix, postfix);
            }
            else
            {
                // Any other name requires a call-like script; otherwise the call fails here.
                throw new ArgumentException();
            }

            // Defaults go through the setters, so they raise PropertyHasChanged. "%s", "%c" and
            // the empty prefix and postfix match the XmlNameMapping defaults declared on these
            // properties. For prefix and postfix only null is replaced.
            if (String.IsNullOrEmpty(result.Format))
            {
                result.Format = "%s";
            }
            if (String.IsNullOrEmpty(result.DateFormat))
            {
                result.DateFormat = "%c";
            }
            if (result.Prefix == null)
            {
                result.Prefix = String.Empty;
            }
            if (result.Postfix == null)
            {
                result.Postfix = String.Empty;
            }
            return result;
        }

        /// <summary>
        /// Returns the friendly name from templates for a given script if exists.
        /// </summary>
        /// <param name="script"></param>
        /// <returns></returns>
        public static string GetFriendlyName(string script)
        {
            // Resolves a script to its template key. ContainsValue compares exactly, while the
            // inner match ignores case under the current culture, so a value that differs only in
            // case is not found and null is returned.
            Dictionary<string, string> s = Ralnevan.Drawing.Base.FormatterFunction.FormatterTemplates;
            string result = null;
            // After a match, the key is looked up again as a value, so chains resolve: with X
            // mapped to the script and Y mapped to "X", the result is Y. Keys and values must not
            // form a cycle, or this loop never ends.
            while (s.ContainsValue(script))
            {
                foreach (KeyValuePair<string, string> keyVP in s)
                {
                    if (script.Equals(keyVP.Value, StringComparison.CurrentCultureIgnoreCase))
                    {
                        script = keyVP.Key;
                        result = keyVP.Key;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Translates models's internal friendly name to localized friendly name.
        /// </summary>
        /// <param name="friendlyName">Friendly name.</param>
        /// <returns>Localized friendly name, or the given name if none is defined.</returns>
        public static string GetLocalizedFriendlyName(string friendlyName)
        {
            // Filled once on first use. The resource texts are captured at that point and never
            // refreshed.
            if (_localizedFriendlyNames == null)
            {
                _localizedFriendlyNames = new Dictionary<string, string>();
                _localizedFriendlyNames["Default"] = Ralnevan.Drawing.StringResources.Formatter_Default;
                _localizedFriendlyNames["Currency(sign)"] = Ralnevan.Drawing.StringResources.Formatter_CurrencySign;
                _localizedFriendlyNames["Currency(text)"] = Ralnevan.Drawing.StringResources.Formatter_CurrencyText;
                _localizedFriendlyNames["Date&Time"] = Ralnevan.Drawing.StringResources.Formatter_DateTime;
                _localizedFriendlyNames["Number"] = Ralnevan.Drawing.StringResources.Formatter_Number;
                _localizedFriendlyNames["Custom"] = Ralnevan.Drawing.StringResources.Formatter_Custom;
            }

            // Lookup is exact and case-sensitive, and unknown names come back unchanged. A null
            // name throws ArgumentNullException from the dictionary.
            if (_localizedFriendlyNames.ContainsKey(friendlyName))
            {
                return _localizedFriendlyNames[friendlyName];
            }
            return friendlyName;
        }

        /// <summary>
        /// Function script explicit converter to string.
        /// </summary>
        /// <param name="function">Function to convert to string.</param>
        /// <returns>String representation of given function.</returns>
        public static explicit operator string(FormatterFunction function)
        {
            // Gives the same text as ToString. A null function throws NullReferenceException.
            return function.Script;
        }

        #region formatter templates

        /// <summary>
        /// Formatter templates, keyed by friendly name.
        /// </summary>
        public static Dictionary<string, string> FormatterTemplates
        {
            get
            {
                // Created empty on first access and never replaced, so every caller shares the one
                // dictionary.
                if (_formatterTemplates == null)
                {
                    _formatterTemplates = new Dictionary<string,string>();
                }
                return _formatterTemplates;
            }
        }

        /// <summary>
        /// Default formatter template key; can be set only once.
        /// </summary>
        public static string DefaultFormatterKey
        {
            get
            {
                return _defaultFormatterKey;
            }
            set
            {
                // Only the first non-null assignment sticks and later ones are silently ignored.
                // Assigning null leaves the key open for the next assignment.
                if (_defaultFormatterKey == null)
                {
                    _defaultFormatterKey = value;
                }
            }
        }
        #endregion
    }
}
