/*
 * Holds a truncated GS1 DataBar barcode field, whose only layout setting is the narrow bar width.
 * The grid property resets the size and reports a change only for a new value. The explicit
 * interface members map state to XML names and write fields directly, without those steps. The
 * constructor seeds a default source with sample text.
 */
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Xml.Serialization;
using Ralnevan.Drawing.Source;
using Ralnevan.Drawing.Base;
using Ralnevan.Drawing.Localization;
using Ralnevan.Scripting.Shared.Rendering;
using Ralnevan.Drawing.Common;

namespace Ralnevan.Drawing.Fields
{
    [FriendlyName("GS1 Databar truncated")]
    public class Gs1DatabarTruncated : BarcodeBase, IGs128DatabarXmlProperties
    {
        protected int _narrowWidth = 2;

        public Gs1DatabarTruncated()
            : base()
        {
            // FixSource when formatter templates exist, else NullSource, both with the same sample
            // text.
            if (FormatterFunction.FormatterTemplates.Count > 0)
                Source = new FixSource(this, "1234567890123|ABC123");
            else
                Source = new NullSource(this, "1234567890123|ABC123");
        }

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
        /// Bar width
        /// </summary>
        [PropertySortOrder(14)]
        [Category("Layout"), DisplayName("Narrow Width"),
        Description("Barcode X dimension."),
        DefaultValue(2)]
        public virtual int NarrowWidth
        {
            get { return _narrowWidth; }
            set
            {
                // The equality check keeps an unchanged value from triggering ResetSize and
                // PropertyHasChanged.
                if (_narrowWidth != value)
                {
                    _narrowWidth = value;
                    ResetSize();
                    PropertyHasChanged();
                }
            }
        }
        #region IGs128DatabarXmlProperties Members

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
        /// <summary>
        /// XML position defaults are 100 for both axes.
        /// </summary>
        [XmlNameMapping("vPos", 100)]
        int IStandardXmlProperties.VPosition
        {
            get
            {
                return _location.Y;
            }
            set
            {
                // A fresh Point replaces the struct, keeping the X coordinate.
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
            // Always "barcode"; the empty setter drops any value read from XML.
            get
            {
                return "barcode";
            }
            set
            {
            }
        }
        /// <summary>
        /// The barcode type flows through Symbology; "gs1databarT" is the declared default.
        /// </summary>
        [XmlNameMapping("barcode", "gs1databarT")]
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

        [XmlNameMapping("anchor", "TOP_LEFT")]
        string IBarcodeXmlProperties.Anchor
        {
            get
            {
                // TranslateAnchor converts between the stored style and its text form.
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

        [XmlNameMapping("narrowWidth", 2)]
        int IGs128DatabarXmlProperties.NarrowWidth
        {
            get
            {
                return _narrowWidth;
            }
            set
            {
                // Writes the field directly, so loading a width does not reset the size.
                _narrowWidth = value;
            }
        }

        //IDataXmlProperties

        [XmlTraverse()]
        SourceBase IDataXmlProperties.Source
        {
            // Marked for traversal and backed by the public Source property.
            get { return Source; }
            set { Source = value; }
        }

        #endregion
    }
}
