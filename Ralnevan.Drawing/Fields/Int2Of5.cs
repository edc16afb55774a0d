/*
 * Interleaved 2 of 5 field with four layout settings: height, bar ratio, narrow width and
 * human-readable text. It starts with sample digits from a source chosen by whether formatter
 * templates exist. Each public setter returns early on an equal value, and otherwise stores the
 * value, calls ResetSize, then raises PropertyHasChanged. Explicit interface members expose the
 * same fields to XML mapping but assign them directly without those calls. ManageSize is
 * overridden with an empty body.
 */
using System.ComponentModel;
using Ralnevan.Drawing.Localization;
using System.Drawing.Design;
using Ralnevan.Drawing.Source;

namespace Ralnevan.Drawing.Fields
{
    /// <summary>
    /// Interleaved 2 of 5 barcode implementation.
    /// </summary>
    [Base.FriendlyName("Interleaved 2 of 5")]
    public class Int2Of5 : Base.BarcodeBase, ICode39CodabarI2Of5XmlProperties
    {
        /// <summary>
        /// Backing field for the <see cref="Height">Height</see> property.
        /// </summary>
        protected float _height = 50;

        /// <summary>
        /// Backing field for the <see cref="BarRatio">BarRatio</see> property.
        /// </summary>
        protected string _barRatio = "1:2";

        /// <summary>
        /// Backing field for the <see cref="NarrowWidth">NarrowWidth</see> property.
        /// </summary>
        protected int _narrowWidth = 2;

        /// <summary>
        /// Backing field for the <see cref="HumanReadable">HumanReadable</see> property.
        /// </summary>
        protected bool _humanReadable = true;

        /// <summary>
        /// Creates new instance of <see cref="Int2Of5"/> class.
        /// </summary>
        public Int2Of5()
        {
            // With FormatterTemplates still empty, its state after lazy creation, a NullSource is
            // made; otherwise a FixSource. Both receive this field and "1234567890".
            this.Source = Base.FormatterFunction.FormatterTemplates.Count == 0 ? (Base.SourceBase)new NullSource(this, "1234567890") : (Base.SourceBase)new FixSource(this, "1234567890");
        }

        /// <summary>
        /// Forwards to the base; BarcodeType below reads and writes through it.
        /// </summary>
        public override string Symbology
        {
            get
            {
                return base.Symbology;
            }
            set
            {
                base.Symbology = value;
            }
        }

        /// <summary>
        /// Barcode height.
        /// </summary>
        [DisplayName("Height")]
        [Description("Barcode height.")]
        [Category("Layout")]
        [DefaultValue(50)]
        [PropertySortOrder(14)]
        public virtual float Height
        {
            get
            {
                return _height;
            }
            set
            {
                // Compared as floats, so 50 versus 50.0 is treated as no change and nothing is
                // recalculated.
                if (_height != value)
                {
                    _height = value;
                    // The field is stored first so ResetSize reads the new height, and the change
                    // is announced only after that.
                    ResetSize();
                    this.PropertyHasChanged();
                }
            }
        }

        /// <summary>
        /// Barcode ratio.
        /// </summary>
        [DisplayName("BarRatio")]
        [Description("Barcode ratio.")]
        [Category("Layout")]
        [DefaultValue("1:2")]
        [TypeConverter(typeof(BarRatioConverter))]
        [PropertySortOrder(15)]
        public virtual string BarRatio
        {
            get
            {
                return _barRatio;
            }
            // BarRatio is held as text such as "1:2"; the TypeConverter attribute hands editing to
            // BarRatioConverter, and this setter stores whatever string it receives.
            set
            {
                // This is an ordinary string comparison, so "1:2" and "1: 2" count as different
                // values and would trigger a resize.
                if (_barRatio != value)
                {
                    _barRatio = value;
                    ResetSize();
                    this.PropertyHasChanged();
                }
            }
        }

        /// <summary>
        /// Barcode X dimension.
        /// </summary>
        [DisplayName("Narrow width")]
        [Description("Barcode X dimension.")]
        [Category("Layout")]
        [DefaultValue(2)]
        [PropertySortOrder(16)]
        public virtual int NarrowWidth
        {
            get
            {
                return _narrowWidth;
            }
            set
            {
                // Skips work on an unchanged width; otherwise it stores the width, recalculates
                // size and then notifies, like the other layout setters.
                if (_narrowWidth != value)
                {
                    _narrowWidth = value;
                    ResetSize();
                    this.PropertyHasChanged();
                }
            }
        }

