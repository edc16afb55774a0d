/*
 * A QR code barcode field whose layout is set by cell size, error-correction level and data
 * encoding. Grid-facing properties compare against the stored value and, on a change, call
 * ResetSize and then PropertyHasChanged. Type converters supply the choices for correction level
 * and encoding. The explicit interface properties bind the same fields to XML names and defaults
 * and write them without resizing or notifying. The constructor seeds the data source with
 * "123456ABCDEF", choosing FixSource when formatter templates are loaded and NullSource otherwise.
 */
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using System.ComponentModel;
using Ralnevan.Drawing.Base;
using Ralnevan.Drawing.Source;

namespace Ralnevan.Drawing.Fields
{
    [FriendlyName("QRCode")]
    public class QRCode : BarcodeBase, IQrcodeXmlProperties, IBarcodeXmlProperties, IStandardXmlProperties, IDataXmlProperties
    {
        /// <summary>
        /// Defaults here (4, "M", 4) match both the DefaultValue attributes and the XML mapping
        /// defaults below.
        /// </summary>
        protected int _cellSize = 4;
        protected string _correctionLevel = "M";
        protected int _encoding = 4;

        public QRCode()
        {
            // Template presence is checked once here; templates loaded later do not change the
            // source type of an existing field.
            if (Ralnevan.Drawing.Base.FormatterFunction.FormatterTemplates.Count != 0)
            {
                this.Source = new FixSource(this, "123456ABCDEF");
            }
            else
            {
                this.Source = new NullSource(this, "123456ABCDEF");
            }
        }

        #region Public propoperties - From drawing API

        /// <summary>
        /// Passes get and set straight to the base, so Symbology behaves as inherited.
        /// </summary>
        public override string Symbology
        {
            get { return base.Symbology; }
            set { base.Symbology = value; }
        }

        #endregion

        #region Public properties - From XML file

        [BindableBase.PropertySortOrder(14)]
        [System.ComponentModel.Category("Layout")]
        [DisplayName("Cell Size")]
        [Description("Barcode cell size (1-32).")]
        [DefaultValue(4)]
        public virtual int CellSize
        {
            get { return _cellSize; }
            // The setter stores any int without checking it. It resizes and notifies only when the
            // value actually differs.
            set { if (_cellSize != value) { _cellSize = value; ResetSize(); PropertyHasChanged(); } }
        }

        [System.ComponentModel.Category("Layout")]
        [BindableBase.PropertySortOrder(15)]
        [DisplayName("Correction level")]
        [Description("Barcode redundancy.")]
        [DefaultValue("M")]
        [TypeConverter(typeof(QrCodeCorrectionLevelConverter))]
        public virtual string Correctionlevel
        {
            get { return _correctionLevel; }
            // String != compares by value, so assigning an equal string that is a different
            // instance still counts as no change.
            set { if (_correctionLevel != value) { _correctionLevel = value; ResetSize(); PropertyHasChanged(); } }
        }

        [Description("Barcode data encoding.")]
        [System.ComponentModel.Category("Layout")]
        [DisplayName("Encoding")]
        [DefaultValue(4)]
        [TypeConverter(typeof(QrCodeEncodingConverter))]
        [BindableBase.PropertySortOrder(16)]
        public virtual int Encoding
        {
            get { return _encoding; }
            // The TypeConverter lists the allowed encodings for the grid, but this setter itself
            // stores any int.
            set { if (_encoding != value) { _encoding = value; ResetSize(); PropertyHasChanged(); } }
        }
        #endregion

        #region Bindings

        // Stadard bindings

        [XmlNameMapping("name", "")]
        string IStandardXmlProperties.Name
        {
            // The explicit bindings below assign backing fields directly, so loading from XML
            // skips ResetSize and PropertyHasChanged.
            get { return _name; }
            set { _name = value; }
        }

        [XmlNameMapping("vPos", 100)]
        int IStandardXmlProperties.VPosition
        {
            get { return _location.Y; }
            // A new Point is built with the old X and the loaded Y, because Point is a struct.
            set { _location = new Point(_location.X, value); }
        }

        [XmlNameMapping("hPos", 100)]
        int IStandardXmlProperties.HPosition
        {
            get { return _location.X; }
            set { _location = new Point(value, _location.Y); }
        }

        [XmlNameMapping("fieldtype", "")]
        string IStandardXmlProperties.FieldType
        {
            // Always "barcode"; the setter ignores the loaded value.
            get { return "barcode"; }
            set { ; }
        }

        [XmlNameMapping("visible", "true")]
        bool IStandardXmlProperties.Visible
        {
            get { return _visible; }
            set { _visible = value; }
        }

        // IBarcodeXmlProperties

        [XmlNameMapping("dir", 0)]
        int IBarcodeXmlProperties.Dir
        {
            get { return (int)_direction; }
            set { _direction = value; }
        }

        [XmlNameMapping("anchor", "TOP_LEFT")]
        string IBarcodeXmlProperties.Anchor
        {
            // TranslateAnchor maps the anchor style to its string form for saving and parses the
            // string back on load.
            get { return TranslateAnchor(_anchorStyle); }
            set { _anchorStyle = TranslateAnchor(value); }
        }

        [XmlNameMapping("barcode", "qrcode")]
        string IBarcodeXmlProperties.BarcodeType
        {
            // Routed through Symbology so the override, which defers to the base, handles the
            // value.
            get { return this.Symbology; }
            set { this.Symbology = value; }
        }

        /// <summary>
        /// CellSize
        /// </summary>
        [XmlNameMapping("cellSize", 4)]
        int IQrcodeXmlProperties.CellSize
        {
            // Unlike CellSize in the grid, this write does not trigger a resize.
            get { return _cellSize; }
            set { _cellSize = value; }
        }

        /// <summary>
        /// CorrectionLevel
        /// </summary>
        [XmlNameMapping("correctionLevel", "M")]
        string IQrcodeXmlProperties.CorrectionLevel
        {
            get { return _correctionLevel; }
            // Any string from the file is stored as is; only the grid's converter limits the
            // choices.
            set { _correctionLevel = value; }
        }

        /// <summary>
        /// Encoding
        /// </summary>
        [XmlNameMapping("encoding", 4)]
        int IQrcodeXmlProperties.Encoding
        {
            get { return _encoding; }
            set { _encoding = value; }
        }

        /// <summary>
        /// BindTraverse to source object instance
        /// </summary>
        [XmlTraverse]
        SourceBase IDataXmlProperties.Source
        {
            // Goes through the Source property, so the inherited setter processes the loaded
            // source.
            get { return this.Source; }
            set { this.Source = value; }
        }

        #endregion
    }
}
