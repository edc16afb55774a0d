/*
 * A drawable line field described by a start location, a delta to the end point and a thickness.
 * FieldRect derives the line's length and angle from the delta, so the direction is computed
 * rather than edited. FillFieldPropertyList works out the bounding box of the line and the offsets
 * caused by thickness, and stores them in fields. Draw then reads those fields to place the
 * rendered bitmap, rotated around the start location. Resizing through the MidRight handle changes
 * the delta, and explicit interface members map the values to XML.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Xml;
using Ralnevan.Drawing.Base;
using Ralnevan.Scripting.Shared.Rendering;
using System.Drawing.Drawing2D;

namespace Ralnevan.Drawing.Fields
{
	[LocalizedFriendlyName("Field_Line")]
	public class Line : FieldBase, ILineXmlProperties
	{
		#region Constructors
		public Line() { }
		/// <summary>
		/// Only this constructor sets the fore colour to black; the parameterless one leaves it to
		/// the base.
		/// </summary>
		public Line(Point location, Size delta, int lineThickness)
		{
			_location = location;
			_delta = delta;
			_lineThickness = lineThickness;
			_foreColor = System.Drawing.Color.Black;
		}
		#endregion Constructors

		#region Properties
		#region Direction
		/// <summary>
		/// Shown read-only because FieldRect overwrites _direction from the delta every time it is
		/// read.
		/// </summary>
		[ReadOnly(true)]
		public override float Direction
		{
			get { return base.Direction; }
			set { base.Direction = value; }
		}
		#endregion Direction

		#region Delta
		[Browsable(false)]
		public Size Delta
		{
			get { return _delta; }
			set
			{
				if (_delta != value)
				{
					_delta = value;
					ResetSize();
					PropertyHasChanged();
				}
			}
		}

		[BindableBase.PropertySortOrder(14)]
		[Category("Layout"), DisplayName("Hor. delta"), Description("")]
		public int HorizonDelta
		{
			get { return Delta.Width; }
			// Size is a value type, so a new Size is built and passed through Delta. That way
			// ResetSize and the change notification run.
			set { Delta = new Size(value, Delta.Height); }
		}
		[Category("Layout"), DisplayName("Ver. delta"), Description("")]
		[BindableBase.PropertySortOrder(15)]
		public int VerticalDelta
		{
			get { return Delta.Height; }
			set { Delta = new Size(Delta.Width, value); }
		}
		#endregion Delta

		#region Thickness
		[BindableBase.PropertySortOrder(16)]
		[DisplayName("Line thickness."), Description("")]
		[Category("Layout")]
		public int LineThickness
		{
			get { return _lineThickness; }
			set
			{
				if (_lineThickness != value)
				{
					_lineThickness = value;
					ResetSize();
					PropertyHasChanged();
				}
			}
		}
		#endregion Thickness

		#region AnchorStyle
		[Browsable(false)]
		public override enumAnchorStyles AnchorStyle
		{
			get
			{
				return base.AnchorStyle;
			}
			// The setter ignores its value, so the anchor always stays at the base value;
			// GetAnchorOffset likewise returns no offset.
			set
			{
			}
		}

		#endregion AnchorStyle
		#endregion Properties

		#region FieldBase overriden members

		#region FillFieldPropertyList
		internal override FieldPropertyList FillFieldPropertyList(FieldPropertyList pl)
		{
			try
			{
				pl = base.FillFieldPropertyList(pl);

				// The four values are read back as text and parsed, so each must hold an integer
				// or Int32.Parse throws.
				int hPos = Int32.Parse(pl["HPosition"].ToString());  // +offset
				int vPos = Int32.Parse(pl["VPosition"].ToString());

				int vDelta = Int32.Parse(pl["VDelta"].ToString());
				int hDelta = Int32.Parse(pl["HDelta"].ToString());

				// End point of the line. For example, hPos 10 with hDelta -30 gives toH -20.
				int toH = hPos + hDelta;
				int toV = vPos + vDelta;

				// Normalises the rectangle so its left and top are the smaller coordinates
				// whatever the sign of the delta. For example, from 10 to -20 the rectangle runs
				// from -20 to 10.
				RectangleF rect = RectangleF.FromLTRB(hPos < toH ? hPos : toH, vPos < toV ? vPos : toV,
										 hPos > toH ? hPos : toH, vPos > toV ? vPos : toV);

				//Store local location
				_localLocation = rect.Location;

				// Projects half the thickness onto each axis. For direction -90 and thickness 6:
				// xOffset = |sin(-90°)·3| = 3 and yOffset = |cos(-90°)·3| = 0.
				double dAngleR = _direction * Math.PI / 180;
				_xOffset = Convert.ToInt32(Math.Abs(Math.Sin(dAngleR) * _lineThickness / 2));
				_yOffset = Convert.ToInt32(Math.Abs(Math.Cos(dAngleR) * _lineThickness / 2));

				// Start position relative to the bounding box, plus 1 and the thickness offset.
				// For example, hPos 10, rect.X -20 and xOffset 3 give 34.
				pl["HPositionMoved"] = hPos - rect.X + 1 + _xOffset;
				pl["VPositionMoved"] = vPos - rect.Y + 1 + _yOffset;

				// An overridden "visible" value takes precedence over _visible. Boolean.Parse
				// throws on text other than true or false.
				string visibleString = GetOverridedProperty("visible");
				bool bVisible = string.IsNullOrEmpty(visibleString) ? _visible : Boolean.Parse(visibleString);

				System.Drawing.Color color = (bVisible ? _foreColor : _invisibleFieldBrush.Color);
				pl.Add("color", color);
			}
			catch (Exception e)
			{
				throw e;
			}
			return pl;
		}
		#endregion FillFieldPropertyList

		#region Drawing
		#region Draw
		protected override void Draw(Graphics dc, Bitmap bm)
		{
			if (bm == null) throw new ArgumentException("Illegal render parameter.");

			try
			{
				GraphicsContainer state = dc.BeginContainer();

				Matrix matrix = new Matrix();
				// Uses the bounding-box location stored by FillFieldPropertyList, falling back to
				// _location when none is stored. A computed location of (0,0) equals PointF.Empty,
				// so in that case _location is used too.
				PointF p = _localLocation == PointF.Empty ? _location : _localLocation;
				p.X -= _xOffset;
				p.Y -= _yOffset;
				// The pivot is the start location, not the shifted drawing point p.
				matrix.RotateAt(_direction, _location);	// #1- Rotate around _location

				// Replaces the transform inside the container, and EndContainer restores the
				// previous graphics state afterwards.
				dc.Transform = matrix;

				DrawImage(dc, bm, new Rectangle((int)p.X, (int)p.Y,
									bm.Width, bm.Height));

				dc.EndContainer(state);
			}
			catch (Exception e)
			{
				throw e;
			}
		}
		#endregion Draw
		#endregion Drawing

		#region Region for sizing

		#region IsSized
		[Browsable(false)]
		public override bool IsSized
		{
			get { return _isSized; }
			set
			{
				if (_isSized != value)
				{
					_isSized = value;
					// When sizing ends, the sizing state is cleared and Delta is announced as
					// changed, because ManageSize wrote _delta without a notification.
					if (!value)
					{
						_sizingStartPoint = Point.Empty;
						_sizingStartRect = Rectangle.Empty;
						_sizingStarted = false;
						SetDirty();

						// Delta property has changed by Size
						PropertyHasChanged("Delta");
					}
				}
			}
		}
		#endregion

		#region Sizing
		public override void Sizing(Point point, enumHandleID handle)
		{
			// The first call only records the start: the line's end point (_location + _delta) and
			// a rectangle whose size is the delta. Later calls measure the pointer against that
			// end point.
			if (!_sizingStarted)
			{
				_sizingStartPoint = _location + _delta;
				_sizingStartRect = new Rectangle(_location, _delta);
				_sizingStarted = true;
			}
			else
			{
				PointF gHP = GetHandlePoint(GetHandleRect(handle));

				float differenceX = (float)point.X - _sizingStartPoint.X;
				float differenceY = (float)point.Y - _sizingStartPoint.Y;
				RectangleF rectRet = _sizingStartRect;

				// Only MidRight alters the rectangle. For any other handle, rectRet keeps the
				// starting size and ManageSize restores the original delta. For example, an end
				// point of (110,60) and a pointer at (130,50) add 20 to the width and -10 to the
				// height.
				switch (handle)
				{
					case enumHandleID.MidRight:
						{
							rectRet.Width += differenceX;
							rectRet.Height += differenceY;
							break;
						}
				}
				ManageSize(rectRet);
				SetDirty();
			}
		}
		#endregion

		protected override void ManageSize(RectangleF rect)
		{
			// Convert.ToInt32 rounds half to even. _delta is written directly, so no change
			// notification is raised here.
			_delta.Width = Convert.ToInt32(rect.Size.Width);
			_delta.Height = Convert.ToInt32(rect.Size.Height);
			ResetSize();
		}
		#endregion Region for sizing

		#region Derives from FieldBase
		protected override Rectangle FieldRect
		{
			get
			{
				Size rectSize = new Size(_delta.Width, _delta.Height);
				// Length of the line. A delta of (30,40) gives 50, and atan2(40,30) ≈ 53.13°, so
				// the direction becomes -53.13.
				int squaredDiagonal = Convert.ToInt32(Math.Sqrt((Math.Pow(rectSize.Width, 2) + Math.Pow(rectSize.Height, 2))));

				double theta = Math.Atan2(rectSize.Height, rectSize.Width) * (180.0 / Math.PI);
				_direction = (float)theta * -1;

				// The getter has side effects: it rewrites _direction and _size before the base
				// computes the rectangle.
				_size = new Size(squaredDiagonal, _lineThickness);

				// Get rectangle and adjust for line-thickness
				Rectangle r = base.FieldRect;
				// Moves the rectangle up by half the thickness, using integer division (5 gives
				// 2), so it is centred on the line. Origin applies the same shift.
				r.Y -= _lineThickness / 2;
				return r;
			}
		}
		protected override Point GetAnchorOffset()
		{ return Point.Empty; }
		protected override enumGripStyle GripStyle
		{ get { return enumGripStyle.LineStyle; } }

		public override Point Origin
		{
			get
			{
				Point origin = base.Origin;
				origin.Y -= _lineThickness / 2;
				return origin;
			}
			// The setter ignores assigned values.
			set { }
		}
		#endregion


		#endregion FieldBase overriden members

		#region Xml Properties interface implementation

		#region IStandardXmlProperties

		[XmlNameMapping("name", "")]
		string IStandardXmlProperties.Name
		{
			get { return _name; }
			set { _name = value; }
		}

		[XmlNameMapping("hPos", 1)]
		int IStandardXmlProperties.HPosition
		{
			get { return _location.X; }
			// XML setters write the fields directly, bypassing ResetSize and change notification.
			set { _location.X = value; }
		}

		[XmlNameMapping("vPos", 1)]
		int IStandardXmlProperties.VPosition
		{
			get { return _location.Y; }
			set { _location.Y = value; }
		}

		[XmlNameMapping("fieldtype", "")]
		string IStandardXmlProperties.FieldType
		{
			// Always reports "line"; a value read from XML is discarded.
			get { return "line"; }
			set { /* we build our field type name, so nothing to do here */ }
		}

		[XmlNameMapping("visible", "true")]
		bool IStandardXmlProperties.Visible
		{
			get { return _visible; }
			set { _visible = value; }
		}


		#endregion IStandardXmlProperties
		#region ILineXmlProperties
		[XmlNameMapping("hDelta", 1)]
		int ILineXmlProperties.HDelta
		{
			get { return _delta.Width; }
			// Unlike Delta, these setters write _delta without ResetSize, so the size is
			// recalculated only when FieldRect is next read.
			set { _delta.Width = value; }
		}

		[XmlNameMapping("vDelta", 1)]
		int ILineXmlProperties.VDelta
		{
			get { return _delta.Height; }
			set { _delta.Height = value; }
		}

		[XmlNameMapping("thickness", 1)]
		int ILineXmlProperties.Thickness
		{
			get { return _lineThickness; }
			set { _lineThickness = value; }
		}
		#endregion
		#endregion Xml Properties interface implemetation

		#region private attributes
		/// <summary>
		/// Computed in FillFieldPropertyList and used by Draw, so they are zero until the property
		/// list has been filled.
		/// </summary>
		private int _xOffset = 0;
		private int _yOffset = 0;
		private Size _delta = Size.Empty;
		private int _lineThickness = 1;
		private PointF _localLocation = Point.Empty;
		#endregion
	}
}
