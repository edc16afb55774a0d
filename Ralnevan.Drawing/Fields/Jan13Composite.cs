/*
 * Defines the JAN13 Composite barcode field with sample data, bar height and narrow bar width,
 * exposed to the property grid and through explicit XML mapping interfaces. Its explicit
 * BarcodeType property carries the "jan13c" name by which BarcodeBase identifies the type. It has
 * no human-readable switch, and no XML mapping in this class covers the height. The layout setters
 * call ResetSize and notify listeners; the XML setters assign fields directly.
 */
using Ralnevan.Drawing.Base;
using System.Drawing.Imaging;
using System.ComponentModel;
using System.Drawing;
using Ralnevan.Drawing.Source;

namespace Ralnevan.Drawing.Fields
{
    /// <summary>
    /// Represent a JAN13 Composite field.
    /// Inherits <see cref="BarcodeBase"/>.
    /// </summary>
    [FriendlyName("JAN13 Composite")]
    public class Jan13Composite : BarcodeBase, IEanUpcCompositeXmlProperties, IBarcodeXmlProperties, IStandardXmlProperties, IDataXmlProperties
    {
        #region Code:

        /// <summary>
        /// Default constructor, initializes default values.
        /// </summary>
        public Jan13Composite()
            : base()
        {
            // The sample holds two parts separated by '|'; it goes into a FixSource when formatter
            // templates exist and into a NullSource otherwise.
            if (FormatterFunction.FormatterTemplates.Count != 0)
                this.Source = new FixSource(this, "987654321098|ABC123");
            else
                this.Source = new NullSource(this, "987654321098|ABC123");
        }

        #endregion

        #region Locals:
        /// <summary>
        /// Defaults that equal the DefaultValue attributes on Height and NarrowWidth.
        /// </summary>
        protected float _height = 50;
        protected int _narrowWidth = 2;
        #endregion

        #region Public Properties:

        override public string Symbology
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
        [Category("Layout")]
        [Description("Barcode height.")]
        [BindableBase.PropertySortOrder(14)]
        [DisplayName("Height")]
        [DefaultValue(50)]
        virtual public float Height
        {
            get { return _height; }
            set
            {
                // Unchanged values are ignored; on a change ResetSize runs before the
                // notification.
                if (_height != value)
                {
                    _height = value;
                    ResetSize();
                    PropertyHasChanged();
                }
            }
        }

        /// <summary>
        /// Narrow width.
        /// </summary>
        [DisplayName("Narrow Width")]
        [DefaultValue(2)]
        [BindableBase.PropertySortOrder(15)]
        [Category("Layout")]
        [Description("Barcode X dimension.")]
        virtual public int NarrowWidth
        {
            get { return _narrowWidth; }
            set
            {
                // Same order as Height: ResetSize first, then listeners are notified.
                if (_narrowWidth != value)
                {
                    _narrowWidth = value;
                    ResetSize();
                    PropertyHasChanged();
                }
            }
        }
        #endregion

        #region *** IStandardXmlProperties Interface implementation:

        /// <summary>
        /// The XML name is stored directly, with no change notification.
        /// </summary>
        [XmlNameMapping("name", "")]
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

        [XmlNameMapping("vPos", 100)]
        int IStandardXmlProperties.VPosition
        {
            get
            {
                return _location.Y;
            }
            set
            {
                // vPos and hPos each replace one coordinate of _location and keep the other: hPos
                // 40 on (10,20) gives (40,20).
                _location = new Point(_location.X, value);
            }
        }

        [XmlNameMapping("hPos", 100)]
        int IStandardXmlProperties.HPosition
        {
            get
            {
                return _location.X;
            }
            set
            {
                _location = new Point(value, _location.Y);
            }
        }

        [XmlNameMapping("fieldtype", "")]
        string IStandardXmlProperties.FieldType
        {
            get
            {
                // Always "barcode"; incoming values are discarded by the empty setter.
                return "barcode";
            }
            set
            {
            }
        }

        /// <summary>
        /// The attribute default "jan13c" is what BarcodeBase reads to find this type; the getter
        /// returns the current Symbology.
        /// </summary>
        [XmlNameMapping("barcode", "jan13c")]
        string IBarcodeXmlProperties.BarcodeType
        {
            get { return this.Symbology; }
            set { this.Symbology = value; }
        }

        [XmlNameMapping("visible", "true")]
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

        #region *** IBarcodeXmlProperties Interface implementation:
        [XmlNameMapping("anchor", "TOP_LEFT")]
        string IBarcodeXmlProperties.Anchor
        {
            // TranslateAnchor converts between anchor strings such as "TOP_LEFT" and the stored
            // anchor style.
            set { _anchorStyle = TranslateAnchor(value); }
            get { return TranslateAnchor(_anchorStyle); }
        }

        [XmlNameMapping("dir", 0)]
        int IBarcodeXmlProperties.Dir
        {
            // The direction is truncated toward zero when read (90.4 becomes 90) and stored
            // without DirectionConverter normalization.
            get { return (int)_direction; }
            set { _direction = value; }
        }
        #endregion

        #region *** IEanUpcCompositeXmlProperties Interface Implementaton:

        /// <summary>
        /// Writes _narrowWidth without ResetSize or notification, unlike the NarrowWidth property.
        /// </summary>
        [XmlNameMapping("narrowWidth", 2)]
        int IEanUpcCompositeXmlProperties.NarrowWidth
        {
            get { return _narrowWidth; }
            set { _narrowWidth = value; }
        }
        #endregion

        #region *** IDataXmlProperties Interface implementation:

        [XmlTraverse]
        SourceBase IDataXmlProperties.Source
        {
            get
            {
                return Source;
            }
            set
            {
                // Uses the Source property so the loaded source gets its Parent and event
                // handlers.
                Source = value;
            }
        }
        #endregion
    }
}
