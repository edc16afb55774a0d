/*
 * Presents a canvas's format-level settings to a property grid as one object. Apart from the
 * constant Type, each property reads and writes through the CanvasCtl given to the constructor, so
 * this class holds no values of its own. The attributes order and group the entries and attach
 * converters and editors. GetStandardValues asks the host for dropdown choices through the
 * canvas's ResolveEventSink. The delegated conversion methods turn table names into TableLink
 * objects bound to that same sink, and turn links back into text.
 */
using System;
using System.Collections.Generic;
using Ralnevan.Drawing.Base;
using System.ComponentModel;
using System.Drawing;
using ResolveEventArgs = Ralnevan.Drawing.Base.ResolveEventArgs;

namespace Ralnevan.Drawing
{
    /// <summary>
    /// A list of all configurable properties in the designer.
    /// </summary>
    public class FormatSettings : BindableBase, IDelegatedValueListing, IDelegatedConvertion
    {
        
        #region Member properties

        /// <summary>
        /// Set once in the constructor and never checked; every delegating property dereferences
        /// it, so a null parent makes them throw NullReferenceException.
        /// </summary>
        CanvasCtl _parent;

        #endregion

        #region Constructors

        /// <summary>
        /// Create a new format.
        /// </summary>
        public FormatSettings(CanvasCtl parent)
        {
            this._parent = parent;
        }
        
        #endregion

        #region Public properties

        internal CanvasCtl Parent
        {
            get { return this._parent; }
        }

        [Category("General")]
        [PropertySortOrder(1)]
        [DisplayName("Type")]
        public string Type
        {
            get { return "Format"; }
        }
        
        [Category("General")]
        [PropertySortOrder(2)]
        [DisplayName("Format name")]
        [Description("Unique name of format")]
        public string Name
        {
            // Read-only here; the name comes from the canvas's Format object.
            get { return this._parent.Format.Name; }
        }

        [PropertySortOrder(3)]
        [DisplayName("Zoom")]
        [Category("General")]
        [Description("Zooming factor")]
        [DefaultValue("1.0")]
        [TypeConverter(typeof(ZoomStringConverter))]
        public float Zoom
        {
            get { return this._parent.Zoom; }
            set { this._parent.Zoom = value; }
        }


        [Description("Set TRUE to be selectable in Printer.")]
        [PropertySortOrder(4)]
        [Category("General")]
        [DisplayName("Selectable")]
        public bool Selectable
        {
            get { return this._parent.Format.Selectable; }
            set { this._parent.Format.Selectable = value; }
        }

        [Description("Specifies offset for origin")]
        [Browsable(false)]
        [PropertySortOrder(5)]
        [Category("General")]
        [DisplayName("Origin offset")]
        [DefaultValue("40;40")]
        public Point OriginOffset
        {
            get { return this._parent.OriginOffset; }
            set { this._parent.OriginOffset = value;  }
        }

        [PropertySortOrder(6)]
        [Category("General")]
        [DisplayName("Drawing area")]
        [DefaultValue("448;680")]
        [TypeConverter(typeof(Localization.CustomSizeFConverter))]
        public Size DrawingArea
        {
            get { return this._parent.DrawingAreaSize; }
            set { this._parent.DrawingAreaSize = value; }          
         }

        /// <summary>
        /// Hidden and read-only in the grid, but the setter still forwards to the canvas when it is
        /// called from code.
        /// </summary>
        [Category("General")]
        [PropertySortOrder(7)]
        [DisplayName("View Orientation")]
        [DefaultValue(CanvasCtl.enumOrientation.Normal)]
        [Browsable(false)]
        [ReadOnly(true)]
        public CanvasCtl.enumOrientation Orientation
        {
            get { return this._parent.Orientation; }
            set { this._parent.Orientation = value; }
        }


