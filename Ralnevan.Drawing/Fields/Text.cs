/*
 * Renders a text field whose content comes from a data source. Its look depends on either a
 * scalable font with a size, or a bitmap font with vertical and horizontal magnification. The
 * field keeps its own copies of size and magnifications and keeps them in step with the current
 * font through SetFont and a subscription to the font's PropertyChanged event, so they survive a
 * change of font kind. With a bitmap font in use, setting the direction, rotating, or switching
 * from a scalable font passes the angle through DirectionConverter. The explicit XML properties
 * rebuild the font from a name, size and magnifications and give the same font whichever order
 * those values arrive in.
 */
using System;
using System.Drawing;
using Ralnevan.Drawing.Base;
using Ralnevan.Drawing.Fonts;
using System.Drawing.Design;
using System.ComponentModel;
using Ralnevan.Drawing.Source;
using Ralnevan.Scripting.Shared.Rendering;

namespace Ralnevan.Drawing.Fields
{
    /// <summary>
    /// Normal text field.
    /// </summary>
    [LocalizedFriendlyName("Field_Text")]
    [SourceTypesNotAllowed(new Type[]{typeof(ImageFixSource)})]
    public class Text : SourceFieldBase, ITextXmlProperties
    {
        #region Members

        /// <summary>
        /// Text font.
        /// </summary>
        private FontBase _font;

        /// <summary>
        /// Text font size.
        /// </summary>
        private float _fontSize = 12;

        /// <summary>
        /// Vertical magnification of bitmapped text.
        /// </summary>
        private int _vMag = 1;

        /// <summary>
        /// Horizontal magnification of bitmapped text.
        /// </summary>
        private int _hMag = 1;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor of text data field.
        /// </summary>
        public Text() : this("Text") { }

        /// <summary>
        /// Constructor of text data field.
        /// </summary>
        /// <param name="text">Content string.</param>
        public Text(string text)
            : base()
        {
            // The given text becomes the sample content of a FixSource when formatter templates
            // exist at construction time, otherwise of a NullSource.
            if (Ralnevan.Drawing.Base.FormatterFunction.FormatterTemplates.Count != 0)
                Source = new FixSource(this, text);
            else
                Source = new NullSource(this, text);
        }

        #endregion

        #region Public part

        #region Sourcing properties
        /// <summary>
        /// Gets resolved text.
        /// </summary>
        [Browsable(false)]
        public string ResolvedText { get { return Source.GetText(); } }
        #endregion

        #region Layout properties
        /// <summary>
        /// Font of the field.
        /// </summary>
        [BindableBase.PropertySortOrder(5)]
        [Category("Layout"), DisplayName("Font"), Description("Scalable font or bitmap font.")]
        [DefaultValue(typeof(FontScaleable))]
        [TypeConverter(typeof(FontConverter))]
        public FontBase Font
        {
            get 
            {
                // The first read creates a default scalable font and subscribes to it, so this
                // getter never returns null.
                if (_font == null)
                {
                    _font = new FontScaleable("SatoSans.ttf", 12);
                    _font.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(_font_PropertyChanged);
                }

                return _font;
            }
            set
            {
                // SetFont does the real work; PropertyHasChanged is raised only after the new font
                // and its cached size or magnifications are in place.
                if (_font != value)
                {
                    SetFont(value);
                    PropertyHasChanged();
                }
            }
        }

        private void SetFont(FontBase font)
        {
            // Switching from a scalable to a bitmap font passes the current angle, in string form,
            // through DirectionConverter and announces the Direction change.
            if (font is FontBitmap && _font is FontScaleable)
            {
                _direction = (float)new DirectionConverter().ConvertFrom(_direction.ToString());
                PropertyHasChanged("Direction");
            }

            // Removing a new delegate with the same target and method unsubscribes the earlier
            // handler, so the old font no longer drives this field.
            if (_font != null)
                _font.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(_font_PropertyChanged);

            _font = font;

            if (_font != null)
                _font.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(_font_PropertyChanged);

            // Size is reset after the swap and before the cached values are copied from the new
            // font.
            ResetSize();

            // Magnifications or size are copied from the new font so the XML getters, and any font
            // later rebuilt from a name, reuse them.
            if (_font is FontBitmap)
            {
                _vMag = ((FontBitmap)_font).VerticalMag;
                _hMag = ((FontBitmap)_font).HorizontalMag;
            }
            else
                _fontSize = ((FontScaleable)_font).Size;
        }

