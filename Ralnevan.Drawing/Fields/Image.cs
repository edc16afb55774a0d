/*
 * Defines an image field whose picture comes from a source object; the attribute allows fixed
 * image, table and script sources, and ImagePathOrName reads the path text from that source. The
 * layout setters for magnification, width, height and image mode store a changed value, clear the
 * stored _size and raise a change notification. FillFieldPropertyList turns the source text into a
 * path through ResolveBitmapPath, which falls back to the Resolve event when no file exists at
 * that path, and then adds the effective color. Draw paints a supplied bitmap at the field
 * location.
 */
using System;
using Ralnevan.Drawing.Base;
using System.ComponentModel;
using System.IO;
using System.Drawing;
using Ralnevan.Drawing.Source;
using Ralnevan.Scripting.Shared.Rendering;
using ResolveEventArgs = Ralnevan.Drawing.Base.ResolveEventArgs;

namespace Ralnevan.Drawing.Fields
{
    /// <summary>
    /// Image field.
    /// </summary>
    [LocalizedFriendlyName("Field_Image")]
    [SourceTypesAllowed(
        typeof(Ralnevan.Drawing.Source.ImageFixSource),
        typeof(Ralnevan.Drawing.Source.TableSource),
        typeof(Ralnevan.Drawing.Source.ScriptSource))]
    public class Image : SourceFieldBase, IImageFieldXmlProperties, IStandardXmlProperties, IDataXmlProperties
    {
        #region Member variables

        private string _path;
        /// <summary>
        /// Magnifications start at 1 and the unscaled size starts at 100 by 100 pixels.
        /// </summary>
        private int _vMag = 1;
        private int _hMag = 1;
        private int _width = 100;
        private int _height = 100;
        /// <summary>
        /// New fields start in fill mode with black-and-white display switched on.
        /// </summary>
        private enumImageMode _imageMode = enumImageMode.fill;
        private bool _showAsBlackAndWhite = true;
        public enum enumImageMode { standard, center, fill };

        #endregion
        
        #region Constructors

        /// <summary>
        /// Create a new image field.
        /// </summary>
        public Image()
            : base()
        {
        }

