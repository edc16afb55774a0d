/*
 * DataMatrix field that starts with sample text and exposes each setting twice: as public
 * properties for editing, and as explicit interface members used for XML mapping. The constructor
 * picks the source type by whether any formatter templates are registered. The public CellSize
 * setter resizes and notifies only on a real change. The interface setters write the backing
 * fields directly and skip those calls.
 */
using Ralnevan.Drawing.Source;
using Ralnevan.Drawing.Base;
using Ralnevan.Drawing.Localization;
using System.ComponentModel;
using System.Drawing.Design;

namespace Ralnevan.Drawing.Fields
{
    /// <summary>
    /// DataMatrix barcode implementation.
    /// </summary>
    [FriendlyName("Datamatrix")]
    public class DataMatrix : Ralnevan.Drawing.Base.BarcodeBase, IDatamatrixXmlProperties
    {
        /// <summary>
        /// Backing field for the <see cref="CellSize">CellSize</see> property.
        /// </summary>
        protected int _cellSize = 2;

        /// <summary>
        /// Creates new instance of <see cref="DataMatrix"/> class.
        /// </summary>
        public DataMatrix()
        {
            // FormatterTemplates creates its dictionary on first use, so Count is 0 until
            // templates are added. In that case a NullSource is built; otherwise a FixSource is
            // built. Both get this field and the same sample text "123456ABCDEF".
            this.Source = Base.FormatterFunction.FormatterTemplates.Count == 0 ? (Base.SourceBase)new NullSource(this, "123456ABCDEF") : (Base.SourceBase)new FixSource(this, "123456ABCDEF");
        }

        /// <summary>
        /// Only forwards to the base; the BarcodeType interface member below reads and writes
        /// through this property.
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
        /// Barcode cell size.
        /// </summary>
        [System.ComponentModel.DisplayName("Cell Size")]
        [System.ComponentModel.Description("Barcode cell size.")]
        [System.ComponentModel.Category("Layout")]
        [DefaultValue(2)]
        [PropertySortOrder(14)]
        public virtual int CellSize
        {
            get
            {
                return _cellSize;
            }
            set
            {
                // Equal values return early, so assigning 2 over the default 2 neither calls
                // ResetSize nor raises PropertyHasChanged.
                if (_cellSize != value)
                {
                    _cellSize = value;
                    ResetSize();
                    this.PropertyHasChanged();
                }
            }
        }

        #region IStandardXmlProperties Members

        /// <summary>
        /// Reads and writes the inherited _name field directly, with no change notification.
        /// </summary>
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
                // The point is rebuilt with X kept: location (10,20) given 35 becomes (10,35).
                // HPosition below does the same for X.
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
        /// The getter always returns "barcode" and the setter discards whatever is assigned, so
        /// this value cannot be changed through the interface.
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

        /// <summary>
        /// The getter casts _direction to int; the setter stores the incoming int unchanged.
        /// </summary>
        [Base.XmlNameMapping("dir", 0)]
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

        [Base.XmlNameMapping("anchor", "TOP_LEFT")]
        string IBarcodeXmlProperties.Anchor
        {
            // TranslateAnchor is used in both directions, turning the stored anchor style into
            // text here and text back into a style in the setter.
            get
            {
                return TranslateAnchor(_anchorStyle);
            }
            set
            {
                _anchorStyle = TranslateAnchor(value);
            }
        }

        [Base.XmlNameMapping("barcode", "datamatrix")]
        string IBarcodeXmlProperties.BarcodeType
        {
            get
            {
                // Routed through Symbology rather than a field, so reads and writes go through the
                // base property.
                return Symbology;
            }
            set
            {
                Symbology = value;
            }
        }
        #endregion
        #region IDatamatrixXmlProperties Members

        [Base.XmlNameMapping("cellSize", 2)]
        int IDatamatrixXmlProperties.CellSize
        {
            get
            {
                return _cellSize;
            }
            // Unlike the public CellSize setter, this writes _cellSize directly, so no ResetSize
            // or PropertyHasChanged runs when the value arrives this way.
            set
            {
                _cellSize = value;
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
            // Assigns through the public Source property, the same one the constructor sets,
            // rather than a backing field.
            set
            {
                Source = value;
            }
        }

        #endregion
    }
}
