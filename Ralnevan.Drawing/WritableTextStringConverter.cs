/*
 * Converts text to and from an escaped form that fits on one line in a property grid. Newline,
 * carriage return and backslash become two-character escapes, and other characters below '@'
 * become a backslash plus a three-digit decimal code. ConvertTo escapes the text and ConvertFrom
 * reverses it.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Text;

namespace Ralnevan.Drawing
{
    public class WritableTextStringConverter : StringConverter
    {
        #region Converter

        /// <summary>
        /// Every source type is accepted, because ConvertFrom only uses the value's ToString
        /// result.
        /// </summary>
        public override bool CanConvertFrom(ITypeDescriptorContext context,
            Type sourceType)
        {
            return true;
        }

        public override bool CanConvertTo(ITypeDescriptorContext context,
            Type destinationType)
        {
            return base.CanConvertTo(context, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context,
            CultureInfo culture, object value)
        {
            return ConvertFromWritableStr(value.ToString());
        }

        /// <summary>
        /// The destination type is not checked, so the result is always the escaped form of
        /// value.ToString().
        /// </summary>
        public override object ConvertTo(ITypeDescriptorContext context,
            CultureInfo culture, object value, Type destinationType)
        {
            return ConvertToWritableStr(value.ToString());
        }

        /// <summary>
        /// Converts special chars as text representations
        /// </summary>
        private string ConvertToWritableStr(string s)
        {
            StringBuilder construct = new StringBuilder();
            int loop = 0;
            for (loop = 0; loop <= s.Length - 1; loop++) {
                // Characters below '@' include all control characters, digits, space and most
                // punctuation. Backslash is escaped too, so a literal backslash cannot be read
                // back as the start of an escape.
                if (s[loop] < '@' || s[loop] == '\\') {
                    switch (s[loop]) {
                        case '\n':
                            construct.Append("\\n");
                            break;
                        case '\r':
                            construct.Append("\\r");
                            break;
                        case '\\':
                            construct.Append("\\\\");
                            break;
                        default:
                            construct.Append('\\');
                            // The char's two bytes, read back as an Int16, give its code padded to
                            // three digits. For example, a tab (code 9) becomes \009 and a space
                            // (code 32) becomes \032.
                            byte[] b = BitConverter.GetBytes(s[loop]);
                            construct.AppendFormat("{0:d3}", BitConverter.ToInt16(b, 0));
                            break;
                    }
                } else {
                    construct.Append(s[loop]);
                }
            }
            return construct.ToString();
        }

        /// <summary>
        /// Converts special chars from text representations
        /// </summary>
        private string ConvertFromWritableStr(string s)
        {
            StringBuilder construct = new StringBuilder();
            int loop = 0;
            for (loop = 0; loop <= s.Length - 1; loop++) {
                if (s[loop] == '\\' & loop + 1 < s.Length) {
                    switch (s[loop + 1]) {
                        case 'n':
                            construct.Append("\n");
                            loop++;
                            break;
                        case 'r':
                            construct.Append("\r");
                            loop++;
                            break;
                        case '\\':
                            construct.Append("\\");
                            loop++;
                            break;
                        default:
                            //Convert the three digit numeric code into its character; any other text is kept.
                            byte bWilltoprint;
                            // At least three characters must follow the backslash, and they must
                            // parse as a byte from 0 to 255. Otherwise only the backslash is
                            // copied, and the following characters are read as plain text, so \999
                            // stays \999.
                            if (loop + 3 >= s.Length || !Byte.TryParse(s.Substring(loop + 1, 3), out bWilltoprint)) {
                                construct.Append(s[loop]);
                                break;
                            }
                            // The parsed code goes into the low byte with a zero high byte, so on
                            // a little-endian machine \032 yields a space, matching
                            // ConvertToWritableStr.
                            byte[] b = new byte[2];
                            b[0] = bWilltoprint;
                            char printchar = BitConverter.ToChar(b, 0);

                            construct.Append(printchar);
                            // Together with the loop increment, this skips the backslash and its
                            // three digits.
                            loop += 3;
                            break;
                    }
                } else {
                    construct.Append(s[loop]);
                }
            }
            return construct.ToString();
        }

        #endregion
    }
}
