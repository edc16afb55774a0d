using System.ComponentModel;
using System.Drawing;
using Ralnevan.Drawing.Base;
using Ralnevan.Drawing.Source;

namespace Ralnevan.Drawing.Fields
{
    [FriendlyName("MaxiCode")]
    public class MaxiCode : BarcodeBase, IMaxiCodeXmlProperties
    {
        private int _number;
        private int _maxNumber;

        public MaxiCode()
            : base()
        {
            // The source kind depends on whether any formatter template exists at construction.
            // Both start with the same sample value.
            if (FormatterFunction.FormatterTemplates.Count > 0)
                Source = new FixSource(this, "123456ABCDEF");
            else
                Source = new NullSource(this, "123456ABCDEF");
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
        /// The XML mapping sits on the public property here, not on an explicit interface member.
        /// Its default is 0.
        /// </summary>
        [DisplayName("Number")]
        [Description("Position of this symbol in a structured append (0 = none).")]
        [XmlNameMapping("number", 0)]
        public int Number
        {
            get { return _number; }
            set
            {
                // There is no change guard and no ResetSize, so every assignment notifies, even
                // with an equal value. Nothing checks Number against MaxNumber.
                _number = value;
                PropertyHasChanged();
            }
        }
        [DisplayName("Max number")]
        [Description("Number of symbols in a structured append (0 = none).")]
        [XmlNameMapping("maxNumber", 0)]
        public int MaxNumber
        {
            get { return _maxNumber; }
            set
            {
                // Same as Number: always notifies, never resets the size, and the value is not
                // range-checked.
                _maxNumber = value;
                PropertyHasChanged();
            }
        }
        
        //IDataXmlProperties
        
        [XmlTraverse()]
        SourceBase IDataXmlProperties.Source
        {
            get { return Source; }
            set { Source = value; }
        }
        //IBarcodeXmlProperties
        [XmlNameMapping("barcode", "maxicode")]
        string IBarcodeXmlProperties.BarcodeType
        {
            get
            {
                // Routed through Symbology. The mapping default is "maxicode".
                return Symbology;
            }
            set
            {
                Symbology = value;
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
                _anchorStyle = TranslateAnchor(value);
            }
        }

        [XmlNameMapping("dir", 0)]
        int IBarcodeXmlProperties.Dir
        {
            get
            {
                // Truncates the direction toward zero, e.g. 12.8 becomes 12.
                return (int)_direction;
            }
            set
            {
                _direction = value;
            }
        }
        //IStandardXmlProperties Members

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
                // Fixed type name. The setter ignores what is read.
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
    }
}