        private void _font_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Any change on the current font resets size, refreshes the cached values, then raises
            // a change for Font so listeners see it as a change of this property.
            ResetSize();

            if (_font is FontScaleable)
            {
                FontScaleable fnt = _font as FontScaleable;
                _fontSize = fnt.Size;
            }
            else if (_font is FontBitmap)
            {
                FontBitmap fnt = _font as FontBitmap;
                _vMag = fnt.VerticalMag;
                _hMag = fnt.HorizontalMag;
            }

            PropertyHasChanged("Font");
        }

        /// <summary>
        /// Gets or sets rotation of the text.
        /// </summary>
        [DefaultValue(0.0f), TypeConverter(typeof(DirectionConverter)), Category("Layout"), DisplayName("Direction"), Description("Field rotation clockwise.")]
        [BindableBase.PropertySortOrder(13)]
        public override float Direction
        {
            get { return base.Direction; }
            set
            {
                if (_direction != value)
                {
                    // With a bitmap font, the stored angle is whatever DirectionConverter returns
                    // for the value's string form, not necessarily the value assigned.
                    if (_font is FontBitmap)
                        _direction = (float)new DirectionConverter().ConvertFrom(value.ToString());
                    else
                        _direction = value;
                    SetDirty();
                    PropertyHasChanged();
                }
            }
        }

        public override void Rotate(Point point, enumHandleID handle)
        {
            // Base rotation runs first; with a bitmap font the resulting angle is then passed
            // through DirectionConverter without a further notification.
            base.Rotate(point, handle);

            if (Font is FontBitmap)
                _direction = (float)new DirectionConverter().ConvertFrom(_direction.ToString());
        }

        #endregion
        #endregion

        #region Internal part

