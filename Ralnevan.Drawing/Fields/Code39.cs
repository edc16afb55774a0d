using System;
using Ralnevan.Drawing.Base;
using System.Drawing;
using System.ComponentModel;

namespace Ralnevan.Drawing.Fields
{
    /// <summary>
    /// Creates a Code 39 field object
    /// </summary>
    [FriendlyName("Code-39")]
    public class Code39 : BarcodeBase, ICode39CodabarI2Of5XmlProperties
    {

        /// <summary>
        /// These initial values must match the [DefaultValue] attributes and the XmlNameMapping
        /// defaults below (50, "1:2", 2, true). If they drift apart, the property grid and XML
        /// loading disagree on what counts as the default.
        /// </summary>
        protected float _height = 50;
        protected string _barRatio = "1:2";
        protected int _narrowWidth = 2;
        protected bool _humanReadable = true;


        /// <summary>
        /// Uses FixSource when any formatter templates are registered and NullSource otherwise.
        /// Both start with the same sample value.
        /// </summary>
        public Code39() 
        {
            if (FormatterFunction.FormatterTemplates.Count != 0)
            {
                Source = new Ralnevan.Drawing.Source.FixSource(this, "123456789");
            }
            else
            {
                Source = new Ralnevan.Drawing.Source.NullSource(this, "123456789");
            }
        }

        #region "Barcode Settings dialog supporting properties"

        /// <summary>
        /// Barcode symbology identifier
        /// </summary>
        /// <value>string: Symbology to be set</value>
        /// <returns>string: actual barcode symbology</returns>
        public override string Symbology
        {
            get { return base.Symbology; }
            set { base.Symbology = value; }
        }

        /// <summary>
        /// Barcode height.
        /// </summary>
        /// <value>float: Barcode height</value>
        /// <returns>float: Barcode height</returns>
        [DefaultValue(50)]
        [Description("Barcode height.")]
        [Category("Layout")]
        [DisplayName("Height")]
        [BindableBase.PropertySortOrder(14)]
        public virtual float Height
        {
            get { return _height; }
            set
            {
                // Only a real change recomputes the size and reports the change. ResetSize runs
                // first, so the new size is already in place when PropertyHasChanged is raised.
                if (_height != value)
                {
                    _height = value;
                    ResetSize();
                    PropertyHasChanged();
                }
            }
        }

        /// <summary>
        /// Barcode Ratio.
        /// </summary>
        /// <value>string: Barcode ratio</value>
        /// <returns>string: Barcode ratio</returns>
        [DefaultValue("1:2")]
        [TypeConverter(typeof(BarRatioConverter))]
        [Description("Barcode ratio.")]
        [BindableBase.PropertySortOrder(15)]
        [DisplayName("BarRatio")]
        [Category("Layout")]
        public virtual string BarRatio
        {
            get { return _barRatio; }
            set
            {
                // String != compares by value, so assigning an equal ratio string does nothing.
                if (_barRatio != value)
                {
                    _barRatio = value;
                    ResetSize();
                    PropertyHasChanged();
                }
            }
        }

        /// <summary>
        /// Barcode Width.
        /// </summary>
        /// <value>int: Barcode width</value>
        /// <returns>int: Barcode width</returns>
        [DefaultValue(2)]
        [DisplayName("Narrow width")]
        [Category("Layout")]
        [Description("Barcode X dimension.")]
        [BindableBase.PropertySortOrder(16)]
        public virtual int NarrowWidth
        {
            get { return _narrowWidth; }
            set
            {
                // Same change-only rule: resize first, then notify.
                if (_narrowWidth != value)
                {
                    _narrowWidth = value;
                    ResetSize();
                    PropertyHasChanged();
                }
            }
        }

        /// <summary>
        /// Human readable text enable.
        /// </summary>
        /// <value>bool: Human readable</value>
        /// <returns>bool: Human readable</returns>
        [BindableBase.PropertySortOrder(17)]
        [DefaultValue(true)]
        [Category("Layout")]
        [Description("Enable human readable.")]
        [DisplayName("Human readable")]
        public virtual bool HumanReadable
        {
            get { return _humanReadable; }

            set
            {
                // Toggling the text can change the field's size, so ResetSize runs here too.
                if (_humanReadable != value)
                {
                    _humanReadable = value;
                    ResetSize();
                    PropertyHasChanged();
                }
            }
        }

        #endregion

        #region "XML Mapping"

        /// <summary>
        /// XML members are explicit interface implementations. They are reachable only through the
        /// interface and are not part of the class's public members.
        /// </summary>
        [XmlNameMapping("name", "")]
        string IStandardXmlProperties.Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// Vertical position of the barcode.
        /// </summary>
        /// <value>int: vertical point position to be set</value>
        /// <returns>int: Actual vertical point position</returns>
        [XmlNameMapping("vPos", 100)]
        int IStandardXmlProperties.VPosition
        {
            get { return _location.Y; }
            // Builds a new Point so that X is kept and only Y changes.
            set { _location = new Point(_location.X, value); }
        }

