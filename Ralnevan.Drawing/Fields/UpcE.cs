/*
 * Defines the UPC-E barcode field with three layout settings, Height, NarrowWidth and
 * HumanReadable, exposed twice. The public properties drive the designer: a real change recomputes
 * the size and then notifies listeners. The explicit IEanUpcBooklandFieldXmlProperties,
 * IBarcodeXmlProperties and IStandardXmlProperties members map the same backing fields and the
 * base class's name, position, visibility, anchor, direction and symbology to XML attribute names
 * with defaults. They assign directly, without resizing or notification. Height is a float in the
 * designer but an int in XML.
 */
using System.Drawing;
using System.Drawing.Design;
using System.ComponentModel;

using System.Xml.Serialization;

using Ralnevan.Drawing.Source;
using Ralnevan.Drawing.Base;

namespace Ralnevan.Drawing.Fields
{
    [Ralnevan.Drawing.Base.FriendlyName("UPC-E")]
    public class UpcE : BarcodeBase, IEanUpcBooklandFieldXmlProperties, IBarcodeXmlProperties, IStandardXmlProperties, IDataXmlProperties
    {
        protected float _height = 50;

        protected int _narrowWidth = 2;

        protected bool _humanReadable = true;

        public UpcE()
        {
            if (global::Ralnevan.Drawing.Base.FormatterFunction.FormatterTemplates.Count > 0)
            {
                // A FixSource is chosen only when formatter templates exist, otherwise a
                // NullSource, and both carry the sample data 1234565.
                Source = new FixSource(this, "1234565");
            }
            else
            {
                Source = new NullSource(this, "1234565");
            }
        }

        [DisplayName("Height")]
        [Description("Barcode height.")]
        [Category("Layout")]
        [global::Ralnevan.Drawing.Base.BindableBase.PropertySortOrderAttribute(14)]
        [DefaultValue(50)]
        public virtual float Height
        {
            get
            {
                return _height;
            }
            set
            {
                // Equal values are ignored; otherwise ResetSize runs before PropertyHasChanged, so
                // listeners see the new size.
                if (_height != value)
                {
                    _height = value;
                    ResetSize();
                    PropertyHasChanged();
                }
            }
        }

        [DefaultValue(2)]
        [Category("Layout")]
        [DisplayName("Narrow width")]
        [Description("Barcode X dimension.")]
        [global::Ralnevan.Drawing.Base.BindableBase.PropertySortOrderAttribute(15)]
        public virtual int NarrowWidth
        {
            get
            {
                return _narrowWidth;
            }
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

        [Description("Enable human readable.")]
        [DisplayName("Human readable")]
        [Category("Layout")]
        [DefaultValue(true)]
        [global::Ralnevan.Drawing.Base.BindableBase.PropertySortOrderAttribute(16)]
        public virtual bool HumanReadable
        {
            get
            {
                return _humanReadable;
            }
            set
            {
                if (_humanReadable != value)
                {
                    // Switching the readable text on or off goes through the same resize and
                    // notify steps as the dimension properties.
                    _humanReadable = value;
                    ResetSize();
                    PropertyHasChanged();
                }
            }
        }

        public override string Symbology {
            get {
                return base.Symbology;
            }
            set {
                base.Symbology = value;
            }
        }


        #region IStandardXmlProperties Members

        /// <summary>
        /// XmlNameMapping pairs the XML attribute name with the default used for it, for example an
        /// empty name.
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
                // A new Point is built because Point is a struct; the X coordinate is kept and
                // only Y changes.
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
                // The XML field type is always barcode, and the setter discards whatever is read.
                return "barcode";
            }
            set { }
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

        #region IBarcodeXmlProperties Members

        [XmlNameMapping("dir", 0)]
        int IBarcodeXmlProperties.Dir
        {
            get
            {
                // The stored direction is cast to int for XML output.
                return (int)_direction;
            }
            set
            {
                _direction = value;
            }
        }

        [XmlNameMapping("anchor", "TOP_LEFT")]
        string IBarcodeXmlProperties.Anchor
        {
            get
            {
                return TranslateAnchor(_anchorStyle);
            }
            set
            {
                // TranslateAnchor turns the XML anchor string, TOP_LEFT by default, back into the
                // stored anchor style.
                _anchorStyle = TranslateAnchor(value);
            }
        }

        [XmlNameMapping("barcode", "upce")]
        string IBarcodeXmlProperties.BarcodeType
        {
            get
            {
                // The barcode type maps to Symbology, with upce as its XML default.
                return Symbology;
            }
            set
            {
                Symbology = value;
            }
        }

        #endregion

        [XmlNameMapping("height", 50)]
        int IEanUpcBooklandFieldXmlProperties.Height
        {
            get
            {
                // Reading truncates the float toward zero, so a designer height of 50.7 is written
                // as 50, and writing widens the int back into the float.
                return (int)_height;
            }
            set
            {
                _height = value;
            }
        }

        [XmlNameMapping("narrowWidth", 2)]
        int IEanUpcBooklandFieldXmlProperties.NarrowWidth
        {
            get
            {
                return _narrowWidth;
            }
            set
            {
                // This setter and the HumanReadable one below assign without ResetSize or
                // PropertyHasChanged, unlike the designer properties.
                _narrowWidth = value;
            }
        }

        [XmlNameMapping("humanreadable", true)]
        bool IEanUpcBooklandFieldXmlProperties.HumanReadable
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

        #region IDataXmlProperties Members

        [XmlTraverse]
        SourceBase IDataXmlProperties.Source
        {
            // Both directions forward to the public Source property, so XML loading replaces the
            // source built in the constructor.
            get { return this.Source; }
            set { this.Source = value; }
        }
 
        #endregion
    }
}
