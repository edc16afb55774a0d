#region FILE_INFO
//===========================================================================
// Description:
// Designer-capable Label Software.
//===========================================================================
// $NoKeywords: $
//===========================================================================
#endregion

using System.ComponentModel;
using System.Drawing;

using Ralnevan.Drawing.Base;
using Ralnevan.Drawing.Source;

namespace Ralnevan.Drawing.Fields
{
	[FriendlyName("UPC-A Composite")]
	public class UpcAComposite : BarcodeBase, IEanUpcCompositeXmlProperties, IBarcodeXmlProperties, IStandardXmlProperties, IDataXmlProperties
	{
		#region Constructors (1)

		public UpcAComposite()
		{
			// With no formatter templates registered the sample data goes into a NullSource;
			// otherwise the same sample data goes into a FixSource.
			if (FormatterFunction.FormatterTemplates.Count == 0)
				Source = new NullSource(this, "12345678901|ABC123");
			else
				Source = new FixSource(this, "12345678901|ABC123");
		}

		#endregion Constructors


		/// <summary>
		/// Barcode symbology, as provided by the base class.
		/// </summary>
		public override string Symbology
		{
			// Both accessors only pass through to the base class, so the XML barcode type reads
			// and writes the same value.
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
		/// Narrow Width (x dimension) size
		/// </summary>
		[DisplayName("Narrow Width")]
		[BindableBase.PropertySortOrder(15)]
		[Category("Layout")]
		[Description("Barcode X dimension.")]
		[DefaultValue(2)]
		public virtual int NarrowWidth
		{
			get
			{
				return _narrowWidth;
			}
			set
			{
				// Only a real change does anything: the size is reset first, then the change is
				// reported, so setting the same width again does neither.
				if (_narrowWidth != value)
				{
					_narrowWidth = value;
					ResetSize();
					PropertyHasChanged();
				}
			}
		}

		//**************************************************************************
		// Sequence dependent or grouped interfaces
		//**************************************************************************
		#region IStandardXmlProperties Members

		[XmlNameMapping("name","")]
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
		/// Each position setter rebuilds the whole point and keeps the other coordinate; it writes
		/// the backing field without raising a change notification.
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
		/// Always reports "barcode"; any value read back from XML is dropped.
		/// </summary>
		[XmlNameMapping("fieldtype", "")]
		string IStandardXmlProperties.FieldType
		{
			get
			{
				return("barcode");
			}
			set
			{
			}
		}

		#endregion	// IStandardXmlProperties Members

		#region IBarcodeXmlProperties Members

		/// <summary>
		/// Goes through the Symbology property, so reading XML sets the symbology by the same path
		/// as the designer does.
		/// </summary>
		[XmlNameMapping("barcode", "upcac")]
		string IBarcodeXmlProperties.BarcodeType
		{
			get
			{
				return(Symbology);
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
				return (_visible);
			}
			set
			{
				_visible = value;
			}
		}

		/// <summary>
		/// TranslateAnchor converts between the anchor style and its string form in both
		/// directions.
		/// </summary>
		[XmlNameMapping("anchor", "TOP_LEFT")]
		string IBarcodeXmlProperties.Anchor
		{
			get
			{
				return(TranslateAnchor(_anchorStyle));
			}
			set
			{
				_anchorStyle = TranslateAnchor(value);
			}
		}

		[XmlNameMapping("dir",0)]
		int IBarcodeXmlProperties.Dir
		{
			get
			{
				return((int) _direction);
			}
			set
			{
				_direction = value;
			}
		}
	   #endregion
		#region IEanUpcCompositeXmlProperties Members

		/// <summary>
		/// Unlike the public NarrowWidth setter, this writes the field directly, with no resize and
		/// no change notification.
		/// </summary>
		[XmlNameMapping("narrowWidth",2)]
		int IEanUpcCompositeXmlProperties.NarrowWidth
		{
			get
			{
				return(_narrowWidth);
			}
			set
			{
				_narrowWidth = value;
			}
		}

		#endregion	// IEanUpcCompositeXmlProperties Members

		#region IData Members

		/// <summary>
		/// Reads and writes the same Source property that the constructor sets.
		/// </summary>
		[XmlTraverse]
		SourceBase IDataXmlProperties.Source			
		{
			get
			{
				return(Source);
			}
			set
			{
				Source=value;
			}
		}

		#endregion	// IData Members

		#region Fields (1)

		/// <summary>
		/// The starting value 2 matches the DefaultValue attribute and the XML default for
		/// narrowWidth.
		/// </summary>
		protected int _narrowWidth = 2;

		#endregion Fields
	}
}
