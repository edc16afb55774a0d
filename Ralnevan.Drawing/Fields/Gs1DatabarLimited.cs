/*
 * GS1 Databar Limited field with the same members as Gs1Databar; only its friendly name and
 * barcode mapping name "gs1databarL" differ. Public properties drive editing, and explicit
 * interface members expose the same backing fields to XML mapping. The constructor selects its
 * source type from whether formatter templates exist. The public NarrowWidth setter resizes and
 * notifies, whereas the interface setters only assign.
 */
using System.Drawing.Design;
using System.ComponentModel;
using Ralnevan.Drawing.Base;
using Ralnevan.Drawing.Source;

namespace Ralnevan.Drawing.Fields
{
    /// <summary>
    /// GS1 Databar Limited barcode implementation.
    /// </summary>
    [FriendlyName("GS1 Databar limited")]
    public class Gs1DatabarLimited : Base.BarcodeBase, IGs128DatabarXmlProperties
    {
        /// <summary>
        /// Backing field for the <see cref="NarrowWidth">NarrowWidth</see> property.
        /// </summary>
        protected int _narrowWidth = 2;

        /// <summary>
        /// Creates new instance of <see cref="Gs1DatabarLimited"/> class.
        /// </summary>
        public Gs1DatabarLimited()
        {
            // An empty FormatterTemplates dictionary, its state until something is added, selects
            // NullSource; any entry selects FixSource. Both are given this field and the sample
            // "1234567890123|ABC123".
            this.Source = FormatterFunction.FormatterTemplates.Count == 0 ? (SourceBase)new NullSource(this, "1234567890123|ABC123") : (SourceBase)new FixSource(this, "1234567890123|ABC123");
        }

        /// <summary>
        /// Delegates entirely to the base; BarcodeType reads and writes through here.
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
        /// Barcode X dimension.
        /// </summary>
        [System.ComponentModel.DisplayName("Narrow Width")]
        [System.ComponentModel.Description("Barcode X dimension.")]
        [System.ComponentModel.Category("Layout")]
        [DefaultValue(2)]
        [PropertySortOrder(14)]
        public virtual int NarrowWidth
        {
            get
            {
                return _narrowWidth;
            }
            set
            {
                // Returns without work when the value is unchanged, so setting 2 again leaves size
                // and listeners untouched.
                if (_narrowWidth != value)
                {
                    _narrowWidth = value;
                    // ResetSize runs after the new width is stored and before PropertyHasChanged
                    // is raised.
                    ResetSize();
                    this.PropertyHasChanged();
                }
            }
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
                // X is preserved while Y is replaced: (15,30) set to 70 gives (15,70).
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

        /// <summary>
        /// Reports the constant "barcode"; the setter body is empty, so assignments have no effect.
        /// </summary>
        [Base.XmlNameMapping("fieldtype", "")]
        string IStandardXmlProperties.FieldType
        {
            get
            {
                return "barcode";
            }
            set
            {
            }
        }

        /// <summary>
        /// Despite its placement in this region, this is the IBarcodeXmlProperties.BarcodeType
        /// member, and it goes through Symbology.
        /// </summary>
        [Base.XmlNameMapping("barcode", "gs1databarL")]
        string IBarcodeXmlProperties.BarcodeType
        {
            get
            {
                return Symbology;
            }
            set
            {
                Symbology = value;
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

        [Base.XmlNameMapping("anchor", "TOP_LEFT")]
        string IBarcodeXmlProperties.Anchor
        {
            // TranslateAnchor maps the stored style to text on read, and maps text back to a style
            // on write.
            get
            {
                return TranslateAnchor(_anchorStyle);
            }
            set
            {
                _anchorStyle = TranslateAnchor(value);
            }
        }

        [Base.XmlNameMapping("dir", 0)]
        int IBarcodeXmlProperties.Dir
        {
            // The int cast on read is paired with a plain int assignment on write.
            get
            {
                return (int)_direction;
            }
            set
            {
                _direction = value;
            }
        }
        #endregion
        #region IGs128DatabarXmlProperties Members

        [Base.XmlNameMapping("narrowWidth", 2)]
        int IGs128DatabarXmlProperties.NarrowWidth
        {
            get
            {
                return _narrowWidth;
            }
            // Writes _narrowWidth with no equality check, no ResetSize and no PropertyHasChanged,
            // unlike the public setter.
            set
            {
                _narrowWidth = value;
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
            // Goes through the public Source property, the same one set in the constructor.
            set
            {
                Source = value;
            }
        }
        #endregion
    }
}
