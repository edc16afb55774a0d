/*
 * Defines a circle field whose only extent is one integer diameter, drawn with a fore color and a
 * line thickness. The public setters store a value and call PropertyHasChanged only when it
 * differs. Resizing through ManageSize and loading through the explicit XML interface members
 * write the fields directly, with no notification. FillFieldPropertyList builds on the base list
 * by adding the effective color, and Draw paints a supplied bitmap at the field's location.
 */
using System;
using System.Drawing;
using Ralnevan.Drawing.Base;
using System.ComponentModel;
using System.Drawing.Design;
using Ralnevan.Scripting.Shared.Rendering;

namespace Ralnevan.Drawing.Fields
{
    /// <summary>
    /// Circle field.
    /// </summary>
    [LocalizedFriendlyName("Field_Circle")]
    public class Circle : FieldBase, ICircleXmlProperties, IStandardXmlProperties
    {
        #region Member variables

        int _diameter;
        /// <summary>
        /// Starts at 1, so a circle made with the parameterless constructor has a one-unit line
        /// thickness.
        /// </summary>
        float _lineThickness = 1;
        
        #endregion

        #region Public properties

        /// <summary>
        /// Circle diameter.
        /// </summary>
        [Description("Specifies diameter of the circle.")]
        [Browsable(true)]
        [Category("Layout")]
        [DisplayName("Diameter.")]
        public int Diameter
        {
            get { return this._diameter; }
            set
            {
                // Because the value is compared first, assigning the same diameter again raises no
                // change notification.
                if (this._diameter != value)
                {
                    this._diameter = value;
                    this.PropertyHasChanged();
                }
            }
        }

        /// <summary>
        /// Presents the circle as a square of diameter by diameter. The setter keeps only the
        /// width, so assigning Size(30, 50) gives a diameter of 30 and a Size of 30 by 30.
        /// </summary>
        [Browsable(false)]
        public Size Size
        {
            get { return new Size(this._diameter, this._diameter); }
            set { this.Diameter = value.Width; }
        }

        /// <summary>
        /// Overridden only to forward to the base value while hiding it from the property grid
        /// through Browsable(false).
        /// </summary>
        [Browsable(false)]
        public override float Direction
        {
            get
            {
                return base.Direction;
            }
            set
            {
                base.Direction = value;
            }
        }

        /// <summary>
        /// Thickness of line drawn around circle.
        /// </summary>
        [DisplayName("Line thickness.")]
        [Description("Specifies line thickness used to draw circle.")]
        [PropertySortOrder(16)]
        [Category("Layout")]
        public float LineThickness
        {
            get { return this._lineThickness; }
            set
            {
                if (this._lineThickness != value)
                {
                    this._lineThickness = value;
                    this.PropertyHasChanged();
                }
            }
        }

        #endregion

        #region Constructors

        public Circle() : base() { }

        /// <summary>
        /// Writes the fields directly, so no change notification is raised. It also sets the fore
        /// color to black, which the parameterless constructor leaves to the base.
        /// </summary>
        public Circle(Point location, int diameter, float lineThickness)
            : base()
        {
            this._location = location;
            this._diameter = diameter;
            this._foreColor = Color.Black;
            this._lineThickness = lineThickness;
        }

        #endregion

        #region Method overriding

        /// <summary>
        /// Overridden method
        /// </summary>
        internal override FieldPropertyList FillFieldPropertyList(FieldPropertyList pl)
        {
            try
            {
                // The base is called with null and its result replaces pl, so any list the caller
                // passed in is not the one extended or returned.
                pl = base.FillFieldPropertyList(null);

                string strVisible = this.GetOverridedProperty("visible");
                // An override string from GetOverridedProperty wins over the field's own flag.
                // bool.Parse accepts true or false in any letter case and throws FormatException
                // on other text, which propagates to the caller.
                bool visible = String.IsNullOrEmpty(strVisible) ? this._visible : bool.Parse(strVisible);
                // A hidden circle reports the shared invisible brush color instead of its fore
                // color.
                Color fillColor = visible ? this._foreColor : FieldBase._invisibleFieldBrush.Color;

                pl.Add("color", fillColor);

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return pl;
        }

        /// <summary>
        /// Draws circle field on source GDI surface using the rendering configuration held in _renderblock.
        /// </summary>
        /// <param name="dc">Source GDI surface (i.e. display or printer)</param>
        /// <param name="bm">Image to be drawn</param>
        protected override void Draw(Graphics dc, Bitmap bm)
        {
            if (bm == null) { throw new ArgumentException("Illegal render parameter."); }

            try
            {
                DrawImage(dc, bm, new Rectangle(this._location.X, this._location.Y, bm.Width, bm.Height));                
            }
            catch(Exception ex)
            {
                throw ex;
            }            
        }


        /// <summary>
        /// Managed size of this object.
        /// </summary>
        /// <param name="rect"></param>
        protected override void ManageSize(RectangleF rect)
        {
            // SizeF.ToSize truncates, so a 40.7-wide rectangle yields 40. A negative width becomes
            // 1 while a zero width is kept, and only the width becomes the diameter.
            Size sz = rect.Size.ToSize();
            if (sz.Width < 0) { sz.Width = 1; }
            if (sz.Height < 0) { sz.Height = 1; }

            // Convert.ToInt32 rounds halves to the nearest even integer, so X = 10.5 gives 10 and
            // X = 11.5 gives 12.
            this._location = new Point(Convert.ToInt32(rect.Location.X), Convert.ToInt32(rect.Location.Y));
            this._diameter = sz.Width;
            this.ResetSize();
        }

        /// <summary>
        /// Overridden.
        /// </summary>
        protected override enumGripStyle GripStyle
        {
            get
            {
                // Horizontal grips match ManageSize, which takes the diameter from the width
                // alone.
                return enumGripStyle.Horizontal;
            }
        }
        #endregion

        #region XML field properties

        [XmlNameMapping("name", "")]
        string IStandardXmlProperties.Name
        {
            get { return this._name; }
            set { this._name = value; }
        }

        [XmlNameMapping("hPos", 1)]
        int IStandardXmlProperties.HPosition
        {
            get { return this._location.X; }
            set { this._location.X = value; }
        }

        [XmlNameMapping("vPos", 1)]
        int IStandardXmlProperties.VPosition
        {
            get { return this._location.Y; }
            set { this._location.Y = value; }
        }

        [XmlNameMapping("fieldtype", "")]
        string IStandardXmlProperties.FieldType
        {
            get { return "circle"; }
            set { }
        }

        [XmlNameMapping("visible", "true")]
        bool IStandardXmlProperties.Visible
        {
            get { return this._visible; }
            set { this._visible = value; }
        }

        [XmlNameMapping("anchor", "TOP_LEFT")]
        string ICircleXmlProperties.Anchor
        {
            get { return TranslateAnchor(_anchorStyle); }
            set { _anchorStyle = TranslateAnchor(value); }
        }

        [XmlNameMapping("diameter", 1)]
        int ICircleXmlProperties.Diameter
        {
            get { return this._diameter; }
            set { this._diameter = value; }
        }

        [XmlNameMapping("thickness", 1)]
        int ICircleXmlProperties.Thickness
        {
            // The int cast truncates the float thickness, so 2.7 is written as 2. The setter
            // stores the whole number back without a change notification.
            get { return (int)this._lineThickness; }
            set { _lineThickness = value; }
        }
        
        #endregion


    }
}
