namespace Ralnevan.Drawing.Base
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.ComponentModel.Design;
    using Localization;
    using System.Drawing;
    using System.Drawing.Design;
    using System.Drawing.Drawing2D;
    using Fields;
    using Imaging;
    using Source;
    using System.Reflection;
    using System.Xml;
    using Ralnevan.Scripting.Shared.Rendering;
    using System.Windows.Forms;
    using Math = System.Math;
    using Convert = System.Convert;
    using Exception = System.Exception;
    using Image = Fields.Image;
    using TextBox = Fields.TextBox;

    /// <summary>
    /// Base class for all fields.
    /// </summary>
    public abstract class FieldBase : XmlMappingBase, IField, IDelegatedValueListing, IMovable
    {
        #region Grip style enumeration
        /// <summary>
        /// Grip style.
        /// </summary>
        [Flags]
        protected enum enumGripStyle
        {
            /// <summary>
            /// No select handles.
            /// </summary>
            NoSelectHandles = 0x00,
            /// <summary>
            /// Select handles on all four corners.
            /// </summary>
            AllCorners = 0x01,
            /// <summary>
            /// Select handles on all four sides.
            /// </summary>
            AllSides = 0x02,
            /// <summary>
            /// Select handles on line ends.
            /// </summary>
            LineStyle = 0x04,
            /// <summary>
            /// Sizing handles only on left and right side, vertical center.
            /// </summary>
            Horizontal = 0x08,
            /// <summary>
            /// Sizing handles only on top and bottom center, horizontal center.
            /// </summary>
            Vertical = 0x10,
            /// <summary>
            /// Grips on right corner.
            /// </summary>
            RightCorner = 0x20
        } 
        #endregion

        #region Common fields and properties
        /// <summary>
        /// Full length in pixels of each arm of the anchor cross drawn by DrawAnchorCross; half of
        /// it, 6, extends on each side of the anchor point.
        /// </summary>
        const int _anchorCrossSize = 12;
        /// <summary>
        /// Edge length of each square handle built by GetHandles; handles sit just outside the
        /// field rectangle, and the "- 3" offsets there centre a handle on a side midpoint because
        /// 3 is half of this value.
        /// </summary>
        const int _handleSize = 6;
        
        protected enumAnchorStyles _anchorStyle;
        /// <summary>
        /// Rotation in degrees; every transform in this class applies it negated through
        /// Matrix.RotateAt.
        /// </summary>
        protected float _direction;
        bool _locked = false;
        /// <summary>
        /// Last rendering exception, set by DrawErrorMsg and cleared after a successful draw;
        /// ErrorMsg and Error expose it.
        /// </summary>
        Exception _error;
        bool _isSelected;
        bool _isDragged;
        /// <summary>
        /// True while a sizing handle is being dragged; Location and FieldSize skip their
        /// per-change notification while this flag or _isDragged is set.
        /// </summary>
        protected bool _isSized;
        bool _isRotated;
        /// <summary>
        /// Set by the first Sizing call once the start point and rectangle are recorded; setting
        /// IsSized to false clears it again.
        /// </summary>
        protected bool _sizingStarted;
        /// <summary>
        /// Optional per-run property values read through GetOverridedProperty; null and an empty
        /// dictionary both mean no override.
        /// </summary>
        Dictionary<string, string> _runtimeOverrides;
        /// <summary>
        /// Cached rendered bitmap that GetImage returns while the field is not dirty; DrawErrorMsg
        /// drops it so the next call renders again.
        /// </summary>
        Bitmap _bitmap;
        protected Color _foreColor = Color.Black;
        /// <summary>
        /// Offset of the mouse from the field, stored through IField.MouseOffset and reset to empty
        /// when a drag ends.
        /// </summary>
        protected Point _mouseOffset = new Point(0, 0);
        protected static SolidBrush _invisibleFieldBrush = new SolidBrush(Color.FromArgb(255, Color.DarkGray));
        protected string _name = string.Empty;
        protected Point _location = new Point(1, 1);
        protected bool _visible = true;
        protected Size _size = Size.Empty;
        /// <summary>
        /// Last non-empty size seen after a successful draw; DrawErrorMsg sizes the error box from
        /// it with a 32 pixel minimum per side.
        /// </summary>
        Size _lastSize = Size.Empty;
        protected Color _selectRectColor = Color.Blue;
        Color _anchorCrossColor = Color.Red;

        /// <summary>
        /// Rectangles painted in the previous draw pass, in field coordinates before the transform;
        /// GetInvalidRegion unites them with _curRects so both old and new overlays are repainted.
        /// </summary>
        protected List<Rectangle> _preRects = new List<Rectangle>();
        /// <summary>
        /// Rectangles painted in the current pass (field rectangle, dashed outline, handles and
        /// anchor cross); Draw moves this list into _preRects at the start of each pass.
        /// </summary>
        protected List<Rectangle> _curRects = new List<Rectangle>();
        /// <summary>
        /// Axis-aligned bounds of the rotated field from the last Draw, exposed as BoundingRect; it
        /// stays empty until the field has been drawn once.
        /// </summary>
        protected Rectangle _boundingRect = Rectangle.Empty;

        /// <summary>
        /// Location at the start of a drag, compared when the drag ends to decide whether Location
        /// really changed.
        /// </summary>
        Point _oldLocation = Point.Empty;

        /// <summary>
        /// Location and size when sizing began; every Sizing call measures from this rectangle, not
        /// from the result of the previous call.
        /// </summary>
        protected Rectangle _sizingStartRect = new Rectangle();
        protected Point _sizingStartPoint = Point.Empty;
        /// <summary>
        /// Offset reported by the last render in GetImage and reset to empty before each render;
        /// all transforms translate by it, and Sizing compares it with the half-size margins.
        /// </summary>
        Point _anchorOffset = Point.Empty;

        /// <summary>
        /// Draws the rendered field bitmap.
        /// </summary>
        /// <param name="dc">Drawing canvas.</param>
        /// <param name="bm">Rendered field bitmap.</param>
        protected abstract void Draw(Graphics dc, Bitmap bm);

        /// <summary>
        /// Default constructor.
        /// </summary>
        public FieldBase() 
        {
        }

        /// <summary>
        /// Field type, readonly.
        /// </summary>
        [Category("General")]
        [DisplayName("Type")]
        [Description("Field type.")]
        [PropertySortOrder(2)]
        public string FieldType
        {
            get
            {
                // Reports the runtime class name, so each subclass shows its own type in the grid.
                return this.GetType().Name;
            }
        }

        /// <summary>
        /// field name of field.
        /// </summary>
        [PropertySortOrder(1)]
        [Category("General")]
        [DisplayName("Field Name")]
        [Description("Field Name must be unique within format.")]
        public virtual string Name
        {
            get { return _name; }
            set
            {
                // Only a real change is validated, so assigning the same name again raises no
                // resolve event.
                if (_name != value)
                {
                    string oldValue = _name;
                    // The new name is assigned before validation so resolve handlers see it on
                    // this field while checking it; with no handler attached, OnResolve only
                    // records an exception and Result stays true, so the name is kept.
                    _name = value;

                    // validation below
                    ResolveEventArgs rea = new ResolveEventArgs(enumResolveType.ResolveFieldName);
                    rea.Result = true; // current name is always valid for itself.
                    this.OnResolve(this, rea);
                    // A handler rejects the name by setting Result to false, and the method then
                    // returns without calling PropertyHasChanged.
                    if (!((bool)rea.Result))
                    {
                        _name = oldValue; // reset name if rule is validated
                        return;
                    }

                    PropertyHasChanged();
                }
            }
        }

        /// <summary>
        /// field size of field.
        /// </summary>
        [TypeConverter(typeof(CustomSizeConverter))]
        [PropertySortOrder(3)]
        [DisplayName("Field size")]
        [Description("Field size.")]
        [Category("General")]
        public virtual Size FieldSize
        {
            get
            {
                return _size;
            }
            // Only internal code sets the size, chiefly Draw, which copies the rendered bitmap
            // size into it.
            internal set
            {
                if (_size.Width != value.Width || _size.Height != value.Height)
                {
                    Size oldSize = _size;
                    _size = value;

                    // No notification on the first assignment away from empty, which is the
                    // initial render measuring the field, and none during a drag or resize, where
                    // the end of the gesture notifies once.
                    if (oldSize != Size.Empty && !_isDragged && !_isSized)
                    {
                        PropertyHasChanged();
                    }

                    // Location listeners are told on every real size change, since the outline and
                    // handles move with the size.
                    OnLocationChanged(new LocationChangedEventArgs(true));
                }
            }
        }


        /// <summary>
        /// The location of the special field anchor, or ‘insertion point’ in terms of the field.
        /// </summary>
        [Category("Layout")]
        [Browsable(false)]
        [TypeConverter(typeof(LocationConverter))]
        [Description("Field insertion point.")]
        [DisplayName("Position")]
        [DefaultValue("1;1")]
        public virtual Point Location
        {
            get
            {
                return _location;
            }
            set
            {
                // Point.Equals compares both coordinates, so assigning the current point does
                // nothing.
                if (!_location.Equals(value))
                {
                    _location = value;
                    // During a drag or resize each mouse move sets Location; the notification
                    // waits until IsDragged or IsSized turns false.
                    if (!_isDragged && !_isSized)
                    {
                        PropertyHasChanged();
                    }

                    this.OnLocationChanged(new LocationChangedEventArgs(true));
                }
            }
        }

        [DisplayName("Hor. position")]
        [Description("")]
        [Category("Layout")]
        [PropertySortOrder(10)]
        [DefaultValue("1")]
        public virtual int HPos
        {
            get { return _location.X; }
            // Routes through Location so HPos edits get the same change check and notifications;
            // VPos does the same for Y.
            set { this.Location = new Point(value, _location.Y); }
        }

        [PropertySortOrder(11)]
        [Description("")]
        [Category("Layout")]
        [DefaultValue("11")]
        [DisplayName("Ver. position")]
        public virtual int VPos
        {
            get { return _location.Y; }
            set { this.Location = new Point(_location.X, value); }
        }

        /// <summary>
        /// Fields may be anchored and positioned relative to one of several points on the fields bounding box. Bounding Box anchoring.
        /// </summary>
        [Description("Field anchor style.")]
        [PropertySortOrder(12)]
        [DisplayName("Anchor")]
        [Category("Layout")]
        [DefaultValue(enumAnchorStyles.TopLeft)]
        public virtual enumAnchorStyles AnchorStyle
        {
            get { return _anchorStyle; }
            set
            {
                if (_anchorStyle != value)
                {
                    _anchorStyle = value;
                    PropertyHasChanged();
                }
            }
        }

        /// <summary>
        /// The direction in which the field will be rotated (clockwise) around it’s point of origin.
        /// </summary>
        [Category("Layout")]
        [TypeConverter(typeof(DirectionConverter))]
        [DisplayName("Direction")]
        [Description("Field rotation clockwise.")]
        [DefaultValue(0F)]
        [PropertySortOrder(13)]
        public virtual float Direction
        {
            get { return _direction; }
            set
            {
                if (_direction != value)
                {
                    _direction = value;
                    // Marking the field dirty makes the next GetImage render a new bitmap instead
                    // of returning the cached one.
                    this.SetDirty();
                    PropertyHasChanged();
                }
            }
        }

        /// <summary>
        /// Field visibility when printed.
        /// </summary>
        [Description("Field visibility when printed.")]
        [Category("Layout")]
        [DefaultValue(true)]
        [DisplayName("Visible")]
        [PropertySortOrder(25)]
        public virtual bool Visible
        {
            get { return _visible; }
            set
            {
                if (_visible != value)
                {
                    _visible = value;
                    PropertyHasChanged();
                    // After the change is recorded, a SourceResolve request lets listeners react
                    // to the new visibility.
                    this.OnResolve(this, new ResolveEventArgs(enumResolveType.SourceResolve));
                }
            }
        }

        /// <summary>
        /// Code to maintain locked state.
        /// </summary>
        [XmlNameMapping("locked", "false")]
        public virtual bool Locked
        {
            get { return _locked; }
            set
            {
                if (_locked != value)
                {
                    _locked = value;
                    PropertyHasChanged();
                }
            }
        }

        #endregion

        #region IsSelected property
        /// <summary>
        /// Backing delegate for IsSelectedChanged, raised only from the IsSelected setter and only
        /// on a real change.
        /// </summary>
        event EventHandler _isSelectedChanged;

        /// <summary>
        /// Notifies about IsSelected event change.
        /// </summary>
        public event EventHandler IsSelectedChanged
        {
            add { _isSelectedChanged += value; }
            remove { _isSelectedChanged -= value; }
        }

        /// <summary>
        /// Raises IsSelectedChanged event.
        /// </summary>
        /// <param name="e">Event to Raise.</param>
        protected void OnIsSelectedChanged(EventArgs e)
        {
            if (_isSelectedChanged != null)
            {
                _isSelectedChanged(this, e);
            }
        }
        #endregion

        #region IField Members
        /// <summary>
        /// Explicit IField members forward to this class's own size, drawing, dirty state and XML
        /// methods.
        /// </summary>
        Size IField.Size
        {
            get { return _size; }
        }

        Point IField.MouseOffset
        {
            get
            {
                return _mouseOffset;
            }
            set
            {
                _mouseOffset = value;
            }
        }

        /// <summary>
        /// The zoom argument is not used here; drawing relies on the transform Draw builds itself.
        /// </summary>
        void IField.Draw(Graphics dc, float zoom)
        {
            Draw(dc);
        }

        bool IField.IsDirty
        {
            get { return IsDirty; }
        }

        /// <summary>
        /// IField serialisation uses the same property writer and reader that Clone relies on.
        /// </summary>
        string IField.WriteXml()
        {
            return WriteXmlProperties();
        }

        void IField.ReadXml(string xml)
        {
            ReadXmlProperties(xml);
        }

        /// <summary>
        /// Should be moved to SourceFieldBase. Added for compatibility reason.
        /// </summary>
        /// <returns></returns>
        public virtual string GetValue()
        {
            // Returns a fixed dash for every field that does not override it.
            return "-";
        }

        /// <summary>
        /// Implements drawing.
        /// </summary>
        /// <param name="dc"></param>
        protected void Draw(Graphics dc)
        {
            // Two separate containers bracket the field pass and the selection pass, so the
            // transforms set inside do not leak into the caller's Graphics state.
            GraphicsContainer container = dc.BeginContainer();
            try
            {
                // The rectangles of the last pass become the previous set, so GetInvalidRegion can
                // still erase them after the field moved or shrank.
                _preRects = _curRects;
                _curRects = new List<Rectangle>();

                // A source marked dirty triggers ResetSize before rendering.
                if (this is SourceFieldBase)
                {
                    SourceBase s = ((SourceFieldBase)this).Source;
                    if (s.IsDirty)
                        this.ResetSize();
                }

                try
                {
                    // The property list is built from this field's XmlProperties interfaces; an
                    // Exception stored under the key "exception" is rethrown so it is shown
                    // through the error path below.
                    FieldPropertyList fpl = this.FillFieldPropertyList(null);
                    if (fpl.ContainsKey("exception"))
                        if (fpl["exception"] is Exception)
                            throw (Exception)fpl["exception"];

                    // GetImage returns the cached bitmap when the field is clean and otherwise
                    // renders and sets _anchorOffset, so the offset read below belongs to this
                    // bitmap.
                    Bitmap bm = this.GetImage(fpl);

                    // Lines keep their own size; every other field takes the bitmap size, which
                    // through FieldSize also raises LocationChanged when it differs.
                    if (!(this is Line))
                        this.FieldSize = bm.Size;

                    Point offset = Point.Empty;
                    offset = this.GetAnchorOffset();

                    // RotateAt followed by a prepended Translate shifts points by the anchor
                    // offset first and then rotates them by the negated direction about Location;
                    // with offset (-10, 0) and direction 90, a point at Location moves 10 pixels
                    // left and then ends 10 pixels below Location.
                    Matrix myMatrix = new Matrix();
                    myMatrix.RotateAt(_direction * -1.0F, new Point(_location.X, _location.Y));
                    myMatrix.Translate(offset.X, offset.Y);
                    dc.Transform = myMatrix;

                    // The subclass paints the bitmap under this transform.
                    this.Draw(dc, bm);
                    _error = null;

                    // Only a non-empty size is remembered, so a later error box can reuse the last
                    // good dimensions.
                    if (!_size.IsEmpty)
                    {
                        _lastSize = _size;
                    }
                }
                catch (Exception ex)
                {
                    // The container is closed before the error is drawn and set to null so the
                    // finally block does not end it a second time; DrawErrorMsg opens its own
                    // container.
                    dc.EndContainer(container);
                    container = null;

                    // A resolver failure carries evaluated values, which are handed to the field's
                    // source before the error is painted.
                    if (ex is ResolverException)
                    {
                        string[] arrValues = ((ResolverException)ex).Values;
                        if (this is SourceFieldBase)
                        {
                            SourceBase s = ((SourceFieldBase)this).Source;
                            s.PublishEvalResults(arrValues);
                        }
                    }
                    DrawErrorMsg(dc, ex);
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                if (container != null)
                {
                    dc.EndContainer(container);
                }
            }

            // The selection overlay gets a fresh container, so it is still drawn after an error in
            // the field pass.
            container = dc.BeginContainer();
            try
            {
                // The unrotated field rectangle is recorded whether or not the field is selected,
                // so the invalid region always covers the field itself.
                if (!FieldRect.IsEmpty)
                    _curRects.Add(FieldRect);
                if (_isSelected)
                {
                    Point offset = Point.Empty;
                    offset = this.GetAnchorOffset();

                    // Same shift-then-rotate transform as the field pass, so the outline and
                    // handles line up with the bitmap.
                    Matrix pathMatrix = new Matrix();
                    pathMatrix.RotateAt(_direction * -1.0F, new Point(_location.X, _location.Y));
                    pathMatrix.Translate(offset.X, offset.Y);
                    dc.Transform = pathMatrix;

                    this.DrawBoundingAndHandles(dc, this.FieldRect);
                }

                // Clearing the dirty flag lets the next GetImage return the cached bitmap.
                this.SetClean();

                // GetBounds gives the axis-aligned bounds of the rotated region; Convert.ToInt32
                // rounds each float to the nearest integer with ties to even, so 12.5 becomes 12
                // and 13.5 becomes 14.
                RectangleF rectf = this.BoundingRegion.GetBounds(dc);
                _boundingRect = new Rectangle(Convert.ToInt32(rectf.X), Convert.ToInt32(rectf.Y), Convert.ToInt32(rectf.Width), Convert.ToInt32(rectf.Height));
            }
            finally
            {
                dc.EndContainer(container);
            }

        }

        /// <summary>
        /// Draws an error message into the layout.
        /// </summary>
        /// <param name="dc">Drawing canvas.</param>
        /// <param name="exc">Exception thrown.</param>
        protected void DrawErrorMsg(Graphics dc, Exception exc)
        {
            // Dropping the cached bitmap makes GetImage render again on its next call.
            _bitmap = null;
            // The error box keeps the last good size but is at least 32 by 32; a last size of 10
            // by 50 gives 32 by 50, and an empty last size gives 32 by 32.
            this._size = new Size(Math.Max(_lastSize.Width, 32), Math.Max(_lastSize.Height, 32));
            GraphicsContainer container = dc.BeginContainer();
            Matrix myMatrix = new Matrix();


            // rotate same way as anchor to draw error message in line with field.
            Point offset = Point.Empty;
            offset = this.GetAnchorOffset();
            myMatrix.RotateAt(_direction * -1.0F, new Point(_location.X, _location.Y));
            myMatrix.Translate(offset.X, offset.Y);

            dc.Transform = myMatrix;

            // Stored so ErrorMsg and Error report it until the next successful draw.
            _error = exc;

            Rectangle rc = new Rectangle(_location, _size);
            // A faint red fill with alpha 20 out of 255 marks the field area behind the message.
            dc.FillRectangle(new SolidBrush(Color.FromArgb(20, Color.Red)), rc);

            string errMsg = string.Format("{0}", exc.Message, exc.Source);
            // The message "EPARAM" is replaced by the localized invalid-value text.
            if (errMsg == "EPARAM")
            {
                errMsg = StringResources.Error_InvalidValue;
            }
            dc.DrawString(errMsg, new Font("Arial", 8), new SolidBrush(Color.Red), rc);
            dc.EndContainer(container);
        }


        /// <summary>
        /// Shows error message for a field.
        /// </summary>
        [PropertySortOrder(4)]
        [ReadOnly(true)]
        [Editor(typeof(MultilineStringEditor), typeof(UITypeEditor))]
        [DisplayName("Field error")]
        [Description("Shows error message for a field.")]
        [Category("General")]
        public string ErrorMsg
        {
            get
            {
                if (_error == null)
                {
                    return string.Empty;
                }
                return _error.Message;
            }
            // Assignments are ignored, so the value only changes through drawing.
            set
            {
            }
        }

        /// <summary>
        /// Exception raised while processing a field.
        /// </summary>
        [Browsable(false)]
        public Exception Error
        {
            get
            {
                return _error;
            }
        }

        #endregion

        #region Specific functions
        /// <summary>
        /// Retrieves the locations of the sizing handles.
        /// </summary>
        /// <param name="boundingRect">The Bounding rectangle from which the handles locations should be calculated.</param>
        /// <param name="style">The style of handles to be retrieved.</param>
        /// <returns>Dictionary of handle locations.</returns>
        protected Dictionary<enumHandleID, Rectangle> GetHandles(Rectangle boundingRect, enumGripStyle style)
        {
            // Handle squares are placed just outside rectangle r; for r = (10, 20, 100, 40) the
            // top-centre handle is at (10 + 50 - 3, 20 - 6) = (57, 14) and the bottom-right one at
            // (110, 60).
            Dictionary<enumHandleID, Rectangle> earRects = new Dictionary<enumHandleID, Rectangle>();
            Size earSize = new Size(_handleSize, _handleSize);
            Rectangle r = boundingRect;
            // The side styles form an else-if chain, so only the first of AllSides, LineStyle,
            // Horizontal and Vertical that is set contributes; the corner flags below are checked
            // on their own.
            if ((style & enumGripStyle.AllSides) == enumGripStyle.AllSides)
            {
                earRects.Add(enumHandleID.TopCenter, new Rectangle(new Point(r.Left + r.Width / 2 - 3, r.Top - _handleSize), earSize));
                earRects.Add(enumHandleID.MidRight, new Rectangle(new Point(r.Right, r.Top + r.Height / 2 - 3), earSize));
                earRects.Add(enumHandleID.BottomCenter, new Rectangle(new Point(r.Left + r.Width / 2 - 3, r.Bottom), earSize));
                earRects.Add(enumHandleID.MidLeft, new Rectangle(new Point(r.Left - _handleSize, r.Top + r.Height / 2 - 3), earSize));
            }
            else if ((style & enumGripStyle.LineStyle) == enumGripStyle.LineStyle)
            {
                // Line style gets a single handle at the middle of the right edge.
                earRects.Add(enumHandleID.MidRight, new Rectangle(new Point(r.Right, r.Top + r.Height / 2 - 3), earSize));
            }
            else if ((style & enumGripStyle.Horizontal) == enumGripStyle.Horizontal)
            {
                earRects.Add(enumHandleID.MidRight, new Rectangle(new Point(r.Right, r.Top + r.Height / 2 - 3), earSize));
                earRects.Add(enumHandleID.MidLeft, new Rectangle(new Point(r.Left - _handleSize, r.Top + r.Height / 2 - 3), earSize));
            }
            else if ((style & enumGripStyle.Vertical) == enumGripStyle.Vertical)
            {
                earRects.Add(enumHandleID.TopCenter, new Rectangle(new Point(r.Left + r.Width / 2 - 3, r.Top - _handleSize), earSize));
                earRects.Add(enumHandleID.BottomCenter, new Rectangle(new Point(r.Left + r.Width / 2 - 3, r.Bottom), earSize));
            }

            // Corner handles are added on top of any side handles; AllCorners together with
            // AllSides gives all eight.
            if ((style & enumGripStyle.AllCorners) == enumGripStyle.AllCorners)
            {
                earRects.Add(enumHandleID.TopLeft, new Rectangle(new Point(r.Left - _handleSize, r.Top - _handleSize), earSize));
                earRects.Add(enumHandleID.TopRight, new Rectangle(new Point(r.Right, r.Top - _handleSize), earSize));
                earRects.Add(enumHandleID.BottomRight, new Rectangle(new Point(r.Right, r.Bottom), earSize));
                earRects.Add(enumHandleID.BottomLeft, new Rectangle(new Point(r.Left - _handleSize, r.Bottom), earSize));
            }
            // RightCorner adds only the bottom-right handle, which HitTestRotateEars uses as the
            // rotate grip.
            if ((style & enumGripStyle.RightCorner) == enumGripStyle.RightCorner)
            {
                earRects.Add(enumHandleID.BottomRight, new Rectangle(new Point(r.Right, r.Bottom), earSize));
            }

            return earRects;
        }

        /// <summary>
        /// Returns closest handle point.
        /// </summary>
        /// <param name="handleRect">Handle to measure.</param>
        /// <returns>Point of handle center.</returns>
        protected Point GetHandlePoint(Rectangle handleRect)
        {
            // Clips the handle to the last drawn bounding rectangle, so only the part overlapping
            // the field counts.
            Rectangle r = Rectangle.Intersect(this.BoundingRect, handleRect);
            Size s = r.Size;
            // Shrinking by half the width and height on each side moves the location to the
            // centre; an intersection (40, 30, 6, 4) ends with location (43, 32).
            r.Inflate(-(s.Width / 2), -(r.Size.Height / 2));
            Matrix myMatrix = new Matrix();
            Point offset = Point.Empty;
            offset = this.GetAnchorOffset();
            return (new Point[1] { r.Location })[0];
        }

        /// <summary>
        /// Provides locations of specific sizing handle of bounding rectangle.
        /// </summary>
        /// <param name="handleID">Specifies handle.</param>
        /// <returns></returns>
        public Rectangle GetHandleRect(enumHandleID handleID)
        {
            // Always asks for all eight handles around BoundingRect, the bounds from the last
            // Draw; a handle ID outside those eight, such as Empty, makes the indexer throw
            // KeyNotFoundException.
            Dictionary<enumHandleID, Rectangle> earRects = GetHandles(this.BoundingRect, (enumGripStyle.AllCorners | enumGripStyle.AllSides));
            return earRects[handleID];
        }

        /// <summary>
        /// Draws bounding rectangle as pen outline around field.
        /// </summary>
        /// <param name="dc">Drawing paper.</param>
        /// <param name="rect">Rectangle to paint.</param>
        protected virtual void DrawBoundingAndHandles(Graphics dc, Rectangle rect)
        {
            try
            {
                // Alpha 100 out of 255 draws the dashed outline at about 40 percent opacity.
                using (Pen pen = new Pen(Color.FromArgb(100, _selectRectColor)))
                {
                    pen.DashStyle = DashStyle.Dash;
                    Rectangle r = CanvasCtl.NormalizeRectangle(rect);
                    dc.DrawRectangle(pen, r);
                    // Recorded in _curRects so the outline is erased once it moves.
                    _curRects.Add(r);
                    if (this.GripStyle != enumGripStyle.NoSelectHandles)
                    {
                        // A fixed array of eight holds the handles; with fewer handles the
                        // remaining slots keep their default empty rectangles.
                        Rectangle[] rect2 = new Rectangle[8];
                        Dictionary<enumHandleID, Rectangle> hrects = GetHandles(r, this.GripStyle);
                        hrects.Values.CopyTo(rect2, 0);
                        pen.DashStyle = DashStyle.Solid;
                        _curRects.AddRange(rect2);
                        dc.DrawRectangles(pen, rect2);
                    }
                }
                // The anchor cross is drawn for every selected field and its rectangle joins the
                // invalidated area; any exception in this method is swallowed, so a failed overlay
                // does not stop the draw.
                _curRects.Add(this.DrawAnchorCross(dc));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Draws bounding rectangle as black square around field being dragged.
        /// </summary>
        /// <param name="dc">Graphics device for the bounding area.</param>
        public virtual void DrawSolidBoundingRect(Graphics dc)
        {
            // Unlike DrawBoundingAndHandles, this uses the fully opaque select colour, records
            // only FieldRect, and draws no anchor cross.
            GraphicsContainer container = dc.BeginContainer();
            try
            {
                if (!FieldRect.IsEmpty)
                    _curRects.Add(FieldRect);

                Point offset = Point.Empty;
                offset = this.GetAnchorOffset();

                Matrix pathMatrix = new Matrix();
                pathMatrix.RotateAt(_direction * -1.0F, new Point(_location.X, _location.Y));
                pathMatrix.Translate(offset.X, offset.Y);
                dc.Transform = pathMatrix;

                Rectangle r = CanvasCtl.NormalizeRectangle(this.FieldRect);

                Pen outlinePen = new Pen(_selectRectColor);
                try
                {
                    outlinePen.DashStyle = DashStyle.Dash;
                    dc.DrawRectangle(outlinePen, r);

                    if (this.GripStyle != enumGripStyle.NoSelectHandles)
                    {
                        Rectangle[] rect = new Rectangle[8];
                        Dictionary<enumHandleID, Rectangle> hrects = GetHandles(r, this.GripStyle);
                        hrects.Values.CopyTo(rect, 0);
                        outlinePen.DashStyle = DashStyle.Solid;
                        dc.DrawRectangles(outlinePen, rect);
                    }
                }
                finally
                {
                    if (outlinePen != null)
                        outlinePen.Dispose();
                }
            }
            finally
            {
                dc.EndContainer(container);
            }
        }

        /// <summary>
        /// Base fields show no handles; subclasses override this with a combination of
        /// enumGripStyle flags used for drawing and for hit-testing.
        /// </summary>
        protected virtual enumGripStyle GripStyle
        {
            get
            {
                return enumGripStyle.NoSelectHandles;
            }
        }

        /// <summary>
        /// Draws an anchor cross of current anchor style.
        /// </summary>
        /// <param name="dc">Graphics device.</param>
        /// <returns>Bounding rectangle of anchor cross.</returns>
        protected virtual Rectangle DrawAnchorCross(Graphics dc)
        {
            Pen anchorCrossPen = new Pen(Color.FromArgb(255, _anchorCrossColor), 1.0F);
            Point drawPoint = this.GetAnchorCrossDrawPoint();
            // Both arms reach 6 pixels on each side of the draw point; the returned 12 by 12
            // rectangle covers the cross so it can be invalidated.
            dc.DrawLine(anchorCrossPen, new Point(drawPoint.X - _anchorCrossSize / 2, drawPoint.Y), new Point(drawPoint.X + _anchorCrossSize / 2, drawPoint.Y));
            dc.DrawLine(anchorCrossPen, new Point(drawPoint.X, drawPoint.Y - _anchorCrossSize / 2), new Point(drawPoint.X, drawPoint.Y + _anchorCrossSize / 2));
            return Rectangle.FromLTRB(drawPoint.X - _anchorCrossSize / 2, drawPoint.Y - _anchorCrossSize / 2, drawPoint.X + _anchorCrossSize / 2, drawPoint.Y + _anchorCrossSize / 2);
        }

        /// <summary>
        /// Gets point for drawing anchor cross.
        /// </summary>
        /// <returns>Coordinates for painting the anchor cross centered at.</returns>
        protected virtual Point GetAnchorCrossDrawPoint()
        {
            Point offset = this.GetAnchorOffset();
            // Subtracting the anchor offset cancels the translate in the drawing transform, and
            // rotation about Location leaves Location fixed, so the cross appears exactly at
            // Location.
            return new Point(_location.X - offset.X, _location.Y - offset.Y);
        }

        /// <summary>
        /// Gets region that needs to be invalidated to undraw bounding marks.
        /// </summary>
        /// <returns>Invalid region.</returns>
        public virtual Region GetInvalidRegion()
        {
            // Combines the overlays of this pass and the last one so a moved or shrunk overlay is
            // erased as well as redrawn.
            List<Rectangle> allRects = new List<Rectangle>(_curRects);
            allRects.AddRange(this._preRects);
            Rectangle unitedRect = Rectangle.Empty;
            // With no rectangles the union stays empty, and the inflate below turns it into (-2,
            // -2, 4, 4).
            if (allRects.Count > 0)
                unitedRect = allRects[0];
            foreach (Rectangle eachRect in allRects)
            {
                if (!eachRect.IsEmpty)
                    unitedRect = Rectangle.Union(unitedRect, eachRect);
            }
            // Adds two pixels on every side; a 10 by 10 union at (5, 5) becomes 14 by 14 at (3,
            // 3).
            unitedRect.Inflate(2, 2);
            Region reg = new Region(unitedRect);

            Matrix myMatrix = new Matrix();
            Point offset = Point.Empty;
            offset = this.GetAnchorOffset();
            // Translate first, then RotateAt appended, which is the same shift-then-rotate order
            // the draw transform uses.
            myMatrix.Translate(offset.X, offset.Y);
            myMatrix.RotateAt(_direction * -1.0F, _location, MatrixOrder.Append);
            reg.Transform(myMatrix);

            return reg;
        }

        /// <summary>
        /// Gets rectangle of bounding region around field without rotation and offset.
        /// </summary>
        protected virtual Rectangle FieldRect
        {
            get
            {
                // Field-local rectangle before the anchor shift and rotation; drawing and
                // hit-testing apply those through a matrix.
                return new Rectangle(_location.X, _location.Y, _size.Width, _size.Height);
            }
        }

        /// <summary>
        /// Gets region representing this field.
        /// </summary>
        public virtual Region BoundingRegion
        {
            get
            {
                Region reg = new Region(FieldRect);
                Matrix myMatrix = new Matrix();
                // Prepending the rotation and then prepending the translate makes the translate
                // act first, matching Draw.
                myMatrix.RotateAt(_direction * -1.0F, _location, MatrixOrder.Prepend);
                Point offset = Point.Empty;
                offset = this.GetAnchorOffset();
                myMatrix.Translate(offset.X, offset.Y);
                reg.Transform(myMatrix);
                return reg;
            }
        }

        [Browsable(false)]
        public virtual Rectangle BoundingRect
        {
            // Only updated at the end of Draw, so it reflects the field as last painted.
            get { return _boundingRect; }
        }

        /// <summary>
        /// Transforms sizing ears.
        /// </summary>
        /// <param name="ears">The dictionary with handle positions.</param>
        /// <returns></returns>
        [Obsolete("Should be moved to canvas to support scaling")]
        protected virtual Dictionary<enumHandleID, Region> TransformSizingEars(Dictionary<enumHandleID, Rectangle> ears)
        {
            // Builds the same shift-then-rotate matrix as GetInvalidRegion, so each handle region
            // matches where the handle was drawn.
            Matrix myMatrix = new Matrix();
            Point offset = Point.Empty;
            offset = this.GetAnchorOffset();
            myMatrix.Translate(offset.X, offset.Y);
            myMatrix.RotateAt(_direction * -1.0F, _location, MatrixOrder.Append);

            Dictionary<enumHandleID, Region> regs = new Dictionary<enumHandleID, Region>();
            Region reg;
            // Each handle becomes its own Region, keyed like the input dictionary.
            foreach (KeyValuePair<enumHandleID, Rectangle> kvp in ears)
            {
                reg = new Region(kvp.Value);
                reg.Transform(myMatrix);
                regs.Add(kvp.Key, reg);
            }
            return regs;
        }

        /// <summary>
        /// Gets offset to translate anchor origin.
        /// </summary>
        /// <returns>Point source is set to.</returns>
        protected virtual Point GetAnchorOffset()
        {
            // Returns the offset from the last render; subclasses may override it.
            return _anchorOffset;
        }

        #endregion

        #region Movable IField implementation
        /// <summary>
        /// Gets or sets IsSelected state of field.
        /// </summary>
        [Browsable(false)]
        public virtual bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    this.OnIsSelectedChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Gets or sets IsDragged state of field.
        /// </summary>
        [Browsable(false)]
        public virtual bool IsDragged
        {
            get { return _isDragged; }
            set
            {
                if (_isDragged != value)
                {
                    _isDragged = value;
                    // Starting a drag remembers where the field was.
                    if (value == true)
                    {
                        _oldLocation = this.Location;
                    }

                    if (value == false)
                    {

                        // Ending a drag clears the mouse offset and raises one Location change,
                        // and only if the field moved; the moves in between were silent because
                        // Location skips notification while dragging.
                        _mouseOffset = Point.Empty;
                        if (this.Location != _oldLocation)
                        {
                            this.PropertyHasChanged("Location");
                        }
                        _oldLocation = Point.Empty;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets IsSized state of field.
        /// </summary>
        [Browsable(false)]
        public virtual bool IsSized
        {
            get { return _isSized; }
            set
            {
                if (_isSized != value)
                {
                    _isSized = value;
                    // Ending a resize clears the start state so the next Sizing call begins a new
                    // gesture, marks the field dirty for a new render, and raises one Size change.
                    if (value == false)
                    {
                        _sizingStartPoint = Point.Empty;
                        _sizingStartRect = Rectangle.Empty;
                        _sizingStarted = false;
                        this.SetDirty();
                        this.PropertyHasChanged("Size");
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets IsRotating state of field.
        /// </summary>
        [Browsable(false)]
        public virtual bool IsRotated
        {
            get { return _isRotated; }
            set
            {
                if (_isRotated != value)
                {
                    _isRotated = value;
                    // Rotate writes _direction directly without notification, so ending the
                    // rotation raises the single Direction change.
                    if (value == false)
                    {
                        this.PropertyHasChanged("Direction");
                    }
                }
            }
        }

        /// <summary>
        /// Sizing field.
        /// </summary>
        /// <param name="point">Sizing point.</param>
        /// <param name="handle">Handle selected.</param>
        public virtual void Sizing(Point point, enumHandleID handle)
        {
            // The first call of a gesture only records the start point and the field's rectangle;
            // later calls compute from that start, so their deltas are cumulative rather than
            // incremental.
            if (!_sizingStarted)
            {
                this._sizingStartPoint = point;
                this._sizingStartRect = new Rectangle(this._location, this._size);
                this._sizingStarted = true;
                return;
            }
            PointF delta;
            // Mouse movement since the start of the gesture, in screen axes.
            delta = new Point(point.X - _sizingStartPoint.X, point.Y - _sizingStartPoint.Y);
            // Rotating the delta by the direction expresses it along the field's own axes; at
            // direction 90 a move of (0, -10) gives xdelta = 0·0 - (-10)·1 = 10 and ydelta = 0, so
            // dragging upward grows the width through a right handle.
            float xdelta = delta.X * (float)Math.Cos(this._direction * Math.PI / 180D) - delta.Y * (float)Math.Sin(this._direction * Math.PI / 180D);
            float ydelta = delta.X * (float)Math.Sin(this._direction * Math.PI / 180D) + delta.Y * (float)Math.Cos(this._direction * Math.PI / 180D);
            // Cosine and sine of the negated direction turn a shift along the field axes back into
            // screen axes when the location has to move.
            float cosRot = (float)Math.Cos(-this._direction * Math.PI / 180D);
            float sinRot = (float)Math.Sin(-this._direction * Math.PI / 180D);

            RectangleF r = new RectangleF(this._sizingStartRect.Location, this._sizingStartRect.Size);

            // Half-size margins: a width of 100 gives 100 - 50 - 1 = 49 and a width of 101 gives
            // 50; they are compared with the negated anchor offset to find on which side of centre
            // the anchor lies.
            int marginWidth = this._size.Width - this._size.Width / 2 - 1;
            int marginHeight = this._size.Height - this._size.Height / 2 - 1;
            // When the anchor sits exactly on the centre margin the delta is doubled, so a 5 pixel
            // drag changes the width by 10.
            if (-this._anchorOffset.X == marginWidth)
                xdelta *= 2.0F;
            if (-this._anchorOffset.Y == marginHeight)
                ydelta *= 2.0F;

            bool updateX = false, updateY = false;
            bool aspectH = false, aspectW = false, aspectWH = false;

            // Each handle changes only the dimensions it controls; left and top handles subtract
            // the delta because dragging them outward is a negative move along that axis.
            switch (handle)
            {
                case enumHandleID.TopLeft:
                    r.Width -= xdelta;
                    r.Height -= ydelta;
                    // For left and top handles the location moves only when the anchor lies before
                    // the centre margin; for right and bottom handles only when it lies beyond it.
                    if (-this._anchorOffset.X < marginWidth)
                        updateX = true;
                    if (-this._anchorOffset.Y < marginHeight)
                        updateY = true;
                    // For an Ellipse with Ctrl held, corner handles request equal sides, top and
                    // bottom handles set width to height, and side handles set height to width.
                    if ((this is Ellipse) && System.Windows.Forms.Control.ModifierKeys == System.Windows.Forms.Keys.Control) aspectWH = true;
                    break;
                case enumHandleID.TopCenter:
                    r.Height -= ydelta;
                    if (-this._anchorOffset.Y < marginHeight)
                        updateY = true;
                    if ((this is Ellipse) && System.Windows.Forms.Control.ModifierKeys == System.Windows.Forms.Keys.Control) aspectW = true;
                    break;
                case enumHandleID.TopRight:
                    r.Width += xdelta;
                    r.Height -= ydelta;
                    if (-this._anchorOffset.X > marginWidth)
                        updateX = true;
                    if (-this._anchorOffset.Y < marginHeight)
                        updateY = true;
                    if ((this is Ellipse) && System.Windows.Forms.Control.ModifierKeys == System.Windows.Forms.Keys.Control) aspectWH = true;
                    break;
                case enumHandleID.MidRight:
                    r.Width += xdelta;
                    if (-this._anchorOffset.X > marginWidth)
                        updateX = true;
                    if ((this is Ellipse) && System.Windows.Forms.Control.ModifierKeys == System.Windows.Forms.Keys.Control) aspectH = true;
                    break;
                case enumHandleID.BottomRight:
                    r.Width += xdelta;
                    r.Height += ydelta;
                    if (-this._anchorOffset.X > marginWidth)
                        updateX = true;
                    if (-this._anchorOffset.Y > marginHeight)
                        updateY = true;
                    if ((this is Ellipse) && System.Windows.Forms.Control.ModifierKeys == System.Windows.Forms.Keys.Control) aspectWH = true;
                    break;
                case enumHandleID.BottomCenter:
                    r.Height += ydelta;
                    if (-this._anchorOffset.Y > marginHeight)
                        updateY = true;
                    if ((this is Ellipse) && System.Windows.Forms.Control.ModifierKeys == System.Windows.Forms.Keys.Control) aspectW = true;
                    break;
                case enumHandleID.BottomLeft:
                    r.Width -= xdelta;
                    r.Height += ydelta;
                    if (-this._anchorOffset.X < marginWidth)
                        updateX = true;
                    if (-this._anchorOffset.Y > marginHeight)
                        updateY = true;
                    if ((this is Ellipse) && System.Windows.Forms.Control.ModifierKeys == System.Windows.Forms.Keys.Control) aspectWH = true;
                    break;
                case enumHandleID.MidLeft:
                    r.Width -= xdelta;
                    if (-this._anchorOffset.X < marginWidth)
                        updateX = true;
                    if ((this is Ellipse) && System.Windows.Forms.Control.ModifierKeys == System.Windows.Forms.Keys.Control) aspectH = true;
                    break;
            }

            // Moves the rectangle by the field-axis shift converted back to screen axes; at
            // direction 0 cosRot is 1 and sinRot is 0, so r.X simply grows by xdelta.
            if (updateX)
            {
                r.X += xdelta * cosRot;
                r.Y += xdelta * sinRot;
            }
            if (updateY)
            {
                r.X += -ydelta * sinRot;
                r.Y += ydelta * cosRot;
            }

            if (aspectW)
            {
                r.Width = r.Height;
            }
            else if (aspectH)
            {
                r.Height = r.Width;
            }
            else if (aspectWH)
            {
                // A corner drag with Ctrl keeps the larger side; 80 by 50 becomes 80 by 80.
                float dim = Math.Max(r.Width, r.Height);
                r.Height = dim;
                r.Width = dim;
            }

            // The subclass decides how the computed rectangle becomes its own size and location;
            // the base ManageSize does nothing with it.
            this.ManageSize(r);

            this.SetDirty();
        }

        /// <summary>
        /// Manage size after sizing field.
        /// </summary>
        /// <param name="rect">Size calculated.</param>
        protected virtual void ManageSize(RectangleF rect)
        {
            // Size must be managed by field implementation.
        }

        /// <summary>
        /// Rotates field.
        /// </summary>
        /// <param name="point">Rotating point.</param>
        /// <param name="handle">Handle to rotate.</param>
        public virtual void Rotate(Point point, enumHandleID handle)
        {
            // Position of the mouse relative to Location; y is negated below because screen y
            // grows downward.
            double x = point.X - _location.X;
            double y = point.Y - this._location.Y;
            // For a non-zero y, an x of zero makes -y/x infinite, and Atan then gives plus or
            // minus 90 degrees.
            double dDirection = Math.Atan(-y / x);
            Point offset = GetAnchorOffset();
            // Adds the angle of the field diagonal; point (110, 100) with Location (100, 100),
            // size 20 by 10 and no offset gives 0 + atan(10/20) ≈ 26.57 degrees.
            dDirection += Math.Atan((double)(_size.Height + offset.Y) / (_size.Width + offset.X));
            dDirection *= 180 / Math.PI;
            // Atan only covers -90 to 90 degrees, so a point left of Location adds 180, and a
            // negative result adds 360 to land between 0 and 360.
            if (x < 0)
                dDirection += 180D;
            if (dDirection < 0)
                dDirection += 360D;

            // The angle is truncated to whole degrees, 26.57 becoming 26, and written without
            // notification or dirty marking; setting IsRotated to false raises the change.
            this._direction = (int)dDirection;
        }

        /// <summary>
        /// Toggles field sizing mode. Applies resizing more than once to keep current visual width of character.
        /// </summary>
        public virtual void ToggleSizingMode()
        {
        }

        /// <summary>
        /// Hittest inside field outline.
        /// </summary>
        /// <param name="point">Point to be tested.</param>
        /// <returns>True if point was hit, false otherwise.</returns>
        public virtual bool HitTest(Point point)
        {
            // A 2 by 2 probe rectangle at the point is tested against the rotated field region.
            Rectangle checkRect = new Rectangle(point, new Size(2, 2));
            Region hitReg = BoundingRegion;
            bool bRet = false;
            if (hitReg.IsVisible(checkRect))
            {
                bRet = true;
            }
            return bRet;
        }

        /// <summary>
        /// Hit-test on sizing ears of field.
        /// </summary>
        /// <param name="point">Point to be tested.</param>
        /// <returns>Ear number that was hit.</returns>
        public virtual enumHandleID HitTestSizingEars(Point point)
        {
            Rectangle checkRect = new Rectangle(point, new Size(2, 2));

            enumHandleID retVal = enumHandleID.Empty;
            // Handles are only hit-tested on a selected field, because only then are they drawn.
            if (this.IsSelected)
            {
                Dictionary<enumHandleID, Region> earRegs = null;
                Dictionary<enumHandleID, Rectangle> earRects = null;

                // Handles come from the unrotated FieldRect and are then moved through the field
                // transform, unlike GetHandleRect, which uses BoundingRect.
                earRects = this.GetHandles(this.FieldRect, this.GripStyle);
                earRegs = this.TransformSizingEars(earRects);

                // The first region containing the probe wins, in the dictionary's enumeration
                // order.
                foreach (KeyValuePair<enumHandleID, Region> kvp in earRegs)
                {
                    if (kvp.Value.IsVisible(checkRect))
                    {
                        retVal = kvp.Key;
                        break;
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Hit-test on rotate ears of field.
        /// </summary>
        /// <param name="point">ear to return.</param>
        /// <returns></returns>
        public virtual enumHandleID HitTestRotateEars(Point point)
        {
            Rectangle checkRect = new Rectangle(point, new Size(2, 2));

            enumHandleID retVal = enumHandleID.Empty;
            // Only grip styles with RightCorner have a rotate ear, which is the bottom-right
            // handle.
            if (this.IsSelected && ((this.GripStyle & enumGripStyle.RightCorner) == enumGripStyle.RightCorner))
            {
                Dictionary<enumHandleID, Region> earRegs = null;
                Dictionary<enumHandleID, Rectangle> earRects = null;

                earRects = this.GetHandles(this.FieldRect, this.GripStyle);
                earRegs = this.TransformSizingEars(earRects);

                if (earRegs[enumHandleID.BottomRight].IsVisible(checkRect))
                    retVal = enumHandleID.BottomRight;
            }
            // An Ellipse keeps BottomRight for a hit; every other field reports Rotate.
            if (retVal != enumHandleID.Empty)
                if (!(this is Ellipse))
                    retVal = enumHandleID.Rotate;

            return retVal;
        }

        #endregion

        /// <summary>
        /// Resets the field size.
        /// </summary>
        internal void ResetSize()
        {
        }

        /// <summary>
        /// Reads a property value by a dotted property path.
        /// </summary>
        /// <param name="propertyName">Dotted path of the property.</param>
        /// <returns>Property value or null if the path cannot be read.</returns>
        public object GetValue(string propertyName)
        {
            // Walks a dotted path one public property at a time; "Source.Formatter" reads Source
            // on this field and then Formatter on that value, and a missing or unreadable step
            // returns null.
            string[] parts = propertyName.Split('.');
            object current = this;
            foreach (string part in parts)
            {
                PropertyInfo pi = current.GetType().GetProperty(part);
                if (pi == null || !pi.CanRead)
                {
                    return null;
                }
                current = pi.GetValue(current, null);
            }
            return current;
        }

        /// <summary>
        /// Writes a property value by a dotted property path.
        /// </summary>
        /// <param name="propertyName">Dotted path of the property.</param>
        /// <param name="value">Value to assign.</param>
        public void SetValue(string propertyName, object value)
        {
            string[] parts = propertyName.Split('.');
            object target = this;
            // pi trails the walk by one step: before each part is resolved, the target becomes the
            // value of the previous property, so after the loop target is the object that owns the
            // last property.
            PropertyInfo pi = null;
            foreach (string part in parts)
            {
                if (pi != null)
                {
                    target = pi.GetValue(target, null);
                }
                pi = target.GetType().GetProperty(part);
                // A missing or unreadable step clears pi, so nothing is written.
                if (pi == null || !pi.CanRead)
                {
                    pi = null;
                    break;
                }
            }
            // A final property that cannot be written is skipped without error.
            if (pi != null && pi.CanWrite)
            {
                pi.SetValue(target, value, null);
            }
        }

        #region ResolveEvent stuff
        /// <summary>
        /// Single delegate chain behind ResolveEvent; OnResolve invokes it and isHooked checks it
        /// for null.
        /// </summary>
        protected ResolveHandler _resolveHandler;

        /// <summary>
        /// Indicates if resolve event is handled.
        /// </summary>
        /// <returns></returns>
        public bool isHooked()
        {
            return _resolveHandler != null;
        }

        /// <summary>
        /// Event implementation with check on previous added identical handler.
        /// </summary>
        public event ResolveHandler ResolveEvent
        {
            add
            {
                if (_resolveHandler != null)
                {
                    Delegate[] dels = _resolveHandler.GetInvocationList();
                    if (dels.Length != 0)
                    {
                        foreach (Delegate del in dels)
                        {
                            // Duplicates are found by method name only, so a second handler with
                            // the same method name is dropped even if it belongs to a different
                            // object.
                            if (del.Method.Name == value.Method.Name)
                            {
                                // don't add delegated event if already found in invocation list.
                                return;
                            }
                        }
                    }
                }
                _resolveHandler += value;
            }
            remove
            {
                _resolveHandler -= value;
            }
        }

        /// <summary>
        /// Raises resolve event.
        /// </summary>
        /// <param name="sender">Sender of an event.</param>
        /// <param name="e">Event arguments.</param>
        protected void OnResolve(object sender, ResolveEventArgs e)
        {
            // Without any handler the arguments receive an ApplicationException instead of a
            // result.
            if (_resolveHandler != null)
            {
                _resolveHandler(sender, e);
            }
            else
            {
                e.Exception = new ApplicationException("Event not handled.");
            }
        }
        #endregion

        #region IDelegatedValueListing Members

        /// <summary>
        /// Escalates resolve event to obtain standard value collection for field properties.
        /// </summary>
        /// <param name="context">Context of sender.</param>
        /// <returns>Standard value collection for property.</returns>
        public TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            // Starts from an empty collection; only a successful resolve returning an Array or a
            // StandardValuesCollection replaces it, and any other outcome throws.
            TypeConverter.StandardValuesCollection coll = new TypeConverter.StandardValuesCollection(new string[] { });
            ResolveEventArgs e = new ResolveEventArgs(enumResolveType.ListValues, context);
            this.OnResolve(this, e);
            if (e.Success)
            {
                if (e.Result is Array)
                {
                    // An array result is wrapped into a StandardValuesCollection.
                    coll = new TypeConverter.StandardValuesCollection((Array)e.Result);
                }
                else if (e.Result is TypeConverter.StandardValuesCollection)
                {
                    coll = (TypeConverter.StandardValuesCollection)e.Result;
                }
                else
                {
                    throw new ApplicationException("Type Error!");
                }
            }
            else
            {
                throw new ApplicationException("Resolve Error!");
            }
            return coll;
        }
        #endregion

        internal string GetMyFriendlyName()
        {
            FriendlyNameAttribute friendlyName;
            // Only attributes declared directly on the runtime type count, since inherit is false;
            // the first one's Name is returned, otherwise null.
            object[] objattributes = this.GetType().GetCustomAttributes(typeof(FriendlyNameAttribute),false);
            if (objattributes.Length > 0)
            {
                friendlyName = (FriendlyNameAttribute) objattributes[0];
                return friendlyName.Name;
            }
            return null;
        }


        /// <summary>
        /// Runtime overrides which should not rewrite the source property.
        /// </summary>
        [Browsable(false)]
        public Dictionary<string, string> RuntimeOverrides
        {
            get
            {
                return _runtimeOverrides;
            }
            set
            {
                _runtimeOverrides = value;
            }
        }

        internal string GetOverridedProperty(string key)
        {
            // Returns null when there are no overrides, when the dictionary is empty, or when the
            // key is absent.
            string value = null;
            if (this.RuntimeOverrides == null)
                return value;
            if (this.RuntimeOverrides.Count == 0)
                return value;
            if (this.RuntimeOverrides.ContainsKey(key))
            {
                value = this.RuntimeOverrides[key];
            }
            return value;
        }

        /// <summary>
        /// Clears current active overrides.
        /// </summary>
        internal void ClearOverrides()
        {
            // The dictionary reference is set to null rather than emptied, so a dictionary passed
            // in through RuntimeOverrides keeps its entries.
            _runtimeOverrides = null;
        }

        /// <summary>
        /// Clones source field into new field and returns it.
        /// </summary>
        /// <returns>Cloned field.</returns>
        internal FieldBase Clone()
        {
            // Cloning round-trips through XML: the copy is a new instance of the same runtime type
            // made with its public parameterless constructor and then filled from the written XML.
            string cloneXml = this.WriteXmlProperties();
            FieldBase clone = (FieldBase)Activator.CreateInstance(this.GetType(), false);
            clone.ReadXmlProperties(cloneXml);
            return clone;
        }

        internal virtual FieldPropertyList FillFieldPropertyList(FieldPropertyList pl)
        {
            if (pl == null)
                pl = new FieldPropertyList();

            // Collects values from each implemented interface whose name ends in XmlProperties,
            // including non-public properties, keyed by property name; Draw passes null, so a new
            // list is created.
            Type[] types = this.GetType().GetInterfaces();
            foreach (Type t in types)
            {
                if (t.Name.EndsWith("XmlProperties"))
                {
                    PropertyInfo[] pInfo = t.GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                    foreach (PropertyInfo info in pInfo)
                    {
                        pl.Add(info.Name, info.GetValue(this, null));
                    }
                }
            }
            return pl;
        }

        /// <summary>
        /// Returns layout image to use when printing.
        /// </summary>
        /// <param name="pl">Field property list used for rendering.</param>
        /// <returns>Layout image.</returns>
        protected virtual Bitmap GetImage(FieldPropertyList pl)
        {
            // A clean field with a cached bitmap skips rendering entirely.
            if (!this.IsDirty)
            {
                if (_bitmap != null)
                {
                    return _bitmap;
                }
            }

            Bitmap bm = null;
            // The offset is cleared before rendering so a failed render leaves no stale offset
            // behind.
            _anchorOffset = Point.Empty;

            // Rendering is delegated through the resolve event; the handler has to return a
            // RenderResult whose Bitmap is a Bitmap.
            ResolveEventArgs rea = new ResolveEventArgs(enumResolveType.RenderBitmap, pl);
            OnResolve(this, rea);
            if (rea.Success && rea.Result is RenderResult)
            {
                RenderResult rr = rea.Result as RenderResult;
                if (rr.Bitmap is Bitmap)
                {
                    bm = (Bitmap)rr.Bitmap;
                    _anchorOffset = new Point(rr.XOffset, rr.YOffset);
                    // The property list must hold a Color under "color", which is passed to
                    // ConvertTo1Bpp.
                    Color c = (Color)pl["color"];
                    Bitmap bm1bpp = bm != null ? (Bitmap)bm.Clone() : null;
                    bm1bpp = new Bitmap(BitmapUtil.ConvertTo1Bpp(bm1bpp, c));     // 32bpp copy: Mono cannot MakeTransparent an indexed bitmap
                    // White becomes transparent, so only the coloured pixels cover what lies
                    // beneath.
                    bm1bpp.MakeTransparent(Color.White);
                    bm = bm1bpp;
                    _bitmap = bm;
                    return _bitmap;
                }
            }

            // Any other outcome throws the exception stored in the event arguments, which Draw
            // turns into an error box.
            throw rea.Exception;
        }

        #region Public static drawing related functions
        /// <summary>
        /// Draw image to specified graphics using source rectangle dimensions.
        /// </summary>
        /// <param name="g">Graphics device to draw into.</param>
        /// <param name="bmp">Bitmap to draw into graphics device.</param>
        /// <param name="x">x coordinate for bitmap drawing.</param>
        /// <param name="y">y coordinate for bitmap drawing.</param>
        /// <param name="w">Width of bitmap drawn.</param>
        /// <param name="h">Height of bitmap drawn.</param>
        public void DrawImage(Graphics g, Bitmap bmp, float x, float y, int w, int h)
        {
            // The float coordinates are truncated toward zero, so 10.7 becomes 10.
            DrawImage(g, bmp, new Rectangle((int)x, (int)y, w, h));
        }

        /// <summary>
        /// Draw image to specified graphics using source rectangle dimensions.
        /// </summary>
        /// <param name="g">Graphics device to draw into.</param>
        /// <param name="bmp">Bitmap to draw into graphics device.</param>
        /// <param name="x">x coordinate for bitmap drawing.</param>
        /// <param name="y">y coordinate for bitmap drawing.</param>
        /// <param name="w">Width of bitmap drawn.</param>
        /// <param name="h">Height of bitmap drawn.</param>
        public void DrawImage(Graphics g, Bitmap bmp, int x, int y, int w, int h)
        {
            DrawImage(g, bmp, new Rectangle(x, y, w, h));
        }

        /// <summary>
        /// Draw image to specified graphics using source rectangle dimensions.
        /// </summary>
        /// <param name="g">Graphics device to draw into.</param>
        /// <param name="bmp">Bitmap to draw into graphics device.</param>
        /// <param name="rect">Rectangle for clipping.</param>
        public void DrawImage(Graphics g, Bitmap bmp, Rectangle rect)
        {
            GraphicsContainer state = g.BeginContainer();
            try
            {
                // Half pixel offset, nearest-neighbour sampling and no smoothing keep the bitmap's
                // pixels aligned; DrawImageUnscaled places the bitmap at the rectangle's location
                // at its own size.
                g.PixelOffsetMode = PixelOffsetMode.Half;
                g.InterpolationMode = InterpolationMode.NearestNeighbor;
                g.SmoothingMode = SmoothingMode.None;
                g.DrawImageUnscaled(bmp, rect);
            }
            finally
            {
                g.EndContainer(state);
            }
        }

        #endregion

        #region Public static import functions
        /// <summary>
        /// Creates field from XML string.
        /// </summary>
        /// <param name="xmlField">XML definition of field.</param>
        /// <returns>Instantiated field.</returns>
        public static IField Create(string xmlField)
        {
            IField field = null;

            try
            {
                // XmlResolver is null, so external resources such as DTDs are not resolved while
                // parsing.
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(xmlField);
                // Only a root element named field is used; other XML, or XML that fails to parse,
                // yields null.
                XmlNodeList fields = doc.SelectNodes("field");
                if (fields.Count > 0)
                {
                    XmlNode node = fields[0];
                    XmlNode attr = null;
                    attr = node.Attributes.GetNamedItem("name");
                    string name = string.Empty;
                    if (attr != null)
                        name = attr.Value;

                    // fieldtype defaults to text and is matched case-sensitively, while the
                    // barcode and source values below are lower-cased first.
                    string fieldType = "text";
                    attr = node.Attributes.GetNamedItem("fieldtype");
                    if (attr != null)
                        fieldType = attr.Value;

                    #region Create field type.

                    // An unrecognised fieldtype leaves field null, so the ReadXml call below
                    // throws and the catch returns null.
                    switch (fieldType)
                    {
                        case "textbox":
                            field = new TextBox();
                            break;

                        case "text":
                            field = new Text();
                            break;

                        case "barcode":
                            // A missing barcode attribute means code39; codabar and nw7, and 2of5i
                            // and int2of5, select the same classes.
                            string barcode = "code39";
                            attr = node.Attributes.GetNamedItem("barcode");
                            if (attr != null)
                                barcode = attr.Value;

                            switch (barcode.ToLower())
                            {
                                case "code39":
                                    field = new Code39();
                                    break;
                                case "code128":
                                    field = new Code128();
                                    break;
                                case "codabar":
                                case "nw7":
                                    field = new Codabar();
                                    break;
                                case "2of5i":
                                case "int2of5":
                                    field = new Int2Of5();
                                    break;
                                case "ean8":
                                    field = new Ean8();
                                    break;
                                case "jan8":
                                    field = new Jan8();
                                    break;
                                case "ean13":
                                    field = new Ean13();
                                    break;
                                case "jan13":
                                    field = new Jan13();
                                    break;
                                case "upca":
                                    field = new UpcA();
                                    break;
                                case "upce":
                                    field = new UpcE();
                                    break;
                                case "bookland":
                                    field = new Bookland();
                                    break;
                                case "gs1128":
                                    field = new Gs1128();
                                    break;
                                case "gs1databar":
                                    field = new Gs1Databar();
                                    break;
                                case "gs1databart":
                                    field = new Gs1DatabarTruncated();
                                    break;
                                case "gs1databars":
                                    field = new Gs1DatabarStacked();
                                    break;
                                case "gs1databarso":
                                    field = new Gs1DatabarStackedOmnidir();
                                    break;
                                case "gs1databarl":
                                    field = new Gs1DatabarLimited();
                                    break;
                                case "upcac":
                                    field = new UpcAComposite();
                                    break;
                                case "upcec":
                                    field = new UpcEComposite();
                                    break;
                                case "ean13c":
                                    field = new Ean13Composite();
                                    break;
                                case "ean8c":
                                    field = new Ean8Composite();
                                    break;
                                case "jan13c":
                                    field = new Jan13Composite();
                                    break;
                                case "jan8c":
                                    field = new Jan8Composite();
                                    break;
                                case "gs1128cab":
                                    field = new Gs1128Cab();
                                    break;
                                case "gs1128cc":
                                    field = new Gs1128Cc();
                                    break;
                                case "datamatrix":
                                    field = new DataMatrix();
                                    break;
                                case "qrcode":
                                    field = new QRCode();
                                    break;
                                case "microqrcode":
                                    field = new MicroQRCode();
                                    break;
                                case "pdf417":
                                    field = new Pdf417();
                                    break;
                                case "maxicode":
                                    field = new MaxiCode();
                                    break;
                                default:
                                    throw new ApplicationException(string.Format("Barcode type '{0}' not implemented.", barcode.ToLower()));
                            }
                            break;
                        case "line":
                            field = new Line();
                            break;
                        case "image":
                            field = new Image();
                            break;
                        case "box":
                            field = new Box();
                            break;
                        case "circle":
                            field = new Circle();
                            break;
                        case "ellipse":
                            field = new Ellipse();
                            break;
                    }

                    #endregion

                    SourceBase s = null;
                    if (field is SourceFieldBase)
                    {
                        SourceFieldBase sfb = (SourceFieldBase)field;

                        attr = node.Attributes.GetNamedItem("data");
                        // A data attribute or source="null" gives the field a NullSource carrying
                        // that data, or an empty string, and skips source and formatter selection.
                        if (attr != null || node.SelectSingleNode("@source[.='null']") != null)
                        {
                            string data = attr != null ? attr.Value : "";
                            s = new NullSource(sfb, data);
                        }
                        else
                        {

                        #region Create field source.
                            string source = "fix";

                            attr = node.Attributes.GetNamedItem("source");
                            if (attr != null)
                                source = attr.Value;

                            switch (source.ToLower())
                            {
                                case "copy":
                                    attr = node.Attributes.GetNamedItem("field");
                                    s = new CopySource(sfb);
                                    break;
                                case "counter":
                                    s = new CounterSource(sfb);
                                    break;
                                case "table":
                                    s = new TableSource(sfb);
                                    break;
                                // fix is the default source; Image fields get an image-specific
                                // fixed source.
                                case "fix":
                                    if (field is Image)
                                    {
                                        s = new ImageFixSource(sfb);
                                    }
                                    else
                                    {
                                        s = new FixSource(sfb);
                                    }
                                    break;
                                case "input":
                                    s = new InputSource(sfb);
                                    break;
                                case "script":
                                    s = new ScriptSource(sfb);
                                    break;
                                case "select":
                                    s = new SelectSource(sfb);
                                    break;
                                case "time":
                                    s = new TimeSource(sfb);
                                    break;
                                default:
                                    throw new ApplicationException(string.Format("Unknown source in '{0}'.", node.OuterXml));
                            }
                        #endregion

                            #region assign formatter to source

                            // Without a formatter attribute the default template is used; the
                            // chosen text is turned into a formatter by FormatterFunction.Factory.
                            string sFormatter = FormatterFunction.FormatterTemplates[FormatterFunction.DefaultFormatterKey];

                            attr = node.Attributes.GetNamedItem("formatter");
                            if (attr != null)
                                sFormatter = attr.Value;

                            s.Formatter = FormatterFunction.Factory(sFormatter);

                            #endregion

                        }
                        sfb.Source = s;
                    }
                    // Once the field and its source exist, the whole XML is read into the field's
                    // properties.
                    field.ReadXml(xmlField);
                }
            }
            catch
            {
            }

            // Any exception is swallowed, so the result is null or a field built up to the point
            // of failure.
            return field;
        }

        private static string GetProperty(string name, string defaultValue, Dictionary<string, object> propertyList)
        {
            // Returns the value as text and removes the key, so the later property loop in Create
            // does not apply an entry that was already consumed.
            string retVal = defaultValue;
            if (propertyList.ContainsKey(name))
            {
                retVal = propertyList[name].ToString();
                propertyList.Remove(name);
            }
            return retVal;
        }

        /// <summary>
        /// Creates field from hashtable of properties.
        /// </summary>
        /// <param name="propertyList">Hashtable of properties containing at least fieldtype members.</param>
        /// <returns>Instantiated field.</returns>
        public static IField Create(Dictionary<string, object> propertyList)
        {
            // A margin entry must be a Hashtable with top, bottom, left and right keys, and it is
            // split into four separate entries; this runs outside the try, so errors here reach
            // the caller.
            if (propertyList.ContainsKey("margin"))
            {
                Hashtable mg = (Hashtable)propertyList["margin"];
                propertyList.Add("topMargin", mg["top"]);
                propertyList.Add("bottomMargin", mg["bottom"]);
                propertyList.Add("leftMargin", mg["left"]);
                propertyList.Add("rightMargin", mg["right"]);
                propertyList.Remove("margin");
            }


            IField field = null;

            try
            {
                // An empty dictionary returns null.
                if (propertyList.Count > 0)
                {
                    // name and codepage are read and removed from the dictionary; fieldtype
                    // defaults to text.
                    string name = GetProperty("name", null, propertyList);
                    string codepage = GetProperty("codepage", "UTF-8", propertyList);
                    string fieldType = GetProperty("fieldtype", "text", propertyList);

                    #region Create field type.

                    switch (fieldType)
                    {
                        case "textbox":
                            field = new TextBox();
                            break;

                        case "text":
                            field = new Text();
                            break;

                        case "barcode":
                            string barcode = GetProperty("barcode", "code39", propertyList);

                            switch (barcode.ToLower())
                            {
                                case "code39":
                                    field = new Code39();
                                    break;
                                case "code128":
                                    field = new Code128();
                                    break;
                                case "codabar":
                                case "nw7":
                                    field = new Codabar();
                                    break;
                                case "2of5i":
                                case "int2of5":
                                    field = new Int2Of5();
                                    break;
                                case "ean8":
                                    field = new Ean8();
                                    break;
                                case "jan8":
                                    field = new Jan8();
                                    break;
                                case "ean13":
                                    field = new Ean13();
                                    break;
                                case "jan13":
                                    field = new Jan13();
                                    break;
                                case "upca":
                                    field = new UpcA();
                                    break;
                                case "upce":
                                    field = new UpcE();
                                    break;
                                case "bookland":
                                    field = new Bookland();
                                    break;
                                case "gs1128":
                                    field = new Gs1128();
                                    break;
                                case "gs1databar":
                                    field = new Gs1Databar();
                                    break;
                                case "gs1databart":
                                    field = new Gs1DatabarTruncated();
                                    break;
                                case "gs1databars":
                                    field = new Gs1DatabarStacked();
                                    break;
                                case "gs1databarso":
                                    field = new Gs1DatabarStackedOmnidir();
                                    break;
                                case "gs1databarl":
                                    field = new Gs1DatabarLimited();
                                    break;
                                case "upcac":
                                    field = new UpcAComposite();
                                    break;
                                case "upcec":
                                    field = new UpcEComposite();
                                    break;
                                case "ean13c":
                                    field = new Ean13Composite();
                                    break;
                                case "ean8c":
                                    field = new Ean8Composite();
                                    break;
                                case "jan13c":
                                    field = new Jan13Composite();
                                    break;
                                case "jan8c":
                                    field = new Jan8Composite();
                                    break;
                                case "gs1128cab":
                                    field = new Gs1128Cab();
                                    break;
                                case "gs1128cc":
                                    field = new Gs1128Cc();
                                    break;
                                case "datamatrix":
                                    field = new DataMatrix();
                                    break;
                                case "qrcode":
                                    field = new QRCode();
                                    break;
                                case "pdf417":
                                    field = new Pdf417();
                                    break;
                                case "microqrcode":
                                    field = new MicroQRCode();
                                    break;
                                case "maxicode":
                                    field = new MaxiCode();
                                    break;
                                default:
                                    throw new ApplicationException(string.Format("Barcode type '{0}' not implemented.", barcode.ToLower()));
                            }
                            break;
                        case "line":
                            field = new Line();
                            break;
                        case "image":
                            field = new Image();
                            break;
                        case "box":
                            field = new Box();
                            break;
                        case "circle":
                            field = new Circle();
                            break;
                        case "ellipse":
                            field = new Ellipse();
                            break;
                    }

                    #endregion

                    SourceBase s = null;
                    if (field is SourceFieldBase)
                    {
                        SourceFieldBase sfb = (SourceFieldBase)field;

                        // A data entry selects a NullSource, as the data attribute does in the XML
                        // overload.
                        string data = GetProperty("data", null, propertyList);
                        if (data != null)
                        {
                            s = new NullSource(sfb, data);
                        }
                        else
                        {

                        #region Create field source.
                            string source = GetProperty("source", "fix", propertyList).ToString();
                            switch (source.ToLower())
                            {
                                case "copy":
                                    // The field key is consumed so it is not applied as a property
                                    // later.
                                    GetProperty("field", null, propertyList);
                                    s = new CopySource(sfb);
                                    break;
                                case "counter":
                                    s = new CounterSource(sfb);
                                    break;
                                case "table":
                                    s = new TableSource(sfb);
                                    break;
                                case "fix":
                                    if (field is Image)
                                    {
                                        s = new ImageFixSource(sfb);
                                    }
                                    else
                                    {
                                        s = new FixSource(sfb);
                                    }
                                    break;
                                case "input":
                                    s = new InputSource(sfb);
                                    break;
                                case "script":
                                    s = new ScriptSource(sfb);
                                    break;
                                case "select":
                                    s = new SelectSource(sfb);
                                    break;
                                case "time":
                                    s = new TimeSource(sfb);
                                    break;
                                default:
                                    throw new ApplicationException(string.Format("Unknown source in '{0}'.", source));
                            }
                        #endregion

                            #region assign formatter to source

                            string sFormatter = FormatterFunction.FormatterTemplates[FormatterFunction.DefaultFormatterKey];

                            sFormatter = GetProperty("formatter", sFormatter, propertyList);
                            s.Formatter = FormatterFunction.Factory(sFormatter);

                            #endregion

                        }
                        sfb.Source = s;
                    }

                    // Rebuilds the static XML-name mappings for this field's type before the
                    // remaining entries are applied.
                    CreateMappings(field);

                    foreach (KeyValuePair<string, object> kvp in propertyList)
                    {
                        // Keys that are not mapped XML attribute names are ignored; the rest are
                        // converted with Convert.ChangeType to the property type, so "12" becomes
                        // 12 for an int property.
                        if (_xml2propertyMapping.ContainsKey(kvp.Key))
                        {
                            PropertyInfo pi = _xml2propertyMapping[kvp.Key];
                            if (pi.CanWrite)
                            {
                                pi.SetValue(field, Convert.ChangeType(kvp.Value, pi.PropertyType), null);
                            }
                        }
                    }
                }
            }
            catch
            {
            }

            return field;
        }

        /// <summary>
        /// Static maps from XML attribute name to property and to default value, shared by all
        /// fields and rebuilt on each CreateMappings call.
        /// </summary>
        static Dictionary<string, PropertyInfo> _xml2propertyMapping = new Dictionary<string, PropertyInfo>();
        static Dictionary<string, object> _defaultValues = new Dictionary<string, object>();

        /// <summary>
        /// Fills the XML attribute to property mappings and default values for the field.
        /// </summary>
        /// <param name="field">Field containing custom attributes through interface inheritance tree.</param>
        private static void CreateMappings(IField field)
        {
            // Cleared first so only the given field's type is mapped; a property carrying
            // XmlTraverseAttribute has its getter invoked and the value discarded.
            _xml2propertyMapping.Clear();
            _defaultValues.Clear();
            PropertyInfo[] pis = field.GetType().GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            object[] attrs;
            XmlNameMappingAttribute xname;
            foreach (PropertyInfo pi in pis)
            {
                attrs = pi.GetCustomAttributes(false);
                foreach (object attr in attrs)
                {
                    if (attr is XmlNameMappingAttribute)
                    {
                        xname = (XmlNameMappingAttribute)attr;
                        _xml2propertyMapping.Add(xname.XmlAttributeName, pi);
                        _defaultValues.Add(xname.XmlAttributeName, xname.DefaultValue);
                    }
                    else if (attr is XmlTraverseAttribute)
                    {
                        pi.GetValue(field, null);
                    }
                }
            }
        }

        #endregion

        #region Movable implementation
        Point IMovable.Location
        {
            get
            {
                return this.Location;
            }
            set
            {
                // This setter writes _location directly, so it raises no PropertyHasChanged and
                // ignores drag state; its LocationChanged event carries false instead of true.
                if (_location.X != value.X || _location.Y != value.Y)
                {
                    _location = value;
                    this.OnLocationChanged(new LocationChangedEventArgs(false));
                }
            }
        }

        /// <summary>
        /// Gets or sets the field origin as distance from anchor point.
        /// </summary>
        public virtual Point Origin
        {
            get
            {
                // Origin is the anchor offset from the last render; assignments are ignored.
                return GetAnchorOffset();
            }
            set
            {
            }
        }

        /// <summary>
        /// Gets or sets the field rotation.
        /// </summary>
        float IMovable.Direction
        {
            get
            {
                // Converts degrees to radians counted the other way round: 90 degrees gives 2π -
                // π/2 ≈ 4.712.
                return (float)((2 * Math.PI) - (_direction * Math.PI / 180D));
            }
            set
            {
            }
        }

        /// <summary>
        /// Gets or sets the size of the field.
        /// </summary>
        Size IMovable.Size
        {
            get
            {
                return this.FieldSize;
            }
            set
            {
            }
        }

        /// <summary>
        /// Gets or sets if the field is currently visible.
        /// </summary>
        bool IMovable.Visible
        {
            get
            {
                // Reports the field as visible only while it is not selected; assignments are
                // ignored.
                return !IsSelected;
            }
            set
            {
            }
        }


        #endregion

        /// <summary>
        /// Backing delegate for IMovable.LocationChanged, raised through OnLocationChanged by
        /// Location, FieldSize and IMovable.Location.
        /// </summary>
        event EventHandler<LocationChangedEventArgs> _locationChanged;
        event EventHandler<LocationChangedEventArgs> IMovable.LocationChanged
        {
            add
            {
                _locationChanged += value;
            }

            remove
            {
                _locationChanged -= value;
            }
        }

        /// <summary>
        /// Raises LocationChanged event.
        /// </summary>
        /// <param name="e">Event to Raise.</param>
        protected void OnLocationChanged(LocationChangedEventArgs e)
        {
            if (_locationChanged != null)
            {
                _locationChanged(this, e);
            }
        }

    }
}
