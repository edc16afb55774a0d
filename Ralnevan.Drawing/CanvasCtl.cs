/*
 * Hosts a scrollable, zoomable editing surface for a label format: a Format list of fields drawn
 * over a label outline, with selection, dragging, sizing, rotating, grid snapping, alignment
 * guides, clipboard operations and undo/redo. Assigning Format runs HookFormat, which subscribes
 * to the format's list and property events and to each field's ResolveEvent and IsSelectedChanged,
 * and loads every movable field into the bounding box collection that drives alignment snapping.
 * Fields call back into ResolveEventSink, which renders bitmaps through the shared static
 * RenderEngine or forwards the request to the ResolveEvent and ScriptingEvent subscribers. Mouse
 * and key input is mapped into label coordinates with the inverse of
 * GetGlobalTransformationMatrix, and PaintMe draws through that same matrix into cached bitmaps.
 * Every edit is recorded as a list of PropertyMemento through PushChanges, and RestoreMemento
 * replays a list while pushing its inverse onto the other stack.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Printing;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Xml;
using System.Text;
using System.Reflection;
using System.Windows.Forms.Design;
using System.Runtime.InteropServices;
using System.ComponentModel;

using Ralnevan.Drawing.Base;
using Ralnevan.Drawing.Fields;
using Ralnevan.Drawing.Properties;
using Ralnevan.Drawing.Source;
using Ralnevan.Scripting.Shared.Rendering;
using Ralnevan.Drawing.Fonts;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;

using Image = System.Drawing.Image;
using ResolveEventArgs = Ralnevan.Drawing.Base.ResolveEventArgs;

namespace Ralnevan.Drawing
{
    [SuppressMessage("Microsoft.Design", "CA1101:PrefixLocalCallsWithThis", Justification = "Readability.")]
    public partial class CanvasCtl : UserControl
    {
        #region private fields

        /// <summary>
        /// Shared by all instances; each constructor increments it and copies the new value into
        /// InstanceID, so the first control created gets 1.
        /// </summary>
        public static int InstanceCount = 0;

        /// <summary>
        /// Holds the label object plus every IMovable field of the hooked format; it raises
        /// Collision while fields move, which drives snapping and guide lines, and BoundsChanged,
        /// which schedules a scroll-area recalculation after the next paint.
        /// </summary>
        private AxisAlignedBoundingBoxCollection _aabbCollection = new AxisAlignedBoundingBoxCollection();

        /// <summary>
        /// Grid spacing in label units, used both for drawing the grid and for rounding positions
        /// when snapping; with 10, a dragged position of 34 snaps to 30 and 36 snaps to 40.
        /// </summary>
        private int _GridDistance = 10;
        /// <summary>
        /// Offset reported by the latest Collision event; OnMouseMove resets it at the start of
        /// every move and adds it to the dragged position when grid snapping is off.
        /// </summary>
        private Point _snapOffset = new Point(0, 0);
        private bool _drawGrid;
        private bool _snapToGrid = false;
        private float _zoom = 1;
        private string _PrePrintImgPath = "";
        /// <summary>
        /// Lower bound, in client pixels, for each coordinate of LabelOffset as computed by
        /// AdjustLabelOffset.
        /// </summary>
        private Point _originOffset = new Point(0, 0);
        private Size _labelSize = new Size(448, 608);
        /// <summary>
        /// Created with the same default 448 by 608 size as _labelSize; the DrawingAreaSize setter
        /// keeps the two in step afterwards.
        /// </summary>
        private LabelObject _labelObject = new LabelObject(448,608);
        private System.Drawing.Size _formatMaxSize = new Size(448, 608);
        /// <summary>
        /// Set by the bounding box collection whenever the combined bounds move; PaintMe clears it
        /// and recalculates the scroll area once no drag, size or rotate is in progress.
        /// </summary>
        private bool _boundsChanged = false;
        private bool _showLabel = true;
        private Color _selectionRectColor = Color.Green;
        private int InstanceID;
        /// <summary>
        /// Started in the constructor and checked by OnPaint so that a one-time step runs on the
        /// first paint after 200 milliseconds.
        /// </summary>
        private Stopwatch sw;
        /// <summary>
        /// When true, ZoomChanged, SelectionChanged, ScriptingEvent and FormatPropertyChanged are
        /// not raised and OnResize skips scroll adjustment; OnScripting then reports an error
        /// instead of evaluating. SuppressEvents reads and writes this same flag.
        /// </summary>
        private bool _noUserInterfaceMode = false;
        /// <summary>
        /// Client-pixel position of the label origin before scrolling, computed by
        /// AdjustLabelOffset and folded into the transformation matrix.
        /// </summary>
        private Point _labelOffset = new Point();
        /// <summary>
        /// edit handles selection and manipulation; insert places _currentField at the next mouse
        /// press; insert2 lasts while a newly placed line's end point follows the mouse. OnMouseUp
        /// always returns to edit.
        /// </summary>
        private CanvasCtl.enumMode _mode = enumMode.edit;
        private IField _currentField = null;
        private CanvasCtl.enumOrientation _orientation = enumOrientation.Normal;
        private float _printDirection;
        /// <summary>
        /// Snapshot of the selection at the last SelectionChanged check, so the event only fires
        /// when the set of selected fields really changes.
        /// </summary>
        private List<IField> _lastSelection = new List<IField>();
        /// <summary>
        /// Aggregate of the selected fields; field_IsSelectedChanged adds and removes members, and
        /// its PropertyChanged events carry the mementos used for undo.
        /// </summary>
        private FieldComposite _selectedFields = new FieldComposite();
        /// <summary>
        /// Paired with _pasteOffset: pasting the same clipboard text again shifts the copies 32
        /// units further each time, while new text starts again at 32.
        /// </summary>
        private string _lastPasteText = string.Empty;
        private Size _pasteOffset = Size.Empty;
        /// <summary>
        /// Each entry is one user action as a list of mementos, already reversed by PushChanges so
        /// replaying restores the last change first.
        /// </summary>
        private Stack<List<PropertyMemento>> _undoStack = new Stack<List<PropertyMemento>>();
        private Stack<List<PropertyMemento>> _redoStack = new Stack<List<PropertyMemento>>();
        private bool _showAnnotations = false;
        /// <summary>
        /// Consecutive pairs of points, each pair one guide line in label coordinates; filled by
        /// the collision handler and drawn by PaintMe only while dragging. _anchorAlignLines
        /// follows the same pairing for anchor guides.
        /// </summary>
        private List<Point> _alignLines = new List<Point>();
        private List<Point> _anchorAlignLines = new List<Point>();
        private List<Rectangle> _alignRectangles = new List<Rectangle>();
        /// <summary>
        /// Background bitmap returned again by CreateOriginalBitmapDrawingArea while the client
        /// size is unchanged; callers clone it before drawing, so the cached copy stays plain.
        /// </summary>
        private Bitmap _drawingAreaCache = new Bitmap(1, 1);
        private enumHandleID _currentSizingHandleID = enumHandleID.Empty;
        /// <summary>
        /// These two flags tell PushChanges which stack receives the inverse list that
        /// RestoreMemento builds.
        /// </summary>
        private bool _isUndoing;
        private bool _isRedoing;
        /// <summary>
        /// Set by list and property changes and by composite edits; cleared only after the
        /// SaveRequested handlers return without throwing. CanSave reports it.
        /// </summary>
        private bool _isDirty;
        /// <summary>
        /// Guards AdjustAutoScrollMinSize so that a resize raised while it changes the scroll area
        /// does not call it again.
        /// </summary>
        private bool _adjustingScrollbars = false;
        /// <summary>
        /// Mouse press and last mouse move positions, both already converted to label coordinates.
        /// </summary>
        private Point _mdPoint = Point.Empty;
        private Point _mmPoint = Point.Empty;
        /// <summary>
        /// _bitmapOriginalDrawingArea is the plain background, _bitmapDrawingArea adds the label
        /// and unselected fields and is rebuilt only when no drag, size or rotate is running, and
        /// _bitmapTmp is a per-paint copy with selected fields and guides on top.
        /// </summary>
        private Bitmap _bitmapDrawingArea;
        private Bitmap _bitmapOriginalDrawingArea;
        private Bitmap _bitmapTmp;
        private bool _once = false;
        /// <summary>
        /// Rubber-band rectangle in label coordinates; _prevSelectRect keeps the last drawn one so
        /// its area can be invalidated when the band moves.
        /// </summary>
        private RectangleF _selectRect = RectangleF.Empty;
        private RectangleF _prevSelectRect = RectangleF.Empty;
        /// <summary>
        /// Interaction flags: OnMouseDown sets at most one of them, OnMouseMove acts on them, and
        /// OnMouseUp clears all four in its finally block.
        /// </summary>
        private bool _dragging = false;
        private bool _sizing = false;
        private bool _rotating = false;
        private bool _selecting = false;
        private MouseButtons _mouseButtons = MouseButtons.None;
        /// <summary>
        /// True when the current press selected a previously unselected field; OnMouseUp then skips
        /// toggling that field's sizing mode on a click.
        /// </summary>
        private bool _justSelectedField = false;
        /// <summary>
        /// Field under the cursor at the last hover; the tooltip is only updated when this changes.
        /// </summary>
        private IField _mmField = null;
        private System.Windows.Forms.ToolTip _toolTip;
        private Format _format;
        /// <summary>
        /// Loaded on first use by SetCursor.
        /// </summary>
        private Cursor _rotateCursor;
        /// <summary>
        /// Modifier key state tracked by OnKeyDown and OnKeyUp; Ctrl changes click and rubber-band
        /// selection, Alt turns off alignment guides, Shift constrains line sizing.
        /// </summary>
        private bool _shiftKeyPressed;
        private bool _altKeyPressed;
        private bool _ctrlKeyPressed;
        /// <summary>
        /// Link to the table named by the format; ResolveEventSink passes its name and current row
        /// to the scripting handlers and moves its row when a handler returns another one.
        /// </summary>
        private TableLink _table;

        #endregion

        public CanvasCtl()
        {
            // 'This call is required by the Windows.Forms Designer.
            SetStyle(ControlStyles.ContainerControl | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint, true);
            InitializeComponent();

            // Scroll bars are shown from the start; AdjustAutoScrollMinSize later sets the
            // scrollable area from the label and field bounds.
            AutoScroll = true;
            VerticalScroll.Visible = true;
            HorizontalScroll.Visible = true;

            sw = new Stopwatch();
            sw.Start();

            InstanceCount++;
            InstanceID = InstanceCount;

            // These subscriptions are made once per control and live as long as the control, since
            // the composite and collection are owned by it.
            _selectedFields.PropertyChanged += new PropertyChangedEventHandler(_selectedFields_PropertyChanged);
            _aabbCollection.Collision +=new EventHandler<AxisAlignedBoundingBoxCollection.CollisionEventArgs>(_aabbCollection_Collision);
            _aabbCollection.BoundsChanged += new EventHandler(_aabbCollection_BoundsChanged);
        }

        /// <summary>
        /// Runs the default constructor first, then sets the event-suppression flag, so
        /// construction itself never sees the suppressed state.
        /// </summary>
        public CanvasCtl(bool noUserInterfaceMode) : this()
        {
            _noUserInterfaceMode = noUserInterfaceMode;
        }

        ~CanvasCtl()
        {
        }

        /// <summary>
        /// Used by Copy to find which window holds the clipboard open when setting text fails.
        /// </summary>
        [DllImport("user32.dll")]
        static extern IntPtr GetOpenClipboardWindow();

        /// <summary>
        /// Gets the identifier of the specified window's thread and, optionally, the identifier of the process that created the window.
        /// </summary>
        /// <param name="hWnd">Handle to the window.</param>
        /// <param name="lpdwProcessId">Pointer to a variable that receives the process identifier. If this parameter is not NULL, 
        /// GetWindowThreadProcessId copies the identifier of the process to the variable; otherwise, it does not.</param>
        /// <returns>If the function succeeds, the return value is the identifier of the thread that created the window. If the window 
        /// was not created by the calling thread, the return value is 0.</returns>
        [DllImport("user32.dll", SetLastError = true)]
        static extern int GetWindowThreadProcessId(IntPtr hWnd, out int lpdwProcessId);


        /// <summary>
        /// Same flag as the constructor's noUserInterfaceMode; Paste raises it temporarily so that
        /// adding many fields does not fire a notification for each.
        /// </summary>
        [Browsable(false)]
        public bool SuppressEvents
        {
            get
            {
                return _noUserInterfaceMode;
            }
            set
            {
                _noUserInterfaceMode = value;
            }
        }

        [Browsable(false)]
        public bool DrawGrid
        {
            get { return _drawGrid; }
            set 
            {
                if (_drawGrid != value)
                {
                    _drawGrid = value;
                    // Turning the grid on also turns on snapping, and this is the only place that
                    // changes _snapToGrid; the collision handler also returns early while the grid
                    // is shown, so no alignment guides appear.
                    _snapToGrid = _drawGrid;
                    Invalidate();
                }
            }
        }

        [Category("General")]
        public float Zoom
        {
            get { return _zoom; }
            set 
            {
                if (_zoom != value)
                {
                    // A changed zoom changes every scaled size, so the scroll area and label
                    // offset are recalculated before repainting and notifying.
                    _zoom = value;
                    AdjustAutoScrollMinSize();
                    Invalidate();
                    OnZoomChanged(this, new EventArgs());
                }
            }
        }

        [Category("Designer tools")]
        public string PreprintImagePath
        {
            get { return _PrePrintImgPath; }
            set
            {
                // A path that is empty or names a missing file is stored as null and clears the
                // image, so the getter then returns null rather than the bad path.
                _PrePrintImgPath = value;
                if (!string.IsNullOrEmpty(_PrePrintImgPath) && File.Exists(_PrePrintImgPath))
                {
                    // Both usings end right after the copy is made, so the file is closed and not
                    // held by the preprint image.
                    using (Stream stream = File.OpenRead(_PrePrintImgPath))
                    using (Bitmap image = new Bitmap(stream))
                    {
                        _labelObject.PrePrintImage = new Bitmap(image);     // a copy: a bitmap needs its stream for its whole life
                    }
                }
                else
                {
                    _PrePrintImgPath = null;
                    _labelObject.PrePrintImage = null;
                }
                Invalidate();
            }
        }

        public Image PreprintImage
        {
            get { return _labelObject.PrePrintImage; }
        }

        public bool PreprintShowOutline
        {
            get { return _labelObject.ShowLabelOutline; }
            set
            {
                _labelObject.ShowLabelOutline = value;
                Invalidate();
            }
        }

        [Category("Designer tools")]
        public int PreprintOffsetX
        {
            get { return _labelObject.PrePrintImageOffset.X; }
            set
            {
                // Point is a struct and the property returns a copy, so changing one coordinate
                // means building a new Point from the new X and the old Y; the Y setter and the
                // scale setters follow the same pattern.
                _labelObject.PrePrintImageOffset = new System.Drawing.Point(value, _labelObject.PrePrintImageOffset.Y);
                Invalidate();
            }
        }

        [Category("Designer tools")]
        public int PreprintOffsetY
        {
            get { return _labelObject.PrePrintImageOffset.Y; }
            set
            {
                _labelObject.PrePrintImageOffset = new System.Drawing.Point(_labelObject.PrePrintImageOffset.X, value);
                Invalidate();
            }
        }

        public float PrePrintScaleX
        {
            get { return  _labelObject.PrePrintImageScale.X; }
            set 
            { 
                _labelObject.PrePrintImageScale = new PointF(value, _labelObject.PrePrintImageScale.Y);
                Invalidate();
            }
        }

        public float PrePrintScaleY
        {
            get { return _labelObject.PrePrintImageScale.Y; }
            set 
            { 
                _labelObject.PrePrintImageScale = new PointF(_labelObject.PrePrintImageScale.X, value);
                Invalidate();
            }
        }



        private event EventHandler _ZoomChanged;
        /// <summary>
        /// Raises ZoomChanged unless events are suppressed, then runs the selection check, which
        /// only fires SelectionChanged when the selection differs from the last snapshot.
        /// </summary>
        private void OnZoomChanged(object sender, EventArgs e)
        {
            if (_ZoomChanged != null && _noUserInterfaceMode == false)
                _ZoomChanged(sender, e);
            OnSelectionChanged();
        }
        public event EventHandler ZoomChanged
        {
            add { _ZoomChanged += value; }
            remove { _ZoomChanged -= value; }
        }

        [Browsable(false)]
        public CanvasCtl.enumMode Mode
        {
            get { return _mode; }
            set { _mode = value; }
        }

        [Browsable(false)]
        public IField CurrentField
        {
            get
            {
                // A cached field that has been deselected is dropped in favour of the selection's
                // primary field, which may be null when nothing is selected.
                if (_currentField == null || _currentField.IsSelected == false)
                    _currentField = SelectedFields.PrimaryField;
                return _currentField;
            }
            set
            {
                // Assigning a field also selects it and makes it the primary field; assigning null
                // only clears the cache and leaves the selection as it is.
                if (_currentField != value)
                {
                    _currentField = value;
                    if(_currentField!=null)
                    {
                        _currentField.IsSelected = true;
                        SelectedFields.PrimaryField = value;
                    }
                }
            }
        }
        [Category("Label")]
        public Point OriginOffset
        {
            get { return _originOffset; }
            set { _originOffset = value; }
        }

        [Category("Label")]
        [TypeConverter(typeof(Ralnevan.Drawing.Localization.CustomSizeFConverter))]
        public Size DrawingAreaSize
        {
            get { return _labelSize; }
            set
            {
                // Each dimension is clamped on its own: 500 by 300 with a maximum of 448 by 608
                // becomes 448 by 300.
                if (value.Width > FormatMaxSize.Width) value.Width = FormatMaxSize.Width;

                if (value.Height > FormatMaxSize.Height) value.Height = FormatMaxSize.Height;
                if (_labelSize.Equals(value) == false)
                {
                    _labelSize = value;
                    // The clamped size is written back into the format's design size, so a design
                    // larger than FormatMaxSize is shrunk here; Refresh then repaints
                    // synchronously.
                    if (_format != null)
                    {
                        _format.DesignHeight = value.Height;
                        _format.DesignWidth = value.Width;
                    }
                    this._labelObject.Size = this._labelSize;
                    Refresh();
                }
            }
        }

        [TypeConverter(typeof(Ralnevan.Drawing.Localization.CustomSizeFConverter))]
        public Size FormatMaxSize
        {
            get { return _formatMaxSize; }
            set { _formatMaxSize = value; }
        }

        [Description(@"")]
        [DisplayName("View orientation")]
        [Category("Label")]
        public CanvasCtl.enumOrientation Orientation
        {
            get { return _orientation; }
            set
            {
                if (_orientation != value)
                {
                    // OnResize is called directly so the background bitmap and scroll area are
                    // rebuilt for the new orientation even though the control size did not change.
                    _orientation = value;
                    AdjustAutoScrollMinSize();
                    OnResize(EventArgs.Empty);
                    Invalidate();
                }
            }
        }

        [Category("Label")]
        public float PrintDirection
        {
            get { return _labelObject.PrintDirection; }
            set
            {
                if (_labelObject.PrintDirection != value)
                {
                    // The value is truncated when stored, so 90.7 becomes 90.
                    _labelObject.PrintDirection = (int)value;
                    Invalidate();
                }
            }
        }

        [Category("Label")]
        public bool ShowLabel
        {
            get { return _labelObject.Visible; }
            set
            {
                if (_labelObject.Visible != value)
                {
                    _labelObject.Visible = value;
                    Invalidate();
                }
            }
        }

        [Category("Label")]
        public bool ShowLabelShadow
        {
            get
            {
                return _labelObject.ShowLabelShadow;
            }
            set
            {
                _labelObject.ShowLabelShadow = value;
            }
        }

        /// <summary>
        /// Also enters the scroll-area calculation, where it is added twice to each label dimension
        /// before scaling.
        /// </summary>
        [Category("Label")]
        public int LabelShadowWidth
        {
            get 
            {
                return _labelObject.LabelShadowWidth; 
            }
            set
            {
                _labelObject.LabelShadowWidth = value;
            }
        }

        [Category("General")]
        public Color SelectionRectColor
        {
            get { return _selectionRectColor; }
            set { _selectionRectColor = value; }
        }

        public Point LabelOffset
        {
            get { return _labelOffset; }
            internal set { _labelOffset = value; }
        }

        public bool ShowAnnotations
        {
            get { return _showAnnotations; }
            set
            {
                if (_showAnnotations != value)
                {
                    _showAnnotations = value;
                    Invalidate();
                }
            }
        }

        #region SelectionChanged Event

        private EventHandler _SelectionChanged;
        public event EventHandler SelectionChanged
        {
            add { _SelectionChanged += value; }
            remove { _SelectionChanged -= value; }
        }
        private void OnSelectionChanged()
        {
            // The current selection is copied first so the comparison and the stored snapshot are
            // independent of later changes to the composite; the finally block updates the
            // snapshot even if a handler throws.
            var tmp = new List<IField>(SelectedFields);
            try
            {
                if (!IsSame(tmp, _lastSelection))
                {
                    OnSelectionChanged(this, new EventArgs());
                }
            }
            finally
            {
                _lastSelection = new List<IField>(tmp);
            }
        }

        /// <summary>
        /// Compares as multisets by count and membership: [A, B] and [B, A] are the same; [A, A]
        /// against [A, B] gives the same count and both A checks pass, but B stays in the copy, so
        /// the result is false.
        /// </summary>
        private bool IsSame(List<IField> sel1, List<IField> sel2)
        {
            if (sel1.Count != sel2.Count)
                return false;
            var tmp = new List<IField>(sel2);
            foreach (IField f in sel1)
            {
                if (!sel2.Contains(f))
                    return false;
                tmp.Remove(f);
            }
            return tmp.Count == 0;
        }

        
        /// <summary>
        /// Fires whenever events are not suppressed, without comparing selections; the
        /// parameterless overload adds that comparison.
        /// </summary>
        protected void OnSelectionChanged(object sender, EventArgs e)
        {
            if (_SelectionChanged != null && _noUserInterfaceMode == false)
                _SelectionChanged(this, e);
        }
        #endregion

        [Browsable(false)]
        public FieldComposite SelectedFields
        {
            get { return _selectedFields; }
            set
            {
                // Deselecting first and then setting IsSelected on each field lets
                // field_IsSelectedChanged rebuild the composite; the cached current field stays
                // primary if it is among the new fields, otherwise the new collection's primary
                // field is taken.
                DeselectAllFields();
                if (value != null)
                {
                    bool found = false;
                    foreach (IField f in value)
                    {
                        f.IsSelected = true;
                        if (f == _currentField)
                        {
                            found = true;
                            _selectedFields.PrimaryField = _currentField;
                        }
                    }
                    if(!found)
                        _currentField = value.PrimaryField;
                }
                else
                {
                    _currentField = null;
                }
                Invalidate();
                OnSelectionChanged();
            }
        }

        #region PlacedField Event
        private event EventHandler<FieldEventArgs> _PlacedField;
        public event EventHandler<FieldEventArgs> PlacedField
        {
            add { _PlacedField += value; }
            remove { _PlacedField -= value; }
        }
        /// <summary>
        /// Raised from OnMouseDown in insert mode after the field's location is set and before it
        /// is added to the format; event suppression does not apply to it.
        /// </summary>
        protected void OnPlacedField(FieldEventArgs e)
        {
            if (_PlacedField != null)
                _PlacedField(this, e);
        }
        #endregion

        public FormatSettings GetFormatSetting()
        {
            return new FormatSettings(this);
        }

        #region ResolveEvent
        private ResolveHandler _resolveEventHandler;

        /// <summary>
        /// Dispatches a field's resolve request by type: allowed characters, image paths and fonts
        /// go to the ResolveEvent subscribers; bitmaps are rendered here; source values go to the
        /// ScriptingEvent subscribers; list values are built partly here; any unknown type is
        /// reported as an exception on the arguments.
        /// </summary>
        internal void ResolveEventSink(object sender, ResolveEventArgs e)
        {
            if (e.ResolveType == enumResolveType.AllowedChars || e.ResolveType == enumResolveType.ResolveImagePath)
            {
                OnResolve(sender, e);
            }
            else if (e.ResolveType == enumResolveType.RenderBitmap)
            {
                FieldPropertyList properties = e.Properties;
                // Uses the static render engine shared by all controls, which may raise
                // RequestRenderEngine first if none is set or the current one is disposed.
                RenderResult ret = RenderEngine.Render(properties);
                if (ret != null)
                {
                    if (ret.RenderException == null)
                    {
                        using (MemoryStream byteArr = ret.BitmapStream)
                        {
                            Bitmap bm = new Bitmap(byteArr);
                            // The crop starts one pixel up and left of the reported Left and Top:
                            // a result at Left 10, Top 5 is copied from source pixel (9, 4) onward
                            // into a bitmap of the reported Width and Height.
                            Bitmap newBm = ClipBitmap(bm, ret.Left - 1, ret.Top - 1, ret.Width, ret.Height);
                            ret.Bitmap = newBm;
                            // The decoded bitmap replaces the stream on the result, so consumers
                            // read Bitmap and find BitmapStream null.
                            ret.BitmapStream = null;

                            e.Result = ret;
                            byteArr.Close();

                        }
                    }
                    else
                    {
                        // A render error is copied onto the arguments and Result stays unset.
                        e.Exception = ret.RenderException;
                        return;
                    }
                }
            }
            else if (e.ResolveType == enumResolveType.ResolveFont)
            {
                OnResolve(sender, e);
            }
            else if (e.ResolveType == enumResolveType.SourceResolve)
            {
                {
                    // The sender must be an IField here; without a linked table the handler
                    // receives a null table name and row 0.
                    IField field = (IField)sender;
                    string table = null;
                    int row = 0;
                    bool replace = false;

                    if (_table != null)
                    {
                        table = _table.TableName;
                        row = _table.CurrentRowNumberByIndex;

                        if (sender is SourceFieldBase)
                        {
                            SourceFieldBase sf = sender as SourceFieldBase;
                            if (sf.Source is TableSource)
                            {
                            }
                        }
                    }
                    ScriptingEventArgs arg = new ScriptingEventArgs(_format, field, table, row);
                    OnScripting(this, arg);
                    if (arg.Error == null)
                    {
                        // When the handler returns an object array whose first element is set and
                        // whose seventh element is a Hashtable keyed by field names, that table is
                        // pushed into the format as updates, after removing the requesting field's
                        // own entry.
                        if (arg.Result is object[])
                        {
                            object[] initValues = (arg.Result as object[]);
                            if (initValues[0] != null && initValues[6] is Hashtable)
                            {
                                Hashtable fields = initValues[6] as Hashtable;
                                if (fields.ContainsKey(field.Name))
                                    fields.Remove(field.Name);
                                if (Format.PushUpdates(fields) == true)
                                {
                                    Invalidate();
                                }
                            }
                        }
                        e.Result = arg.Result;

                        // A handler that sets Row to a different index moves the linked table to
                        // that row.
                        if (arg.Row != null && (int)arg.Row != row && replace == false)
                        {
                            _table.CurrentRowNumberByIndex = (int)arg.Row;
                        }
                    }
                    else
                    {
                        // On error the result becomes the field name followed by the error
                        // message, and the exception is attached.
                        if (arg.Error != null)
                        {
                            e.Result = String.Format("{0} {1}", field.Name, arg.Error.Message);
                            e.Exception = arg.Error;
                            return;
                        }
                    }
                }
            }
            else if (e.ResolveType == enumResolveType.ListValues)
            {
                {
                    {
                        // The first matching branch wins, so a type matched by an earlier check
                        // never reaches a later one; after that, every list request is also passed
                        // to OnResolve, whose subscribers may replace e.Result and which sets an
                        // exception when there are none.
                        ITypeDescriptorContext context = e.Context;
                        if (context.Instance is CopySource)
                        {
                            if (context.PropertyDescriptor.Name == "Field")
                            {
                                e.Result = GetSourceFieldNames();
                            }
                        }
                        else if (context.Instance is TableSource)
                        {
                            if (context.PropertyDescriptor.Name == "TableOverride")
                            {
                                OnResolve(sender, e);
                            }
                        }
                        else if (context.Instance is SourceBase)
                        {
                            if (context.PropertyDescriptor.Name == "Source")
                            {
                                e.Result = SourceBase.GetSourceNames();
                            }
                        }
                        else if (context.Instance is SourceFieldBase)
                        {
                            if (context.PropertyDescriptor.Name == "Source")
                            {
                                SourceBase fieldSource = ((SourceFieldBase)context.Instance).Source;
                                // True only when a format is present and names a table; its
                                // negation is passed on to GetReplacementSources.
                                bool editTable = _format == null ? false : _format.Table != null ? true : false;
                                SourceBase[] options = SourceBase.GetReplacementSources(fieldSource, !editTable);
                                e.Result = new TypeConverter.StandardValuesCollection(options);
                            }
                        }
                        else if (context.Instance is BarcodeBase && context.PropertyDescriptor.Name == "Symbology")
                        {
                            List<string> values = new List<string>(BarcodeBase.Symbologies.Values);
                            e.Result = values.ToArray();
                        }

                        OnResolve(sender, e);
                    }
                }
            }
            else if (e.ResolveType == enumResolveType.SourceReplace)
            {
                // The sender must be a SourceFieldBase; its current source and that source's
                // Source string select the replacement.
                SourceFieldBase sf = (SourceFieldBase)sender;
                SourceBase src = sf.Source;
                string newSrc = src.Source;

                SourceBase replacement = SourceBase.GetReplacementSource(src, newSrc);
                e.Result = replacement;
            }
            else if (e.ResolveType == enumResolveType.ResolveFieldName)
            {
                if (sender is IField)
                {
                    IField field = sender as IField;
                    string name = field.Name;
                    // Any non-empty list of problem names sets Result to false, whether or not the
                    // first entry is this field's name; an empty or null list leaves Result
                    // untouched.
                    String[] errorlist = _format.CheckFieldNames();
                    if (errorlist != null && errorlist.Length > 0)
                    {
                        if (errorlist[0].Equals(name))
                        {
                            e.Result = false;
                            return;
                        }
                        e.Result = false;
                        return;
                    }
                }
            }
            else
            {
                e.Exception = new ApplicationException("No matching resolve action.");
            }
        }

        /// <summary>
        /// Copies a w by h window of bm starting at (x, y): drawing at (-x, -y) puts source pixel
        /// (x, y) at the new bitmap's origin, and areas outside the source keep the BackColor fill.
        /// Any exception is swallowed, so a failed allocation such as a zero width returns null.
        /// </summary>
        private Bitmap ClipBitmap(Bitmap bm, int x, int y, int w, int h)
        {
            Bitmap newBm = null;
            try
            {
                newBm = new Bitmap(w, h, PixelFormat.Format24bppRgb);
                newBm.SetResolution(bm.VerticalResolution, bm.HorizontalResolution);
                using (Graphics g = Graphics.FromImage(newBm))
                {
                    g.Clear(BackColor);
                    g.DrawImageUnscaled(bm, -x, -y, w, h);
                }
            }
            catch (Exception)
            {
            }
            return newBm;
        }

        public event ResolveHandler ResolveEvent
        {
            // Delegate.Combine and Delegate.Remove keep a multicast list; removing a handler never
            // added leaves the list unchanged.
            add { _resolveEventHandler = (ResolveHandler)Delegate.Combine(_resolveEventHandler, value); }
            remove { _resolveEventHandler = (ResolveHandler)Delegate.Remove(_resolveEventHandler, value); }
        }
        /// <summary>
        /// Fires the <see cref="ResolveEvent" /> event if available.
        /// </summary>
        protected virtual void OnResolve(object sender, ResolveEventArgs e)
        {
            // The control is attached to the arguments before the subscribers run; with no
            // subscribers the request is answered with an exception instead of a result.
            if (_resolveEventHandler != null)
            {
                e.SetControl(this);
                _resolveEventHandler(sender, e);
            }
            else
                e.Exception = new ApplicationException("Event not handled.");
        }
        #endregion 

        #region HistoryChanged
        private EventHandler _HistoryChanged;
        public event EventHandler HistoryChanged
        {
            add
            {
                _HistoryChanged = (EventHandler)Delegate.Combine(_HistoryChanged, value);
            }
            remove
            {
                _HistoryChanged = (EventHandler)Delegate.Remove(_HistoryChanged, value);
            }
        }
        /// <summary>
        /// Raised after every push onto either stack and after every undo or redo, so listeners can
        /// refresh CanUndo and CanRedo.
        /// </summary>
        protected void OnHistoryChanged()
        {
            if (_HistoryChanged != null)
            {
                _HistoryChanged(this, EventArgs.Empty);
            }
        }

        public void Undo()
        {
            if (_undoStack.Count <= 0)
                return;
            // The flag makes PushChanges send the inverse list to the redo stack; the forced
            // refresh that follows re-resolves all fields so the restored values are rendered.
            _isUndoing = true;
            RestoreMemento(_undoStack);
            _isUndoing = false;
            OnHistoryChanged();
            Refresh(true);
            OnFormatPropertyChanged(this, new PropertyChangedEventArgs("Fields"));
            OnSelectionChanged();
        }

        public void Redo()
        {
            if (_redoStack.Count <= 0)
                return;
            // While redoing, PushChanges puts the inverse list back on the undo stack without
            // clearing the remaining redo entries.
            _isRedoing = true;
            RestoreMemento(_redoStack);
            _isRedoing = false;
            OnHistoryChanged();
            Refresh(true);
            OnFormatPropertyChanged(this, new PropertyChangedEventArgs("Fields"));
            OnSelectionChanged();
        }

        /// <summary>
        /// Pops one action and undoes each memento: field properties are read, recorded and set
        /// back; list mementos are reversed as delete, insert or move; other owners are set through
        /// reflection. The recorded inverse entries become the opposite action through PushChanges.
        /// </summary>
        void RestoreMemento(Stack<List<PropertyMemento>> fromStack)
        {
            if (fromStack.Count <= 0)
                return;
            List<PropertyMemento> revertList = fromStack.Pop();
            List<PropertyMemento> changedProperties = new List<PropertyMemento>();
            foreach (PropertyMemento pm in revertList)
            {
                if (pm.Owner is IField)
                {
                    // The value read now is recorded as the inverse: undoing a Location whose old
                    // value is (10, 10) while it is at (40, 40) records (40, 40) for redo.
                    object oldVal = (pm.Owner as IField).GetValue(pm.PropertyName);
                    changedProperties.Add(new PropertyMemento(pm.Owner, pm.PropertyName, oldVal));
                    (pm.Owner as IField).SetValue(pm.PropertyName, pm.OldValue);
                }
                else if (pm is ListPropertyMemento)
                {
                    int index = (pm as ListPropertyMemento).Index;
                    if (pm.PropertyName == "Add")
                    {
                        changedProperties.Add(new ListPropertyMemento(pm.Owner, "Remove", pm.OldValue, index));
                        // Undoing an add deletes the field; Delete returns early for a locked
                        // field, which then stays in the format while its Remove memento is still
                        // recorded.
                        Delete(pm.OldValue as IField);
                    }
                    else if (pm.PropertyName == "Remove")
                    {
                        changedProperties.Add(new ListPropertyMemento(pm.Owner, "Add", pm.OldValue, index));
                        // Insert accepts an index equal to Count, so only a larger index falls
                        // back to appending at the end.
                        if (index > Format.Count)
                        {
                            ((Collection<BindableBase>)Format).Add(pm.OldValue as BindableBase);
                        }
                        else
                        {
                            Format.Insert(index, pm.OldValue as BindableBase);
                        }
                    }
                    else if (pm.PropertyName == "Move")
                    {
                        // The current index is recorded so a redo can move the field back; list
                        // events are switched off around the remove and insert, so no list event
                        // reports the move itself.
                        int curr = Format.IndexOf(pm.OldValue as BindableBase);
                        changedProperties.Add(new ListPropertyMemento(pm.Owner, "Move", pm.OldValue, curr));
                        Format.RaiseListChangedEvents = false;
                        Format.RemoveAt(curr);
                        Format.Insert(index, pm.OldValue as BindableBase);
                        Format.RaiseListChangedEvents = true;
                    }
                }
                else if (pm.Owner.GetType().GetProperty(pm.PropertyName) != null)
                {
                    PropertyInfo pi = pm.Owner.GetType().GetProperty(pm.PropertyName);
                    pi.SetValue(pm.Owner, pm.OldValue, null);
                }
            }
            if (changedProperties.Count > 0)
                PushChanges(changedProperties);
        }

        private void PushChanges(List<PropertyMemento> changeList)
        {
            // Reversing in place changes the caller's list: changes [a, b, c] are stored as [c, b,
            // a], so a later restore undoes c first.
            changeList.Reverse();
            if (_isUndoing)
                _redoStack.Push(changeList);
            else
            {
                // A normal edit pushes onto the undo stack and discards all redo entries; during a
                // redo the redo stack is kept so further redos stay possible.
                _undoStack.Push(changeList);
                if (_isRedoing == false)
                    _redoStack.Clear();
            }
            OnHistoryChanged();
        }
        #endregion

        #region SaveRequest
        public bool CanSave()
        {
            return _isDirty;
        }
        private EventHandler _SaveRequested;
        public event EventHandler SaveRequested
        {
            add
            {
                _SaveRequested = (EventHandler)Delegate.Combine(_SaveRequested, value);
            }
            remove
            {
                _SaveRequested = (EventHandler)Delegate.Remove(_SaveRequested, value);
            }
        }

        /// <summary>
        /// The dirty flag is cleared only after every SaveRequested handler returns; an exception
        /// from a handler propagates and leaves the flag set, and with no handler the call throws.
        /// </summary>
        public void Save()
        {
            if (_SaveRequested != null)
            {
                try
                {
                    _SaveRequested(this, new EventArgs());
                    _isDirty = false;
                }
                catch(Exception)
                {
                    throw;
                }
            }
            else
            {
                throw new ApplicationException("Missing action on SaveRequested event.");
            }
        }

        #endregion

        #region clipboard ops
        public bool CanUndo()
        {
            return (_undoStack.Count > 0);
        }

        public bool CanRedo()
        {
            return (_redoStack.Count > 0);
        }

        /// <summary>
        /// Writes one XML line per unlocked selected field; locked fields are skipped, so copying
        /// only locked fields produces empty text.
        /// </summary>
        public void Copy()
        {
            StringBuilder sb = new StringBuilder();
            foreach (IField f in this.SelectedFields)
            {
                if (f.Locked == false)
                {
                    XmlDocument xmlf = new XmlDocument();
                    xmlf.LoadXml(f.WriteXml());
                    // LastChild is the last top-level node, so an XML declaration before the
                    // element is passed over; anything not named field is dropped.
                    XmlNode x = xmlf.LastChild;
                    if (x.Name == "field")
                    {
                        sb.AppendLine(x.OuterXml);
                    }
                }
            }
            
            try
            {
                // SetText throws for empty text as well as when the clipboard cannot be opened,
                // and both cases end in the catch block.
                Clipboard.SetText(sb.ToString(), TextDataFormat.Text);
            }
            catch
            {
                // On Windows, the window that holds the clipboard open is looked up and the path
                // of its process's first module is written to the console; the copy is not retried
                // and nothing is rethrown.
                if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                    return;     // user32 exists on Windows only
                IntPtr hWnd = GetOpenClipboardWindow();
                if (hWnd != IntPtr.Zero)
                {
                    int processId;
                    GetWindowThreadProcessId(hWnd, out processId);
                    Process processOfCurrentOwner = Process.GetProcessById(processId);
                    Console.WriteLine(processOfCurrentOwner.Modules[0].FileName);
                }
            }
        }


        /// <summary>
        /// True as soon as one selected field is unlocked, matching what Copy would write.
        /// </summary>
        public bool CanCopy()
        {
            foreach (IField f in this.SelectedFields)
            {
                if (f.Locked == false)
                {
                    return true;
                }
            }
            return false;
        }

        private IField[] MakeFieldsFromText(string text)
        {
            List<IField> retVal = new List<IField>();

            // Lines come from the current clipboard text and are split on both CR and LF with
            // empty pieces removed, so CRLF, LF and CR endings all give one piece per field; lines
            // that FieldBase.Create turns into null are dropped.
            string[] lines = Clipboard.GetText().Split("\r\n".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            foreach (string l in lines)
            {
                IField f = FieldBase.Create(l);
                if (f != null)
                {
                    retVal.Add(f);
                }
            }
            return retVal.ToArray();
        }

        public void Paste()
        {
            try
            {
                if (Clipboard.ContainsText() == false)
                    return;
                string text = Clipboard.GetText();
                // Pasting the same text again keeps accumulating the offset: the first paste
                // places copies 32 units down and right, the second 64, while copying new text
                // restarts at 32.
                if (text != _lastPasteText)
                {

                    _pasteOffset = Size.Empty;
                    _lastPasteText = text;
                }

                IField[] newFields = MakeFieldsFromText(text);
                if (newFields.Length > 0)
                {
                    List<PropertyMemento> change = new List<PropertyMemento>();
                    try
                    {
                        DeselectAllFields();
                        // Events are suppressed while the fields are added so subscribers are not
                        // notified per field; the finally block restores them, rehooks and records
                        // the whole paste as one undo step.
                        SuppressEvents = true;

                        _pasteOffset.Width += 32;
                        _pasteOffset.Height += 32;

                        foreach (IField f in newFields)
                        {
                            // The memento index is taken before Add, which is the index the field
                            // receives when appended.
                            change.Add(new ListPropertyMemento(Format, "Add", f, Format.Count));
                            Point p = Point.Add(f.Location, _pasteOffset);
                            f.Location = p;
                            Format.Add(f);
                            f.IsSelected = true;
                        }
                    }
                    finally
                    {
                        // Rehooking with the same format unsubscribes and resubscribes every
                        // field, so each ends with exactly one handler, and rebuilds the bounding
                        // box collection from the label and the current fields.
                        HookFormat(Format, Format);
                        SuppressEvents = false;
                        Refresh();
                        PushChanges(change);
                        OnSelectionChanged();
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// The substring test on "&lt;field" and "/&gt;" rejects unrelated text cheaply before a
        /// full parse; any exception, such as a busy clipboard, answers false.
        /// </summary>
        public bool CanPaste()
        {
            try
            {
                if (Clipboard.ContainsText())
                {
                    string p = Clipboard.GetText();
                    if (p.IndexOf("<field") > -1 && p.IndexOf("/>") > -1)
                    {
                        IField[] newFields = MakeFieldsFromText(p);
                        if (newFields.Length > 0)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Locked fields are neither copied nor deleted, so they stay on the canvas and remain
        /// selected.
        /// </summary>
        public void Cut()
        {
            Copy();
            Delete();
        }

        public bool CanCut()
        {
            return CanCopy();
        }

        public void Delete()
        {
            // List events are off during the loop so subscribers see one ItemDeleted notification
            // at the end instead of one per field.
            _format.RaiseListChangedEvents = false;

            List <IField> lockedFields = new List<IField>();
            List<PropertyMemento> change = new List<PropertyMemento>();

            foreach (IField f in this.SelectedFields)
            {
                if (f.Locked == true)
                {
                    lockedFields.Add(f);
                    continue;
                }
                // Indexes are measured after earlier removals: deleting B and D from A, B, C, D
                // records 1 and then 2; the reversed undo inserts D at 2 and then B at 1, giving
                // A, B, C, D again.
                change.Add(new ListPropertyMemento(Format, "Remove", f, Format.IndexOf(f as BindableBase)));
                _format.Remove(f);

                f.ResolveEvent -= new ResolveHandler(ResolveEventSink);
                // The selection handler is removed before IsSelected is cleared, so clearing it
                // does not remove the field from the composite that this loop is enumerating.
                f.IsSelectedChanged -= new EventHandler(field_IsSelectedChanged);
                if (f is IMovable)
                {
                    _aabbCollection.Remove(f as IMovable);
                }
                f.IsSelected = false;
            }
            // Clearing everything and then reselecting only the locked fields leaves exactly the
            // fields that could not be deleted selected.
            DeselectAllFields();
            foreach (IField f in lockedFields)
            {
                f.IsSelected = true;
            }
            PushChanges(change);
            _format.RaiseListChangedEvents = true;            
            Refresh(true);
            _format.OnListChanged(this, new ListChangedEventArgs(ListChangedType.ItemDeleted, -1, -1));
            OnSelectionChanged();
        }

        /// <summary>
        /// Used by undo to remove a field without recording a memento; a locked field is ignored,
        /// and IsSelected is cleared while the field is still hooked so it leaves the composite.
        /// </summary>
        public void Delete(IField field)
        {
            if (field.Locked == true)
                return;
            if (field.IsSelected == true)
                field.IsSelected = false;
            
            _format.Remove(field);
            field.ResolveEvent -= new ResolveHandler(ResolveEventSink);
            field.IsSelectedChanged -= new EventHandler(field_IsSelectedChanged);
            if (field is IMovable)
            {
                _aabbCollection.Remove(field as IMovable);
            }
        }

        public bool CanDelete()
        {
            // Depends only on a primary field being present, even when every selected field is
            // locked.
            return SelectedFields.PrimaryField != null;
        }
        #endregion

        #region ScriptingEvent
        /// <summary>
        /// Carries one evaluation request to ScriptingEvent subscribers: the format, the requesting
        /// field, the linked table name and row; a subscriber answers through Result or Error and
        /// may change Row to move the table.
        /// </summary>
        public class ScriptingEventArgs : EventArgs
        {
            private Format _format;
            private IField _field;
            private object _table;
            private object _row;
            private object _result;
            private Exception _error;

            internal ScriptingEventArgs(Format format, IField field, object table, object row)
            {
                _format = format;
                _field = field;
                _table = table;
                _row = row;
            }

            public Format Format
            {
                get { return _format; }
            }

            public IField Field
            {
                get { return _field; }
                set { _field = value; }
            }

            public object Table
            {
                get { return _table; }
            }

            public object Row
            {
                get { return _row; }
                set { _row = value; }
            }

            public object Result
            {
                get { return _result; }
                set { _result = value; }
            }

            public Exception Error
            {
                get { return _error; }
                set { _error = value; }
            }

        }

        /// <summary>
        /// Groups per-field exceptions, each FieldError pairing a field with the exception it
        /// produced.
        /// </summary>
        public class FieldErrorEventArgs : EventArgs
        {
            public class FieldError
            {
                private IField _field;
                private Exception _exc;

                internal FieldError(IField field, Exception exc)
                {
                    _field = field;
                    _exc = exc;
                }

                public IField Field
                {
                    get { return _field; }
                    set { _field = value; }
                }

                public Exception Exception
                {
                    get { return _exc; }
                    set { _exc = value; }
                }
            }

            private FieldError[] _fieldErrors;

            internal FieldErrorEventArgs(FieldError[] fieldErrors)
            {
                _fieldErrors = fieldErrors;
            }

            public FieldError[] FieldErrors
            {
                get { return _fieldErrors; }
            }
        }

        private EventHandler<ScriptingEventArgs> _scriptingEvent;
        public event EventHandler<ScriptingEventArgs> ScriptingEvent
        {
            add { _scriptingEvent += value; }
            remove { _scriptingEvent -= value; }
        }

        protected void OnScripting(object sender, ScriptingEventArgs e)
        {
            // Without a subscriber, or with events suppressed, the request fails with an error,
            // which ResolveEventSink turns into the field name followed by the message.
            if (_scriptingEvent != null && _noUserInterfaceMode == false)
                _scriptingEvent(sender, e);
            else
                e.Error = new ApplicationException("No evaluator response.");
        }
        #endregion
        #region AddField
        /// <summary>
        /// Records the add with the index the field will receive, adds it, then makes it the only
        /// selected field and refreshes.
        /// </summary>
        public void AddField(IField field)
        {
            List<PropertyMemento> change = new List<PropertyMemento>();
            change.Add(new ListPropertyMemento(Format, "Add", field, _format.Count));
            PushChanges(change);
            _format.Add(field);
            DeselectAllFields();
            SelectField(field);
            Refresh();
            OnSelectionChanged();
        }
        #endregion
        #region Format handling

        [Browsable(false)]
        public Format Format
        {
            get
            {
                return _format;
            }
            set
            {
                if (_format != value)
                {
                    // HookFormat takes the new and the old format, so it must run before _format
                    // is replaced; assigning the same instance does nothing.
                    HookFormat(value, _format);
                    _format = value;
                    if (_format != null && _format.Table != null)
                    {
                        // A new table link is built only when the format names a table; otherwise
                        // the link is dropped.
                        _table = new TableLink(_format.Table, null, ResolveEventSink);
                        _table.PropertyChanged += new PropertyChangedEventHandler(_table_PropertyChanged);
                    }
                    else
                    {
                        _table = null;
                    }
                }
            }
        }

        /// <summary>
        /// Moves all subscriptions from one format to another and rebuilds the bounding box
        /// collection with the label object first, then every movable field. Removal works with new
        /// delegate instances because delegates compare equal by target and method.
        /// </summary>
        private void HookFormat(Format hookMe, Format unhookMe)
        {
            if (unhookMe != null)
            {
                unhookMe.ListChanged -= new ListChangedEventHandler(Format_ListChanged);
                unhookMe.PropertyChanged -= new PropertyChangedEventHandler(Format_PropertyChanged);
                foreach (IField f in unhookMe.Fields)
                {
                    f.ResolveEvent -= new ResolveHandler(ResolveEventSink);
                    f.IsSelectedChanged -= new EventHandler(field_IsSelectedChanged);
                }
            }
            if (hookMe != null)
            {
                hookMe.ListChanged += new ListChangedEventHandler(Format_ListChanged);
                hookMe.PropertyChanged += new PropertyChangedEventHandler(Format_PropertyChanged);

                // Re-enables list notifications in case the format was left with them switched
                // off.
                hookMe.RaiseListChangedEvents = true;
                _aabbCollection.Clear();
                _aabbCollection.Add(_labelObject);
                foreach (IField f in hookMe.Fields)
                {
                    f.ResolveEvent += new ResolveHandler(ResolveEventSink);
                    f.IsSelectedChanged += new EventHandler(field_IsSelectedChanged);
                    if (f is IMovable)
                    {
                        _aabbCollection.Add(f as IMovable);
                    }
                }
            }
        }

        [Browsable(false)]
        public string FormatXml
        {
            get
            {
                if (_format == null) return null;
                return Format.WriteXml();
            }
            set
            {
                // Null clears the format; any other string is parsed by Format.Create and goes
                // through the Format setter, so hooking and table linking happen as for a direct
                // assignment.
                if (value == null)
                {
                    Format = null;
                }
                else
                {
                    Format = global::Ralnevan.Drawing.Format.Create(value);
                }
            }
        }

        public string GetResolvedFormat()
        {
            if (Format == null) return null;
            // A format without fields gives null rather than XML.
            if (Format.Fields.Length == 0) return null;

            // A zero design size is filled from the current drawing area before resolving, and
            // this changes the format itself.
            if (Format.DesignHeight == 0) { Format.DesignHeight = this.DrawingAreaSize.Height; }
            if (Format.DesignWidth == 0) { Format.DesignWidth = this.DrawingAreaSize.Width; }

            return Format.GetResolvedXml();
        }

        private void Format_ListChanged(object sender, ListChangedEventArgs e)
        {
            IField field = null;
            switch (e.ListChangedType)
            {
                // A reset may replace every field, so the sender is hooked again from scratch.
                case ListChangedType.Reset:
                    HookFormat((Format)sender, _format);
                    Refresh();
                    break;
                case ListChangedType.ItemAdded:
                    // The new field is hooked and, if movable, added to the collision collection
                    // so it takes part in snapping; other change types such as ItemChanged are not
                    // handled here.
                    field = ((Format)sender)[e.NewIndex];
                    if (field != null)
                    {
                        field.ResolveEvent += new ResolveHandler(ResolveEventSink);
                        field.IsSelectedChanged += new EventHandler(field_IsSelectedChanged);
                    }
                    _isDirty = true;
                    if(field is IMovable)
                    {
                        _aabbCollection.Add(field as IMovable);
                    }
                    Invalidate();
                    OnFormatPropertyChanged(sender, new PropertyChangedEventArgs("Fields"));
                    break;
                case ListChangedType.ItemDeleted:
                    _isDirty = true;
                    Invalidate();
                    OnFormatPropertyChanged(sender, new PropertyChangedEventArgs("Fields"));
                    break;
                case ListChangedType.ItemMoved:
                    _isDirty = true;
                    Refresh(true);
                    OnFormatPropertyChanged(sender, new PropertyChangedEventArgs("Fields"));
                    break;
            }
        }

        /// <summary>
        /// Handles edits made through the selection composite: records them for undo, marks the
        /// format dirty, and for special properties rebuilds fields or refreshes the field list.
        /// </summary>
        private void _selectedFields_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            List<PropertyMemento> changeList = (e as FieldComposite.CompositePropertyChangedEventArgs).ChangedProperties;
            // A copy is recorded so the extra mementos added below do not change the composite's
            // own list.
            List<PropertyMemento> saveList = new List<PropertyMemento>(changeList);
            if (e.PropertyName == "Symbology")
            {
                // A symbology change swaps each barcode for a new field object built from it and
                // its current Symbology value, at the same list position; the original is fully
                // unhooked and the source is moved across.
                foreach (PropertyMemento pm in changeList)
                {
                    IField f = pm.Owner as IField;
                    f.IsSelected = false;
                    f.IsSelectedChanged -= new EventHandler(field_IsSelectedChanged);
                    f.ResolveEvent -= new ResolveHandler(ResolveEventSink);
                    if (f is IMovable)
                    {
                        _aabbCollection.Remove(f as IMovable);
                    }

                    BarcodeBase sourceField = f as BarcodeBase;
                    String fromXmlName = sourceField.Symbology;
                    String toXmlName = BarcodeBase.GetBarcodeXmlName(sourceField.GetType());
                    BarcodeBase replacement = BarcodeBase.GetReplacement(sourceField, fromXmlName);
                    // These mementos are recorded in forward order; after reversal an undo deletes
                    // the replacement, reinserts the original, gives the original its source back
                    // and clears the replacement's source.
                    saveList.Add(new PropertyMemento(replacement, "Source", null));
                    replacement.Source = sourceField.Source;
                    saveList.Add(new PropertyMemento(sourceField, "Source", sourceField.Source));
                    sourceField.Source = null;

                    replacement.ResolveEvent += new ResolveHandler(ResolveEventSink);
                    replacement.IsSelectedChanged += new EventHandler(field_IsSelectedChanged);
                    if (replacement != null) _aabbCollection.Add(replacement);

                    Format.RaiseListChangedEvents = false;
                    int pos = Format.IndexOf(sourceField as BindableBase);
                    saveList.Add(new ListPropertyMemento(Format, "Remove", sourceField, pos));
                    Format.RemoveAt(pos);
                    saveList.Add(new ListPropertyMemento(Format, "Add", replacement, pos));
                    Format.Insert(pos, (BindableBase)replacement);
                    Format.RaiseListChangedEvents = true;
                    replacement.IsSelected = true;
                }
                OnFormatPropertyChanged(Format, new PropertyChangedEventArgs("Fields"));
            }
            else if (e.PropertyName == "Source" || e.PropertyName == "SourceType")
            {
                foreach (PropertyMemento pm in changeList)
                {
                    (pm.Owner as IField).ResolveEvent += new ResolveHandler(ResolveEventSink);
                }
                OnFormatPropertyChanged(sender, new PropertyChangedEventArgs("Fields"));
            }
            else if (e.PropertyName == "Name" || e.PropertyName == "Locked")
            {
                OnFormatPropertyChanged(sender, new PropertyChangedEventArgs("Fields"));
            }
            // Every composite change becomes one undo step, marks the format dirty and repaints.
            PushChanges(saveList);
            _isDirty = true;
            Invalidate();
        }

        /// <summary>
        /// Keeps the composite in step with each field's own selected flag, so setting IsSelected
        /// on a hooked field is enough to change the selection.
        /// </summary>
        void field_IsSelectedChanged(object sender, EventArgs e)
        {
            IField field = sender as IField;
            if (field.IsSelected)
                SelectedFields.Add(field);
            else
                SelectedFields.Remove(field);
        }

        private void Format_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the derived event arguments carry mementos; plain property changes still mark
            // the format dirty and are forwarded, but are not undoable.
            if (e is Format.FormatPropertyChangedEventArgs)
            {
                PushChanges((e as Format.FormatPropertyChangedEventArgs).ChangedProperties);
            }
            _isDirty = true;
            OnFormatPropertyChanged(sender, e);
        }
        #endregion

        #region Aabb Collection
        private void _aabbCollection_Collision(object sender, AxisAlignedBoundingBoxCollection.CollisionEventArgs e)
        {
            // While dragging only the current field's collisions count, so other selected fields
            // cannot pull the group.
            if (_dragging==true && e.Object != CurrentField)
                return;

            _alignLines.Clear();
            _anchorAlignLines.Clear();
            _alignRectangles.Clear();
            _snapOffset = e.Offset;

            // The offset is kept for OnMouseMove, but guides and the shift below only apply during
            // a drag without Alt and without the grid.
            if (_dragging == false || _altKeyPressed || _drawGrid)
            {
                return;
            }

            if (e.Left == null
                && e.Right == null
                && e.Top == null
                && e.Bottom == null
                && e.XAnchor == null
                && e.YAnchor == null)
            {
                return;
            }

            if (e.Offset.X == 0 && e.Offset.Y == 0)
                return;

            // Shifts selected movable fields by the collision offset in selection order, stopping
            // after the colliding field; fields enumerated after it are not shifted here.
            foreach (IField f in SelectedFields)
            {
                IMovable mf = f as IMovable;
                if(mf != null)
                {
                    mf.Location = new Point(mf.Location.X + e.Offset.X, mf.Location.Y + e.Offset.Y);
                }
                if (f == e.Object)
                    break;
            }

            Rectangle me = GetBoundingBox(e.Object);


            // A vertical guide at the field's left edge spans from the highest top to the lowest
            // bottom of the field and its aligned neighbours: with the field from 50 to 80 and a
            // neighbour from 10 to 30 it runs from 10 to 80. The other three edges work the same
            // way on their own axis.
            if (e.Left != null)
            {
                Point p1 = new Point(me.Left, me.Top);
                Point p2 = new Point(me.Left, me.Bottom);
                foreach (IMovable o in e.Left)
                {
                    Rectangle r = GetBoundingBox(o);
                    p1.Y = Math.Min(p1.Y, r.Top);
                    p2.Y = Math.Max(p2.Y, r.Bottom);
                }
                _alignLines.Add(p1);
                _alignLines.Add(p2);
            }

            if (e.Right != null)
            {
                Point p1 = new Point(me.Right, me.Top);
                Point p2 = new Point(me.Right, me.Bottom);
                foreach (IMovable o in e.Right)
                {
                    Rectangle r = GetBoundingBox(o);
                    p1.Y = Math.Min(p1.Y, r.Top);
                    p2.Y = Math.Max(p2.Y, r.Bottom);
                }
                _alignLines.Add(p1);
                _alignLines.Add(p2);
            }

            if (e.Top != null)
            {
                Point p1 = new Point(me.Left, me.Top);
                Point p2 = new Point(me.Right, me.Top);
                foreach (IMovable o in e.Top)
                {
                    Rectangle r = GetBoundingBox(o);
                    p1.X = Math.Min(p1.X, r.Left);
                    p2.X = Math.Max(p2.X, r.Right);
                }
                _alignLines.Add(p1);
                _alignLines.Add(p2);
            }

            if (e.Bottom != null)
            {
                Point p1 = new Point(me.Left, me.Bottom);
                Point p2 = new Point(me.Right, me.Bottom);
                foreach (IMovable o in e.Bottom)
                {
                    Rectangle r = GetBoundingBox(o);
                    p1.X = Math.Min(p1.X, r.Left);
                    p2.X = Math.Max(p2.X, r.Right);
                }
                _alignLines.Add(p1);
                _alignLines.Add(p2);
            }

            // The anchor guide runs through the field's Location; if the label itself is among the
            // anchors, it spans at least from -50 to the label height plus 50, so for a 608-high
            // label and a field at 100 it runs from -50 to 658.
            if (e.XAnchor != null)
            {
                Point p1 = e.Object.Location;
                Point p2 = e.Object.Location;

                foreach (IMovable o in e.XAnchor)
                {
                    if (o == _labelObject)
                    {
                        p1.Y = Math.Min(-50, e.Object.Location.Y);
                        p2.Y = Math.Max(_labelObject.Size.Height + 50, e.Object.Location.Y);
                        break;
                    }
                    p1.Y = Math.Min(p1.Y, o.Location.Y);
                    p2.Y = Math.Max(p2.Y, o.Location.Y);
                }
                _anchorAlignLines.Add(p1);
                _anchorAlignLines.Add(p2);
            }

            if (e.YAnchor != null)
            {
                Point p1 = e.Object.Location;
                Point p2 = e.Object.Location;
                foreach (IMovable o in e.YAnchor)
                {
                    if (o == _labelObject)
                    {
                        p1.X = Math.Min(-50, e.Object.Location.X);
                        p2.X = Math.Max((_labelObject.Size.Width + 50), e.Object.Location.X);
                        break;
                    }
                    p1.X = Math.Min(p1.X, o.Location.X);
                    p2.X = Math.Max(p2.X, o.Location.X);
                }
                _anchorAlignLines.Add(p1);
                _anchorAlignLines.Add(p2);
            }

        }

        /// <summary>
        /// Gives the axis-aligned box around a possibly rotated field; Convert.ToInt32 rounds to
        /// nearest with ties to even, so 2.5 becomes 2 and 3.5 becomes 4.
        /// </summary>
        private Rectangle GetBoundingBox(IMovable field)
        {
            PointF[] corners = GetCorners(field);

            float xMin = float.MaxValue;
            float xMax = float.MinValue;
            float yMin = float.MaxValue;
            float yMax = float.MinValue;

            foreach (PointF corner in corners)
            {
                xMin = Math.Min(xMin, corner.X);
                xMax = Math.Max(xMax, corner.X);
                yMin = Math.Min(yMin, corner.Y);
                yMax = Math.Max(yMax, corner.Y);

            }

            return Rectangle.FromLTRB(
                System.Convert.ToInt32(xMin),
                System.Convert.ToInt32(yMin),
                System.Convert.ToInt32(xMax),
                System.Convert.ToInt32(yMax));
        }

        /// <summary>
        /// Builds the four corners from Origin and Size, rotates them by Direction through Math.Cos
        /// and Math.Sin, which take radians, and moves them by Location; with Origin (0, 0), Size
        /// 20 by 10, Location (100, 50) and Direction 0 the corners are (100, 50), (120, 50), (120,
        /// 60) and (100, 60).
        /// </summary>
        private PointF[] GetCorners(IMovable field)
        {
            PointF p1 = new PointF(field.Origin.X, field.Origin.Y);
            PointF p2 = new PointF((field.Origin.X + field.Size.Width), field.Origin.Y);
            PointF p3 = new PointF((field.Origin.X + field.Size.Width), (field.Origin.Y + field.Size.Height));
            PointF p4 = new PointF(field.Origin.X, (field.Origin.Y + field.Size.Height));


            PointF[] corners = new PointF[] { p1, p2, p3, p4 };

            for (int i = 0; i < corners.Length; i++)
            {
                corners[i] = new PointF(
                    (float)(Math.Cos(field.Direction) * corners[i].X
                        - Math.Sin(field.Direction) * corners[i].Y
                        + field.Location.X),
                    (float)(Math.Sin(field.Direction) * corners[i].X
                        + Math.Cos(field.Direction) * corners[i].Y
                        + field.Location.Y));
            }

            return corners;
        }

        private void _aabbCollection_BoundsChanged(object sender, EventArgs e)
        {
            _boundsChanged = true;
        }

        #endregion

        /// <summary>
        /// Sizes the scroll area so the label can be centred with a margin on each side and every
        /// field outside the label stays reachable, swapping the label's axes for quarter-turn
        /// views; afterwards it recentres the label and keeps the current field visible.
        /// </summary>
        private void AdjustAutoScrollMinSize()
        {
            _adjustingScrollbars = true;
            Rectangle rectActive = GetActiveDrawingArea();

            // Centering offset inside the client area less 32 pixels: a 1000 wide client and a 448
            // wide label at zoom 1 give 260.
            Point p = new Point((int)((this.Width - 32) / 2 - _labelSize.Width * _zoom / 2), (int)((this.Height - 32) / 2 - _labelSize.Height * _zoom / 2));

            if (Orientation == enumOrientation.Normal || Orientation == enumOrientation.Upside_Down)
            {
                // Left margin, label with shadow on both sides, then right margin, each margin the
                // larger of the centering offset and what fields extend beyond the label: with no
                // overflow, the numbers above and no shadow width this is 260 + 448 + 260 = 968.
                float width = System.Math.Max(-rectActive.X, p.X) + (_labelSize.Width + this.LabelShadowWidth * 2) * _zoom + System.Math.Max((float)rectActive.Width + rectActive.X - _labelSize.Width * _zoom, p.X);
                float height = System.Math.Max(-rectActive.Y, p.Y) + (_labelSize.Height + this.LabelShadowWidth * 2) * _zoom + System.Math.Max((float)rectActive.Height + rectActive.Y - _labelSize.Height * _zoom, p.Y);
                AutoScrollMinSize = new Size((int)width, (int)height);
            }
            else
            {
                p = new Point((int)((this.Width - 32) / 2 - _labelSize.Height * _zoom / 2), (int)((this.Height - 32) / 2 - _labelSize.Width * _zoom / 2));
                float width = System.Math.Max(-rectActive.Y, p.X) + (_labelSize.Height + this.LabelShadowWidth * 2) * _zoom + System.Math.Max((float)rectActive.Height + rectActive.Y - _labelSize.Height * _zoom, p.X);
                float height = System.Math.Max(-rectActive.X, p.Y) + (_labelSize.Width + this.LabelShadowWidth * 2) * _zoom + System.Math.Max((float)rectActive.Width + rectActive.X - _labelSize.Width * _zoom, p.Y);
                AutoScrollMinSize = new Size((int)width, (int)height);
            }

            AdjustLabelOffset();

            if (CurrentField != null)
                ScrollToField(CurrentField);

            Invalidate();
            _adjustingScrollbars = false;
        }
        
        /// <summary>
        /// Centres the label in the client area, but never below _originOffset and never so far
        /// that fields extending past the label's left or top are cut off; the flipped views bound
        /// the opposite edges instead.
        /// </summary>
        private void AdjustLabelOffset()
        {
            Rectangle rectActiveDrawingArea = GetActiveDrawingArea();
            Point p;
            p = new Point((int)(ClientSize.Width / 2 - _labelSize.Width * _zoom / 2), (int)(ClientSize.Height / 2 - _labelSize.Height * _zoom / 2));

            if (Orientation == enumOrientation.Normal)
            {
                // With a 600 wide client and a 448 wide label at zoom 1 the centre gives 76; a
                // field 40 units left of the label gives a floor of 40, so X is 76, while a 400
                // wide client would give -24 and X becomes 40.
                LabelOffset = new Point(
                    System.Math.Max(-rectActiveDrawingArea.X, System.Math.Max(_originOffset.X, p.X)),
                    System.Math.Max(-rectActiveDrawingArea.Y, System.Math.Max(_originOffset.Y, p.Y)));
            }
            else if (Orientation == enumOrientation.Upside_Down)
            {
                LabelOffset = new Point(
                    (int)System.Math.Max((float)rectActiveDrawingArea.X + rectActiveDrawingArea.Width - _labelSize.Width * _zoom, System.Math.Max(_originOffset.X, p.X)),
                    (int)System.Math.Max((float)rectActiveDrawingArea.Y + rectActiveDrawingArea.Height - _labelSize.Height * _zoom, System.Math.Max(_originOffset.Y, p.Y)));
            }
            else if (Orientation == enumOrientation.Rotate_Left)
            {
                p = new Point((int)(ClientSize.Width / 2 - _labelSize.Height * _zoom / 2), (int)(ClientSize.Height / 2 - _labelSize.Width * _zoom / 2));
                LabelOffset = new Point(
                    System.Math.Max(-rectActiveDrawingArea.Y, System.Math.Max(_originOffset.X, p.X)),
                    (int)System.Math.Max((float)rectActiveDrawingArea.X + rectActiveDrawingArea.Width - _labelSize.Width * _zoom, System.Math.Max(_originOffset.Y, p.Y)));
            }
            else
            {
                p = new Point((int)(ClientSize.Width / 2 - _labelSize.Height * _zoom / 2), (int)(ClientSize.Height / 2 - _labelSize.Width * _zoom / 2));
                LabelOffset = new Point(
                    (int)System.Math.Max((float)rectActiveDrawingArea.Y + rectActiveDrawingArea.Height - _labelSize.Height * _zoom, System.Math.Max(_originOffset.X, p.X)),
                    System.Math.Max(-rectActiveDrawingArea.X, System.Math.Max(_originOffset.Y, p.Y)));
            }
        }

        /// <summary>
        /// Maps the field's box into view orientation, scales it by zoom, moves it by the label
        /// offset, then scrolls the least amount that makes it visible; a field wider than the
        /// client area ends up with its right edge shown because the Max step runs last. A field
        /// that is not IMovable makes the cast throw.
        /// </summary>
        private void ScrollToField(IField field)
        {
            Rectangle rect = GetBoundingBox((IMovable)field);
            if (Orientation == enumOrientation.Upside_Down)
            {
                rect.X = DrawingAreaSize.Width - rect.X - rect.Width;
                rect.Y = DrawingAreaSize.Height - rect.Y - rect.Height;
            }
            else if (Orientation == enumOrientation.Rotate_Right)
            {
                int temp = rect.X;
                rect.X = DrawingAreaSize.Height - rect.Y - rect.Height;
                rect.Y = temp;
            }
            else if (Orientation == enumOrientation.Rotate_Left)
            {
                int temp = rect.X;
                rect.X = rect.Y;
                rect.Y = DrawingAreaSize.Width - temp - rect.Width;
            }

            if (Orientation == enumOrientation.Rotate_Left || Orientation == enumOrientation.Rotate_Right)
            {
                int temp = rect.Width;
                rect.Width = rect.Height;
                rect.Height = temp;
            }

            rect.X = (int)(rect.X * _zoom);
            rect.Y = (int)(rect.Y * _zoom);
            rect.Width = (int)(rect.Width * _zoom);
            rect.Height = (int)(rect.Height * _zoom);
            rect.Offset(LabelOffset);

            Point scrollPos = AutoScrollPosition;
            Point newPos = new Point(-scrollPos.X, -AutoScrollPosition.Y);
            newPos.X = System.Math.Min(newPos.X, rect.Left - AutoScrollMargin.Width);
            newPos.Y = System.Math.Min(newPos.Y, rect.Top - AutoScrollMargin.Height);
            newPos.X = System.Math.Max(newPos.X, rect.Right - ClientSize.Width + AutoScrollMargin.Width);
            newPos.Y = System.Math.Max(newPos.Y, rect.Bottom - ClientSize.Height + AutoScrollMargin.Height);
            AutoScrollPosition = newPos;
        }

        /// <summary>
        /// Union of the label rectangle and the bounds of all movable objects grown by the scroll
        /// margin, scaled by zoom: bounds starting 20 left of the label give X -20 and width 468 at
        /// zoom 1, or X -40 and width 936 at zoom 2.
        /// </summary>
        private Rectangle GetActiveDrawingArea()
        {
            int l = 0, t = 0;
            int r = this.DrawingAreaSize.Width, b = this.DrawingAreaSize.Height;

            l = System.Math.Min(l, this._aabbCollection.Bounds.Left - AutoScrollMargin.Width);
            t = System.Math.Min(t, this._aabbCollection.Bounds.Top - AutoScrollMargin.Height);
            r = System.Math.Max(r, this._aabbCollection.Bounds.Right + AutoScrollMargin.Width);
            b = System.Math.Max(b, this._aabbCollection.Bounds.Bottom + AutoScrollMargin.Height);

            return new Rectangle((int)(l * _zoom), (int)(t * _zoom), (int)((r - l) * _zoom), (int)((b - t) * _zoom));
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // The background must exist before the first paint, since PaintMe clones it.
            _bitmapOriginalDrawingArea = CreateOriginalBitmapDrawingArea(this.ClientRectangle.Width, this.ClientRectangle.Height, Color.Gainsboro);
            AdjustAutoScrollMinSize();
            Invalidate();
        }

        protected override void OnResize(EventArgs e)
        {
            // The background is rebuilt for the new client size in every mode; the scroll
            // adjustment and the base call, which raises Resize, only happen when events are not
            // suppressed.
            _bitmapOriginalDrawingArea = CreateOriginalBitmapDrawingArea(this.ClientRectangle.Width, this.ClientRectangle.Height, Color.Gainsboro);
            if (!_noUserInterfaceMode)
            {
                if (!_adjustingScrollbars) AdjustAutoScrollMinSize();
                base.OnResize(e);
            }
            Invalidate();
        }

        /// <summary>
        /// Left empty so nothing is erased before PaintMe covers the whole client area with its
        /// bitmap.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Runs once, on the first paint after more than 200 milliseconds, and sets the parent
            // form's TransparencyKey to purple.
            if (this.sw.ElapsedMilliseconds >= 200 && _once == false && this.sw.ElapsedMilliseconds > 200)
            {
                this.sw.Stop();
                Form frm = this.ParentForm;
                if (!(frm == null))
                {
                    frm.TransparencyKey = Color.Purple;
                }

                this._once = true;
            }

            base.OnPaint(e);

            if (!e.ClipRectangle.IsEmpty)
                PaintMe(e.Graphics, e.ClipRectangle);
        }

        /// <summary>
        /// Scales by zoom and shifts by scroll position plus label offset; the Translate and Rotate
        /// calls are prepended, so a label point is rotated first and then shifted back into view.
        /// For Rotate_Right the label point (0, H) maps to (0, 0) and (0, 0) to (H, 0) before
        /// scaling.
        /// </summary>
        private Matrix GetGlobalTransformationMatrix()
        {
            Matrix matrix = new Matrix(_zoom, 0, 0, _zoom, this.AutoScrollPosition.X + LabelOffset.X, this.AutoScrollPosition.Y + LabelOffset.Y);

            if (_orientation == enumOrientation.Rotate_Right)
            {
                matrix.Translate(DrawingAreaSize.Height, 0);
                matrix.Rotate(90);
            }
            else if (_orientation == enumOrientation.Upside_Down)
            {
                matrix.Translate(DrawingAreaSize.Width, DrawingAreaSize.Height);
                matrix.Rotate(180);
            }
            else if (_orientation == enumOrientation.Rotate_Left)
            {
                matrix.Translate(0, DrawingAreaSize.Width);
                matrix.Rotate(270);
            }
            return matrix;
        }

        /// <summary>
        /// Paints in two layers: a base of background, label, grid, unselected fields and their
        /// annotations, rebuilt only when nothing is being dragged, sized or rotated, and an
        /// overlay with selected fields, their annotations and guides. During interaction the base
        /// from before the drag is reused, so only the moving fields are redrawn.
        /// </summary>
        protected virtual void PaintMe(Graphics g, Rectangle clipRectangle)
        {
            if (clipRectangle.IsEmpty)
            {
                return;
            }

            Graphics gr = null;
            

            bool hasSelected = false;

            if (_dragging == false && _sizing == false && _rotating == false)
            {
                if (_bitmapDrawingArea != null)
                    _bitmapDrawingArea.Dispose();
                _bitmapDrawingArea = (Bitmap)_bitmapOriginalDrawingArea.Clone();
                gr = Graphics.FromImage(_bitmapDrawingArea);

                gr.PageUnit = GraphicsUnit.Pixel;
                gr.Transform = GetGlobalTransformationMatrix();

              
                if(_labelObject.Visible)
                    _labelObject.DrawLabel(gr);

                if (_drawGrid == true)
                {
                    ControlPaint.DrawGrid(gr,
                        new Rectangle(new Point(1, 1), new Size(_labelSize.Width - 2, _labelSize.Height - 2)),
                        new Size(_GridDistance, _GridDistance),
                        Color.Transparent);
                }
                if (_format != null)
                {
                    gr.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.None;
                    foreach (IField f in _format.Fields)
                    {
                        // Selected fields are left out here and drawn in the overlay, so they
                        // always appear above unselected fields whatever their list order.
                        if (!f.IsSelected)
                            f.Draw(gr, _zoom);
                        else
                            hasSelected = true;
                    }
                }

                if (_selectRect.IsEmpty == false)
                {
                    // The rubber band is drawn in label coordinates since the global transform is
                    // already set on this graphics object.
                    Pen p = new Pen(Color.FromArgb(150, _selectionRectColor));
                    p.DashStyle = DashStyle.Custom;
                    p.DashPattern = new float[] { 5f, 2f, 2f, 2f };
                    gr.DrawRectangle(p, _selectRect.X, _selectRect.Y, _selectRect.Width, _selectRect.Height);
                    p.Dispose();
                }

                DrawAnnotations(gr, false);

                gr.Dispose();
            }

            
            if (_bitmapTmp != null)
                _bitmapTmp.Dispose();
            _bitmapTmp = (Bitmap)_bitmapDrawingArea.Clone();

            if (hasSelected || _dragging || _sizing || _rotating)
            {
                gr = Graphics.FromImage(_bitmapTmp);
                gr.PageUnit = GraphicsUnit.Pixel;
                gr.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.None;
                gr.Transform = GetGlobalTransformationMatrix();

                if (_format != null)
                {
                    foreach (IField f in SelectedFields)
                    {
                        f.Draw(gr, _zoom);
                        // The current field additionally gets a solid bounding rectangle, marking
                        // it among the other selected fields.
                        if (f == CurrentField)
                            ((FieldBase)f).DrawSolidBoundingRect(gr);
                    }
                }

                DrawAnnotations(gr, true);

                if (_dragging == true)
                {
                    using (Pen p = new Pen(Color.FromArgb(100, Color.Blue)))
                    {
                        // Guide lists hold point pairs, so the loop steps by two and draws one
                        // line per pair.
                        for (int n = 0; n < _alignLines.Count; n += 2)
                        {
                            gr.DrawLine(p, _alignLines[n], _alignLines[n + 1]);
                        }
                    }

                    using (Pen p = new Pen(Color.FromArgb(100, Color.Magenta)))
                    {
                        for (int n = 0; n < _anchorAlignLines.Count; n += 2)
                        {
                            gr.DrawLine(p, _anchorAlignLines[n], _anchorAlignLines[n + 1]);
                        }
                    }
                }

                gr.Dispose();
            }

            gr = g;

            gr.SmoothingMode = SmoothingMode.None;

            gr.PageUnit = GraphicsUnit.Pixel;
            // The page scale is set to the zoom before the bitmap is drawn unscaled at the origin.
            gr.PageScale = _zoom;

            gr.DrawImageUnscaled(_bitmapTmp, new Point(0, 0));
            gr.Dispose();

            // Scroll recalculation waits until no interaction is running so the view does not jump
            // during a drag.
            if (_boundsChanged == true && _dragging == false && _rotating == false && _sizing == false)
            {
              _boundsChanged = false;
              AdjustAutoScrollMinSize();
            }
        }

        /// <summary>
        /// Draws each field's number badge, source icon and lock icon for either the selected or
        /// the unselected fields, so each pass adds annotations for the layer being built.
        /// </summary>
        private void DrawAnnotations(Graphics g, bool drawSelected)
        {
            if (_format == null)
                return;

            int i = 0;

            using (Font f = new Font(SystemFonts.DefaultFont, FontStyle.Bold))
            {

                foreach (IField field in _format.Fields)
                {
                    // The counter advances for every field before the filter, so a field keeps the
                    // same 1-based number in both passes.
                    i++;
                    if (field.IsSelected != drawSelected)
                        continue;

                    GraphicsContainer container = g.BeginContainer();

                    PointF anchor = PointF.Empty;
                    switch (field.AnchorStyle)
                    {
                        case enumAnchorStyles.TopLeft:
                            anchor = new PointF(0f, 0f);
                            break;
                        case enumAnchorStyles.TopCenter:
                            // Width is halved with integer division, so a 25 wide field centred on
                            // its anchor shifts by -12.
                            anchor = new PointF(-field.Size.Width / 2, 0f);
                            break;
                        case enumAnchorStyles.TopRight:
                            anchor = new PointF(-field.Size.Width, 0f);
                            break;
                    }

                    Matrix m = new Matrix();

                    // Matrix operations are prepended, so drawing starts in the field's own
                    // corner, is rotated by the field's direction and then moved to the field's
                    // location; the container restores the caller's transform afterwards.
                    m.Translate(field.Location.X, field.Location.Y);
                    m.Rotate(-field.Direction);
                    m.Translate(anchor.X, anchor.Y);

                    if (_showAnnotations == true)
                    {
                        Matrix mr = m.Clone();
                        SizeF fm = g.MeasureString(i.ToString(), f);

                        PointF p = new PointF(0, field.Size.Height - fm.Height);
                        mr.Translate(p.X, p.Y);
                        // The badge is rotated back by the field's direction and by the view
                        // orientation so the number reads upright on screen.
                        mr.Rotate(field.Direction);
                        if (Orientation == enumOrientation.Rotate_Right)
                        {
                            mr.Rotate(-90);
                        }
                        if (Orientation == enumOrientation.Upside_Down)
                        {
                            mr.Rotate(180);
                        }
                        if (Orientation == enumOrientation.Rotate_Left)
                        {
                            mr.Rotate(90);
                        }

                        g.Transform = mr;

                        // A half-size translucent rectangle stretched back to full size and offset
                        // a few pixels behind the navy box serves as the badge's shadow.
                        Bitmap sh = new Bitmap((int)fm.Width / 2, (int)fm.Height / 2);
                        using (Graphics sgr = Graphics.FromImage(sh))
                        {
                            Matrix s = new Matrix();
                            s.Scale(.5f, .5f);
                            sgr.Transform = s;
                            sgr.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                            sgr.FillRectangle(new SolidBrush(Color.FromArgb(128, Color.Black)), 0f, 0f, fm.Width, fm.Height);
                        }
                        g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                        g.DrawImage(sh, (i.ToString().Length > 1 ? 4f : 3f), 1f, fm.Width, fm.Height);

                        sh.Dispose();
                        g.FillRectangle(Brushes.Navy, i.ToString().Length > 1 ? 1 : 0, -1, fm.Width, fm.Height);

                        g.DrawString(i.ToString(), f, Brushes.White, Point.Empty);

                        SourceFieldBase fsb = field as SourceFieldBase;
                        if(fsb != null)
                        {
                            Matrix ro = m.Clone();
                            ro.Translate(fm.Width + 8, field.Size.Height - 16);
                            ro.Rotate(field.Direction);
                            if (Orientation == enumOrientation.Rotate_Right)
                            {
                                ro.Rotate(-90);
                            }
                            if (Orientation == enumOrientation.Upside_Down)
                            {
                                ro.Rotate(180);
                            }
                            if (Orientation == enumOrientation.Rotate_Left)
                            {
                                ro.Rotate(90);
                            }

                            g.Transform = ro;
                            Image img = null;
                            // The icon depends on the concrete source type; a fixed source and any
                            // unlisted type get no icon.
                            if (fsb.Source is CopySource) img = Ralnevan.Drawing.Properties.Resources.CopyHS;
                            else if (fsb.Source is CounterSource) img = Ralnevan.Drawing.Properties.Resources.Counter;
                            else if (fsb.Source is FixSource) img = null;
                            else if (fsb.Source is ImageFixSource) img = Ralnevan.Drawing.Properties.Resources.Image;
                            else if (fsb.Source is InputSource) img = Ralnevan.Drawing.Properties.Resources.Input;
                            else if (fsb.Source is ScriptSource) img = Ralnevan.Drawing.Properties.Resources.FunctionHS;
                            else if (fsb.Source is SelectSource) img = Ralnevan.Drawing.Properties.Resources.Select;
                            else if (fsb.Source is TableSource) img = Ralnevan.Drawing.Properties.Resources.Table;
                            else if (fsb.Source is TimeSource) img = Ralnevan.Drawing.Properties.Resources.Clock;

                            if (img != null)
                            {
                                // The icon is drawn at half size with its alpha halved, then
                                // stretched back offset by two pixels as a shadow before the icon
                                // itself is drawn on top.
                                sh = new Bitmap(img.Height / 2, img.Width / 2);
                                using (Graphics sgr = Graphics.FromImage(sh))
                                {
                                    Matrix t = new Matrix();
                                    t.Scale(.5f, .5f);
                                    sgr.Transform = t;
                                    ColorMatrix cm = new ColorMatrix(new float[][] 
                                                                    {new float[]{1,0,0,0,0},
                                                                    new float[]{0,1,0,0,0},
                                                                    new float[]{0,0,1,0,0},
                                                                    new float[]{0,0,0,.5f,0},
                                                                    new float[]{0,0,0,0,1}});
                                    ImageAttributes ia = new ImageAttributes();
                                    ia.SetColorMatrix(cm);
                                    sgr.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                                    sgr.DrawImage(img, new Rectangle(0, 0, img.Width, img.Height), 0, 0, img.Width, img.Height, System.Drawing.GraphicsUnit.Pixel, ia);
                                }
                                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                                g.DrawImage(sh, 2f, 2f, img.Width, img.Height);
                                sh.Dispose();
                                g.DrawImage(img, 0, 0, img.Width, img.Height);
                            }
                        }
                    }

                    if (field.Locked == true)
                    {
                        Matrix r = m.Clone();
                        // The lock icon sits 16 units in from the field's top right corner and is
                        // counter-rotated like the badge.
                        r.Translate(field.Size.Width - 16, 0);
                        r.Rotate(field.Direction);
                        if (Orientation == enumOrientation.Rotate_Right)
                        {
                            r.Rotate(-90);
                        }
                        if (Orientation == enumOrientation.Upside_Down)
                        {
                            r.Rotate(180);
                        }
                        if (Orientation == enumOrientation.Rotate_Left)
                        {
                            r.Rotate(90);
                        }

                        g.Transform= r;
                        Image img = Ralnevan.Drawing.Properties.Resources.Lock;
                        if (img != null)
                        {
                            Bitmap sh = new Bitmap(img.Height / 2, img.Width / 2);
                            using (Graphics sgr = Graphics.FromImage(sh))
                            {
                                Matrix t = new Matrix();
                                t.Scale(.5f, .5f);
                                sgr.Transform = t;
                                ColorMatrix cm = new ColorMatrix(new float[][] 
                                                                {new float[]{1,0,0,0,0},
                                                                    new float[]{0,1,0,0,0},
                                                                    new float[]{0,0,1,0,0},
                                                                    new float[]{0,0,0,.5f,0},
                                                                    new float[]{0,0,0,0,1}});
                                ImageAttributes ia = new ImageAttributes();
                                ia.SetColorMatrix(cm);
                                sgr.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                                sgr.DrawImage(img, new Rectangle(0, 0, img.Width, img.Height), 0, 0, img.Width, img.Height, System.Drawing.GraphicsUnit.Pixel, ia);
                            }
                            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                            g.DrawImage(sh, 2f, 2f, img.Width, img.Height);
                            sh.Dispose();
                            g.DrawImage(img, 0, 0, img.Width, img.Height);
                        }
                    }
                    g.EndContainer(container);
                }
            }
        }

       
        /// <summary>
        /// Takes a region in label coordinates and converts it to client coordinates before
        /// invalidating; all callers in this control pass label-space regions.
        /// </summary>
        private void Invalidate(Region region)
        {
            Matrix matrix = GetGlobalTransformationMatrix();

            region.Transform(matrix);
            base.Invalidate(region);
        }
        /// <summary>
        /// Inverts the global matrix to map a client point back to label coordinates: at zoom 2
        /// with label offset (100, 50) and no scrolling in the normal view, client (300, 150)
        /// becomes (100, 50).
        /// </summary>
        private Point TransformPoint(Point point)
        {
            Point[] points = new Point[] { point };
            Matrix matrix = GetGlobalTransformationMatrix();
            matrix.Invert();
            matrix.TransformPoints(points);

            return points[0];
        }

        public Point PointToLabel(Point point)
        {
            // Takes a screen point, goes through client coordinates and returns label coordinates.
            point = this.PointToClient(point);
            point = TransformPoint(point);
            return point;
        }

        private Bitmap CreateOriginalBitmapDrawingArea(int width, int height, Color backgroudColor)
        {
            // Returns the cached bitmap whenever the size matches, regardless of the colour asked
            // for; callers clone it, so the cache itself is never drawn on.
            if (_drawingAreaCache.Width == width && _drawingAreaCache.Height == height)
                return _drawingAreaCache;
            Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb);
            Graphics resultGraphics = Graphics.FromImage(bitmap);
            using (SolidBrush fillBrush = new SolidBrush(backgroudColor))resultGraphics.Clear(fillBrush.Color);
            resultGraphics.Dispose();
            _drawingAreaCache = bitmap;
            return bitmap;
        }

        #region Mouse Events
        protected override void OnMouseDown(MouseEventArgs e)
        {
            try
            {
                // The base call raises MouseDown for subscribers before any state changes;
                // everything after it is inside a block that swallows exceptions.
                base.OnMouseDown(e);
            }
            catch (Exception)
            {
                throw;
            }

            try
            {
                _mouseButtons = e.Button;
                _selecting = false;
                _sizing = false;
                _dragging = false;
                _rotating = false;

                if (_format == null) return;
                if (e.Clicks > 1) return; // dobbelt click er misvisende

                Point p = TransformPoint(new Point(e.X, e.Y));
                _mdPoint = p;

                if (_mode == enumMode.edit)
                {
                    // Handles of selected fields are tested before fields themselves, and rotate
                    // handles before sizing handles, so a handle overlapping another field still
                    // starts a rotate or resize; ellipses are never rotated this way.
                    _currentSizingHandleID = enumHandleID.Empty;
                    foreach (IField f in _format.Fields)
                    {
                        if (f.IsSelected)
                        {
                            enumHandleID hid = enumHandleID.Empty;
                            hid = f.HitTestRotateEars(p);
                            if (hid >= 0 && (f is Ralnevan.Drawing.Fields.Ellipse) == false)
                            {
                                _currentSizingHandleID = hid;
                                _currentField = f;
                                _rotating = true;
                                break;
                            }
                            hid = f.HitTestSizingEars(p);
                            if (hid >= 0)
                            {
                                _currentSizingHandleID = hid;
                                _currentField = f;
                                _sizing = true;
                                break;
                            }
                        }
                    }
                    if (_sizing == false && _rotating == false)
                    {

                        IField r = GetFieldAtLocation(p);

                        bool hitField = (r != null);
                        if (hitField == true)
                        {
                            // With Ctrl the hit field's selection is toggled; clicking an already
                            // selected field makes it current without dropping the others;
                            // clicking another field makes it the only selection.
                            if (this._ctrlKeyPressed == true)
                            {
                                ToggleSelectField(r);
                            }
                            else if (r.IsSelected == true)
                            {
                                if (CurrentField != r)
                                    CurrentField = r;
                            }
                            else
                            {
                                DeselectAllFields();
                                SelectField(r);
                                CurrentField = r;
                                _justSelectedField = true;
                            }
                            Refresh();
                            OnSelectionChanged();
                        }
                        // A press on a field starts a drag, including after a Ctrl toggle; a press
                        // on empty space starts a rubber-band selection.
                        _dragging = hitField;
                        _selecting = (hitField == false);

                    }
                }
                else if (_mode == enumMode.insert)
                {
                    if (_currentField != null)
                    {
                        #region store position
                        // The add is recorded before the field is placed; its index is the current
                        // count, the position the field takes when appended.
                        List<PropertyMemento> change = new List<PropertyMemento>();
                        change.Add(new ListPropertyMemento(Format, "Add", _currentField, _format.Count));
                        PushChanges(change);
                        #endregion

                        _currentField.Location = p;
                        OnPlacedField(new FieldEventArgs(_currentField));
                        _format.Add(_currentField);
                        DeselectAllFields();
                        SelectField(_currentField);
                        Refresh();
                        OnSelectionChanged();
                        // A line stays in insert2 with sizing on, so the following mouse moves set
                        // its end point until the button is released.
                        if (_currentField is Ralnevan.Drawing.Fields.Line)
                        {
                            _mode = enumMode.insert2;
                            _currentField.IsSized = true;
                            _sizing = true;
                        }
                        else
                        {
                            _mode = enumMode.edit;
                        }
                    }
                    else
                    {
                        _mode = enumMode.edit;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Finishes the interaction started in OnMouseDown: applies a rubber-band selection, treats
        /// a small drag as a click, clears the composite's drag, size and rotate flags, and in
        /// every case resets the flags and returns to edit mode.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            _mouseButtons = MouseButtons.None;
            Point p = Point.Empty;
            try
            {
                if (_format == null) return;

                p = TransformPoint(e.Location);

                if (_selecting == true)
                {
                    if (_ctrlKeyPressed == false)
                        DeselectAllFields();
                    // The band only selects when the pointer moved 4 label units or more from the
                    // press; every field whose invalid region touches the band grown by one unit
                    // is added.
                    if ((_mdPoint.IsEmpty == false) && (IsPointsNear(_mdPoint, p, 4f) == false))
                        if (_selecting == true && _selectRect.IsEmpty == false)
                        {
                            RectangleF r = new RectangleF(_selectRect.Location.X - 1, _selectRect.Location.Y - 1, _selectRect.Size.Width + 2, _selectRect.Size.Height + 2);
                            _selectRect = RectangleF.Empty;
                            Invalidate(new Region(r));

                            foreach (IField f in _format.Fields)
                            {
                                if (f.GetInvalidRegion().IsVisible(r) && !f.IsSelected)
                                {
                                    SelectField(f);
                                }
                            }
                        }
                    Refresh();
                    OnSelectionChanged();
                }
                if (_dragging == true)
                {
                    // Releasing within 4 units of the press counts as a click; on a field that was
                    // already selected before the press this toggles its sizing mode.
                    if ((_mdPoint.IsEmpty == false) && (IsPointsNear(_mdPoint, p, 4f)))
                    {
                        IField f = GetFieldAtLocation(p);
                        if (_justSelectedField == false && f != null)
                        {
                            f.ToggleSizingMode();
                        }
                    }
                    SelectedFields.IsDragged = false;

                    _alignLines.Clear();
                    _anchorAlignLines.Clear();
                    Invalidate();
                }

                if (_sizing == true)
                {
                    SelectedFields.IsSized = false;
                }

                if (_rotating == true)
                {
                    SelectedFields.IsRotated = false;
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                _selecting = false;
                _sizing = false;
                _dragging = false;
                _rotating = false;
                if (_mode == enumMode.insert2 && _currentField is Ralnevan.Drawing.Fields.Line)
                {
                    Ralnevan.Drawing.Fields.Line line = (Ralnevan.Drawing.Fields.Line)_currentField;
                    // A line released exactly at its start point would have no length, so it is
                    // given a 10 unit horizontal delta.
                    if (line.Location.Equals(p))
                    {
                        line.SetDirty();
                        line.Delta = new Size(10, 0);
                    }
                    SelectedFields.IsSized = false;
                }
                _mode = enumMode.edit;
                _justSelectedField = false;
                try
                {
                    base.OnMouseUp(e);
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            try
            {
                // Cleared at every move so only Collision events raised during this move can add a
                // snap offset.
                _snapOffset = Point.Empty;
                if (_format == null) return;

                Point p = TransformPoint(e.Location);
                _mmPoint = p;

                if (_selecting == true)
                {
                    DrawSelectionRect(_mdPoint, p);
                }
                else if (_dragging == true)
                {
                    // The first drag move only records each field's offset from the press point
                    // and marks the composite as dragged; fields start moving on the next event.
                    if (SelectedFields.IsDragged == false)
                    {
                        SelectedFields.IsDragged = true;
                        foreach (IField f in SelectedFields)
                        {
                            f.MouseOffset = new Point(f.Location.X - _mdPoint.X, f.Location.Y - _mdPoint.Y);
                        }
                    }
                    else
                    {
                        foreach (IField field in SelectedFields)
                        {
                            if (_snapToGrid)
                            {
                                // Rounds to the nearest grid line: with grid 10, offset plus
                                // pointer at 34 gives 30 and 36 gives 40; integer division
                                // truncates toward zero, so both -4 and -6 give 0.
                                field.Location = new Point(_GridDistance * ((field.MouseOffset.X + p.X + this._GridDistance / 2) / this._GridDistance), _GridDistance * ((field.MouseOffset.Y + p.Y + this._GridDistance / 2) / this._GridDistance));
                            }
                            else
                            {
                                field.Location = new Point((field.MouseOffset.X + p.X + _snapOffset.X), (field.MouseOffset.Y + p.Y + _snapOffset.Y));
                            }

                            Invalidate();
                        }
                    }
                }
                else if (_sizing == true)
                {
                    // With Shift a line's end locks to the axis with the larger movement: moving
                    // 30 across and 5 down keeps the start's Y.
                    if (CurrentField is Ralnevan.Drawing.Fields.Line && _shiftKeyPressed == true)
                    {
                        if (Math.Abs(p.X - CurrentField.Location.X) < Math.Abs(p.Y - CurrentField.Location.Y))
                        {
                            p.X = CurrentField.Location.X;
                        }
                        else
                        {
                            p.Y = CurrentField.Location.Y;
                        }
                    }
                    if (_mode == enumMode.insert2)
                    {
                        if (CurrentField is Ralnevan.Drawing.Fields.Line && CurrentField.IsSized == true)
                        {
                            ((Ralnevan.Drawing.Fields.Line)CurrentField).Delta = new Size((p.X - CurrentField.Location.X), (p.Y - CurrentField.Location.Y));
                            Invalidate();

                        }
                    }
                    else
                    {
                        if (SelectedFields.IsSized == false)
                        {
                            SelectedFields.IsSized = true;
                        }
                        CurrentField.Sizing(p, _currentSizingHandleID);
                        Invalidate();
                    }
                }
                else if (_rotating == true)
                {
                    if (SelectedFields.IsRotated == false)
                    {
                        SelectedFields.IsRotated = true;
                    }
                    CurrentField.Rotate(p, _currentSizingHandleID);
                    Invalidate();
                }
                else
                {
                    // Without an interaction the handle under the pointer is only looked up for
                    // the cursor; unlike OnMouseDown, ellipses are not excluded here.
                    _currentSizingHandleID = enumHandleID.Empty;
                    foreach (IField f in _format.Fields)
                    {
                        if (f.IsSelected)
                        {
                            enumHandleID hid = enumHandleID.Empty;
                            hid = f.HitTestRotateEars(p);
                            if (hid >= 0)
                            {
                                _currentSizingHandleID = hid;
                                break;
                            }
                            hid = f.HitTestSizingEars(p);
                            if (hid >= 0)
                            {
                                _currentSizingHandleID = hid;
                                break;
                            }
                        }
                    }
                    IField r = this.GetFieldAtLocation(p);
                    // The tooltip changes only when the pointer enters a different field; a field
                    // with an error shows its message and any other field hides the tooltip.
                    if (r != _mmField)
                    {
                        FieldBase fb = r as FieldBase;
                        if (fb != null && fb.Error != null)
                        {
                            if (_toolTip == null)
                            {
                                _toolTip = new ToolTip();
                                _toolTip.AutomaticDelay = 500;
                                _toolTip.AutoPopDelay = Environment.OSVersion.Platform == PlatformID.Win32NT ? 0 : 32767;     // Mono's timer refuses 0
                                _toolTip.ShowAlways = true;
                            }
                            _toolTip.SetToolTip(this, fb.ErrorMsg);
                            _toolTip.Active = true;
                        }
                        else if(_toolTip != null)
                        {
                            _toolTip.Active = false;
                        }
                        _mmField = r;
                    }
                }
            }
            catch (Exception)
            {
                
            }
            finally 
            {
                // The cursor is updated and MouseMove raised even when the body returned early or
                // failed.
                SetCursor();

                try
                {
                    base.OnMouseMove(e);
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Chooses the cursor by priority: insert mode, then the handle under the pointer, then
        /// dragging or hovering a field, then sizing or rotating, then the default. The rotate
        /// cursor is an embedded resource named relative to this control's type.
        /// </summary>
        private void SetCursor()
        {

            if (this._rotateCursor == null)
            {
                this._rotateCursor = new Cursor(this.GetType(), "Resources.rotate_se.cur");                
            }
            
            if (_mode == enumMode.insert)
            {
                Cursor = Cursors.Hand;
            }
            else if (_currentSizingHandleID == enumHandleID.MidLeft || _currentSizingHandleID == enumHandleID.MidRight)
            {
                Cursor = Cursors.SizeWE;
            }
            else if (_currentSizingHandleID == enumHandleID.TopCenter || _currentSizingHandleID == enumHandleID.BottomCenter)
            {
                Cursor = Cursors.SizeNS;
            }
            else if (_currentSizingHandleID == enumHandleID.TopLeft || _currentSizingHandleID == enumHandleID.BottomRight)
            {
                Cursor = Cursors.SizeNWSE;
            }
            else if (_currentSizingHandleID == enumHandleID.TopRight || _currentSizingHandleID == enumHandleID.BottomLeft)
            {
                Cursor = Cursors.SizeNESW;
            }
            else if (_currentSizingHandleID == enumHandleID.Rotate)
            {
                Cursor = _rotateCursor;
            }
            else if (_dragging == true || _mmField != null)
            {
                Cursor = Cursors.Hand;
            }
            else if (_sizing == true || _rotating == true)
            {
                Cursor = Cursors.Cross;
            }
            else
            {
                Cursor = Cursors.Default;
            }

        }

        /// <summary>
        /// Among all fields hit at the point the smallest area wins, so a small field lying on a
        /// large one is picked; equal areas get keys bumped by one, so the earlier field in the
        /// list wins a tie. Fields of 50 by 20 and 10 by 10 give keys 1000 and 100, and the 10 by
        /// 10 field is returned.
        /// </summary>
        public IField GetFieldAtLocation(Point location)
        {
            SortedList<int, IField> sl = new SortedList<int, IField>();
            foreach (IField f in Format)
            {
                if (f.HitTest(location))
                {
                    int i = f.Size.Height * f.Size.Width;
                    while (sl.ContainsKey(i))
                        i++;
                    sl.Add(i, f);
                }
            }
            if (sl.Count > 0)
            {
                return sl.Values[0];
            }
            return null;
        }
        #endregion       

        // moet speciel behandles for de enkelte keys til event!
        protected override bool IsInputKey(Keys keyData)
        {
            // Plain arrow keys are claimed as input keys so they reach OnKeyDown for nudging
            // instead of moving focus.
            if (keyData == Keys.Right ||
              keyData == Keys.Left ||
              keyData == Keys.Up ||
              keyData == Keys.Down)
            {
                return true;
            }
            return base.IsInputKey(keyData);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.ShiftKey)
                _shiftKeyPressed = true;
            if (e.KeyCode == Keys.Menu)
                _altKeyPressed = true;
            if (e.KeyCode == Keys.ControlKey)
                _ctrlKeyPressed = true;

            try
            {
                // KeyCode has the modifiers stripped, so Shift with an arrow still nudges; Ctrl
                // with an arrow is consumed earlier by ProcessCmdKey.
                if (IsInputKey(e.KeyCode))
                {
                    Point p = Point.Empty;
                    if (e.KeyCode == Keys.Up)
                    {
                        p = new Point(0, -1);
                    }
                    else if (e.KeyCode == Keys.Down)
                    {
                        p = new Point(0, 1);
                    }
                    else if (e.KeyCode == Keys.Left)
                    {
                        p = new Point(-1, 0);
                    }
                    else if (e.KeyCode == Keys.Right)
                    {
                        p = new Point(1, 0);
                    }
                    // The step is turned into label directions for the current view: in
                    // Rotate_Left, Up (0, -1) becomes (1, 0); in Rotate_Right it becomes (-1, 0).
                    if (Orientation == enumOrientation.Rotate_Left)
                    {
                        p = new Point(-p.Y, p.X);
                    }
                    else if (this.Orientation == enumOrientation.Rotate_Right)
                    {
                        p = new Point(p.Y, -p.X);
                    }
                    else if (Orientation == enumOrientation.Upside_Down)
                    {
                        p = new Point(-p.X, -p.Y);
                    }
                    // The composite is marked as dragged around the moves, so the location changes
                    // are treated like a mouse drag.
                    SelectedFields.IsDragged = true;

                    foreach (IField f in SelectedFields)
                    {
                        Point l = Point.Empty;
                        if (p.X != 0 && _snapToGrid)
                        {
                            // With snapping, a key moves by a whole grid step and lands on a grid
                            // line: X 23 moving right with grid 10 gives (23 + 10 + 5) / 10 = 3,
                            // so 30.
                            l.X = _GridDistance * ((f.Location.X + _GridDistance * p.X + this._GridDistance / 2) / this._GridDistance);
                        }
                        else
                        {
                            l.X = f.Location.X + p.X;
                        }
                        if (p.Y != 0 && _snapToGrid)
                        {
                            l.Y = _GridDistance * ((f.Location.Y + _GridDistance * p.Y + this._GridDistance / 2) / this._GridDistance);
                        }
                        else
                        {
                            l.Y = f.Location.Y + p.Y;
                        }

                        f.Location = l;
                    }
                    SelectedFields.IsDragged = false;
                }
                base.OnKeyDown(e);
            }
            catch (Exception)
            {
                throw;
            }
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.ShiftKey)
                _shiftKeyPressed = false;
            if (e.KeyCode == Keys.Menu)
            {
                _altKeyPressed = false;
                // Releasing Alt while the left mouse button is held is marked handled.
                if (_mouseButtons == MouseButtons.Left)
                {
                    e.Handled = true;
                }
            }
            if (e.KeyCode == Keys.ControlKey)
                _ctrlKeyPressed = false;
            try
            {
                base.OnKeyUp(e);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Compares the straight-line distance strictly against the limit: (0, 0) and (3, 3) are
        /// 4.24 apart, so they are not near for a limit of 4.
        /// </summary>
        private bool IsPointsNear(PointF p1, PointF p2, float distance)
        {
            if (p1.Equals(p2)) return true;

            double a = Math.Abs(p1.X - p2.X);
            double b = Math.Abs(p1.Y - p2.Y);

            float c = (float)(Math.Sqrt(Math.Pow(a, 2) + Math.Pow(b, 2)));

            return c < distance;
        }

        /// <summary>
        /// Toggles selection and invalidates the field's region only when the field reports itself
        /// dirty; SelectField and UnSelectField follow the same rule.
        /// </summary>
        private void ToggleSelectField(IField f)
        {
            f.IsSelected = !f.IsSelected;

            if (f.IsDirty == true)
                Invalidate(f.GetInvalidRegion());
        }

        private void SelectField(IField f)
        {
            f.IsSelected = true;
            if (f.IsDirty == true)
                Invalidate(f.GetInvalidRegion());
        }

        private void UnSelectField(IField f)
        {
            f.IsSelected = false;
            if (f.IsDirty == true)
                Invalidate(f.GetInvalidRegion());
        }

        /// <summary>
        /// Clearing each flag removes the field from the composite through its handler, and the
        /// final Clear drops anything left; with no format nothing changes, not even the composite.
        /// </summary>
        private void DeselectAllFields()
        {
            if (_format == null) return;
            foreach (IField f in _format.Fields)
            {
                if (f.IsSelected == true)
                {
                    f.IsSelected = false;
                    Invalidate(f.GetInvalidRegion());
                }
            }
            this.SelectedFields.Clear();
        }

        private RectangleF GetGroupBoundingRect(IField[] fields)
        {
            // The first non-empty rectangle seeds the union, so fields with an empty bounding rect
            // before it are ignored.
            RectangleF r = Rectangle.Empty;
            foreach (IField f in fields)
            {
                RectangleF bound=f.BoundingRect;                
                
                if (r.IsEmpty == true)
                {
                    r = bound;
                }
                else
                {
                    r = RectangleF.Union(r, bound);
                }
            }
            return r;
        }

        private void DrawSelectionRect(PointF p1, PointF p2)
        {
            // Builds the band from two corners in any order: (10, 40) and (30, 20) give X 10, Y
            // 20, width 20 and height 20.
            RectangleF r = new RectangleF(
                new PointF(p1.X < p2.X ? p1.X : p2.X, p1.Y < p2.Y ? p1.Y : p2.Y),
                new SizeF(Math.Abs(p1.X - p2.X), Math.Abs(p1.Y - p2.Y)));

            _selectRect = r;

            if (_prevSelectRect.IsEmpty == false)
            {
                // The previous and the new band are both invalidated, each grown by one unit to
                // cover the pen width.
                Invalidate(new Region(RectangleResize(_prevSelectRect, 1)));
            }
            Invalidate(new Region(RectangleResize(r, 1)));
            _prevSelectRect = r;
        }

        private RectangleF RectangleResize(RectangleF r, int margin)
        {
            return RectangleResize(r, margin, margin, margin, margin);
        }

        private RectangleF RectangleResize(RectangleF r, int top, int right, int botton, int left)
        {
            // Grows each side by its own margin, so width grows by left plus right and height by
            // top plus bottom.
            return new RectangleF(r.Left - left, r.Top - top, r.Width + right + left, r.Height + botton + top);
        }

        /// <summary>
        /// Both inner branches only toggle fields that are not yet selected, so with or without
        /// Ctrl the result adds fields to the selection and never removes any.
        /// </summary>
        private void SelectFieldsByRect(Point p1, Point p2)
        {
            RectangleF r = NormalizeRectangle(Rectangle.FromLTRB(p1.X, p1.Y, p2.X, p2.Y));

            foreach (IField f in _format.Fields)
            {
                if (f.BoundingRegion.IsVisible(r))
                {
                    if (_ctrlKeyPressed == true || f.IsSelected == false)
                    {
                        if (_ctrlKeyPressed == true && f.IsSelected == false)
                        {
                            ToggleSelectField(f);
                        }
                        else if (_ctrlKeyPressed == false)
                        {
                            ToggleSelectField(f);
                        }
                    }
                }
            }
            _selectRect = RectangleF.Empty;
            _prevSelectRect = RectangleF.Empty;
            Invalidate(new Region(RectangleResize(r, 2)));
        }

        public Point GetMouseLocation()
        {
            return _mmPoint;
        }

        public MouseButtons GetMouseButtons()
        {
            return _mouseButtons;
        }

        /// <summary>
        /// Turns a negative width or height into a positive one by moving the origin: (10, 10) with
        /// width -4 becomes X 6 with width 4.
        /// </summary>
        public static Rectangle NormalizeRectangle(Rectangle r)
        {
            if (r.Size.Width < 0)
            {
                r.Offset(r.Size.Width, 0);
            }
            if (r.Size.Height < 0)
            {
                r.Offset(0, r.Size.Height);
            }
            r.Size = new Size(Math.Abs(r.Size.Width), Math.Abs(r.Size.Height));
            return r;
        }

        [Browsable(false)]
        public TableLink CurrentTable
        {
            // Creates the link on first access when the format names a table, otherwise keeps the
            // link's table name in step with the format.
            get 
            {
                if (_format == null)
                {
                    return null;
                }
                if (_table == null)
                {
                    if (_format.Table != null)
                    {
                        _table = new TableLink(_format.Table, null, ResolveEventSink);
                        _table.PropertyChanged += new PropertyChangedEventHandler(_table_PropertyChanged);
                    }
                }
                else if(_format.Table != null)
                {
                    _table.TableName = _format.Table;
                }
                return _table;
            }
            set
            {
                // A new link also becomes the format's table, or null clears it, and every field
                // is re-resolved against it.
                if (_table != value)
                {
                    _table = value;
                    if (_format != null)
                    {
                        if (_table != null)
                        {
                            _table.PropertyChanged += new PropertyChangedEventHandler(_table_PropertyChanged);
                            _format.Table = _table.TableName;
                        }
                        else
                        {
                            _format.Table = null;
                        }
                        ResolveAll();
                    }
                    if (_table != null)
                    {
                        _table.PropertyChanged += new PropertyChangedEventHandler(_table_PropertyChanged);
                    }
                }
            }
        }

        /// <summary>
        /// Any change on the table link, such as a new row, re-resolves all fields and is forwarded
        /// as a format change.
        /// </summary>
        private void _table_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ResolveAll();
            OnFormatPropertyChanged(sender, e);
        }

        #region FormatPropertyChanged Event
        private event PropertyChangedEventHandler _FormatPropertyChanged;
        public event PropertyChangedEventHandler FormatPropertyChanged
        {
            add
            {
                _FormatPropertyChanged = (PropertyChangedEventHandler)Delegate.Combine(_FormatPropertyChanged, value);
            }
            remove
            {
                _FormatPropertyChanged = (PropertyChangedEventHandler)Delegate.Remove(_FormatPropertyChanged, value);
            }
        }
        protected void OnFormatPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Keeps the drawing area equal to the format's design size; the setter clamps to
            // FormatMaxSize and writes the clamped size back, so the repeated notification from
            // its Refresh finds both sizes equal and stops.
            if (_format != null && ((_labelSize.Width != _format.DesignWidth) || (_labelSize.Height != _format.DesignHeight)))
            {
                DrawingAreaSize = new Size(_format.DesignWidth, _format.DesignHeight);
            }
            if (_FormatPropertyChanged != null && _noUserInterfaceMode == false)
            {
                _FormatPropertyChanged(sender, e);
            }
        }
        #endregion

        private SourceFieldBase[] GetIncompatibleFields(string tableName)
        {
            List<SourceFieldBase> ret = new List<SourceFieldBase>();

            return ret.ToArray();
        }

        /// <summary>
        /// Names come in list order and duplicates are kept.
        /// </summary>
        internal String[] GetFieldNames()
        {
            if (_format == null) return new String[0];

            List<string> names = new List<string>();
            foreach (IField f in _format)
            {
                names.Add(f.Name);
            }
            return names.ToArray();
        }

        /// <summary>
        /// Only fields with a source are listed; this answers the list request for a copy source's
        /// Field property.
        /// </summary>
        internal String[] GetSourceFieldNames()
        {
            if (_format == null) return new String[0];

            List<string> names = new List<string>();
            foreach (IField f in _format)
            {
                if (f is SourceFieldBase)
                {
                    names.Add(f.Name);
                }
            }
            return names.ToArray();
        }

        public void RePaint()
        {
            Invalidate();
        }

        /// <summary>
        /// A plain refresh repaints and notifies without re-resolving fields.
        /// </summary>
        public override void Refresh()
        {
            Refresh(false);
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification="False positive.")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "False positive.")]
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "False positive")]
        public void Refresh(bool forced)
        {
            // A forced refresh re-resolves every field, then paints once into a throwaway copy of
            // the background, which rebuilds the cached layers and runs any pending scroll
            // recalculation before the synchronous base refresh.
            if (forced == true && _format!=null)
            {
                _format.ResolveAll();
                Bitmap bitmap = (Bitmap)_bitmapOriginalDrawingArea.Clone();
                Graphics resultGraphics = Graphics.FromImage(bitmap);
                PaintMe(resultGraphics, this.ClientRectangle);
            }
            base.Refresh();
            // Raised after every refresh, forced or not, and this also re-syncs the drawing area
            // with the format's design size.
            OnFormatPropertyChanged(this, new PropertyChangedEventArgs("Fields"));
        }

        public void ResolveAll()
        {
            if (_format == null)
                return;
            Refresh(true);
        }

        /// <summary>
        /// Every item is cast to FieldBase by the foreach, so another field type would throw; names
        /// are returned once each in order of first use.
        /// </summary>
        public String[] GetScalableFontsInUse()
        {
            List<String> lst = new List<string>();
            if (_format != null)
            {
                foreach (FieldBase fb in this.Format)
                {
                    if (fb is Ralnevan.Drawing.Fields.Text || fb is Ralnevan.Drawing.Fields.TextBox)
                    {
                        FontBase font = fb is Ralnevan.Drawing.Fields.Text ? ((Ralnevan.Drawing.Fields.Text)fb).Font : ((Ralnevan.Drawing.Fields.TextBox)fb).Font;
                        if (font is FontScaleable)
                        {
                            string fontname = font.Name;
                            if(lst.Contains(fontname) == false)
                                lst.Add(fontname);
                        }
                    }
                }
            }
            return lst.ToArray();
        }

        /// <summary>
        /// One entry per distinct source text of the image fields, in order of first use.
        /// </summary>
        public String[] GetImagesInUse()
        {
            List<String> lst = new List<string>();
            if (_format != null)
            {
                foreach (FieldBase fb in this.Format)
                {
                    if (fb is Ralnevan.Drawing.Fields.Image)
                    {
                        Ralnevan.Drawing.Fields.Image fImg = (Ralnevan.Drawing.Fields.Image)fb;
                        string o = fImg.Source.GetText();

                        if (lst.Contains(o) == false)
                            lst.Add(o);
                    }
                }
            }

            return lst.ToArray();
        }

        public String[] GetAvailableBitmapFonts()
        {
            return RenderEngine.GetBitmapFonts();
        }

        #region RequestRenderEngine

        /// <summary>
        /// Static, so all controls share the handlers, and a subscriber stays referenced until it
        /// is removed.
        /// </summary>
        private static event EventHandler _RequestRenderEngine;
        
        public static event EventHandler RequestRenderEngine
        {
            add
            {
                _RequestRenderEngine = (EventHandler)Delegate.Combine(_RequestRenderEngine, value);
            }
            remove
            {
                _RequestRenderEngine = (EventHandler)Delegate.Remove(_RequestRenderEngine, value);
            }
        }
        /// <summary>
        /// Throws when nobody subscribes, since no engine could be supplied.
        /// </summary>
        protected static void OnRequestRenderEngine(object sender, EventArgs e)
        {
            if (_RequestRenderEngine != null)
            {
                _RequestRenderEngine(sender, e);
            }
            else
            {
                throw new ApplicationException("Implemenation error: The 'RequestRenderEngine' event is not served.\nRenderEngine property must be set to a proper value by the event handler.");
            }
        }
        #endregion

        static IRenderEngine _renderEngine = null;

        public static IRenderEngine RenderEngine
        {
            get
            {
                // A missing or disposed engine triggers a request, after which the handler is
                // expected to have set the property; the getter throws if it is still null but
                // returns an engine the handler left disposed.
                bool requestForNewOne = false;
                if (_renderEngine == null) 
                {
                    requestForNewOne = true;
                }
                else if (_renderEngine.IsDisposed())
                {
                    requestForNewOne = true;
                }
                
                if(requestForNewOne)
                    OnRequestRenderEngine(null, new EventArgs());
                
                if (_renderEngine == null)
                {
                    throw new ApplicationException("No RenderEngine available.");
                }
                return _renderEngine;
            }
            set 
            {
                if (_renderEngine != value)
                {
                    _renderEngine = value;
                }
            }
        }    

        /// <summary>
        /// Only checks for null, without asking for an engine or checking whether it was disposed.
        /// </summary>
        public static bool RenderEngineExists()
        {
            return _renderEngine != null;
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (msg.Msg == 0x100 || msg.Msg == 0x104) //WM_KEYDOWN or WM_SYSKEYDOWN
            {
                switch (keyData)
                {
                    case Keys.Delete:
                        if (this.CanDelete() == true)
                        {
                            Delete();
                        }
                        break;
                    case Keys.Control | Keys.Left:
                        Orientation = enumOrientation.Rotate_Left;
                        break;
                    case Keys.Control | Keys.Up:
                        Orientation = enumOrientation.Normal;
                        break;
                    case Keys.Control | Keys.Right:
                        Orientation = enumOrientation.Rotate_Right;
                        break;
                    case Keys.Control | Keys.Down:
                        Orientation = enumOrientation.Upside_Down;
                        break;
                    case Keys.Control | Keys.X:
                        if (this.CanCut() == true)
                        {
                            Cut();
                        }
                        break;
                    case Keys.Control | Keys.C:
                        if (this.CanCopy() == true)
                        {
                            Copy();
                        }
                        break;
                    case Keys.Control | Keys.V:
                        if (this.CanPaste() == true)
                        {
                            Paste();
                            Invalidate();
                        }
                        break;
                    case Keys.Control | Keys.G:
                        this.DrawGrid = !this.DrawGrid;
                        break;
                    case Keys.Control | Keys.I:
                        this.ShowAnnotations = !this.ShowAnnotations;
                        break;
                    default:
                        return base.ProcessCmdKey(ref msg, keyData);
                }
                // Every listed key is consumed, even when its action was not allowed, such as
                // Delete with nothing selected.
                return true;    // handled (Mono's ProcessDialogKey would move the focus on from a Ctrl+arrow)
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        public enum enumMode
        {
            edit = 0,
            insert = 1,
            insert2 = 2,
        }

        /// <summary>
        /// Rotate_Right turns the label a quarter turn clockwise on screen and Rotate_Left three
        /// quarter turns, as applied in GetGlobalTransformationMatrix.
        /// </summary>
        public enum enumOrientation
        {
            Normal = 0,
            Rotate_Right = 1,
            Rotate_Left = 2,
            Upside_Down = 3,
        }

    }
}
