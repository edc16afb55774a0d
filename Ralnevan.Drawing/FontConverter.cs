/*
 * A property-grid converter for font properties that turns font objects into display names and
 * names back into fonts. Bitmap fonts convert by their own name. Scalable fonts convert to a
 * typeface name obtained from a cache or, on a miss, from the static ResolveFontname event, and
 * successful lookups are cached. Parsing a name first checks the bitmap font list, which must be
 * set with SetBitmapFontList beforehand, and otherwise reverse-looks up the cache, so only
 * typefaces already resolved can be parsed back. GetStandardValues records the current size or
 * magnification in static fields that later ConvertFrom calls and the dropdown list reuse.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Drawing;
using System.Drawing.Design;
using Ralnevan.Drawing.Fonts;
using Ralnevan.Scripting.Shared.Rendering;

namespace Ralnevan.Drawing
{
    public class FontConverter : ExpandableObjectConverter
    {
        /// <summary>
        /// Reports FontBase and FileInfo as targets, but ConvertTo itself only handles string
        /// output for the two font kinds and passes everything else to the base.
        /// </summary>
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            if (destinationType == typeof(FontBase))
                return true;
            if (destinationType == typeof(FileInfo))
                return true;
            return base.CanConvertTo(context, destinationType);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is FontBitmap)
            {
                FontBitmap f = value as FontBitmap;
                // A bitmap font displays under its own Name, which is also the name
                // IsValidBitmapFont matches when parsing.
                return f.Name;
            }
            if (destinationType == typeof(string) && value is FontScaleable)
            {
                FontScaleable f = value as FontScaleable;
                // find corresponding name
                string name = this.GetTypefaceName(f.Name);
                // When no typeface name could be found, a fixed default typeface name is shown
                // instead of the file name.
                if (String.IsNullOrEmpty(name))
                    name = "Sato Sans";
                return name;
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }


        public override bool CanConvertFrom(ITypeDescriptorContext context, System.Type sourceType)
        {
            if (sourceType == typeof(string))
                return true;
            return base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value.GetType() == typeof(string))
            {
                string file = null;
                // Bitmap names are tried first. IsValidBitmapFont throws if SetBitmapFontList was
                // never called or was given an empty array, and the new font takes the
                // magnification last stored by GetStandardValues.
                if (IsValidBitmapFont(value.ToString() ))
                {
                    FontBase bitmap = new FontBitmap(value.ToString() , _vMag, _hMag);
                    return bitmap;
                }
                else
                {
                    // Reverse lookup only succeeds for typefaces already cached by
                    // GetTypefaceName; a name never displayed before, or any name after ClearCash,
                    // fails here.
                    file = GetFontFilename(value.ToString() );
                    if (file == null)
                        throw new ApplicationException("Font loopup failed");
                }
                // Uses the static _size, so the new font gets the size of the font last inspected
                // in GetStandardValues, or 12 by default.
                FontBase font = new FontScaleable(file, _size);
                return font;
            }
            return base.ConvertFrom(context, culture, value);
        }

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            // True only for properties declared as FontBase; this method reads context without a
            // null check.
            if (context.PropertyDescriptor.PropertyType == typeof(FontBase))
                return true;
            return false;
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            if (context != null && context.PropertyDescriptor.PropertyType == typeof(FontBase))
            {
                FontBase font = (FontBase)context.PropertyDescriptor.GetValue(context.Instance);
                if (font is FontScaleable)
                {
                    // Relies on ToString giving semicolon-separated fields with the size second.
                    // For example, a string whose second field is "14" sets _size to 14.
                    // float.Parse uses the current culture.
                    _size = float.Parse(font.ToString().Split(';')[1]);
                }
                else if (font is FontBitmap)
                {
                    // For bitmap fonts the second and third fields are the vertical and horizontal
                    // magnification, e.g. fields "name;2;3" give _vMag 2 and _hMag 3.
                    _vMag = int.Parse(font.ToString().Split(';')[1]);
                    _hMag = int.Parse(font.ToString().Split(';')[2]);
                }
            }
            else
            {
                // Without a usable context the static values fall back to size 12 and
                // magnification 1 by 1.
                _size = 12;
                _vMag = 1;
                _hMag = 1;
            }

            // Lists every scalable font from the render engine at the current size, followed by
            // every bitmap font at the current magnification.
            List<FontBase> fontList = new List<FontBase>();
            foreach (string fontFilename in CanvasCtl.RenderEngine.GetScaleableFonts())
            {
                fontList.Add(new FontScaleable(fontFilename, _size));
            }

            foreach (string fontName in CanvasCtl.RenderEngine.GetBitmapFonts())
            {
                fontList.Add(new FontBitmap(fontName, _vMag, _hMag));
            }

            return new StandardValuesCollection(fontList);
        }

        /// <summary>
        /// If true the user is only allowed to select from the standard values.
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            // Non-exclusive, so the user may also type a name, which then goes through
            // ConvertFrom.
            return false;
        }

        /// <summary>
        /// Static and shared by every converter instance: written by GetStandardValues and read by
        /// ConvertFrom and the value list.
        /// </summary>
        private static float _size = 12;
        private static int _vMag = 1;
        private static int _hMag = 1;

        /// <summary>
        /// Stays null until SetBitmapFontList is called, and IsValidBitmapFont throws while it is
        /// null or empty.
        /// </summary>
        private static List<string> _bitmapFonts = null;

        public static void SetBitmapFontList(string[] fontsNames)
        {
            // Replaces any earlier list with a new list built from the array.
            _bitmapFonts = new List<string>(fontsNames);
        }

        /// <summary>
        /// Maps font file name to typeface name, filled only by GetTypefaceName with non-empty
        /// results.
        /// </summary>
        private static CaseInsensitiveDictionary<string> _fontCash = new CaseInsensitiveDictionary<string>();

        public static bool IsValidBitmapFont(string name)
        {
            if (_bitmapFonts == null || _bitmapFonts.Count == 0)
                throw new ApplicationException("Bitmap font list not initiated.");
            // List<string>.Contains uses ordinal, case-sensitive string equality.
            return _bitmapFonts.Contains(name);
        }

        /// <summary>
        /// Reverse lookup
        /// </summary>
        /// <param name="typeface"></param>
        /// <returns></returns>
        private string GetFontFilename(string typeface)
        {
            // search for the key
            if (_fontCash.ContainsValue(typeface))
            {
                // Linear scan returning the first file whose cached typeface equals the name
                // exactly; if two files share a typeface, enumeration order decides.
                foreach (KeyValuePair<string, string> entry in _fontCash)
                {
                    if (entry.Value.Equals(typeface))
                        return entry.Key;
                }
            }
            return null;
        }

        private string GetTypefaceName(string fontFilename)
        {
            string typefaceName = null;
            // On a cache hit no event is raised. On a miss the event handler supplies the name,
            // and only non-empty names are cached, so unresolved files are asked about again next
            // time.
            if (_fontCash.ContainsKey(fontFilename) )
            {
                typefaceName =  _fontCash[fontFilename];
            }
            else
            {
                ResolveFontnameEventArgs e = new ResolveFontnameEventArgs(fontFilename);
                OnResolveFontname(this, e);
                typefaceName = e.TypefaceName;
                if (! String.IsNullOrEmpty(typefaceName))
                    _fontCash.Add(fontFilename, typefaceName);
            }
            return typefaceName;
        }

        /// <summary>
        /// After clearing, names must be resolved again through ConvertTo before ConvertFrom can
        /// parse scalable typefaces.
        /// </summary>
        public static void ClearCash()
        {
            _fontCash.Clear();
        }

        /// <summary>
        /// Passed to ResolveFontname handlers: the converter fills FontFilename and reads
        /// TypefaceName back after the event returns.
        /// </summary>
        public class ResolveFontnameEventArgs : EventArgs
        {
            private string _fontFilename;
            private string _typefaceName;

            public ResolveFontnameEventArgs(string fontFilename)
            {
                _fontFilename = fontFilename;
            }

            /// <summary>
            /// Short filename of font adjacent to application.
            /// </summary>
            public string FontFilename
            {
                get { return _fontFilename; }
                set { _fontFilename = value; }
            }
            /// <summary>
            /// The user will return the font face name representing the filefont. For example
            /// the string "Arial" is returned for the filename "arial.ttf". 
            /// This string is whats displayed in the printer label builder.
            /// </summary>
            public string TypefaceName
            {
                get { return _typefaceName; }
                set { _typefaceName = value; }
            }
        }

        /// <summary>
        /// Static, so one subscription serves every FontConverter instance.
        /// </summary>
        public static event EventHandler<ResolveFontnameEventArgs> ResolveFontname;
        protected void OnResolveFontname(object sender, ResolveFontnameEventArgs e)
        {
            // With no subscribers TypefaceName stays null, nothing is cached, and ConvertTo shows
            // the default name.
            if (ResolveFontname != null)
                ResolveFontname(sender, e);
        }
    }
}
