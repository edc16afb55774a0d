using System;
using Ralnevan.Drawing.Base;
using System.Drawing;
using System.ComponentModel;

namespace Ralnevan.Drawing.Fields
{
    /// <summary>
    /// Creates a JAN13 field object
    /// </summary>
    [FriendlyName("JAN13")]
    public class Jan13 : BarcodeBase, IEanUpcBooklandFieldXmlProperties
    {
        protected float _height = 50;
        protected int _narrowWidth = 2;
        protected bool _humanReadable = true;

        /// <summary>
        /// The source kind is chosen once, here: FixSource if any formatter template exists,
        /// NullSource otherwise. Both start from the same sample value.
        /// </summary>
        public Jan13() 
        {
            if (FormatterFunction.FormatterTemplates.Count != 0)
            {
                Source = new Ralnevan.Drawing.Source.FixSource(this, "987654321098");
            }
            else
            {
                Source = new Ralnevan.Drawing.Source.NullSource(this, "987654321098");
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
        /// Barcode height to be used.
        /// </summary>
        /// <value>float: Barcode height to be used.</value>
        /// <returns>float: Barcode height to be used.</returns>
        [BindableBase.PropertySortOrder(14)]
        [Category("Layout")]
        [DisplayName("Height")]
        [Description("Barcode height.")]
        [DefaultValue(50)]
        public virtual float Height
        {
            get { return _height; }
            // Only a real change does anything. ResetSize runs before PropertyHasChanged, so
            // handlers of the change run after the size reset.
            set
            {
                if (_height != value)
                {
                    _height = value;
                    ResetSize();
                    PropertyHasChanged();
                }
            }
        }

        /// <summary>
        /// Barcode Width to be used.
        /// </summary>
        /// <value>int: Barcode width to be used.</value>
        /// <returns>int: Barcode width to be used.</returns>
        [DisplayName("Narrow width")]
        [Category("Layout")]
        [BindableBase.PropertySortOrder(15)]
        [Description("Barcode X dimension.")]
        [DefaultValue(2)]
        public virtual int NarrowWidth
        {
            get { return _narrowWidth; }
            set
            {
                // Same guard and order as Height: reset the size, then notify.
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
        [Category("Layout")]
        [Description("Enable human readable.")]
        [BindableBase.PropertySortOrder(16)]
        [DisplayName("Human readable")]
        [DefaultValue(true)]
        public virtual bool HumanReadable
        {
            get { return _humanReadable; }

            set
            {
                // Treated as a layout change, so it also calls ResetSize before notifying.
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
            // The Point is rebuilt so only Y changes and X is kept.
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
            // Always "barcode". The setter discards the incoming value, so XML cannot change the
            // field type.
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
            // The direction is truncated toward zero here, e.g. 45.7 becomes 45. A round trip
            // through this property drops fractions.
            get { return ((int)_direction); }
            set { _direction = value; }
        }

        /// <summary>
        /// Barcode Anchor Text String representation
        /// </summary>
        [XmlNameMapping("anchor", "TOP_LEFT")]
        string IBarcodeXmlProperties.Anchor
        {
            get { return (TranslateAnchor(_anchorStyle)); }
            // The string form is produced and parsed by the same TranslateAnchor overloads.
            set { _anchorStyle = TranslateAnchor(value); }
        }

        [XmlNameMapping("barcode", "jan13")]
        string IBarcodeXmlProperties.BarcodeType
        {
            // Reading and writing go through the Symbology property, not a field, so the base
            // setter's handling applies here too. The mapping default is "jan13".
            get { return (Symbology); }
            set { Symbology = value; }
        }

		/// <summary>
		/// Barcode Height.
		/// </summary>
		/// <value>int: Barcode height</value>
		/// <returns>int: Barcode height</returns>
        [XmlNameMapping("height", 50)]
        int IEanUpcBooklandFieldXmlProperties.Height
		{
			// The float height is truncated for XML, e.g. 50.9 is written as 50.
			get { return ((int)_height); }
			// Writes the field directly. Unlike the public Height setter, this causes no ResetSize
			// and no change notification.
			set { _height = value; }
		}

		/// <summary>
		/// Barcode Narrow width.
		/// </summary>
		/// <value>int: Narrow width</value>
		/// <returns>int: Narrow width</returns>
		[XmlNameMapping("narrowWidth", 2)]
		int IEanUpcBooklandFieldXmlProperties.NarrowWidth
		{
			get { return (_narrowWidth); }
			// Same direct write as Height: no size reset, no notification.
			set { _narrowWidth = value; }
		}

		/// <summary>
		/// Human readable.
		/// </summary>
		/// <value>bool: Human readable</value>
		/// <returns>bool: Human readable</returns>
        [XmlNameMapping("humanreadable", true)]
        bool IEanUpcBooklandFieldXmlProperties.HumanReadable
		{
			get { return (_humanReadable); }
			set { _humanReadable = value; }
		}

        /// <summary>
        /// Source object.
        /// </summary>
        /// <value>object: Source object</value>
        /// <returns>object: Source object</returns>
        [XmlTraverse()]
        SourceBase IDataXmlProperties.Source
        {
            // This is the same Source as the public property, so assigning here replaces the
            // sample source set in the constructor.
            get { return Source; }
            set { Source = value; }
        }

        #endregion
   }


}