        #region Preprint Image properties
        [Editor(typeof(FilteredFileNameEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [Description("Specifies the path to an image that can be used in the designer to have the same look as the actual label.")]
        [Category("Pre-Print Image")]
        [DisplayName("Preprint image")]
        [DefaultValue("")]
        [PropertySortOrder(8)]
        public string PrePrintImagePath
        {
            get { return this._parent.PreprintImagePath; }
            set { this._parent.PreprintImagePath = value; }
        }

        /// <summary>
        /// Hidden from the grid; it returns the image the canvas holds, separate from the path
        /// shown in PrePrintImagePath.
        /// </summary>
        [Browsable(false)]
        public System.Drawing.Image PrePrintImage
        {
            get { return this._parent.PreprintImage; }
        }

        [Description("The X-offset, in mm, from where the preprint image will be drawn.")]
        [PropertySortOrder(9)]
        [Category("Pre-Print Image")]
        [DisplayName("Offset X")]
        [DefaultValue("0")]
        public int PrePrintImageOffsetX
        {
            get { return this._parent.PreprintOffsetX; }
            set { this._parent.PreprintOffsetX = value; }
        }

        [Description("The Y-offset, in mm, from where the preprint image will be drawn.")]
        [PropertySortOrder(10)]
        [Category("Pre-Print Image")]
        [DisplayName("Offset Y")]
        [DefaultValue("0")]
        public int PrePrintImageOffsetY
        {
            get { return this._parent.PreprintOffsetY; }
            set { this._parent.PreprintOffsetY = value; }
        }

        [Category("Pre-Print Image")]
        [DisplayName("Scale X")]
        [DefaultValue("1")]
        public float PrePrintImageScaleX
        {
            get { return this._parent.PrePrintScaleX; }
            set { this._parent.PrePrintScaleX = value; }
        }

        [Category("Pre-Print Image")]
        [DisplayName("Scale Y")]
        [DefaultValue("1")]
        public float PrePrintImageScaleY
        {
            get { return this._parent.PrePrintScaleY; }
            set { this._parent.PrePrintScaleY = value; }
        }

        [Category("Pre-Print Image")]
        [DisplayName("Show format outline")]
        [DefaultValue(true)]
        public bool PrePrintImageShowOutline
        {
            get { return this._parent.PreprintShowOutline; }
            set { this._parent.PreprintShowOutline = value; }
        }
        
        #endregion

        #region Table

        /// <summary>
        /// When text is entered for this property, the IDelegatedConvertion members below recognize
        /// it by the name CurrentTable and build the link.
        /// </summary>
        [PropertySortOrder(11)]
        [Category("Table")]
        [DisplayName("Current table")]
        [Description("Specifies associated table")]
        [TypeConverter(typeof(ExpandableObjectConverterX))]
        [DefaultValue("")]
        public TableLink CurrentTable
        {
            get { return this._parent.CurrentTable; }
            set { this._parent.CurrentTable = value; }
        }

        public TableLink GetTableLink(string tableName)
        {
            // Builds a link with a null second argument and the canvas's ResolveEventSink as its
            // handler, the same way ConvertFrom and GetStandardValues build theirs.
            return new TableLink(tableName, null, new ResolveHandler(this._parent.ResolveEventSink));
        }

        #endregion

        public System.ComponentModel.TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            // Starts as an empty collection, which is what the grid gets when the host does not
            // report success.
            System.ComponentModel.TypeConverter.StandardValuesCollection result = new System.ComponentModel.TypeConverter.StandardValuesCollection(new string[] { }); // empty list; default

            // Ask host
            ResolveEventArgs e = new ResolveEventArgs(Ralnevan.Drawing.Base.enumResolveType.ListValues, context);
            // The context travels in the args, so the host can tell which property is asking for
            // values.
            this._parent.ResolveEventSink(this, e);
            if (e.Success)
            {
                // A ready-made collection from the host is used as it is.
                if (e.Result is System.ComponentModel.TypeConverter.StandardValuesCollection)
                {
                    result = (System.ComponentModel.TypeConverter.StandardValuesCollection)e.Result;
                }
                else if (e.Result is string[])
                {
                    // A string array is turned into values only for TableLink properties; for any
                    // other property type the empty default is kept.
                    if (context.PropertyDescriptor.PropertyType == typeof(TableLink)) // table combobox
                    {
                        List<TableLink> list = new List<TableLink>();
                        // The leading null gives the dropdown an entry for no table, so host names
                        // {A, B} become {null, A, B}.
                        list.Add(null);
                        foreach (string name in (string[])e.Result)
                        {
                            list.Add(new TableLink(name, null, new ResolveHandler(this._parent.ResolveEventSink)));                            
                        }

                        result = new System.ComponentModel.TypeConverter.StandardValuesCollection(list);
                    }                    
                }
                else
                {
                    // Any other result is cast to ICollection, so a result that is not a
                    // collection throws InvalidCastException.
                    result = new System.ComponentModel.TypeConverter.StandardValuesCollection((System.Collections.ICollection)e.Result);
                }
            }

            return result;
        }
        #endregion

        #region IDelegatedConvertion implementation

        #region TableLink conversion business

        /// <summary>
        /// Reports that both TableLink and string targets can be converted for every property,
        /// although ConvertTo only changes a TableLink into a string.
        /// </summary>
        bool IDelegatedConvertion.CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            
            // TableLink <==> String
            if (destinationType == typeof(TableLink) || destinationType == typeof(string))
            {
                return true; // string -> TableLink
            }
            return false;
        }

        object IDelegatedConvertion.ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is TableLink)
            {
                // A link's text is its ToString result; all other values and targets pass through
                // unchanged.
                return value.ToString();               
            }
            return value;
        }

        bool IDelegatedConvertion.CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            // Text input is accepted only when the property being edited is typed as TableLink.
            if (context.PropertyDescriptor.PropertyType == typeof(TableLink) && sourceType == typeof(string))
            {
                return true; // string -> TableLink
            }
            return false;
        }

        object IDelegatedConvertion.ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            // The property is matched by name, so only CurrentTable gets this conversion; other
            // values are returned as given.
            if (value is string && context.PropertyDescriptor.Name == "CurrentTable")
            {
                // An empty string clears the selection to null instead of creating a link with an
                // empty name.
                if (((string)value) == string.Empty)
                {
                    return null;
                }
                else
                {
                    return new TableLink((string)value, null, new ResolveHandler(this._parent.ResolveEventSink));
                }
            }            

            return value;
        }

        #endregion

        #endregion

    }


}
