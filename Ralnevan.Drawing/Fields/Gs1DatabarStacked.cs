/*
 * Defines the stacked GS1 DataBar barcode field. It pairs a designer-facing NarrowWidth property
 * with explicit interface properties that map its state to XML attribute names and defaults. The
 * public setter resizes the field and reports the change, while the XML-facing accessors write the
 * backing fields directly. Name, location, visibility, anchor, direction, symbology and data
 * source live in the base class, and both sides read them there.
 */
using System.Drawing;
using System.Drawing.Design;
using System.ComponentModel;

using System.Xml.Serialization;

using Ralnevan.Drawing.Source;
using Ralnevan.Drawing.Base;

namespace Ralnevan.Drawing.Fields
{
    [Ralnevan.Drawing.Base.FriendlyName("GS1 Databar stacked")]
    public class Gs1DatabarStacked : BarcodeBase, IGs128DatabarXmlProperties, IBarcodeXmlProperties, IStandardXmlProperties, IDataXmlProperties
    {
        protected int _narrowWidth = 2;

        public Gs1DatabarStacked()
        {
            // A FixSource is used only when formatter templates are registered, otherwise a
            // NullSource, and both start with the same sample data.
            if (global::Ralnevan.Drawing.Base.FormatterFunction.FormatterTemplates.Count > 0)
            {
                Source = new FixSource(this, "1234567890123|ABC123");
            }
            else
            {
                Source = new NullSource(this, "1234567890123|ABC123");
            }
        }

        [DisplayName("Narrow Width")]
        [Description("Barcode X dimension.")]
        [Category("Layout")]
        [global::Ralnevan.Drawing.Base.BindableBase.PropertySortOrderAttribute(14)]
        [DefaultValue(2)]
        public virtual int NarrowWidth
        {
            get
            {
                return _narrowWidth;
            }
            set
            {
                // Assigning the current value does nothing; otherwise the size is recomputed
                // before change listeners are notified.
                if (_narrowWidth != value)
                {
                    _narrowWidth = value;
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
        /// Each XmlNameMapping pairs an XML attribute name with its default; for example vPos and
        /// hPos default to 100.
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
                // Point is a struct, so a new one is built that keeps the other coordinate;
                // VPosition and HPosition each change only their own axis.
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
                // The field type is fixed as barcode, and values read from XML are dropped by the
                // empty setter.
                return "barcode";
            }
            set { }
        }

        [XmlNameMapping("barcode", "gs1databarS")]
        string IBarcodeXmlProperties.BarcodeType
        {
            get
            {
                // BarcodeType reads and writes Symbology, with gs1databarS as its XML default.
                return Symbology;
            }
            set
            {
                Symbology = value;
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

        #region IBarcodeXmlProperties Members

        [XmlNameMapping("anchor", "TOP_LEFT")]
        string IBarcodeXmlProperties.Anchor
        {
            get
            {
                // TranslateAnchor converts in both directions between the stored anchor style and
                // its XML string.
                return TranslateAnchor(_anchorStyle);
            }
            set
            {
                _anchorStyle = TranslateAnchor(value);
            }
        }

        [XmlNameMapping("dir", 0)]
        int IBarcodeXmlProperties.Dir
        {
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

        [XmlNameMapping("narrowWidth", 2)]
        int IGs128DatabarXmlProperties.NarrowWidth
        {
            get
            {
                return _narrowWidth;
            }
            // Unlike the public NarrowWidth, this setter skips ResetSize and PropertyHasChanged,
            // so loading a value from XML changes the field without resizing or notifying.
            set
            {
                _narrowWidth = value;
            }
        }

        #region IDataXmlProperties Members

        [XmlTraverse]
        SourceBase IDataXmlProperties.Source
        {
            get { return this.Source; }
            set { this.Source = value; }
        }
 
        #endregion
    }
}
