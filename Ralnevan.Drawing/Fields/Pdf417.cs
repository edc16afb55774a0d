/*
 * Holds a PDF417 barcode field: rows, columns, security level, truncation flag and cell size.
 * Unlike the other barcode fields, the public properties carry XML names themselves. Their setters
 * report every assignment, even an unchanged one, and never call ResetSize. The explicit interface
 * members cover the shared name, position, visibility, anchor, direction, barcode type and source
 * mappings.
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
    [FriendlyName("PDF417")]
    public class Pdf417 : BarcodeBase, IPdf417XmlProperties
    {
        /// <summary>
        /// Rows, columns and security level start at 0, matching their XML defaults.
        /// </summary>
        private int _rows;
        private int _columns;
        private int _securityLevel;
        private bool _truncate;
        /// <summary>
        /// Cell size starts at 9 high by 3 wide, matching the XML defaults below.
        /// </summary>
        private int _cellHeight = 9;
        private int _cellWidth = 3;

        public Pdf417()
            : base()
        {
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

        [XmlNameMapping("rows", 0)]
        public int Rows
        {
            get { return _rows; }
            set
            {
                // Every assignment reports a change; there is no equality check and no ResetSize
                // call.
                _rows = value;
                PropertyHasChanged();
            }
        }
        [XmlNameMapping("columns", 0)]
        public int Columns
        {
            get { return _columns; }
            set
            {
                _columns = value;
                PropertyHasChanged();
            }
        }
        [XmlNameMapping("securityLevel", 0)]
        public int SecurityLevel
        {
            get { return _securityLevel; }
            set
            {
                _securityLevel = value;
                PropertyHasChanged();
            }
        }
        [DisplayName("Truncate")]
        [XmlNameMapping("truncate", false)]
        public bool Truncate
        {
            get { return _truncate; }
            set
            {
                // Uses the same unconditional notify as the other setters.
                _truncate = value;
                PropertyHasChanged();
            }
        }
        [XmlNameMapping("cellWidth", 3)]
        public int CellWidth
        {
            get { return _cellWidth; }
            set
            {
                // Changing the cell width reports a change without recalculating the size here.
                _cellWidth = value;
                PropertyHasChanged();
            }
        }
        [XmlNameMapping("cellHeight", 9)]
        public int CellHeight
        {
            get { return _cellHeight; }
            set
            {
                _cellHeight = value;
                PropertyHasChanged();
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
        //IBarcodeXmlProperties
        [XmlNameMapping("barcode", "pdf417")]
        string IBarcodeXmlProperties.BarcodeType
        {
            get
            {
                return Symbology;
            }
            set
            {
                // The XML barcode type passes through Symbology, with "pdf417" as its declared
                // default.
                Symbology = value;
            }
        }
        [XmlNameMapping("anchor", "TOP_LEFT")]
        string IBarcodeXmlProperties.Anchor
        {
            get
            {
                // TranslateAnchor converts between the stored style and its text form in both
                // directions.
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
                // A new Point replaces the struct value, keeping X.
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
                // Fixed at "barcode"; the setter discards input.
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
