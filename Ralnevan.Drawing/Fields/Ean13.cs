/*
 * Defines the EAN13 barcode field: sample data, bar height, narrow bar width and a human-readable
 * switch. These appear both as property-grid properties and as explicit XML mapping interfaces
 * whose XmlNameMapping attributes give each XML attribute name and its default. The explicit
 * BarcodeType property carries the "ean13" name that BarcodeBase reads by reflection to identify
 * this type. The layout setters call ResetSize and raise change notifications. The XML interface
 * setters write the fields directly and do neither.
 */
using Ralnevan.Drawing.Base;
using System.Drawing.Imaging;
using System.ComponentModel;
using System.Drawing;
using Ralnevan.Drawing.Source;

namespace Ralnevan.Drawing.Fields
{
    /// <summary>
    /// Represent an EAN13 field.
    /// Inherits <see cref="BarcodeBase"/>.
    /// </summary>
    [FriendlyName("EAN13")]
    public class Ean13 : BarcodeBase, IEanUpcBooklandFieldXmlProperties, IBarcodeXmlProperties, IStandardXmlProperties, IDataXmlProperties
    {
        #region Code:
        /// <summary>
        /// Default constructor, initializes default values.
        /// </summary>
        public Ean13()
            : base()
        {
            // The sample text goes into a FixSource when formatter templates are loaded and into a
            // NullSource otherwise; as the first assignment it raises no notification.
            if (FormatterFunction.FormatterTemplates.Count != 0)
                this.Source = new FixSource(this, "1234567890128");
            else
                this.Source = new NullSource(this, "1234567890128");
        }
        #endregion
        #region Locals:
        /// <summary>
        /// These defaults equal the XML defaults below: height 50, narrowWidth 2, humanreadable
        /// true.
        /// </summary>
        protected float _height = 50.0f;
        protected int _narrowWidth = 2;
        protected bool _humanReadable = true;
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
        [Description("Barcode height.")]
        [BindableBase.PropertySortOrder(14)]
        [DisplayName("Height")]
        [Category("Layout")]
        [DefaultValue(50)]
        virtual public float Height
        {
            get { return _height; }
            set
            {
                // Unchanged values are ignored; on a change ResetSize runs before listeners are
                // notified.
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
        [Category("Layout")]
        [Description("Barcode X dimension.")]
        [BindableBase.PropertySortOrder(15)]
        [DisplayName("Narrow width")]
        [DefaultValue(2)]
        virtual public int NarrowWidth
        {
            get { return _narrowWidth; }
            set
            {
                // Same order as Height: ResetSize first, then the notification.
                if (_narrowWidth != value)
                {
                    _narrowWidth = value;
                    ResetSize();
                    PropertyHasChanged();
                }
            }
        }

        /// <summary>
        /// Enable of disable human readable.
        /// </summary>
        [Description("Enable human readable.")]
        [DefaultValue(true)]
        [Category("Layout")]
        [DisplayName("Human readable")]
        [BindableBase.PropertySortOrder(16)]
        virtual public bool HumanReadable
        {
            get { return _humanReadable; }
            set
            {
                // The human-readable switch also goes through ResetSize before notifying.
                if (_humanReadable != value)
                {
                    _humanReadable = value;
                    ResetSize();
                    PropertyHasChanged();
                }
            }
        }

        #region *** IStandardXmlProperties Members:

        /// <summary>
        /// The XML mappings read and write the fields directly, without ResetSize or notifications.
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
                // vPos and hPos each replace one coordinate and keep the other: setting vPos 50 on
                // (10,20) gives (10,50).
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
                // Always reports "barcode"; the setter discards values, so loading cannot change
                // the field type.
                return "barcode";
            }
            set
            {
            }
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

        #region *** IDataXmlProperties Interface implementation:

        [XmlTraverse]
        SourceBase IDataXmlProperties.Source
        {
            get
            {
                return Source;
            }
            // Goes through the Source property, so a loaded source gets its Parent set and its
            // handlers attached.
            set
            {
                Source = value;
            }
        }
        #endregion

        #region *** IBarcodeXmlProperties Interface implementation:

        [XmlNameMapping("dir", 0)]
        int IBarcodeXmlProperties.Dir
        {
            // Reading truncates the float direction toward zero, so 45.7 becomes 45; writing skips
            // the DirectionConverter normalization applied by Direction.
            get { return (int)_direction; }
            set { _direction = value; }
        }

        [XmlNameMapping("anchor", "TOP_LEFT")]
        string IBarcodeXmlProperties.Anchor
        {
            // Anchor strings such as the default "TOP_LEFT" are converted both ways by
            // TranslateAnchor.
            set { _anchorStyle = TranslateAnchor(value); }
            get { return TranslateAnchor(_anchorStyle); }
        }

        /// <summary>
        /// The attribute default "ean13" is the name BarcodeBase reads to identify this type;
        /// reading returns the current Symbology instead.
        /// </summary>
        [XmlNameMapping("barcode", "ean13")]
        string IBarcodeXmlProperties.BarcodeType
        {
            get { return this.Symbology; }
            set { this.Symbology = value; }
        }
        #endregion

        #region *** IEanUpcBooklandFieldXmlProperties Interface implementation:

        [XmlNameMapping("height", 50)]
        int IEanUpcBooklandFieldXmlProperties.Height
        {
            // Height is truncated to int for XML (50.9 becomes 50), and setting it skips
            // ResetSize.
            get { return (int)_height; }
            set { _height = value; }
        }

        [XmlNameMapping("narrowWidth", 2)]
        int IEanUpcBooklandFieldXmlProperties.NarrowWidth
        {
            get { return _narrowWidth; }
            // Written without ResetSize or notification, like every mapping here.
            set { _narrowWidth = value; }
        }

        [XmlNameMapping("humanreadable", true)]
        bool IEanUpcBooklandFieldXmlProperties.HumanReadable
        {
            get { return _humanReadable; }
            set { _humanReadable = value; }
        } 
        #endregion
        #endregion
    }
}
