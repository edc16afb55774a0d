/*
 * Represents a text box field whose text comes from a data source and is laid out inside a
 * margin-inset rectangle. Width and Height as seen by the designer include the margins, while
 * _width and _height hold only the inner area. Height is editable only in fit mode with Rows at 0;
 * otherwise it comes from the base FieldSize. The font may be scalable or bitmap, and the last
 * scalable size and bitmap magnifications are kept in fields so switching font kind restores them.
 * Change events from the font and margin objects are turned into this field's own notifications.
 * Explicit XML-mapped members read and write the backing fields directly.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Xml.Serialization;
using Ralnevan.Drawing.Base;
using Ralnevan.Drawing.Fonts;
using Ralnevan.Drawing.Source;
using Ralnevan.Scripting.Shared.Rendering;
using System.Drawing.Drawing2D;

namespace Ralnevan.Drawing.Fields
{
    /// <summary>
    /// Summary description for TextBox.
    /// </summary>
    [SourceTypesNotAllowed(typeof(ImageFixSource))]
    [LocalizedFriendlyName("Field_TextBox")]
    public class TextBox : SourceFieldBase, ITextBoxXmlProperties
    {
        /// <summary>
        /// Created on first read of Font when null; every font assigned through SetFont has its
        /// PropertyChanged subscribed to _font_PropertyChanged.
        /// </summary>
        private FontBase _font;
        /// <summary>
        /// Inner height excluding top and bottom margins; only used while Fit is true and Rows is
        /// 0.
        /// </summary>
        private int _height;
        private int _rows;
        private enumAnchorStyles _align;
        private enumStyle _style;
        private bool _fit;
        /// <summary>
        /// Inner width excluding left and right margins; the public Width adds the margins back.
        /// </summary>
        private int _width = 448;
        private string _delimiter = "\n";
        private char _hyphen = '-';
        private MarginObject _margin = MarginObject.Empty();
        /// <summary>
        /// Last scalable font size, kept so that loading a scalable font name through FontName can
        /// rebuild the font at this size.
        /// </summary>
        private float _fontSize = 12f;
        /// <summary>
        /// Last bitmap magnifications, kept so that loading a bitmap font name through FontName can
        /// rebuild the font with them.
        /// </summary>
        private int _vMag = 1;
        private int _hMag = 1;
        
        /// <summary>
        /// The margin subscription is made after the chained constructor has set up the source, so
        /// margin edits on a box built this way raise a "Margin" change on the text box.
        /// </summary>
        public TextBox() : this("TextBox") {
            _margin.PropertyChanged += new PropertyChangedEventHandler(_margin_PropertyChanged);
        }

        void _margin_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Re-raises any change of a margin side as a change of this field's Margin property.
            PropertyHasChanged("Margin");
        }

        public TextBox(string text) {
            // With at least one formatter template registered the text is wrapped in a FixSource,
            // otherwise in a NullSource.
            if (FormatterFunction.FormatterTemplates.Count > 0) {
                Source = new FixSource(this, text);
            } else {
                Source = new NullSource(this, text);
            }
        }

        [Browsable(false)]
        public string ResolvedText
        {
            get
            {
                // Asks the current source for its text each time; nothing is cached here, and
                // FillFieldPropertyList catches any exception this raises.
                return Source.GetText();
            }
        }

        //******************************************************************************************
        //  FONT 
        //******************************************************************************************
        [DisplayName("Font")]
        [DefaultValue(typeof(FontScaleable))]
        [BindableBase.PropertySortOrder(5)]
        [Category("Layout")]
        [Description("Scalable font or bitmap font.")]
        [TypeConverter(typeof(FontConverter))]
        public FontBase Font
        {
            get
            {
                // Lazily creates the default scalable font and subscribes to it, so reading Font
                // never returns null.
                if(_font == null) {
                    _font = new FontScaleable("SatoSans.ttf", 12);
                    _font.PropertyChanged+=new PropertyChangedEventHandler(_font_PropertyChanged);
                }
                return _font;
            }
            set
            {
                // Only a different instance goes through SetFont; assigning the same font object
                // again raises no event.
                if(_font != value) {
                    SetFont(value);
                    PropertyHasChanged();
                }
            }
        }

        private void SetFont(FontBase font) {
            // Only the switch from a scalable to a bitmap font passes the current direction
            // through DirectionConverter as a string and reports Direction changed; the Direction
            // setter does the same for every value while a bitmap font is set.
            if(font is FontBitmap && _font is FontScaleable) {
                _direction = (float)new DirectionConverter().ConvertFrom( _direction.ToString());
                PropertyHasChanged("Direction");
            }
            // Unsubscribes from the outgoing font before replacing it, so edits to a discarded
            // font no longer reach this field.
            if(_font != null) {_font.PropertyChanged-=new PropertyChangedEventHandler(_font_PropertyChanged);}
            _font=font;
            if(_font !=null) {
                _font.PropertyChanged+=new PropertyChangedEventHandler(_font_PropertyChanged);
            }
            // The size is reset before the size or magnification fields are copied from the new
            // font.
            ResetSize();
            if(_font is FontBitmap) {
                _vMag=((FontBitmap)_font).VerticalMag;
                _hMag=((FontBitmap)_font).HorizontalMag;
            } else {
                // Any font that is not a FontBitmap is treated as FontScaleable here and its size
                // remembered.
                _fontSize=((FontScaleable)_font).Size;
            }
        }

        //******************************************************************************************
        //  DIRECTION 
        //******************************************************************************************
        [TypeConverter(typeof(DirectionConverter))]
        [DefaultValue(0f)]
        [BindableBase.PropertySortOrder(13)]
        [Category("Layout")]
        [DisplayName("Direction")]
        [Description("Field rotation clockwise.")]
        public override float Direction
        {
            get
            {
                return base.Direction;
            }
            set
            {
                // Unchanged values are ignored, so no dirty marking or event happens.
                if(_direction != value) {
                    if(_font is FontBitmap) {
                        // With a bitmap font the requested angle is passed through
                        // DirectionConverter as a string, so the stored direction is the
                        // converter's result rather than the raw value.
                        _direction = (float)new DirectionConverter().ConvertFrom(value.ToString());
                    } else {
                        _direction=value;
                    }
                    // Marks the field dirty instead of calling ResetSize.
                    SetDirty();
                    PropertyHasChanged();
                }
            }
        }

        public override void Rotate(System.Drawing.Point point, enumHandleID handle)
        {
            // The base rotation sets the direction first; for bitmap fonts it is then passed
            // through DirectionConverter as in the Direction setter.
            base.Rotate(point, handle);
            if(Font is FontBitmap) {
                _direction = (float)new DirectionConverter().ConvertFrom(_direction.ToString());
            }
        }
        //******************************************************************************************
        //  SIZE 
        //******************************************************************************************
        [Browsable(false)]
        public System.Drawing.Size Size {
            get {
                // Returns the base _size field, while the setter goes through Width and Height, so
                // setting Height has no effect outside fit mode.
                return _size;
            }
            set {
                Width = value.Width;
                Height = value.Height;
            }
        }
        //******************************************************************************************
        //  WIDTH 
        //******************************************************************************************
        [BindableBase.PropertySortOrder(15)]
        [Category("Layout")]
        [DisplayName("Width")]
        [Description("Width of textbox (dots).")]
        [DefaultValue(448)]
        public int Width {
            get {
                // Outer width: e.g. _width 448 with left margin 10 and right margin 6 gives 464.
                return _width + Margin.Left + Margin.Right;
            }
            set {
                if(Width != value) {
                    // Stores the inner width: setting 500 with margins 10 and 6 leaves _width at
                    // 484; the comparison uses the outer Width so an equal outer value changes
                    // nothing.
                    _width=value - Margin.Left - Margin.Right;
                    PropertyHasChanged();
                }
            }
        }

        //******************************************************************************************
        //  HEIGHT 
        //******************************************************************************************
        [Category("Layout")]
        [BindableBase.PropertySortOrder(15)]
        [DisplayName("Height.")]
        [Description("Height of textbox (dots).")]
        public int Height {
            get {
                // Only fit mode with all rows uses the stored height; e.g. _height 90 with top 5
                // and bottom 5 gives 100.
                if (Fit && Rows == 0)
                {
                    return _height + Margin.Top + Margin.Bottom;
                }
                // In every other mode the height is whatever the base FieldSize reports.
                return FieldSize.Height;
            }
            set {
                // Outside fit mode with Rows 0 assignments are ignored; inside it, setting 100
                // with margins 5 and 5 stores 90.
                if (Height != value && Fit && Rows == 0)
                {
                    _height = value - Margin.Top - Margin.Bottom;
                    PropertyHasChanged();
                }
            }
        }

        //******************************************************************************************
        //  ROWS 
        //******************************************************************************************
        [Category("Layout")]
        [BindableBase.PropertySortOrder(16)]
        [DisplayName("Rows")]
        [Description("Number of rows to render. Set to 0 to render all.")]
        [DefaultValue(0)]
        public int Rows {
            get {
                return _rows;
            }
            set {
                if(_rows != value) {
                    _rows = value;
                    PropertyHasChanged();
                }
            }
        }

        //******************************************************************************************
        //  DELIMITER 
        //******************************************************************************************
        [TypeConverter(typeof(WritableTextStringConverter))]
        [Description("Delimiter to enforce line break.")]
        [BindableBase.PropertySortOrder(17)]
        [DefaultValue("\n")]
        [Category("Layout")]
        [DisplayName("Delimiter")]
        public string Delimiter {
            get {
                return _delimiter;
            }
            set {
                if(_delimiter != value) {
                    _delimiter = value;
                    PropertyHasChanged();
                }
            }
        }

        //******************************************************************************************
        //  HYPHEN 
        //******************************************************************************************
        [Description("Hyphen character.")]
        [BindableBase.PropertySortOrder(18)]
        [DisplayName("Hyphen")]
        [Category("Layout")]
        [DefaultValue('-')]
        public char Hyphen {
            get {
                return _hyphen;
            }
            set {
                if(_hyphen != value) {
                    _hyphen = value;
                    PropertyHasChanged();
                }
            }
        }

        //******************************************************************************************
        //  ALIGN 
        //******************************************************************************************
        [DisplayName("Align")]
        [BindableBase.PropertySortOrder(19)]
        [Category("Layout")]
        [Description("Align within textbox.")]
        [DefaultValue("TOP_LEFT")]
        public enumAnchorStyles Align {
            get {
                return _align;
            }
            set {
                if(_align != value) {
                    _align = value;
                    PropertyHasChanged();
                }
            }
        }

        //******************************************************************************************
        //  MARGIN 
        //******************************************************************************************
        [Description("Margin between textbox outer bound and text.")]
        [ReadOnly(true)]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        [BindableBase.PropertySortOrder(20)]
        [Category("Layout")]
        [DisplayName("Margin")]
        [DefaultValue("0;0;0;0")]
        public MarginObject Margin
        {
            get
            {
                return _margin;
            }
            set
            {
                // Compared by value through MarginObject.Equals, so an equal margin object leaves
                // the current one and its event subscription in place.
                if (!_margin.Equals(value))
                {
                    _margin = value;
                    PropertyHasChanged();
                }
            }
        }

        //******************************************************************************************
        //  STYLE 
        //******************************************************************************************
        [BindableBase.PropertySortOrder(21)]
        [DefaultValue("NORMAL")]
        [Category("Layout")]
        [DisplayName("Style")]
        [Description("Render style as NORMAL or INVERSE.")]
        public enumStyle Style {
            get {
                return _style;
            }
            set {
                if(_style != value) {
                    _style = value;
                    PropertyHasChanged();
                }
            }
        }

        //******************************************************************************************
        //  FIT 
        //******************************************************************************************
        [BindableBase.PropertySortOrder(22)]
        [Category("Layout")]
        [Description("Set true for automatic fit.")]
        [DefaultValue("false")]
        [DisplayName("Fit")]
        public bool Fit
        {
            get
            {
                return _fit;
            }
            set
            {
                if (_fit != value)
                {
                    _fit = value;
                    PropertyHasChanged();
                }
            }
        }

        //******************************************************************************************
        //  private 
        //******************************************************************************************        
        private void _font_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            // The size is reset first, then the remembered size or magnifications are refreshed
            // from the font, then the change is reported as a "Font" change.
            ResetSize();
            if(_font is FontScaleable) {
                FontScaleable font = _font as FontScaleable;
                _fontSize=font.Size;
            } else if(_font is FontBitmap) {
                FontBitmap font = _font as FontBitmap;
                _vMag=font.VerticalMag;
                _hMag=font.HorizontalMag;
            }
            PropertyHasChanged("Font");
        }

        internal override FieldPropertyList FillFieldPropertyList(FieldPropertyList pl)
        {
            try {
                // The passed-in list is not used; the list is rebuilt from the base with a null
                // argument and then extended.
                pl=base.FillFieldPropertyList(null);
                string text = null;
                try {
                    // A failure to resolve the text does not abort the list; the exception object
                    // is stored under "exception" instead of "data".
                    text=ResolvedText;
                    pl.Add("data", text);
                } catch(Exception ex) {
                    pl.Add("exception", ex);
                }
                // A non-empty "visible" override wins over _visible; bool.Parse accepts "true" or
                // "false" in any case and throws FormatException on anything else.
                string visibleOverride = GetOverridedProperty("visible");
                bool isVisible = string.IsNullOrEmpty(visibleOverride) ? _visible : bool.Parse(visibleOverride);
                // Hidden fields get the invisible-field brush colour instead of the fore colour.
                Color color = isVisible ? _foreColor : _invisibleFieldBrush.Color;
                pl.Add("color", color);
                // The code page is always reported as UTF-8, whatever the font.
                pl.Add("codepage", "UTF-8");
            } catch(Exception ex) {
                throw ex;
            }
            return pl;
        }


        protected override void Draw(System.Drawing.Graphics dc, Bitmap bm)
        {
            // A null bitmap is rejected before any drawing is attempted.
            if(bm == null) {
                throw new ArgumentException("Illegal render parameter.");
            }
            try {
                // The bitmap is drawn at the field location at its own pixel size, with no scaling
                // to the box size.
                DrawImage(dc, bm, new Rectangle(_location.X, _location.Y, bm.Width, bm.Height));
            } catch(Exception ex) {
                throw ex;
            }
        }

        protected override void ManageSize(RectangleF rect)
        {
            // Negative dimensions become 1; a zero width or height is kept as zero.
            Size size = rect.Size.ToSize();
            if(size.Width < 0) {
                size.Width=1;
            }
            if(size.Height < 0) {
                size.Height=1;
            }
            // Convert.ToInt32 rounds to the nearest integer, with halves going to the even value,
            // e.g. 10.5 becomes 10 and 11.5 becomes 12.
            _location=new Point(Convert.ToInt32(rect.Location.X), Convert.ToInt32(rect.Location.Y));
            // The rectangle is an outer size, so margins are subtracted to get the inner width.
            _width=size.Width - Margin.Left - Margin.Right;
            // Goes through the Height property, so the new height is kept only in fit mode with
            // Rows 0.
            Height = size.Height;
            ResetSize();
        }

        public override bool IsSelected
        {
            get
            {
                return base.IsSelected;
            }
            set
            {
                // A newly selected field always starts in resize mode; re-selecting an already
                // selected field keeps the mode.
                if (value && value != base.IsSelected)
                {
                    _sizeModeRotate = false;
                }
                base.IsSelected = value;
            }
        }

        public override void ToggleSizingMode()
        {
            // Only fit mode with all rows allows switching to rotate mode; any other layout forces
            // resize mode.
            if (Fit && Rows == 0)
            {
                _sizeModeRotate = !_sizeModeRotate;
            }
            else
            {
                _sizeModeRotate = false;
            }

        }    

        /// <summary>
        /// True when the grips rotate instead of resize; GripStyle and ToggleSizingMode read it.
        /// </summary>
        private bool _sizeModeRotate = false;
        protected override enumGripStyle GripStyle
        {
            get
            {
                // In fit mode with all rows, rotate mode shows only the right corner grip and
                // resize mode shows grips on every corner and side.
                if (Fit && Rows == 0)
                {
                    if (_sizeModeRotate)
                    {
                        return enumGripStyle.RightCorner;
                    }
                    return enumGripStyle.AllCorners | enumGripStyle.AllSides;
                }
                // Any other layout shows the Horizontal and RightCorner grips.
                return enumGripStyle.Horizontal | enumGripStyle.RightCorner;
            }
        }

        //******************************************************************************************
        //  PROPERTIES 
        //******************************************************************************************
        [XmlNameMapping("name", "")]
        string IStandardXmlProperties.Name {
            get {
                return _name;
            }
            set {
                _name=value;
            }
        }
        [XmlNameMapping("hPos", 1)]
        int IStandardXmlProperties.HPosition {
            get {
                return _location.X;
            }
            set {
                // _location is a Point field, so setting X changes it in place and keeps Y.
                _location.X=value;
            }
        }

        [XmlNameMapping("vPos", 1)]
        int IStandardXmlProperties.VPosition {
            get {
                return _location.Y;
            }
            set {
                _location.Y=value;
            }
        }
        [XmlNameMapping("fieldtype", "textbox")]
        string IStandardXmlProperties.FieldType {
            get {
                // Always "textbox"; the empty setter ignores the XML value.
                return "textbox";
            }
            set { }
        }

        [XmlNameMapping("visible", "true")]
        bool IStandardXmlProperties.Visible {
            get {
                return _visible;
            }
            set {
                _visible=value;
            }
        }        
        [XmlNameMapping("dir", 0)]
        int ITextBoxXmlProperties.Dir {
            get {
                // The float direction is truncated on save, e.g. 90.6 becomes 90.
                return (int)_direction;
            }
            set {
                // Direct write: unlike the Direction property this skips the bitmap-font
                // conversion, dirty marking and notification.
                _direction=value;
            }
        }

        [XmlNameMapping("anchor", "TOP_LEFT")]
        string ITextBoxXmlProperties.Anchor {
            get {
                return TranslateAnchor(_anchorStyle);
            }
            set {
                // TranslateAnchor maps between the anchor text and _anchorStyle in both
                // directions.
                _anchorStyle=TranslateAnchor(value);
            }
        }

        [XmlNameMapping("fonttype", "truetype")]
        string ITextBoxXmlProperties.FontType {
            get {
                // Reading Font creates the default scalable font if none exists, so a box without
                // a font saves "truetype".
                return Font is FontScaleable ? "truetype" : "bitmap";
            }
        }

        [XmlNameMapping("font", "SatoSans.ttf")]
        string ITextBoxXmlProperties.FontName {
            get {
                string fn = null;
                // Both branches read Font.Name; null is returned only for a font of neither kind.
                if(Font is FontScaleable) {
                    fn=Font.Name;
                } else if(Font is FontBitmap) {
                    fn=Font.Name;
                }
                return fn;
            }
            set {
                // A name matching a bitmap font known to the render engine creates a FontBitmap
                // with the remembered magnifications, otherwise a FontScaleable at the remembered
                // size.
                if(Font.Name != value) {
                    string bitmapFontName = GetBitmapFont(value);
                    if(bitmapFontName != null) {
                        SetFont(new FontBitmap(bitmapFontName, _vMag, _hMag));
                    } else {
                        SetFont(new FontScaleable(value, _fontSize));
                    }
                    if(_font == null) {
                        throw new ApplicationException("Unexpected font name.");
                    }
                }
            }
        }

        private string GetBitmapFont(string name) {
            // Matching uses current-culture case-insensitive comparison and returns the engine's
            // own spelling, e.g. a lower-case name maps to the listed capitalisation.
            foreach(string fn in CanvasCtl.RenderEngine.GetBitmapFonts()) {
                if(name.Equals(fn, StringComparison.CurrentCultureIgnoreCase)) {
                    return fn;
                }
            }
            // Null means the name is not a bitmap font, which FontName then treats as a scalable
            // font name.
            return null;
        }


        [XmlNameMapping("size", 12)]
        float ITextBoxXmlProperties.FontSize {
            get {
                // Scalable sizes are truncated when saved, e.g. 10.5 becomes 10; bitmap fonts
                // always report 12.
                return _font is FontScaleable ? (int)_fontSize : 12;
            }
            set {
                // The size is remembered even for a bitmap font, so a later switch to a scalable
                // font uses it.
                _fontSize=value;
                if(_font == null) {
                    // With no font yet, loading a size creates the default scalable font at that
                    // size.
                    SetFont(new FontScaleable("SatoSans.ttf", _fontSize));
                } else {
                    if(_font is FontScaleable) {
                        ((FontScaleable)_font).Size=_fontSize;
                    }
                }
            }
        }

        [XmlNameMapping("vMag", 1)]
        int ITextBoxXmlProperties.VMag {
            get {
                // Non-bitmap fonts report 1; the setter still stores the value for a later bitmap
                // font.
                return _font is FontBitmap ? _vMag : 1;
            }
            set {
                _vMag=value;
                if(_font is FontBitmap) {
                    ((FontBitmap)_font).VerticalMag=_vMag;
                }
            }
        }

        [XmlNameMapping("hMag", 1)]
        int ITextBoxXmlProperties.HMag {
            get {
                // Same rule as VMag: 1 unless a bitmap font is set.
                return _font is FontBitmap ? _hMag : 1;
            }
            set {
                _hMag=value;
                if(_font is FontBitmap) {
                    ((FontBitmap)_font).HorizontalMag=_hMag;
                }
            }
        }

        [XmlNameMapping("width", 448)]
        int ITextBoxXmlProperties.Width {
            get {
                // Saves the inner width without margins, matching the XML default of 448 for
                // _width.
                return _width;
            }
            set {
                _width=value;
            }
        }

        [XmlNameMapping("height", 0)]
        int ITextBoxXmlProperties.Height {
            get
            {
                // The height is saved only in fit mode with all rows; every other layout writes 0.
                if (Fit && Rows == 0)
                {
                    return _height;
                }
                return 0;
            }
            set
            {
                _height = value;
            }
        }

        [XmlNameMapping("rows", 0)]
        int ITextBoxXmlProperties.Rows {
            get {
                return _rows;
            }
            set {
                _rows=value;
            }
        }

        [XmlNameMapping("delimiter", "\n")]
        string ITextBoxXmlProperties.Delimiter {
            get {
                return _delimiter;
            }
            set {
                _delimiter=value;
            }
        }

        [XmlNameMapping("hyphen", "-")]
        string ITextBoxXmlProperties.Hyphen {
            get {
                return _hyphen.ToString();
            }
            set {
                // Only the first character is kept; an empty string leaves the current hyphen
                // unchanged.
                if(value.Length > 0) {
                    _hyphen=value[0];
                }
            }
        }

        [XmlNameMapping("align", "TOP_LEFT")]
        string ITextBoxXmlProperties.Align {
            get {
                // Align is kept apart from the field anchor but uses the same TranslateAnchor
                // mapping.
                return TranslateAnchor(_align);
            }
            set {
                _align=TranslateAnchor(value);
            }
        }

        [XmlNameMapping("topMargin", 0)]
        int ITextBoxXmlProperties.TopMargin {
            get {
                return _margin.Top;
            }
            set {
                // Setting a side raises the margin's own change event, which this box turns into a
                // Margin notification when it subscribed in the constructor.
                _margin.Top=value;
            }
        }

        [XmlNameMapping("bottomMargin", 0)]
        int ITextBoxXmlProperties.BottomMargin {
            get {
                return _margin.Bottom;
            }
            set {
                _margin.Bottom=value;
            }
        }

        [XmlNameMapping("leftMargin", 0)]
        int ITextBoxXmlProperties.LeftMargin {
            get {
                return _margin.Left;
            }
            set {
                _margin.Left=value;
            }
        }

        [XmlNameMapping("rightMargin", 0)]
        int ITextBoxXmlProperties.RightMargin {
            get {
                return _margin.Right;
            }
            set {
                _margin.Right=value;
            }
        }

        [XmlNameMapping("style", "NORMAL")]
        string ITextBoxXmlProperties.Style {
            get {
                // TranslateStyle maps between enumStyle and its text form in both directions.
                return TranslateStyle(_style);
            }
            set {
                _style=TranslateStyle(value);
            }
        }

        [XmlNameMapping("fit", false)]
        bool ITextBoxXmlProperties.Fit {
            get {
                return _fit;
            }
            set {
                // Direct write with no notification, unlike the Fit property.
                _fit=value;
            }
        }

        /// <summary>
        /// XmlTraverse marks the data source as a nested object for the XML walker to descend into.
        /// </summary>
        [XmlTraverse]
        SourceBase IDataXmlProperties.Source {
            get {
                return Source;
            }
            set {
                Source=value;
            }
        }

        //******************************************************************************************
        //  MARGIN OBJECT 
        //******************************************************************************************
        public class MarginObject : BindableBase {
            private int _top;
            private int _bottom;
            private int _left;
            private int _right;

            public MarginObject(int top, int bottom, int left, int right) {
                _top=top;
                _bottom=bottom;
                _left=left;
                _right=right;
            }

            public int Top {
                get {
                    return _top;
                }
                set {
                    // Each side raises a change only when its value differs, so assigning the same
                    // value is silent.
                    if(_top != value) {
                        _top = value;
                        PropertyHasChanged();
                    }
                }
            }

            public int Bottom {
                get {
                    return _bottom;
                }
                set {
                    if(_bottom != value) {
                        _bottom = value;
                        PropertyHasChanged();
                    }
                }
            }

            public int Left {
                get {
                    return _left;
                }
                set {
                    if(_left != value) {
                        _left = value;
                        PropertyHasChanged();
                    }
                }
            }

            public int Right {
                get {
                    return _right;
                }
                set {
                    if(_right != value) {
                        _right = value;
                        PropertyHasChanged();
                    }
                }
            }

            public static MarginObject Empty() {
                // Returns a new all-zero instance each call, so boxes never share a margin object.
                return new MarginObject(0, 0, 0, 0);
            }

            public override bool Equals(object obj) {
                MarginObject other = obj as MarginObject;
                if(other == null) {
                    return false;
                }
                // Value equality over all four sides; a null or non-margin argument is never
                // equal.
                return other.Top == Top && other.Bottom == Bottom && other.Left == Left && other.Right == Right;
            }

            public override int GetHashCode() {
                // Hashes the concatenated side values, so equal margins always hash alike;
                // different margins such as 1,11,0,0 and 11,1,0,0 both give "11100".
                return (Top.ToString() + Bottom.ToString() + Left.ToString() + Right.ToString()).GetHashCode();
            }

            public override string ToString() {
                // Order is top, bottom, left, right with a trailing separator, e.g. 1;2;3;4;
                return string.Format("{0};{1};{2};{3};", Top, Bottom, Left, Right);
            }
        }

        /// <summary>
        /// Values 0 and 1 are the two render styles the Style property and its XML mapping switch
        /// between.
        /// </summary>
        public enum enumStyle {
            Normal = 0,
            Inverse = 1
        }
    }
}
