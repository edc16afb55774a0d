/*
 * Describes an EAN-8 composite barcode field whose only layout setting of its own is the narrow
 * bar width, added on top of BarcodeBase. The public NarrowWidth property resets size and raises a
 * change notification only when its value changes. The explicit XML properties map name, position,
 * visibility, anchor, direction, symbology, narrow width and data source to XML names. They write
 * backing fields directly, without notifications.
 */
using Ralnevan.Drawing.Base;
using System.Drawing;
using System.ComponentModel;
using System.Drawing.Printing;
using Ralnevan.Drawing.Source;

namespace Ralnevan.Drawing.Fields
{
    /// <summary>
    /// UPC EAN composite barcode field.
    /// </summary>

    [FriendlyName("EAN8 Composite")]
    public class Ean8Composite : BarcodeBase, IEanUpcCompositeXmlProperties
    {
        /// <summary>
        /// Barcode X dimension in dots.
        /// </summary>
        protected int _narrowWidth = 2;

        /// <summary>
        /// Default constructor of UPC EAN composite barcode field.
        /// </summary>
        public Ean8Composite()
        {
            // A sample value is placed in a FixSource if any formatter template exists at
            // construction time, otherwise in a NullSource.
            if (Ralnevan.Drawing.Base.FormatterFunction.FormatterTemplates.Count != 0)
                Source = new FixSource(this, "1234567|ABC123");
            else
                Source = new NullSource(this, "1234567|ABC123");
        }

        /// <summary>
        /// Defines barcode type .i.e. Code128 and Code39 and ...
        /// </summary>
        public override string Symbology
        {
            get { return base.Symbology; }
            set { base.Symbology = value; }
        }

        /// <summary>
        /// Barcode X dimension in dots.
        /// </summary>
        [Description("Barcode X dimension."), Category("Layout")]
        [DisplayName("Narrow Width")]
        [DefaultValue(2)]
        [BindableBase.PropertySortOrder(15)]
        public virtual int NarrowWidth
        {
            get { return _narrowWidth; }
            set
            {
                // Equal values are skipped to avoid a needless size reset; ResetSize precedes
                // PropertyHasChanged, so listeners run after the resize.
                if (_narrowWidth != value)
                {
                    _narrowWidth = value;
                    ResetSize();
                    PropertyHasChanged();
                }
            }
        }

        #region Xml Properties

        [XmlNameMapping("name", "")]
        string IStandardXmlProperties.Name
        {
            get { return _name; }
            set { _name = value; }
        }

        [XmlNameMapping("vPos", 100)]
        int IStandardXmlProperties.VPosition
        {
            get { return _location.Y; }
            // A new Point keeps the current X; only the vertical coordinate changes.
            set { _location = new Point(_location.X, value); }
        }

        [XmlNameMapping("hPos", 100)]
        int IStandardXmlProperties.HPosition
        {
            get { return _location.X; }
            set { _location = new Point(value, _location.Y); }
        }

        [XmlNameMapping("fieldtype", "")]
        string IStandardXmlProperties.FieldType
        {
            // The type name is fixed; incoming values are ignored.
            get { return "barcode"; }
            set { }
        }

        [XmlNameMapping("barcode", "ean8c")]
        string IBarcodeXmlProperties.BarcodeType
        {
            get { return this.Symbology; }
            // Goes through Symbology, so the base setter handles the value read from XML.
            set { this.Symbology = value; }
        }

        [XmlNameMapping("visible", "true")]
        bool IStandardXmlProperties.Visible
        {
            get { return _visible; }
            set { _visible = value; }
        }

        [XmlNameMapping("anchor", "TOP_LEFT")]
        string IBarcodeXmlProperties.Anchor
        {
            get { return TranslateAnchor(_anchorStyle); }
            set { _anchorStyle = TranslateAnchor(value); }
        }

        [XmlNameMapping("dir", 0)]
        int IBarcodeXmlProperties.Dir
        {
            // Direction is stored as a float and truncated to int on output, e.g. 180.6 becomes
            // 180.
            get { return (int)_direction; }
            set { _direction = value; }
        }

        [XmlNameMapping("narrowWidth", 2)]
        int IEanUpcCompositeXmlProperties.NarrowWidth
        {
            // Unlike the public property, this setter neither resets size nor raises a change
            // notification.
            get { return _narrowWidth; }
            set { _narrowWidth = value; }
        }

        #region IDataXmlProperties

        [XmlTraverseAttribute]
        SourceBase IDataXmlProperties.Source
        {
            // Uses the Source property rather than a field, so its setter logic applies when
            // loading.
            get { return Source; }
            set { Source = value; }
        }

        #endregion

        #endregion
    }
}
