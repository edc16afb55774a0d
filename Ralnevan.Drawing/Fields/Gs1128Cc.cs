/*
 * Models a composite barcode field whose layout depends on a bar height and a narrow-bar width.
 * Two public properties, Height and NarrowWidth, reset the field size and raise change
 * notifications whenever their value actually changes. Explicit XML-mapped interface members read
 * and write the same backing fields directly for loading and saving, with the float height exposed
 * as an int. The constructor wraps a sample string in a FixSource when formatter templates exist
 * and in a NullSource otherwise.
 */
using System.ComponentModel;
using System.Drawing;
using Ralnevan.Drawing.Base;
using Ralnevan.Drawing.Source;

namespace Ralnevan.Drawing.Fields
{
	/// <summary>
	/// Summary description for Gs1128Cc.
	/// </summary>
	[FriendlyName("GS1-128 Comp CC-C")]
	public class Gs1128Cc : BarcodeBase, IGs1128CompositeXmlProperties {
		/// <summary>
		/// Height is kept as a float for the designer property but saved through the XML mapping as
		/// an int.
		/// </summary>
		protected float _height = 50f;
		protected int _narrowWidth = 2;

		public Gs1128Cc() 
		{
		    // With at least one formatter template registered the sample text goes into a
		    // FixSource, otherwise into a NullSource, so Source is always set after construction.
		    if (FormatterFunction.FormatterTemplates.Count > 0)
		    {
		        Source = new FixSource(this, "1234567890|ABC123");
		    }
		    else
		    {
                Source = new NullSource(this, "1234567890|ABC123");
		    }

			
		}
        /// <summary>
        /// Forwards both ways to the base; the XML BarcodeType mapping reads and writes through
        /// this property.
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
		[Description("Barcode height.")]
		[DisplayName("Height")]
		[DefaultValue(50)]
		[BindableBase.PropertySortOrder(14)]
		[Category("Layout")]
		public virtual float Height {
			get {
				return _height;
			}
			set {
				// The guard skips resize and notification when the same height is assigned again.
				if(_height!=value) {
					_height=value;
					// ResetSize runs before PropertyHasChanged, so handlers run after the size
					// state has been reset.
					ResetSize();
					PropertyHasChanged();
				}
			}
		}
		[Category("Layout")]
		[Description("Barcode X dimension.")]
		[DefaultValue(2)]
		[BindableBase.PropertySortOrder(15)]
		[DisplayName("Narrow Width")]
		public virtual int NarrowWidth {
			get {
				return _narrowWidth;
			}
			set {
				// Same pattern as Height: an unchanged value causes no resize or event.
				if(_narrowWidth!=value) {
					_narrowWidth=value;
					ResetSize();
					PropertyHasChanged();
				}
			}
		}
        #region IStandardXmlProperties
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
                // Builds a new Point keeping X, so vPos and hPos can be loaded in either order.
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
                // Always reports "barcode"; the empty setter ignores the XML value.
                return "barcode";
            }
            set { }
        }

        [XmlNameMapping("barcode", "gs1128cc")]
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
                return TranslateAnchor(_anchorStyle);
            }
            set
            {
                // TranslateAnchor converts the text form to the anchor style here and back again
                // in the getter.
                _anchorStyle = TranslateAnchor(value);
            }
        }
        [XmlNameMapping("dir", 0)]
        int IBarcodeXmlProperties.Dir
        {
            get
            {
                // The float direction is truncated on save, e.g. 90.6 is written as 90.
                return (int)_direction;
            }
            set
            {
                _direction = value;
            }
        }


        #endregion

        #region IGs1128CompositeXmlProperties
        [XmlNameMapping("height", 50)]
        int IGs1128CompositeXmlProperties.Height
        {
            get
            {
                // Truncates the float height, e.g. 50.9 is saved as 50; loading assigns the int
                // back unchanged.
                return (int)_height;
            }
            set
            {
                // Direct field write: no ResetSize or change notification happens while XML is
                // loaded.
                _height = value;
            }
        }

        [XmlNameMapping("narrowWidth", 2)]
        int IGs1128CompositeXmlProperties.NarrowWidth
        {
            get
            {
                return _narrowWidth;
            }
            set
            {
                // Direct field write, bypassing the resize and notification done by the public
                // NarrowWidth setter.
                _narrowWidth = value;
            }
        }

        #endregion

        #region IDataXmlProperties
        /// <summary>
        /// XmlTraverse marks the data source as a nested object for the XML walker to descend into.
        /// </summary>
        [XmlTraverse]
        SourceBase IDataXmlProperties.Source
        {
            get
            {
                return Source;
            }
            set
            {
                Source = value;
            }
        }
        #endregion

    }
}