        /// <summary>
        /// Enable human readable.
        /// </summary>
        [DisplayName("Human readable")]
        [Description("Enable human readable.")]
        [Category("Layout")]
        [DefaultValue(true)]
        [PropertySortOrder(17)]
        public virtual bool HumanReadable
        {
            get
            {
                return _humanReadable;
            }
            set
            {
                // Toggling the flag resizes as well as notifies; setting it to its current value
                // does neither.
                if (_humanReadable != value)
                {
                    _humanReadable = value;
                    ResetSize();
                    this.PropertyHasChanged();
                }
            }
        }

        /// <summary>
        /// Size management; no size is calculated for this barcode.
        /// </summary>
        /// <param name="rect">Template field bound size.</param>
        protected override void ManageSize(System.Drawing.RectangleF rect)
        {
        }

        #region IStandardXmlProperties Members

        [Base.XmlNameMapping("name", "")]
        string IStandardXmlProperties.Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }

        [Base.XmlNameMapping("vPos", 100)]
        int IStandardXmlProperties.VPosition
        {
            get
            {
                return _location.Y;
            }
            set
            {
                // Y is replaced and X kept: (8,12) with 90 becomes (8,90).
                _location = new System.Drawing.Point(_location.X, value);
            }
        }

        [Base.XmlNameMapping("hPos", 100)]
        int IStandardXmlProperties.HPosition
        {
            get
            {
                return _location.X;
            }
            set
            {
                _location = new System.Drawing.Point(value, _location.Y);
            }
        }

        [Base.XmlNameMapping("fieldtype", "")]
        string IStandardXmlProperties.FieldType
        {
            // Fixed at "barcode"; the empty setter drops incoming values.
            get
            {
                return "barcode";
            }
            set
            {
            }
        }

        [Base.XmlNameMapping("visible", "true")]
        bool IStandardXmlProperties.Visible
        {
            get
            {
                return _visible;
            }
            set
            {
                _visible = value;
            }
        }

        #endregion
        #region IBarcodeXmlProperties Members

        [Base.XmlNameMapping("dir", 0)]
        int IBarcodeXmlProperties.Dir
        {
            get
            {
                // _direction is read as an int cast and written back straight from the int.
                return (int)_direction;
            }
            set
            {
                _direction = value;
            }
        }

        [Base.XmlNameMapping("anchor", "TOP_LEFT")]
        string IBarcodeXmlProperties.Anchor
        {
            // TranslateAnchor turns the stored style into text on read and text into a style on
            // write.
            get
            {
                return TranslateAnchor(_anchorStyle);
            }
            set
            {
                _anchorStyle = TranslateAnchor(value);
            }
        }

        [Base.XmlNameMapping("barcode", "int2of5")]
        string IBarcodeXmlProperties.BarcodeType
        {
            get
            {
                return Symbology;
            }
            // Writes through Symbology, which in turn writes the base property.
            set
            {
                Symbology = value;
            }
        }
        #endregion
        #region ICode39CodabarI2Of5XmlProperties Members

        [Base.XmlNameMapping("height", 50)]
        int ICode39CodabarI2Of5XmlProperties.Height
        {
            // The float height is truncated for this int view: a height of 50.7 reads as 50.
            // Writing 50 stores 50.0.
            get
            {
                return (int)_height;
            }
            set
            {
                _height = value;
            }
        }

        [Base.XmlNameMapping("narrowWidth", 2)]
        int ICode39CodabarI2Of5XmlProperties.NarrowWidth
        {
            get
            {
                return _narrowWidth;
            }
            // Assigns directly; no ResetSize or PropertyHasChanged follows, unlike the public
            // NarrowWidth setter.
            set
            {
                _narrowWidth = value;
            }
        }

        /// <summary>
        /// The mapping pairs this bool with the text "true", while the public property uses the
        /// bool default true.
        /// </summary>
        [Base.XmlNameMapping("humanreadable", "true")]
        bool ICode39CodabarI2Of5XmlProperties.HumanReadable
        {
            get
            {
                return _humanReadable;
            }
            set
            {
                _humanReadable = value;
            }
        }

        [Base.XmlNameMapping("barRatio", "1:2")]
        string ICode39CodabarI2Of5XmlProperties.BarRatio
        {
            get
            {
                return _barRatio;
            }
            // The ratio string is stored without passing through BarRatioConverter or the change
            // check in the public setter.
            set
            {
                _barRatio = value;
            }
        }

        #endregion
        #region IDataXmlProperties Members

        [Base.XmlTraverse]
        Base.SourceBase IDataXmlProperties.Source
        {
            get
            {
                return Source;
            }
            // Assigns through the public Source property used by the constructor.
            set
            {
                Source = value;
            }
        }
        #endregion
    }
}
