/*
 * Models a label as a fixed-size drawable object and paints it onto a Graphics. DrawLabel chooses
 * between a plain white card with a soft gradient shadow and a caller-supplied pre-print image,
 * which can have a blurred drop shadow and a dashed outline, and then always adds two
 * print-direction arrows. Placement comes only from Size: Location and Origin are derived from it,
 * so their setters do nothing, and a resize raises LocationChanged. The object owns the pre-print
 * image and a shadow bitmap cached from it.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace Ralnevan.Drawing.Base
{
	public class LabelObject : IMovable
	{
		public LabelObject(int width, int height)
		{
			_size = new Size(width, height);
			PrePrintImageScale = new PointF(1, 1);
			ShowLabelOutline = true;
		}
		
		public Point Location
		{
			// Centre of the label in its own coordinates, found by integer division: a Size of
			// 100x50 gives (50,25).
			get { Size s = Size; return new Point(s.Width / 2, Size.Height / 2);}
			set {}
		}
	
		public Point Origin
		{
			// Origin plus Location is (1,1) in integer arithmetic for any width. At 100 wide it is
			// -49 + 50, and at 101 wide it is -50 + 1 + 50. So every drawing step that adds them
			// starts one pixel in from zero.
			get { Size s = Size; return new Point(-s.Width / 2 + 1, -Size.Height / 2 + 1);}
			set {}
		}
		
		public float Direction { get; set; }
		
		public Size Size
		{
			// Reports one pixel less than the stored size, so new LabelObject(101, 51) gives
			// 100x50. The setter stores the value as given, so reading it back returns one less in
			// each axis.
			get { return new Size(_size.Width - 1, _size.Height - 1);}
			set
			{
				if (value != _size)
				{
					_size = value;
					OnLocationChanged();
				}
			}
		}
		
		/// <summary>
		/// Always reports visible; assignments are discarded.
		/// </summary>
		public bool Visible { get { return true; } set {} }
		
		public bool ShowLabelShadow { get; set;}
		public int LabelShadowWidth { get; set; }
		
		public int PrintDirection { get; set; }
		
		private Size _size;
		
		private Image _prePrintImage;
		public Image PrePrintImage
		{
			get { return _prePrintImage; }
			// Takes ownership: the previous image is disposed, and the cached drop shadow is
			// dropped so that it is rebuilt from the new image on the next draw.
			set
			{
				if (_prePrintImage != null)
					_prePrintImage.Dispose();
				_prePrintImage = value;
				if (_dropShadow != null)
				{
					_dropShadow.Dispose();
					_dropShadow = null;
				}
			}
		}

		public Point PrePrintImageOffset { get; set; }
		
		public PointF PrePrintImageScale { get; set; }

		public bool ShowLabelOutline { get; set; }
		
		public event EventHandler<LocationChangedEventArgs> LocationChanged;
		
		protected void OnLocationChanged()
		{
			if (LocationChanged != null)
				LocationChanged(this, new LocationChangedEventArgs(false));
		}
		
		/// <summary>
		/// Without a pre-print image, paints the white card with a black shadow at alpha 100. With
		/// one, the image replaces the card. The arrows are drawn last in both cases, so they sit
		/// on top.
		/// </summary>
		public void DrawLabel(Graphics dc)
		{
			if (PrePrintImage == null)
				DrawLabel(dc, Color.White, Color.FromArgb(100, Color.Black));
			else
			{
				DrawPrePrintImage(dc);
				if (ShowLabelOutline)
					DrawLabelOutline(dc);
			}
			DrawPrintDirection(dc);
		}
		
		private void DrawLabelOutline(Graphics dc)
		{
			using (Pen p = new Pen(Color.FromArgb(96, Color.Black)))
			{
				p.DashStyle = DashStyle.Custom;
				p.DashPattern = new float[] { 8, 4 };
				// Starts one pixel further in than the label fill, at (2,2), with an 8-on 4-off
				// dash at alpha 96.
				dc.DrawRectangle(p, Origin.X + Location.X + 1, Origin.Y + Location.Y + 1, Size.Width, Size.Height);
			}
		}
		
		/// <summary>
		/// Downscaled shadow silhouette of PrePrintImage. It is built on the first shadowed draw
		/// and reused until the image is replaced.
		/// </summary>
		Bitmap _dropShadow;
		private void DrawPrePrintImage(Graphics dc)
		{
			if (ShowLabelShadow)
			{
				// An OutOfMemoryException while building or drawing the shadow only drops the
				// shadow; the image itself is still drawn below.
				try
				{
					if (_dropShadow == null)
					{
						// The bitmap is a quarter of the image size, and the image is drawn into
						// it at one eighth. That leaves a margin of one sixteenth of the image on
						// each side, so the blur has room to spread. For a 400x200 image, the
						// bitmap is 100x50 and the silhouette fills 50x25 at (25,12.5).
						_dropShadow = new Bitmap(PrePrintImage.Width / 4, PrePrintImage.Height / 4);
						using (Graphics g = Graphics.FromImage(_dropShadow))
						{
							Matrix m = new Matrix();
							m.Scale(0.125f, 0.125f);
							g.Transform = m;
							
							// Zeroes every colour channel and keeps 75% of alpha, turning the
							// image into a translucent black silhouette.
							ColorMatrix cm = new ColorMatrix(new float[][] {
							                                 	new float[] {0, 0, 0, 0, 0},
							                                 	new float[] {0, 0, 0, 0, 0},
							                                 	new float[] {0, 0, 0, 0, 0},
							                                 	new float[] {0, 0, 0, 0.75f, 0},
							                                 	new float[] {0, 0, 0, 0, 1}});
							ImageAttributes ia = new ImageAttributes();
							ia.SetColorMatrix(cm);
							g.PixelOffsetMode = PixelOffsetMode.Half;
							g.InterpolationMode = InterpolationMode.HighQualityBilinear;
							Image img = new Bitmap(PrePrintImage);
							// The destination is offset by half the image size. After the 0.125
							// scale, that puts the silhouette at one sixteenth, centred in the
							// bitmap.
							g.DrawImage(img, new Rectangle(PrePrintImage.Width / 2, PrePrintImage.Height / 2, PrePrintImage.Width, PrePrintImage.Height), 0, 0, PrePrintImage.Width, PrePrintImage.Height, GraphicsUnit.Pixel, ia);
							img.Dispose();
							ia.Dispose();
						}
					}
					dc.PixelOffsetMode = PixelOffsetMode.Half;
					dc.InterpolationMode = InterpolationMode.HighQualityBilinear;
					// Stretches the quarter bitmap by 8 times the image scale. This returns the
					// silhouette to the image's drawn size and position, and bilinear upscaling
					// softens it. The start is moved up and left by half the image
					// (integer-halved, then scaled). For 400 wide at scale 1, it draws 800 wide
					// from x-200, which puts the silhouette at x-200+25*8 = x.
					dc.DrawImage(_dropShadow, Origin.X + Location.X + PrePrintImageOffset.X - PrePrintImage.Width / 2 * PrePrintImageScale.X, Origin.Y + Location.Y + PrePrintImageOffset.Y - PrePrintImage.Height / 2 * PrePrintImageScale.Y, PrePrintImage.Width * 2 * PrePrintImageScale.X, PrePrintImage.Height * 2 * PrePrintImageScale.Y);
				}
				catch (OutOfMemoryException)
				{
					
				}
			}
			// Drawn after the shadow so the image covers it, at its pixel size times
			// PrePrintImageScale.
			dc.DrawImage(PrePrintImage, Origin.X + Location.X + PrePrintImageOffset.X, Origin.Y + Location.Y + PrePrintImageOffset.Y, PrePrintImage.Width * PrePrintImageScale.X, PrePrintImage.Height * PrePrintImageScale.Y);
		}

		/// <summary>
		/// Paints the shadow as eight pieces around the label rectangle, each LabelShadowWidth
		/// thick and fading from shadowColor at the edge to transparent outward, then fills the
		/// label over them.
		/// </summary>
		private void DrawLabel(Graphics dc, Color labelColor, Color shadowColor)
		{
			var p = Location;
			Point o = new Point(p.X + Origin.X, Location.Y + Origin.Y);
			
			if (ShowLabelShadow)
			{
				dc.PixelOffsetMode = PixelOffsetMode.Half;
				dc.InterpolationMode = InterpolationMode.HighQualityBilinear;
				// Strip above the top edge; its gradient runs from transparent down to
				// shadowColor, so the dark end touches the label.
				RectangleF r = new RectangleF(o.X, o.Y - LabelShadowWidth, Size.Width, LabelShadowWidth);
				LinearGradientBrush b = new LinearGradientBrush(r, Color.Transparent, shadowColor, LinearGradientMode.Vertical);
				dc.FillRectangle(b, r);
				b.Dispose();
            
				r = new RectangleF(o.X + Size.Width, o.Y, LabelShadowWidth, Size.Height);
				b = new LinearGradientBrush(r, shadowColor, Color.Transparent, LinearGradientMode.Horizontal);
				dc.FillRectangle(b, r);
				b.Dispose();
            
				r = new RectangleF(o.X, o.Y + Size.Height, Size.Width, LabelShadowWidth);
				b = new LinearGradientBrush(r, shadowColor, Color.Transparent, LinearGradientMode.Vertical);
				dc.FillRectangle(b, r);
				b.Dispose();
            
				r = new RectangleF(o.X - LabelShadowWidth, o.Y, LabelShadowWidth, Size.Height);
				b = new LinearGradientBrush(r, Color.Transparent, shadowColor, LinearGradientMode.Horizontal);
				dc.FillRectangle(b, r);
				b.Dispose();
            
				// Each corner uses a radial gradient on a circle of radius LabelShadowWidth
				// centred on the label corner. It fills only the square quadrant outside the
				// label, so the corner blends with both neighbouring strips.
				GraphicsPath path = new GraphicsPath();
				path.AddEllipse(o.X - LabelShadowWidth, o.Y - LabelShadowWidth, LabelShadowWidth * 2, LabelShadowWidth * 2);
				PathGradientBrush pb = new PathGradientBrush(path);
				pb.CenterColor = shadowColor;
				pb.SurroundColors = new Color[] { Color.Transparent};
				dc.FillRectangle(pb, new RectangleF(o.X - LabelShadowWidth, o.Y - LabelShadowWidth, LabelShadowWidth, LabelShadowWidth));
				pb.Dispose();
				path.Dispose();
            
				path = new GraphicsPath();
				path.AddEllipse(o.X + Size.Width - LabelShadowWidth, o.Y - LabelShadowWidth, LabelShadowWidth * 2, LabelShadowWidth * 2);
				pb = new PathGradientBrush(path);
				pb.CenterColor = shadowColor;
				pb.SurroundColors = new Color[] { Color.Transparent};
				dc.FillRectangle(pb, new RectangleF(o.X + Size.Width, o.Y - LabelShadowWidth, LabelShadowWidth, LabelShadowWidth));
				pb.Dispose();
				path.Dispose();
            
				path = new GraphicsPath();
				path.AddEllipse(o.X + Size.Width - LabelShadowWidth, o.Y + Size.Height - LabelShadowWidth, LabelShadowWidth * 2, LabelShadowWidth * 2);
				pb = new PathGradientBrush(path);
				pb.CenterColor = shadowColor;
				pb.SurroundColors = new Color[] { Color.Transparent};
				dc.FillRectangle(pb, new RectangleF(o.X + Size.Width, o.Y + Size.Height, LabelShadowWidth, LabelShadowWidth));
				pb.Dispose();
				path.Dispose();
            
				path = new GraphicsPath();
				path.AddEllipse(o.X - LabelShadowWidth, o.Y + Size.Height - LabelShadowWidth, LabelShadowWidth * 2, LabelShadowWidth * 2);
				pb = new PathGradientBrush(path);
				pb.CenterColor = shadowColor;
				pb.SurroundColors = new Color[] { Color.Transparent};
				dc.FillRectangle(pb, new RectangleF(o.X - LabelShadowWidth, o.Y + Size.Height, LabelShadowWidth, LabelShadowWidth));
				pb.Dispose();
				path.Dispose();
			}
			// Filled last so the label covers any shadow overlap at its edges.
			dc.FillRectangle(new SolidBrush(labelColor), new RectangleF(o, Size));
		}
		
		/// <summary>
		/// Draws the same arrow 96 pixels left of the label and 96 pixels right of its width, both
		/// at half height, rotated by PrintDirection degrees. At 0 the triangle head points to
		/// negative y, with a 24x40 shaft below the pivot, all at alpha 32.
		/// </summary>
		private void DrawPrintDirection(Graphics dc)
		{
			// The container scopes the transform changes so that EndContainer restores the
			// caller's graphics state.
			GraphicsContainer gc = dc.BeginContainer();
			using (Brush b = new SolidBrush(Color.FromArgb(32, Color.Black)))
			{
				Matrix m = new Matrix();
				m.Translate(-96, Size.Height / 2);
				m.Rotate(PrintDirection);
				dc.Transform = m;
				dc.FillRectangle(b, new Rectangle(-12, 0, 24, 40));
				dc.FillPolygon(b, new[] { new Point(-24, 0), new Point(24, 0), new Point(0, -40) });
				
				// A fresh matrix is assigned, not multiplied onto the first, so the second arrow's
				// placement does not depend on the first.
				m = new Matrix();
				m.Translate(Size.Width+96, Size.Height/2);
				m.Rotate(PrintDirection);
				dc.Transform = m;
				dc.FillRectangle(b, new Rectangle(-12, 0, 24, 40));
				dc.FillPolygon(b, new[] { new Point(-24, 0), new Point(24, 0), new Point(0, -40) });
			}
			dc.EndContainer(gc);
		}
	}
}
