using System;
using System.Text.RegularExpressions;
using System.Resources;

namespace Ralnevan.Drawing.Localization
{
    /// <summary>
    /// A DefaultValueAttribute whose displayed default and comment text are looked up through
    /// Localization under the given key.
    /// </summary>
    public class LocalizedDefaultValueAttribute : System.ComponentModel.DefaultValueAttribute 
    {
        private string _key;
        private bool _isLocalized = false;
        private object _locValue;
        private bool _isTextLocalized = false;
        /// <summary>
        /// Format used when no translation exists. Any replacement must keep {0} as its only
        /// placeholder.
        /// </summary>
        private string _text = "Default value is {0}.";

        /// <summary>
        /// Initializes a new instance of the LocalizedDefaultValueAttribute class using the specified value.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public LocalizedDefaultValueAttribute(string key, bool value):base(value)
        {
            _key = key;
        }
        /// <summary>
        /// Initializes a new instance of the LocalizedDefaultValueAttribute class using the specified value.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public LocalizedDefaultValueAttribute(string key, byte value):base(value)
        {
            _key = key;
        }
        /// <summary>
        /// Initializes a new instance of the LocalizedDefaultValueAttribute class using the specified value.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public LocalizedDefaultValueAttribute(string key, char value):base(value)
        {
            _key = key;
        }
        /// <summary>
        /// Initializes a new instance of the LocalizedDefaultValueAttribute class using the specified value.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public LocalizedDefaultValueAttribute(string key, double value):base(value)
        {
            _key = key;
        }
        /// <summary>
        /// Initializes a new instance of the LocalizedDefaultValueAttribute class using the specified value.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public LocalizedDefaultValueAttribute(string key, short value):base(value)
        {
            _key = key;
        }
        /// <summary>
        /// Initializes a new instance of the LocalizedDefaultValueAttribute class using the specified value.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public LocalizedDefaultValueAttribute(string key, int value):base(value)
        {
            _key = key;
        }
        /// <summary>
        /// Initializes a new instance of the LocalizedDefaultValueAttribute class using the specified value.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public LocalizedDefaultValueAttribute(string key, long value):base(value)
        {
            _key = key;
        }
        /// <summary>
        /// Initializes a new instance of the LocalizedDefaultValueAttribute class using the specified value.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public LocalizedDefaultValueAttribute(string key, object value):base(value)
        {
            _key = key;
        }
        /// <summary>
        /// Initializes a new instance of the LocalizedDefaultValueAttribute class using the specified value.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public LocalizedDefaultValueAttribute(string key, float value):base(value)
        {
            _key = key;
        }
        /// <summary>
        /// Initializes a new instance of the LocalizedDefaultValueAttribute class using the specified value.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public LocalizedDefaultValueAttribute(string key, string value): base(value)
        {
            _key = key;
        }
        /// <summary>
        /// Initializes a new instance of the LocalizedDefaultValueAttribute class using the specified value.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="type"></param>
        /// <param name="value"></param>
        public LocalizedDefaultValueAttribute(string key, Type type, string value):base(type, value)
        {
            _key = key;
        }

        public object LocValue
        {
            get
            {
                // Only strings containing something other than digits, '/' and '.' are translated.
                // For example, "12.5" and "1/2" are kept, while "Left" is translated. Translation
                // happens once per attribute, and the result is reused.
                if (!_isLocalized && this.Value is string && Regex.IsMatch(Value.ToString(), @"[^0-9/.]|\s"))
                {
                    _isLocalized = true;
                    _locValue = Localization.GetLocalizedString(_key, Value.ToString());
                    return _locValue;
                }
                else
                    if (_locValue == null)
                    {
                        // Non-string and numeric-looking defaults are shown unchanged.
                        return this.Value;
                    }
                    else
                        return _locValue;
            }


        }

        /// <summary>
        /// Gets the default value of the property this attribute is bound to.
        /// </summary>
        public override object Value
        {
            get
            {
                return base.Value;
            }
        }

        public string GetComment()
        {
            if (!_isTextLocalized)
            {
                // The key uses the runtime type name, so each subclass gets its own text key.
                _text = Localization.GetLocalizedString(String.Format("{0}.text", this.GetType().Name), _text);
            }
            // For example, "Default value is {0}." with "Left" gives "Default value is Left.". A
            // translated format with {1} or higher throws.
            return String.Format(_text, LocValue.ToString());
        }
    
    }
}
