/*
 * Describes an ellipse field given by width, height and line thickness relative to a top-left
 * location. The public properties feed a property grid and raise change notifications, and Size is
 * a hidden combined view that sets Width and then Height. For rendering, FillFieldPropertyList
 * supplies the colour to use, which depends on visibility. Draw then paints a supplied bitmap at
 * the field's location at that bitmap's own size. Mouse resizing arrives through ManageSize, and
 * the explicit interface properties map the same fields to XML names without notifications.
 */
using System;
using System.Drawing;
using Ralnevan.Drawing.Base;
using System.ComponentModel;
using Ralnevan.Scripting.Shared.Rendering;

namespace Ralnevan.Drawing.Fields
{
    /// <summary>
    /// Ellipse field.
    /// </summary>
    [LocalizedFriendlyName("Field_Ellipse")]
    public class Ellipse : FieldBase, IEllipseXmlProperties
    {
        /// <summary>
        /// Width and height stay 0 when only the parameterless constructor is used.
        /// </summary>
        private int _width;
        private int _height;
        private float _lineThickness = 1;

        /// <summary>
        /// Gets or sets ellipse width.
        /// </summary>
        [Description("Specifies width of ellipse."), DisplayName("Width."), Category("Layout")]
        [BindableBase.PropertySortOrder(14)]
        public int Width
        {
            get { return _width; }
            // There is no equality check and no ResetSize here: every assignment raises a change
            // notification, even with the same value.
            set { _width = value; PropertyHasChanged(); }
        }

        /// <summary>
        /// Gets or sets ellipse height.
        /// </summary>
        [Category("Layout"), DisplayName("Height."), Description("Specifies height of ellipse.")]
        [BindableBase.PropertySortOrder(15)]
        public int Height
        {
            get { return _height; }
            set { _height = value; PropertyHasChanged(); }
        }


        [Browsable(false)]
        public Size Size
        {
            get { return new Size(_width, _height); }
            // Assigning Size raises two notifications, one through Width and one through Height.
            set { Width = value.Width; Height = value.Height; }
        }

        /// <summary>
        /// Gets or sets ellipse rotation.
        /// </summary>
        [Browsable(false)]
        public override float Direction
        {
            // Forwards to the base; the override exists to carry Browsable(false), which hides
            // rotation from the property grid.
            get { return base.Direction; }
            set { base.Direction = value; }
        }


        /// <summary>
        /// Gets or sets ellipse line thickness.
        /// </summary>
        [Description("Specifies line thickness used to draw circle."), Category("Layout")]
        [BindableBase.PropertySortOrder(16)]
        [DisplayName("Line thickness.")]
        public float LineThickness
        {
            get { return _lineThickness; }
            set
            {
                // Unchanged values are ignored, so no notification is raised for them.
                if (_lineThickness != value)
                {
                    _lineThickness = value;
                    PropertyHasChanged();
                }
            }
        }


        /// <summary>
        /// Default constructor of ellipse field.
        /// </summary>
        public Ellipse()
            : base() { }

        /// <summary>
        /// Overloaded constructor of ellipse field.
        /// </summary>
        /// <param name="location">Top/Left ellipse position.</param>
        /// <param name="width">Ellipse width.</param>
        /// <param name="height">Ellipse height.</param>
        /// <param name="lineThickness">Width of ellipse border.</param>
        public Ellipse(Point location, int width, int height, float lineThickness)
            : this()
        {
            // Fields are written directly, so constructing raises no change notifications; the
            // fore colour is forced to black.
            _location = location;
            _width = width;
            _height = height;
            _foreColor = Color.Black;
            _lineThickness = lineThickness;
        }

        internal override FieldPropertyList FillFieldPropertyList(FieldPropertyList pl)
        {
            try
            {
                // The list passed in is discarded; a fresh list comes from the base with null
                // passed in.
                pl = base.FillFieldPropertyList(null);

                // A non-empty visible override wins over the field's own flag; Boolean.Parse
                // accepts only true or false in any letter case and throws FormatException
                // otherwise, which propagates out.
                string visible = GetOverridedProperty("visible"); // if null thern return null; else return true or false
                bool enabled = (string.IsNullOrEmpty(visible)) ? _visible : Boolean.Parse(visible);
                // A hidden field is still listed, but with the invisible-field brush colour
                // instead of the fore colour.
                Color colorEnabled = (enabled == true) ? _foreColor : _invisibleFieldBrush.Color;
                pl.Add("color", colorEnabled);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return pl;
        }

        /// <summary>
        /// Drawing method.
        /// </summary>
        /// <param name="dc">Device context.</param>
        /// <param name="bm">Image to draw.</param>
        protected override void Draw(Graphics dc, Bitmap bm)
        {
            // A null bitmap is rejected before drawing; the destination rectangle takes its size
            // from the bitmap, not from Width and Height.
            if (bm == null)
                throw new ArgumentException("Illegal render parameter.");

            // Draw Image
            try
            {
                DrawImage(dc, bm, new Rectangle(_location.X, _location.Y, bm.Width, bm.Height));
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Size adjustment on change made with the mouse.
        /// </summary>
        protected override void ManageSize(RectangleF rect)
        {
            // SizeF.ToSize truncates toward zero, so a 20.9 by 10.2 rectangle gives 20 by 10.
            Size size = rect.Size.ToSize();

            // Only negative sizes are replaced with 1; a zero dimension passes through unchanged.
            if (size.Width < 0)
                size.Width = 1;
            if (size.Height < 0)
                size.Height = 1;

            // Convert.ToInt32 rounds to nearest with ties to even, so 10.6 becomes 11 and 4.5
            // becomes 4; the location is rounded while the size above is truncated.
            _location = new Point(Convert.ToInt32(rect.Location.X), Convert.ToInt32(rect.Location.Y));
            // The fields are set directly, bypassing the Width and Height setters; ResetSize
            // follows, and no change notification is raised here.
            _width = size.Width;
            _height = size.Height;
            ResetSize();
        }

        /// <summary>
        /// Grip style of ellipse field .
        /// </summary>
        protected override enumGripStyle GripStyle
        {
            get
            {
                // The grip style is a combination of flags: grips on all sides plus the right
                // corner.
                return enumGripStyle.AllSides | enumGripStyle.RightCorner;
            }
        }

        #region Xml Properties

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
            // _location is a struct field, so its X is changed in place rather than by building a
            // new Point.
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
            get { return "ellipse"; }
            set { }
        }

        [XmlNameMapping("visible", "true")]
        bool IStandardXmlProperties.Visible
        {
            get { return _visible; }
            set { _visible = value; }
        }

        [XmlNameMapping("anchor", "TOP_LEFT")]
        string IEllipseXmlProperties.Anchor
        {
            get { return TranslateAnchor(_anchorStyle); }
            set { _anchorStyle = TranslateAnchor(value); }
        }

        [XmlNameMapping("width", 1)]
        int IEllipseXmlProperties.Width
        {
            get { return _width; }
            set { _width = value; }
        }

        [XmlNameMapping("height", 1)]
        int IEllipseXmlProperties.Height
        {
            get { return _height; }
            set { _height = value; }
        }

        [XmlNameMapping("thickness", 1)]
        int IEllipseXmlProperties.Thickness
        {
            // Thickness is a float internally but an int in XML, so 1.5 is written as 1.
            get { return (int)_lineThickness; }
            set { _lineThickness = value; }
        }
        #endregion
    }
}
