/*
 * Describes a GS1-128 barcode field with height, bar width and human-readable layout properties
 * for the property grid, and a parallel set of explicit interface properties that map the same
 * fields to XML names. Grid setters change a field only when the value differs, then call
 * ResetSize and PropertyHasChanged. Most XML setters write the fields directly and raise no
 * notification. The constructor gives each new field a sample data source: a NullSource while no
 * formatter templates exist, and a FixSource otherwise.
 */
using System.ComponentModel;

using System.Drawing;
using Ralnevan.Drawing.Base;

namespace Ralnevan.Drawing.Fields
{
    /// <summary>
    /// Supports functionality and properties for GS1-128 barcodes.
    /// </summary>
	[FriendlyName("GS1-128")]
	public class Gs1128:BarcodeBase, IGs1128XmlProperties, IBarcodeXmlProperties, IStandardXmlProperties, IDataXmlProperties
	{
        /// <summary>
        /// Held as a float for the grid but exchanged as an int through the XML Height, which
        /// truncates the value: 50.9 is written as 50.
        /// </summary>
        protected float _height = 50;
		[Description("Barcode height.")]
		[Category("Layout"), DefaultValue(50), DisplayName("Height"), PropertySortOrder(14)]
		public virtual float Height
		{
			get
			{
				return _height;
			}
			set
			{
				// Equal values are ignored, so assigning the current height again neither resets
				// the size nor reports a change.
				if ( _height != value )
				{
                    _height = value;
					ResetSize();
					PropertyHasChanged();
				}
			}
		}
		

		protected int _narrowWidth = 2;
		[Description("Barcode X dimension.")]
		[Category("Layout"), DefaultValue(2), DisplayName("Narrow width"), PropertySortOrder(15)]
		public virtual int NarrowWidth
		{
			get
			{
				return _narrowWidth;
			}
			set
			{
				// Same compare-then-reset-then-notify pattern as Height, which is repeated for
				// HumanReadable and HumanReadableBelow.
				if ( _narrowWidth != value )
				{
                    _narrowWidth = value;
					ResetSize();
					PropertyHasChanged();
				}
			}
		}
		
		

		protected bool _humanReadable = true;
		[Description("Enable human readable."), Category("Layout"), DefaultValue(true), DisplayName("Human readable"), PropertySortOrder(16)]
		public virtual bool HumanReadable
		{
			get
			{
				return _humanReadable;
			}
			set
			{
				if ( _humanReadable != value )
				{
					_humanReadable = value;
					ResetSize();
					PropertyHasChanged();
				}
			}
		}

		
		private bool _humanReadableBelow = true;
		[Description("Place human readable below."), Category("Layout"), DefaultValue(true), DisplayName("Human readable below"), PropertySortOrder(17)]
		public bool HumanReadableBelow
		{
			get
			{
				return _humanReadableBelow;
			}
			set
			{
				if ( _humanReadableBelow != value )
				{
					_humanReadableBelow = value;
					ResetSize();
					PropertyHasChanged();
				}
			}
		}

		/// <summary>
		/// When FormatterFunction.FormatterTemplates is empty, a NullSource is used instead of a
		/// FixSource, and the branch is marked as the startup case. Both sources get the same
		/// 17-digit sample text.
		/// </summary>
		public Gs1128() : 
			base()
		{
			if ( FormatterFunction.FormatterTemplates.Count == 0 ) // Special case for startup.
				Source = new Source.NullSource(this, "12345678901234567");
			else
				Source =  new Source.FixSource(this, "12345678901234567");
		}
        
        /// <summary>
        /// Only forwards to the base implementation in both directions; BarcodeType reads and
        /// writes through it.
        /// </summary>
        public override string Symbology
        {
            get
            {
                return base.Symbology;
            }
            set
            {
                base.Symbology=value;
            }
        }

        #region XmlProperties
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
        /// Point is a value type, so each coordinate setter builds a new Point that keeps the other
        /// coordinate; for example, setting VPosition to 40 on (10, 5) gives (10, 40).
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

        /// <summary>
        /// Always reports "barcode"; the setter discards whatever the XML supplies.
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

        [XmlNameMapping("dir", 0)]
        int IBarcodeXmlProperties.Dir
        {
            get
            {
                return (int) _direction;
            }
            set
            {
                _direction = value;
            }
        }

        /// <summary>
        /// Converted in both directions through TranslateAnchor, so the XML holds a string form of
        /// _anchorStyle rather than the stored value itself.
        /// </summary>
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

        [XmlNameMapping("barcode", "gs1128")]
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

        /// <summary>
        /// Writes _height directly and bypasses the Height property, so there is no size reset and
        /// no change notification. Reading truncates the float toward zero.
        /// </summary>
        [XmlNameMapping("height", 50)]
        int IGs1128XmlProperties.Height
        {
            get
            {
                return (int) _height;
            }
            set
            {
                _height = value;
            }
        }

        [XmlNameMapping("narrowWidth", 2)]
        int IGs1128XmlProperties.NarrowWidth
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

        [XmlNameMapping("humanreadable", true)]
        bool IGs1128XmlProperties.HumanReadable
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

        /// <summary>
        /// Unlike the other XML setters here, this one goes through the public HumanReadableBelow
        /// property, so a differing value does trigger ResetSize and PropertyHasChanged.
        /// </summary>
        [XmlNameMapping("humanreadablebelow", true)]
        bool IGs1128XmlProperties.HumanReadableBelow
        {
            get
            {
                return HumanReadableBelow;
            }
            set
            {
                HumanReadableBelow = value;
            }
        }

        /// <summary>
        /// Marked XmlTraverse, and exchanges the whole SourceBase object through the Source
        /// property rather than a single value.
        /// </summary>
        [XmlTraverse]
        SourceBase IDataXmlProperties.Source
        {
            get
            {
                return this.Source;
            }
            set
            {
                this.Source = value;
            }
        }

        #endregion
    }
}