        internal override FieldPropertyList FillFieldPropertyList(FieldPropertyList pl)
        {
            try
            {
                // The list passed in is replaced by a fresh one from the base.
                pl = base.FillFieldPropertyList(null);

                string data;
                // Failure to resolve the source text does not abort the list: the exception is
                // stored under "exception" in place of "data", and colour and code page are still
                // added.
                try
                {
                    data = ResolvedText;
                    pl.Add("data", data);
                }
                catch (Exception ex)
                {
                    pl.Add("exception", ex);
                }

                // A non-empty visible override beats the field flag; Boolean.Parse throws
                // FormatException for anything but true or false, ignoring case.
                string visible = GetOverridedProperty("visible"); // if null thern return null; else return true or false
                bool enabled = (string.IsNullOrEmpty(visible)) ? _visible : Boolean.Parse(visible);
                Color colorEnabled = (enabled == true) ? _foreColor : _invisibleFieldBrush.Color;
                pl.Add("color", colorEnabled);

                // The code page entry is always UTF-8, whatever the font.
                pl.Add("codepage", "UTF-8");
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return pl;
        }

        /// <summary>
        /// Draw text to render context.
        /// </summary>
        /// <param name="dc">Render context.</param>
        /// <param name="bm">Bitmap to draw.</param>
        protected override void Draw(Graphics dc, Bitmap bm)
        {
            // Rejects a null bitmap, then draws it at the field's location using the bitmap's own
            // width and height.
            if (bm == null)
                throw new ArgumentException("Illegal render parameter.");

            // Draw Image
            try
            {
                DrawImage(dc, bm, new Rectangle(_location.X, _location.Y, bm.Width, bm.Height));
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Text field has fixed height and growable width once selected.
        /// </summary>
        protected override FieldBase.enumGripStyle GripStyle
        {
            get
            {
                // Only the right corner grip is offered.
                return enumGripStyle.RightCorner;
            }
        }
        #endregion

        #region Xml Properties

        [XmlNameMapping("name", "")]
        string IStandardXmlProperties.Name
        {
            get { return _name; }
            set { _name = value; }
        }

        [XmlNameMapping("hPos", 1)]
        int IStandardXmlProperties.HPosition
        {
            get { return _location.X; }
            // _location is a struct field, so its X is changed in place.
            set { _location.X = value; }
        }

        [XmlNameMapping("vPos", 1)]
        int IStandardXmlProperties.VPosition
        {
            get { return _location.Y; }
            set { _location.Y = value; }
        }

        [XmlNameMapping("fieldtype", "text")]
        string IStandardXmlProperties.FieldType
        {
            // The reported type is fixed at "text"; the setter ignores input.
            get { return "text"; }
            set { }
        }

        [XmlNameMapping("visible", "true")]
        bool IStandardXmlProperties.Visible
        {
            get { return _visible; }
            set { _visible = value; }
        }

        [XmlNameMapping("dir", 0)]
        int ITextXmlProperties.Dir
        {
            // Direction is truncated to int on output, e.g. 45.5 becomes 45.
            get { return (int)_direction; }
            set { _direction = value; }
        }

        [XmlNameMapping("anchor", "TOP_LEFT")]
        string ITextXmlProperties.Anchor
        {
            get { return TranslateAnchor(_anchorStyle); }
            set { _anchorStyle = TranslateAnchor(value); }
        }

        [XmlNameMapping("fonttype", "truetype")]
        string ITextXmlProperties.FontType
        {
            get
            {
                // Any font that is not FontScaleable is reported as "bitmap".
                if (Font is FontScaleable)
                    return "truetype";
                else
                    return "bitmap";
            }
        }

        [XmlNameMapping("font", "SatoSans.ttf")]
        string ITextXmlProperties.FontName
        {
            get
            {
                // Reading Font creates the default font if none exists; a font that is neither
                // scalable nor bitmap yields null.
                string bitmap = null;

                if (Font is FontScaleable)
                    return Font.Name;
                else if (Font is FontBitmap)
                    bitmap = Font.Name;

                return bitmap;
            }
            set
            {
                // Because Font is read here, a missing font is first replaced by the default, so a
                // name equal to the default's name changes nothing.
                if (Font.Name != value)
                {
                    string bitmap;
                    // A name found case-insensitively among the render engine's bitmap fonts
                    // yields a bitmap font with the engine's spelling and the stored
                    // magnifications; any other name becomes a scalable font at the stored size.
                    bitmap = GetBitmapFont(value);

                    if (bitmap != null)
                    {
                        SetFont(new FontBitmap(bitmap, _vMag, _hMag));
                    }
                    else
                        SetFont(new FontScaleable(value, _fontSize));

                    if (_font == null)
                        throw new ApplicationException("Unexpected font name.");
                }
            }
        }

        private string GetBitmapFont(string name)
        {
            // Returns the first case-insensitive match from the engine's list, or null when none
            // matches; name must not be null, since Equals is called on it.
            foreach (string s in CanvasCtl.RenderEngine.GetBitmapFonts())
            {
                if (name.Equals(s, StringComparison.CurrentCultureIgnoreCase))
                    return s;
            }

            return null;
        }

        [XmlNameMapping("size", 12)]
        float ITextXmlProperties.FontSize
        {
            get
            {
                // The size is truncated for output, e.g. 10.5 is reported as 10; bitmap fonts
                // always report 12.
                if (_font is FontScaleable)
                    return (int)_fontSize;
                else
                    return 12;
            }
            set
            {
                // The size is stored first so that a scalable font later built from a name uses
                // it; if no font exists yet, a default scalable font of this size is created.
                _fontSize = value;

                if (_font == null)
                    SetFont(new FontScaleable("SatoSans.ttf", _fontSize));
                else if (_font is FontScaleable)
                    ((FontScaleable)_font).Size = _fontSize;
            }
        }

        [XmlNameMapping("vMag", 1)]
        int ITextXmlProperties.VMag
        {
            get
            {
                if (_font is FontBitmap)
                    return _vMag;
                else
                    return 1;
            }
            set
            {
                // Stored even when the current font is scalable, so a bitmap font chosen later by
                // name picks it up; with a bitmap font it is pushed into the font at once.
                _vMag = value;

                if (_font is FontBitmap)
                    ((FontBitmap)_font).VerticalMag = _vMag;
            }
        }

        [XmlNameMapping("hMag", 1)]
        int ITextXmlProperties.HMag
        {
            get
            {
                if (_font is FontBitmap)
                    return _hMag;
                else
                    return 1;
            }
            set
            {
                // Follows the same rule as VMag for the horizontal factor.
                _hMag = value;

                if (_font is FontBitmap)
                    ((FontBitmap)_font).HorizontalMag = _hMag;
            }
        }

        #region IDataXmlProperties
        [XmlTraverseAttribute]
        SourceBase IDataXmlProperties.Source
        {
            // Goes through the Source property, so its setter logic applies on load.
            get { return Source; }
            set { Source = value; }
        }

        #endregion

        #endregion
    }
}
