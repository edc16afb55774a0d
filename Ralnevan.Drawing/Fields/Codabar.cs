/*
 * Describes a Codabar barcode field that adds height, a wide-to-narrow bar ratio, a narrow bar
 * width and a human-readable flag to BarcodeBase. Each setting is exposed twice. The public
 * properties feed a property grid and, only when the value actually changes, call ResetSize and
 * then PropertyHasChanged. The explicit interface properties map the same backing fields to XML
 * names with defaults. Their setters write the fields directly, so loading from XML triggers
 * neither a size reset nor a change notification per attribute.
 */
using Ralnevan.Drawing.Base;
using System.Drawing.Design;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using Ralnevan.Drawing.Source;
using Ralnevan.Scripting.Shared.Rendering;

namespace Ralnevan.Drawing.Fields
{
    /// <summary>
    /// Codabar barcode field.
    /// </summary>
    [FriendlyName("Codabar")]
    public class Codabar : BarcodeBase, ICode39CodabarI2Of5XmlProperties
    {
        /// <summary>
        /// Barcode height.
        /// </summary>
        protected float _height = 50;

        /// <summary>
        /// Defines the ratio between the width of wide and narrow bars in the barcode.
        /// </summary>
        protected string _barRatio = "1:2";

        /// <summary>
        /// Barcode X dimension in dots.
        /// </summary>
        protected int _narrowWidth = 2;

        /// <summary>
        /// If enabled adds human readable message of the barcode right under the barcode bars.
        /// </summary>
        protected bool _humanReadable = true;

        /// <summary>
        /// Default constructor of Codabar barcode field.
        /// </summary>
        public Codabar()
        {
            // The sample content goes into a FixSource when any formatter template is registered,
            // otherwise into a NullSource; the static template list is read once, at construction.
            if (Ralnevan.Drawing.Base.FormatterFunction.FormatterTemplates.Count != 0)
                Source = new FixSource(this, "A123456789B");
            else
                Source = new NullSource(this, "A123456789B");
        }

        /// <summary>
        /// Defines barcode type .i.e. Code128 and Code39 and ...
        /// </summary>
        public override string Symbology
        {
            // Only forwards to the base implementation in both directions.
            get { return base.Symbology; }
            set { base.Symbology = value; }
        }

        /// <summary>
        /// Barcode height.
        /// </summary>
        [DisplayName("Height")]
        [BindableBase.PropertySortOrder(14)]
        [Category("Layout"), Description("Barcode height.")]
        [DefaultValue(50)]
        public virtual float Height
        {
            get { return _height; }
            set
            {
                // The inequality guard keeps an unchanged assignment from resetting size or
                // raising a change notification.
                if (_height != value)
                {
                    _height = value;
                    // ResetSize runs before PropertyHasChanged, so any handler reacting to the
                    // change runs after the size reset.
                    ResetSize();
                    PropertyHasChanged();
                }
            }
        }

        /// <summary>
        /// Defines the ratio between the width of wide and narrow bars in the barcode.
        /// These parameters apply to Code 39 and Codabar barcodes. The value of n is either 2.0 (the default) or 3.0.
        /// </summary>
        [DefaultValue("1:2")]
        [BindableBase.PropertySortOrder(15)]
        [TypeConverter(typeof(BarRatioConverter))]
        [Category("Layout"), DisplayName("BarRatio"), Description("Barcode ratio.")]
        public virtual string BarRatio
        {
            get { return _barRatio; }
            set
            {
                // The ratio is compared as a string, so two spellings of the same ratio count as
                // different values and both lead to ResetSize.
                if (_barRatio != value)
                {
                    _barRatio = value;
                    ResetSize();
                    PropertyHasChanged();
                }
            }
        }

        /// <summary>
        /// Barcode X dimension. In dots.
        /// </summary>
        [Category("Layout"), DisplayName("Narrow bar"), Description("Barcode X dimension.")]
        [BindableBase.PropertySortOrder(16)]
        [DefaultValue(2)]
        public virtual int NarrowWidth
        {
            get { return _narrowWidth; }
            set
            {
                if (_narrowWidth != value)
                {
                    _narrowWidth = value;
                    ResetSize();
                    PropertyHasChanged();
                }
            }
        }

        /// <summary>
        /// Add text to barcode in plain view.
        /// </summary>
        [Category("Layout"), DisplayName("Human readable"), Description("Enable human readable.")]
        [DefaultValue(true)]
        [BindableBase.PropertySortOrder(17)]
        public virtual bool HumanReadable
        {
            get { return _humanReadable; }
            set
            {
                if (_humanReadable != value)
                {
                    _humanReadable = value;
                    ResetSize();
                    PropertyHasChanged();
                }
            }
        }

        #region Xml Properties

        [XmlNameMapping("name", "")]
        string IStandardXmlProperties.Name
        {
            get { return _name; }
            set { _name = value; }
        }

        [XmlNameMapping("vPos", 100)]
        int IStandardXmlProperties.VPosition
        {
            get { return _location.Y; }
            // The Point is rebuilt with the existing X, so setting vPos never moves the field
            // horizontally.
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
            // Always reports "barcode"; the setter discards input, so a value read from XML cannot
            // change the type.
            get { return "barcode"; }
            set { }
        }

        [XmlNameMapping("visible", "true")]
        bool IStandardXmlProperties.Visible
        {
            get { return _visible; }
            set { _visible = value; }
        }

        [XmlNameMapping("dir", 0)]
        int IBarcodeXmlProperties.Dir
        {
            // The float direction is truncated when written out, e.g. 90.7 becomes 90; an integer
            // read back is widened to float.
            get { return (int)_direction; }
            set { _direction = value; }
        }

        [XmlNameMapping("anchor", "TOP_LEFT")]
        string IBarcodeXmlProperties.Anchor
        {
            // TranslateAnchor converts between the anchor style and its string form in both
            // directions.
            get { return TranslateAnchor(_anchorStyle); }
            set { _anchorStyle = TranslateAnchor(value); }
        }

        [XmlNameMapping("barcode", "codabar")]
        string IBarcodeXmlProperties.BarcodeType
        {
            // Routed through Symbology rather than a field, so the XML value passes through the
            // base class setter.
            get { return this.Symbology; }
            set { this.Symbology = value; }
        }

        [XmlNameMapping("height", 50)]
        int ICode39CodabarI2Of5XmlProperties.Height
        {
            // Height is a float internally but an int in XML, so 50.9 is written as 50 and loses
            // its fraction on a round trip.
            get { return (int)_height; }
            set { _height = value; }
        }

        [XmlNameMapping("narrowWidth", 2)]
        int ICode39CodabarI2Of5XmlProperties.NarrowWidth
        {
            // Unlike the public NarrowWidth, this setter neither resets size nor raises a change
            // notification; the same holds for the flag and ratio below.
            get { return _narrowWidth; }
            set { _narrowWidth = value; }
        }

        [XmlNameMapping("humanreadable", true)]
        bool ICode39CodabarI2Of5XmlProperties.HumanReadable
        {
            get { return _humanReadable; }
            set { _humanReadable = value; }
        }

        [XmlNameMapping("barRatio", "1:2")]
        string ICode39CodabarI2Of5XmlProperties.BarRatio
        {
            get { return _barRatio; }
            set { _barRatio = value; }
        }

        #region IDataXmlProperties

        [XmlTraverseAttribute]
        SourceBase IDataXmlProperties.Source
        {
            // Reads and writes through the Source property, not a field, so any logic in its
            // setter also runs on load.
            get { return Source; }
            set { Source = value; }
        }

        #endregion

        #endregion
    }
}
