/*
 * Models a composite barcode field with a fixed narrow-bar width. It plugs into the shared barcode
 * base and exposes its settings twice. The public NarrowWidth property resizes the field and
 * raises change notifications. The explicit XML-mapped interface members read and write the same
 * backing fields directly, for loading and saving. The constructor picks the field's initial data
 * source by whether any formatter templates are registered.
 */
using System.ComponentModel;
using System.Drawing;
using System.Xml.Serialization;
using Ralnevan.Drawing.Base;
using Ralnevan.Drawing.Source;

namespace Ralnevan.Drawing.Fields
{
	/// <summary>
	/// Summary description for EAN13 Composite.
	/// </summary>
	[FriendlyName("EAN13 Composite")]
	public class Ean13Composite : BarcodeBase, IEanUpcCompositeXmlProperties
	{
		/// <summary>
		/// Backing store shared by NarrowWidth and the XML NarrowWidth mapping; its initial 2
		/// matches both the DefaultValue attribute and the XML default.
		/// </summary>
		protected int _narrowWidth = 2;

		public Ean13Composite() 
		{
		    // With at least one formatter template registered the sample text goes into a
		    // FixSource; with none it is held by a NullSource, so Source is never left unset after
		    // construction.
		    if (FormatterFunction.FormatterTemplates.Count > 0)
		    {
		        Source = new FixSource(this, "123456789012|ABC123");
		    }
		    else
		    {
                Source = new NullSource(this, "123456789012|ABC123");                
		    }
		}

        /// <summary>
        /// Forwards both ways to the base; the XML BarcodeType mapping below reads and writes
        /// through this property rather than a field.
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
		
		[DisplayName("Narrow Width")]
		[Description("Barcode X dimension.")]
		[Category("Layout")]
		[BindableBase.PropertySortOrder(15)]
		[DefaultValue(2)]
		public virtual int NarrowWidth {
			get {
				return _narrowWidth;
			}
			set {
				// The equality guard means assigning the current width causes no resize and no
				// change event.
				if(_narrowWidth!=value) {
					_narrowWidth=value;
					// The size is reset before PropertyHasChanged, so change handlers run after
					// the size state has been reset.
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
                // Builds a new Point that keeps the current X, so loading vPos and hPos in either
                // order yields both coordinates.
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
                // Always reports "barcode"; the empty setter discards whatever the XML supplies.
                return "barcode";
            }
            set { }
        }
        [XmlNameMapping("barcode", "ean13c")]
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
                // TranslateAnchor is used in both directions, text to anchor style on load and
                // anchor style to text on save.
                _anchorStyle = TranslateAnchor(value);
            }
        }
        [XmlNameMapping("dir", 0)]
        int IBarcodeXmlProperties.Dir
        {
            get
            {
                // The float direction is truncated when saved, e.g. 45.7 is written as 45.
                return (int)_direction;
            }
            set
            {
                _direction = value;
            }
        }

        #endregion

        #region IEanUpcCompositeXmlProperties

        [XmlNameMapping("narrowWidth", 2)]
        int IEanUpcCompositeXmlProperties.NarrowWidth
        {
            get
            {
                return _narrowWidth;
            }
            set
            {
                // Writes the field directly, so unlike the NarrowWidth property no ResetSize or
                // change notification runs during XML loading.
                _narrowWidth = value;
            }
        }

        #endregion

        #region IDataXmlProperties
        /// <summary>
        /// XmlTraverse marks the data source as a nested object to walk into rather than a plain
        /// attribute value.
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