        /// <summary>
        /// Sets the source to a fixed image source holding path; the base parameterless constructor
        /// still runs implicitly before this body.
        /// </summary>
        public Image(string path)
        {
            this.Source = new ImageFixSource(this, path);
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Vertical magnification.
        /// </summary>
        [PropertySortOrder(14)]
        [Description("Vertical magnification.")]
        [DisplayName("Vertical Magnification.")]
        [Category("Layout")]
        public int VMag
        {
            get { return this._vMag; }
            set
            {
                if (this._vMag != value)
                {
                    this._vMag = value;
                    // Clearing _size to an empty Size drops the size derived from the old
                    // magnification. Width, Height and ImageMode clear it the same way.
                    this._size = new Size(); // Reset size
                    this.PropertyHasChanged();
                }
            }
        }

        /// <summary>
        /// Horizontal magnification.
        /// </summary>
        [PropertySortOrder(15)]
        [Category("Layout")]
        [Description("Horizontal magnification.")]
        [DisplayName("Horizontal Magnification.")]
        public int HMag
        {
            get { return this._hMag; }
            set
            {
                if (this._hMag != value)
                {
                    this._hMag = value;
                    this._size = new Size(); // Reset size
                    this.PropertyHasChanged();
                }
            }
        }

        

        /// <summary>
        /// Unscaled width in pixels.
        /// </summary>
        [Description("Image width in pixels.")]
        [DisplayName("Width.")]
        [Browsable(false)]
        [PropertySortOrder(16)]
        [Category("Layout")]
        public int Width
        {
            get { return this._width; }
            set
            {
                if (this._width != value)
                {
                    this._width = value;
                    this._size = new Size(); // Reset size
                    this.PropertyHasChanged();
                }
            }
        }

        /// <summary>
        /// Unscaled height in pixels.
        /// </summary>
        [Category("Layout")]
        [PropertySortOrder(17)]
        [DisplayName("Height.")]
        [Description("Image height in pixels.")]
        [Browsable(false)]
        public int Height
        {
            get { return this._height; }
            set
            {
                if (this._height != value)
                {
                    this._height = value;
                    this._size = new Size(); // Reset size
                    this.PropertyHasChanged();
                }
            }
        }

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
        /// Image mode.
        /// </summary>
        [DisplayName("Image mode.")]
        [Browsable(false)]
        [Description("Image mode == Standard|Center|Fill.")]
        [Category("Layout")]
        public enumImageMode ImageMode
        {
            get { return this._imageMode; }
            set
            {
                if (this._imageMode != value)
                {
                    this._imageMode = value;
                    this._size = new Size(); // Reset size
                    this.PropertyHasChanged();
                }
            }
        }

        /// <summary>
        /// Convert loaded image to black/white.
        /// </summary>
        [Browsable(false)]
        public bool ShowAsBlackAndWhite
        {
            get { return this._showAsBlackAndWhite; }
            set
            {
                if (this._showAsBlackAndWhite != value)
                {
                    // Unlike the layout setters, changing this flag leaves _size as it is.
                    this._showAsBlackAndWhite = value;
                    this.PropertyHasChanged();
                }
            }
        }


        /// <summary>
        /// Path to image on disk or *images table.
        /// </summary>
        [Browsable(false)]
        public string ImagePathOrName
        {
            // Reads the text from Source, so Source must already be set; with a null Source this
            // throws NullReferenceException.
            get { return this.Source.GetText(); }
        }
        #endregion

        #region Method overriding

        internal override FieldPropertyList FillFieldPropertyList(FieldPropertyList pl)
        {
            try
            {
                // The incoming pl is replaced by a fresh list from the base, so only the base
                // entries and the ones added below are returned.
                pl = base.FillFieldPropertyList(null);

                // Extend base properties
                string path;
                // Path failures, such as a resolved result that is not a string, are stored under
                // "exception" instead of being thrown, so the color entry is still added. A path
                // that neither exists nor resolves is added under "path" as null.
                try
                {
                    path = this.ResolveBitmapPath(this.ImagePathOrName);
                    pl.Add("path", path);
                }
                catch (Exception ex)
                {
                    pl.Add("exception", ex);
                }
                 

                string strVisible = this.GetOverridedProperty("visible");
                // An override from GetOverridedProperty wins over _visible. Text other than true
                // or false makes bool.Parse throw, and the outer catch passes that exception on.
                bool visible = String.IsNullOrEmpty(strVisible)? this._visible : bool.Parse(strVisible);
                Color fillColor = visible? this._foreColor : FieldBase._invisibleFieldBrush.Color;

                pl.Add("color", fillColor); 
                
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return pl;
        }

        /// <summary>
        /// Draws image field on source GDI surface using the rendering configuration held in _renderblock.
        /// </summary>
        /// <param name="dc">Source GDI surface (i.e. display or printer)</param>
        /// <param name="bm">Image to be drawn</param>
        protected override void Draw(Graphics dc, Bitmap bm)
        {
            // Only the bitmap's own pixel size sets the target rectangle; Width, Height,
            // magnification and image mode are not applied here.
            if (bm == null) { throw new ArgumentException("Illegal render parameter."); }

            try
            {
                DrawImage(dc, bm, new Rectangle(this._location.X, this._location.Y, bm.Width, bm.Height));
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        #region Private utility methods

        /// <summary>
        /// Resolve bitmap path using parent event handler (via resolve event args).
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private string ResolveBitmapPath(string path)
        {
            string result = null;

            // File.Exists returns false for null, empty or inaccessible paths, so those also go to
            // the Resolve event.
            if (File.Exists(path))
            {
                result = path;
            }
            else
            {
                // Resolve
                ResolveEventArgs args= new ResolveEventArgs(enumResolveType.ResolveImagePath);                
                // The args carry only the resolve type and not the path, so the handler alone
                // decides which image path to return.
                this.OnResolve(this, args);
                // An unsuccessful resolve leaves result null. A successful one must supply a
                // string; any other type throws ApplicationException.
                if (args.Success)
                {
                    if (args.Result is string)
                    {
                        result = (string)args.Result;
                    }
                    else
                    {
                        throw new ApplicationException("Type error.");
                    }
                }
                
            }
            
            return result;
        }

        #endregion

        #region Xml field properties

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

        /// <summary>
        /// XML loading writes the magnifications directly, so unlike the HMag and VMag properties
        /// it neither clears _size nor raises a notification.
        /// </summary>
        [XmlNameMapping("hMag", 1)]
        int IImageFieldXmlProperties.HMag
        {
            get { return this._hMag; }
            set { this._hMag = value; }
        }

        [XmlNameMapping("vMag", 1)]
        int IImageFieldXmlProperties.VMag
        {
            get { return this._vMag; }
            set { this._vMag = value; }
        }

        [XmlNameMapping("fieldtype", "")]
        string IStandardXmlProperties.FieldType
        {
            // The field type is always reported as "image", and the setter ignores any loaded
            // value.
            get { return "image"; }
            set { }
        }

        [XmlNameMapping("visible", "true")]
        bool IStandardXmlProperties.Visible
        {
            get { return this._visible; }
            set { this._visible = value; }
        }

        [XmlNameMapping("anchor", "TOP_LEFT")]
        string IImageFieldXmlProperties.Anchor
        {
            get { return TranslateAnchor(_anchorStyle); }
            set { _anchorStyle = TranslateAnchor(value); }
        }

        [XmlTraverse]
        SourceBase IDataXmlProperties.Source
        {
            // Exposes the same Source the field uses, so assigning through this interface replaces
            // the field's source.
            get { return this.Source; }
            set { this.Source = value; }
        }

        #endregion

        


    }
}
