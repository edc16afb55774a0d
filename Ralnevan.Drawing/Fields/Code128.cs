/*
 * Holds a Code 128 barcode field's height, narrow bar width and human-readable flag. Public
 * properties serve the property grid: a real change resets the size and reports the change. The
 * explicit interface members map the same state to XML attribute names. These write fields
 * directly, so loading from XML triggers neither resizing nor change notification. The constructor
 * picks a default data source holding sample text.
 */
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using Ralnevan.Drawing.Base;
using Ralnevan.Drawing.Source;
using Ralnevan.Drawing.Localization;
using Ralnevan.Scripting.Shared.Rendering;

namespace Ralnevan.Drawing.Fields
{
    [FriendlyName("Code-128")]
    public class Code128 : BarcodeBase, ICode128XmlProperties
    {
        protected float _height = 50;
        protected int _narrowWidth = 2;
        protected bool _humanReadable = true;

        public Code128()
            : base()
        {
            // With formatter templates present the sample text goes into a FixSource, otherwise
            // into a NullSource.
            if (FormatterFunction.FormatterTemplates.Count > 0)
                Source = new FixSource(this, "123ABCabc");
            else
                Source = new NullSource(this, "123ABCabc");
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
        /// Bar height.
        /// </summary>
        [PropertySortOrder(14)]
        [Category("Layout"), DisplayName("Height"), Description("Barcode height."),
        DefaultValue(50)]
        public virtual float Height
        {
            get { return _height; }
            set
            {
                // Assigning the current value is ignored, so neither ResetSize nor
                // PropertyHasChanged runs.
                if (_height != value)
                {
                    _height = value;
                    ResetSize();
                    PropertyHasChanged();
                }
            }
        }

        /// <summary>
        /// Bar width
        /// </summary>
        [PropertySortOrder(15)]
        [Category("Layout"), DisplayName("Narrow width"),
        Description("Barcode X dimension."),
        DefaultValue(2)]
        public virtual int NarrowWidth
        {
            get { return _narrowWidth; }
            set
            {
                // Same guard as Height: only a different width resets the size and reports the
                // change.
                if (_narrowWidth != value)
                {
                    _narrowWidth = value;
                    ResetSize();
                    PropertyHasChanged();
                }
            }
        }
        /// <summary>
        /// Human readable
        /// </summary>
        [PropertySortOrder(16)]
        [Category("Layout"), DisplayName("Human readable"),
        Description("Enable human readable."),
        DefaultValue(true)]
        public virtual bool HumanReadable
        {
            get { return _humanReadable; }
            set
            {
                // The flag also goes through ResetSize.
                if (_humanReadable != value)
                {
                    _humanReadable = value;
                    ResetSize();
                    PropertyHasChanged();
                }
            }
        }


        #region ICode128XmlProperties Members

        /// <summary>
        /// From here on the XML-facing members bypass ResetSize and PropertyHasChanged.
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

        [XmlNameMapping("vPos", 1)]
        int IStandardXmlProperties.VPosition
        {
            get
            {
                return _location.Y;
            }
            set
            {
                // Point is a struct, so a new one replaces the whole location, keeping X.
                _location = new Point(_location.X, value);
            }
        }

        [XmlNameMapping("hPos", 1)]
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
        /// <summary>
        /// Always reports "barcode"; the setter discards what XML supplies.
        /// </summary>
        [XmlNameMapping("fieldtype", "")]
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

        //IBarcodeXmlProperties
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
        [XmlNameMapping("anchor", "TOP_LEFT")]
        string IBarcodeXmlProperties.Anchor
        {
            get
            {
                // TranslateAnchor converts the anchor style to its text form, "TOP_LEFT" being the
                // XML default, and the setter converts back.
                return TranslateAnchor(_anchorStyle);
            }
            set
            {
                _anchorStyle = TranslateAnchor(value);
            }
        }
        [XmlNameMapping("barcode", "code128")]
        string IBarcodeXmlProperties.BarcodeType
        {
            get
            {
                // The XML barcode type goes through the Symbology property, unlike the other
                // members, which write fields.
                return Symbology;
            }
            set
            {
                Symbology = value;
            }
        }
        [XmlNameMapping("height", 50)]
        //ICode128XmlProperties
        int ICode128XmlProperties.Height
        {
            get
            {
                // The cast drops any fraction, so a grid height of 50.7 is written as 50; reading
                // widens the int back to float.
                return (int)_height;
            }
            set
            {
                _height = value;
            }
        }
        [XmlNameMapping("narrowWidth", 2)]
        int ICode128XmlProperties.NarrowWidth
        {
            get
            {
                return _narrowWidth;
            }
            set
            {
                _narrowWidth = value;
            }
        }
        /// <summary>
        /// The default true matches the field initialiser.
        /// </summary>
        [XmlNameMapping("humanreadable", true)]
        bool ICode128XmlProperties.HumanReadable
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

        //IDataXmlProperties

        [XmlTraverse()]
        SourceBase IDataXmlProperties.Source
        {
            // Marked for traversal, so the source is handled as nested content through the public
            // Source property.
            get { return Source; }
            set { Source = value; }
        }

        #endregion
    }
}
