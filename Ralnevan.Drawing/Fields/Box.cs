/*
 * A rectangular field that keeps a size and a line thickness next to the location, colour and
 * visibility inherited from FieldBase. Designer-facing properties call PropertyHasChanged when
 * they write. The explicit XML interface members write the same fields without notifying.
 * FillFieldPropertyList builds the render property list, and Draw places a bitmap at the field
 * location. ManageSize takes a resized rectangle back from the designer and writes it into
 * location and size before calling ResetSize.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

using System.ComponentModel;			 
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;

using Ralnevan.Scripting.Shared.Rendering;
using Ralnevan.Drawing;
using Ralnevan.Drawing.Base;

namespace Ralnevan.Drawing.Fields
{
	[LocalizedFriendlyName("Field_Box")]
	public class Box : FieldBase, IBoxXmlProperties, IStandardXmlProperties
	{
		#region construction

		private Size _boxSize = Size.Empty;
		private float _lineThickness = 1.0f;

		public Box()
		{
		}
		
		public Box(Point location, Size size, float lineThickness)
		{
			_location = location;
			_boxSize = size;
			_foreColor = Color.Black;
			_lineThickness = lineThickness;

		}		

		#endregion

		#region Properties

		[
		DisplayName("Size."),
		Category("Layout"),
		Description("Specifies size of box."),
		Browsable(false)
		]
		public Size BoxSize
		{
			get{return _boxSize;}
			set
			{
				// Only a real change notifies. Width and Height below notify on every write, even
				// when the value is the same.
				if (_boxSize != value)
				{
					_boxSize = value;
					PropertyHasChanged();
				}
			}
		}

		[
		Browsable(false)
		]
		public Size Size
		{
			// Size is an alias for BoxSize, so it shares the same change check and notification.
			get { return BoxSize; }
			set { BoxSize = value; }
		}

		[
		Category("Layout"),
		PropertySortOrder(14),
		DisplayName("Width."),
		Description("Specifies width of box.")
		]
		public int Width
		{
			get{return _boxSize.Width;}
			set
			{
				// Only the width changes; the height is carried over from the current size.
				_boxSize = new Size(value,_boxSize.Height);
				PropertyHasChanged();
			}
		}
		
		[
		PropertySortOrder(15),
		Category("Layout"),
		DisplayName("Height."),
		Description("Specifies height of box.")
		]	
		public int Height
		{
			get{return _boxSize.Height;}
			set
			{			
				_boxSize = new Size(_boxSize.Width,value);
				PropertyHasChanged();
			}
		}

		[
		PropertySortOrder(16),
		Category("Layout"),
		DisplayName("Line thickness."),
		Description("Specifies line thickness used to draw box.")
		]
		public float LineThickness
		{
			get{return _lineThickness;}
			set
			{
				if (_lineThickness != value)
				{
					_lineThickness = value;
					PropertyHasChanged();
				}
			}
		}

		[
		Browsable(false)
		]
		public override float Direction
		{
			get { return base.Direction; }
			set { base.Direction = value; }
		}

		#endregion

		#region Methods

		internal override FieldPropertyList FillFieldPropertyList(FieldPropertyList pl)
		{
			try
			{
				// The list passed in is discarded; the base builds a fresh one from null, and the
				// colour entry is added to that.
				pl = base.FillFieldPropertyList(null);

				string v = GetOverridedProperty("visible");
				// A non-empty overridden "visible" string wins over _visible. bool.Parse ignores
				// case, so "False" gives false, but any other text throws FormatException.
				bool visible = (string.IsNullOrEmpty(v))?_visible:bool.Parse(v);

				// A hidden box reports the invisible-field brush colour in place of its fore
				// colour.
				Color c = (visible)?_foreColor:_invisibleFieldBrush.Color;
				pl.Add("color", c);
			}
			catch (Exception e)
			{
				throw e;
			}

			
			return pl;
		}

		#endregion

		#region Drawing

		protected override void Draw(Graphics dc, Bitmap bm)
		{

			if (bm == null) 
				throw new System.ArgumentException("Illegal render parameter.");

			try
			{
				// The target rectangle takes the bitmap's own pixel size, not _boxSize.
				DrawImage(dc, bm, 
					new Rectangle(_location.X,_location.Y,bm.Width,bm.Height));
			}
			catch (Exception e)
			{
				throw e;
			}
		}

		#endregion

		protected override void ManageSize(RectangleF rect)
		{
			// ToSize truncates fractions, for example a width of 12.9 becomes 12.
			Size size = rect.Size.ToSize();

			// Only negative sizes are raised to 1; a zero width or height is kept as zero.
			if (size.Width < 0) 
				size.Width = 1;

			if (size.Height < 0) 
				size.Height = 1;
			
			// Convert.ToInt32 rounds halves to even, unlike the truncation above: an X of 10.5
			// becomes 10 and 11.5 becomes 12.
			_location = new Point(Convert.ToInt32(rect.Location.X), 
				Convert.ToInt32(rect.Location.Y));

			_boxSize = size;
			ResetSize();
		}

		#region IStandardXmlProperties Members

		protected override enumGripStyle GripStyle
		{
			get
			{
				// Grips on every corner and side let the box be resized in both directions.
				return enumGripStyle.AllCorners | enumGripStyle.AllSides;
			}
		}

		[XmlNameMapping("name","")]
		string IStandardXmlProperties.Name
		{
			get { return _name; }
			set { _name = value; }
		}

		[XmlNameMapping("hPos",1)]
		int IStandardXmlProperties.HPosition
		{
			get { return _location.X; }
			// XML loading writes the location directly, with no PropertyHasChanged call.
			set { _location.X = value; }
		}

		[XmlNameMapping("vPos",1)]
		int IStandardXmlProperties.VPosition
		{
			get { return _location.Y; }
			set { _location.Y = value; }
		}

		[XmlNameMapping("fieldtype","")]
		string IStandardXmlProperties.FieldType
		{
			get { return "box"; }
			// Any incoming type name is ignored; the getter always reports "box".
			set {  }
		}

		[XmlNameMapping("visible","true")]
		bool IStandardXmlProperties.Visible
		{
			get { return _visible; }
			set { _visible = value; }
		}
		#endregion

		#region IBoxXmlProperties Members

		[XmlNameMapping("anchor","TOP_LEFT")]
		string IBoxXmlProperties.Anchor
		{
			get { return TranslateAnchor(_anchorStyle); }
			// The anchor is stored as a style value and turned into text and back by the
			// TranslateAnchor overloads.
			set { _anchorStyle = TranslateAnchor(value); }
		}

		[XmlNameMapping("width",1)]
		int IBoxXmlProperties.Width
		{
			get { return _boxSize.Width; }
			set { _boxSize.Width = value; }
		}

		[XmlNameMapping("height",1)]
		int IBoxXmlProperties.Height
		{
			get { return _boxSize.Height; }
			set { _boxSize.Height = value; }
		}

		[XmlNameMapping("thickness",1)]
		int IBoxXmlProperties.Thickness
		{
			// The cast truncates, so a thickness of 2.7 is written as 2.
			get { return (int) _lineThickness; }
			set { _lineThickness = value; }
		}		
		#endregion
	}
}
