/*
 * An EAN-8 barcode field that keeps height, bar width and a human-readable flag in protected
 * fields. Grid-facing properties resize and notify on a real change, while the explicit XML
 * binding properties write the same fields silently. The binding layer maps standard placement
 * data (name, position, visibility), barcode direction, anchor and type, and the data source.
 * BarcodeType routes through the overridden Symbology, which only passes through to the base. The
 * constructor seeds the source with "12345670", choosing FixSource or NullSource by whether
 * formatter templates exist.
 */
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using System.ComponentModel;
using Ralnevan.Drawing.Base;
using Ralnevan.Drawing.Source;

namespace Ralnevan.Drawing.Fields
{
    [FriendlyName("EAN8")]
    public class Ean8 : BarcodeBase, IEanUpcBooklandFieldXmlProperties, IBarcodeXmlProperties, IStandardXmlProperties, IDataXmlProperties
    {
        /// <summary>
        /// Height is a float here but an int in the XML binding, so fractional heights are
        /// truncated when read through that binding.
        /// </summary>
        protected float _height = 50;
        protected int _narrowWidth = 2;
        protected bool _humanReadable = true;

        public Ean8()
        {
            // The choice depends on global template state at construction time; with zero
            // templates the field gets a NullSource carrying the same initial data.
            if (Ralnevan.Drawing.Base.FormatterFunction.FormatterTemplates.Count != 0)
            {
                this.Source = new FixSource(this, "12345670");
            }
            else
            {
                this.Source = new NullSource(this, "12345670");
            }
        }

        #region Public propoperties - From drawing API

        /// <summary>
        /// Adds no behaviour: get and set both pass straight to the base Symbology, so the field
        /// acts exactly as with the inherited property.
        /// </summary>
        public override string Symbology
        {
            get { return base.Symbology; }
            set { base.Symbology = value; }
        }

        #endregion

        #region Public properties - From XML file

        [System.ComponentModel.Category("Layout")]
        [BindableBase.PropertySortOrder(14)]
        [DisplayName("Height")]
        [Description("Barcode height.")]
        [DefaultValue(50)]
        public virtual float Height
        {
            get { return _height; }
            // The equality check means assigning the current value does nothing. A different value
            // triggers ResetSize first and PropertyHasChanged second.
            set { if (_height != value) { _height = value; ResetSize(); PropertyHasChanged(); } }
        }

        [BindableBase.PropertySortOrder(15)]
        [System.ComponentModel.Category("Layout")]
        [DisplayName("Narrow width")]
        [Description("Barcode X dimension.")]
        [DefaultValue(2)]
        public virtual int NarrowWidth
        {
            get { return _narrowWidth; }
            set { if (_narrowWidth != value) { _narrowWidth = value; ResetSize(); PropertyHasChanged();} }
        }

        [DefaultValue(true)]
        [System.ComponentModel.Category("Layout")]
        [DisplayName("Human readable")]
        [Description("Enable human readable.")]
        [BindableBase.PropertySortOrder(16)]
        public virtual bool HumanReadable
        {
            get { return _humanReadable; }
            // Like the other layout setters, toggling this resets the cached size.
            set { if (_humanReadable != value) { _humanReadable = value; ResetSize(); PropertyHasChanged(); } }
        }


        #endregion

        #region Bindings

        // Stadard bindings

        [XmlNameMapping("name", "")]
        string IStandardXmlProperties.Name
        {
            // The explicit bindings below assign fields directly, so loading from XML neither
            // resizes nor raises PropertyHasChanged.
            get { return _name; }
            set { _name = value; }
        }

        [XmlNameMapping("vPos", 100)]
        int IStandardXmlProperties.VPosition
        {
            get { return _location.Y; }
            // Replaces the whole location, keeping X and taking the new Y, since Point is a value
            // type.
            set { _location = new Point(_location.X, value); }
        }

        [XmlNameMapping("hPos", 100)]
        int IStandardXmlProperties.HPosition
        {
            get { return _location.X; }
            set { _location = new Point(value, _location.Y ); }
        }

        [XmlNameMapping("fieldtype", "")]
        string IStandardXmlProperties.FieldType
        {
            // The field type is fixed at "barcode"; the setter accepts and drops whatever the file
            // holds.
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
            // Converts the stored anchor style to its text form and parses text back into a style,
            // with "TOP_LEFT" as the mapped default.
            get { return TranslateAnchor(_anchorStyle); }
            set { _anchorStyle = TranslateAnchor(value); }
        }

        [XmlNameMapping("barcode", "ean8")]
        string IBarcodeXmlProperties.BarcodeType
        {
            // Unlike the other bindings this uses the Symbology property, so it passes through the
            // override above into the base.
            get { return this.Symbology; }
            set { this.Symbology = value; }
        }

        /// <summary>
        /// Height
        /// </summary>
        [XmlNameMapping("height", 50)]
        int IEanUpcBooklandFieldXmlProperties.Height
        {
            // Cast to int for XML, so a grid height of 50.5 is read back as 50.
            get { return (int)_height; }
            set { _height = value; }
        }

        [XmlNameMapping("narrowWidth", 2)]
        int IEanUpcBooklandFieldXmlProperties.NarrowWidth
        {
            get { return _narrowWidth; }
            set { _narrowWidth = value; }
        }

        [XmlNameMapping("humanreadable", true)]
        bool IEanUpcBooklandFieldXmlProperties.HumanReadable
        {
            get { return _humanReadable; }
            set { _humanReadable = value; }
        }

        /// <summary>
        /// BindTraverse to source object instance
        /// </summary>
        [XmlTraverse]
        SourceBase IDataXmlProperties.Source
        {
            // Uses the Source property rather than a field, so the inherited setter handles the
            // assigned source.
            get { return this.Source; }
            set { this.Source = value; }
        }

        #endregion
    }
}
