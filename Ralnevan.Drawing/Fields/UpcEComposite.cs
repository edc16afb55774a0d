/*
 * A UPC-E composite barcode field built on BarcodeBase that adds a narrow-bar width. Its
 * constructor gives it a sample data source. Explicit interface members map the field's values to
 * and from XML attributes.
 */
using Ralnevan.Drawing.Base;
using System.ComponentModel;
using System.Drawing;
using System.Xml;
using System.Drawing.Design;

namespace Ralnevan.Drawing.Fields
{
	/// <summary>
	/// Represents a UPC-E composite barcode.
	/// </summary>
	[FriendlyName("UPC-E Composite")]
	public class UpcEComposite : BarcodeBase, IEanUpcCompositeXmlProperties
	{
		#region Protected members

		/// <summary>
		/// The default of 2 matches both the DefaultValue attribute and the XML default below.
		/// </summary>
		protected int _narrowWidth = 2;

		#endregion Protected members

		#region Contructor, Destructor

		public UpcEComposite()
		{
			// When any formatter templates exist a FixSource is used, otherwise a NullSource; both
			// receive the same sample text.
			if (Ralnevan.Drawing.Base.FormatterFunction.FormatterTemplates.Count > 0)
				Source = new Ralnevan.Drawing.Source.FixSource(this, "123456|ABC123");
			else
				Source = new Ralnevan.Drawing.Source.NullSource(this, "123456|ABC123");
		}

		#endregion Contructor, Destructor

		#region Public methods

		#region Public properties

		public override string Symbology
		{
			get { return base.Symbology; }
			set { base.Symbology = value; }
		}

		[Description("Barcode X dimension.")]
		[DisplayName("Narrow Width")]
		[Category("Layout")]
		[DefaultValue(2)]
		[BindableBase.PropertySortOrder(15)]
		public virtual int NarrowWidth
		{
			get { return _narrowWidth; }
			set
			{
				// Only a real change resizes the field and notifies listeners.
				if (_narrowWidth != value)
				{
					_narrowWidth = value;
					ResetSize();
					PropertyHasChanged();
				}
			}
		}

		#endregion Public properties

		#endregion Public methods

		#region Xml Properties interface implementation

		// Standard properties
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
			// The XML setters here write fields directly, so loading does not call ResetSize or
			// raise change notifications.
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
			get { return "barcode"; }
			set { /* we build our field type name, so nothing to do here */ }
		}

		// Barcode specific properties
		[XmlNameMapping("barcode", "upcec")]
		string IBarcodeXmlProperties.BarcodeType
		{
			get { return Symbology; }
			set { Symbology = value; }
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
			// Converts between the anchor enum and its text form through TranslateAnchor.
			get { return TranslateAnchor(_anchorStyle); }
			set { _anchorStyle = TranslateAnchor(value); }
		}

		[XmlNameMapping("dir", 0)]
		int IBarcodeXmlProperties.Dir
		{
			// The cast truncates a fractional direction, so 45.7 is written as 45.
			get { return (int)_direction; }
			set { _direction = value; }
		}

		// Add for narrowWidth mapping with xml
		[XmlNameMapping("narrowWidth", 2)]
		int IEanUpcCompositeXmlProperties.NarrowWidth
		{
			get { return _narrowWidth; }
			// Bypasses the NarrowWidth property setter, so no resize is triggered when this value
			// is loaded.
			set { _narrowWidth = value; }
		}

		// Data source property
		[XmlTraverse]
		SourceBase IDataXmlProperties.Source
		{
			// Goes through the Source property rather than a field, so any logic in that setter
			// also runs during XML loading.
			get { return Source; }
			set { Source = value; }
		}

		#endregion Xml Properties interface implementation
	}
}