        /// <summary>
        /// Horizontal position of the barcode.
        /// </summary>
        /// <value>int: Horizontal point position to be set</value>
        /// <returns>int: Actual horizontal  point position </returns>
        [XmlNameMapping("hPos", 100)]
        int IStandardXmlProperties.HPosition
        {
            get { return _location.X; }
            set { _location = new Point(value, _location.Y); }
        }

        /// <summary>
        /// FieldType. Predefined name for fieldtype "barcode"
        /// </summary>
        /// <value>string: Predefined constant</value>
        /// <returns>string: Predefined constant</returns>
        [XmlNameMapping("fieldtype", "")]
        string IStandardXmlProperties.FieldType
        {
            // Always "barcode". The setter discards the incoming value, so a file cannot change
            // the field type.
            get { return ("barcode"); }
            set { }
        }

        /// <summary>
        /// Barcode visibility.
        /// </summary>
        /// <value>bool: Barcode visibility</value>
        /// <returns>bool: Barcode visibility</returns>
        [XmlNameMapping("visible", "true")]
        bool IStandardXmlProperties.Visible
        {
            get { return (_visible); }
            set { _visible = value; }
        }

        /// <summary>
        /// Barcode Direction
        /// </summary>
        [XmlNameMapping("dir", 0)]
        int IBarcodeXmlProperties.Dir
        {
            // The direction is stored and written as an int.
            get { return ((int)_direction); }
            set { _direction = value; }
        }

        /// <summary>
        /// Barcode Anchor Text String representation
        /// </summary>
        [XmlNameMapping("anchor", "TOP_LEFT")]
        string IBarcodeXmlProperties.Anchor
        {
            // TranslateAnchor converts both ways between the anchor style and its string form,
            // e.g. "TOP_LEFT".
            get { return (TranslateAnchor(_anchorStyle)); }
            set { _anchorStyle = TranslateAnchor(value); }
        }

        /// <summary>
        /// Barcodetype.
        /// </summary>
        /// <value>string: Barcodetype to be set</value>
        /// <returns>string: Barcodetype</returns>
        [XmlNameMapping("barcode", "code39")]
        string IBarcodeXmlProperties.BarcodeType
        {
            get { return (Symbology); }
            // Goes through the Symbology property, unlike the other XML setters, which write
            // fields directly.
            set { Symbology = value; }
        }

		/// <summary>
		/// Barcode Height.
		/// </summary>
		/// <value>int: Barcode height</value>
		/// <returns>int: Barcode height</returns>
        [XmlNameMapping("height", 50)]
        int ICode39CodabarI2Of5XmlProperties.Height
		{
			// The cast drops the fraction, so a height of 50.9 is written as 50. The setter widens
			// int to float without loss.
			get { return ((int)_height); }
			// XML setters assign the fields directly, so loading a file neither calls ResetSize
			// nor raises PropertyHasChanged for each value.
			set { _height = value; }
		}

		/// <summary>
		/// Barcode Narrow width.
		/// </summary>
		/// <value>int: Narrow width</value>
		/// <returns>int: Narrow width</returns>
		[XmlNameMapping("narrowWidth", 2)]
		int ICode39CodabarI2Of5XmlProperties.NarrowWidth
		{
			get { return (_narrowWidth); }
			set { _narrowWidth = value; }
		}

		/// <summary>
		/// Human readable.
		/// </summary>
		/// <value>bool: Human readable</value>
		/// <returns>bool: Human readable</returns>
        [XmlNameMapping("humanreadable", "true")]
        bool ICode39CodabarI2Of5XmlProperties.HumanReadable
		{
			get { return (_humanReadable); }
			set { _humanReadable = value; }
		}

		/// <summary>
		/// BarRatio.
		/// </summary>
		/// <value>string: Barratio</value>
		/// <returns>string: Barratio</returns>
        [XmlNameMapping("barRatio", "1:2")]
        string ICode39CodabarI2Of5XmlProperties.BarRatio
		{
			get { return (_barRatio); }
			// Stored as given. The BarRatioConverter on the public property is not involved on
			// this path.
			set { _barRatio = value; }
		}

        /// <summary>
        /// Source object.
        /// </summary>
        /// <value>object: Source object</value>
        /// <returns>object: Source object</returns>
        [XmlTraverse()]
        SourceBase IDataXmlProperties.Source
        {
            // Uses the same Source property as the public API.
            get { return Source; }
            set { Source = value; }
        }

        #endregion
    }

}
