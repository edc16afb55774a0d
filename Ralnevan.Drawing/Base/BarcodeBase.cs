/*
 * Provides the shared behavior for barcode fields and a reflection-based registry of the barcode
 * types. Static helpers find every type in the executing assembly that derives directly from
 * BarcodeBase. For each one they read the XML symbology name from the attribute on its explicit
 * IBarcodeXmlProperties.BarcodeType property and the display name from its FriendlyNameAttribute,
 * and cache both the type list and the name map. GetReplacement uses those names to swap a barcode
 * for another symbology, carrying over position, name, direction, anchor, visibility and a hooked
 * resolve handler. Instances add the resolved source text and a visibility-dependent color to the
 * property list, and draw a prepared bitmap at the field location.
 */
using System;
using System.Collections.Generic;

using Ralnevan.Scripting.Shared.Rendering;
using System.Reflection;
using System.ComponentModel;
using Ralnevan.Drawing.Source;
using System.Drawing;

namespace Ralnevan.Drawing.Base
{
    [LocalizedFriendlyName("Field_Barcode")]
    [SourceTypesNotAllowed(typeof(ImageFixSource))]
    abstract public class BarcodeBase : SourceFieldBase, ISource
    {
        #region Members:
        /// <summary>
        /// XML symbology name of this instance; seeded in the constructor from the concrete type's
        /// attribute and replaced only through the Symbology setter.
        /// </summary>
        private string _symbology;
        /// <summary>
        /// Shared by all barcode types and built on first use: keys are XML names, values are
        /// friendly names, kept sorted by the default string comparer.
        /// </summary>
        static private SortedDictionary<string, string> _symbologies;
        /// <summary>
        /// Filled on the first GetBarcodeTypes call and returned unchanged on every later call.
        /// </summary>
        static private Type[] _barcodeTypes;
        #endregion

        #region Construction and Initializing methods:

        public BarcodeBase()
        {
            // Reads the name from the concrete type, so a new Ean13 starts with "ean13";
            // construction throws if the subclass has no attributed explicit BarcodeType property.
            _symbology = GetBarcodeXmlName(this.GetType());
        }
        #endregion

        #region Public Properties:
        [Browsable(false)]
        public string ResolvedText
        {
            get
            {
                // Delegates to the source, so it throws when Source is null.
                return Source.GetText();
            }
        }

        /// <summary>
        /// Errors from resolving the text are caught and stored under "exception", so a failing
        /// source still yields a list that carries a color; other failures propagate.
        /// </summary>
        internal override FieldPropertyList FillFieldPropertyList(FieldPropertyList pl)
        {
            try
            {
                pl = base.FillFieldPropertyList(pl);

                string dataPlain;
                try
                {
                    dataPlain = this.ResolvedText;

                    pl.Add("dataPlain", dataPlain);
                    // The same resolved text is stored under both "dataPlain" and "data".
                    pl.Add("data", dataPlain);
                }
                catch (Exception e)
                {
                    pl.Add("exception", e);
                }

                string sVisible = GetOverridedProperty("visible");
                // A non-empty "visible" override wins over _visible; bool.Parse accepts only
                // "true" or "false" (any case, surrounding whitespace allowed) and throws for
                // anything else.
                bool bVisible = (string.IsNullOrEmpty(sVisible)) ? _visible : bool.Parse(sVisible);

                // Hidden fields get the invisible-field brush color instead of the fore color.
                Color c = bVisible ? _foreColor : _invisibleFieldBrush.Color;
                pl.Add("color", c);
            }
            catch (Exception e)
            {
                throw e;
            }
            return pl;
        }

        protected override void Draw(Graphics dc, Bitmap bm)
        {
            // A null bitmap is rejected before any drawing is attempted.
            if (bm == null) { throw new ArgumentException("Illegal render parameter."); }

            try
            {
                // The target rectangle takes its size from the bitmap, so it is drawn unscaled: a
                // 200x80 bitmap at (10,20) covers (10,20) to (210,100).
                DrawImage(dc, bm, new Rectangle(_location.X, _location.Y, bm.Width, bm.Height));
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        [Browsable(false)]
        public string Text
        {
            get { return Source.GetText(); }
        }

        /// <summary>
        /// Gets or sets barcode symbology.
        /// </summary>
        [BindableBase.PropertySortOrder(5)]
        [Description("Barcode symbology.")]
        [Category("Layout")]
        [DisplayName("Symbology")]
        [DefaultValue("code39")]
        [TypeConverter(typeof(SymbologyConverter))]
        public virtual string Symbology
        {
            get
            {
                // A null or empty value falls back to the type's own XML name and caches it, so
                // clearing the symbology restores the default on the next read.
                if (string.IsNullOrEmpty(_symbology))
                {
                    _symbology = GetBarcodeXmlName(GetType());
                }
                return _symbology;
            }
            set
            {
                // Unchanged values and any change while Locked are ignored, and neither raises a
                // notification.
                if (_symbology != value && !Locked)
                {
                    _symbology = value; PropertyHasChanged();
                }
            }
        }

        /// <summary>
        /// Returns the field direction in degrees.
        /// </summary>
        [Category("Layout")]
        [DisplayName("Direction")]
        [Description("Field rotation clockwise.")]
        [DefaultValue(0.0f)]
        [TypeConverter(typeof(DirectionConverter))]
        public override float Direction
        {
            get { return _direction; }
            set
            {
                if (_direction != value)
                {
                    // The stored angle is normalized by round-tripping it as a string through
                    // DirectionConverter; the equality check above compares the raw value.
                    _direction = (float)new DirectionConverter().ConvertFrom(value.ToString());
                    PropertyHasChanged();
                }
            }
        }
        #endregion

        #region Function and Event Handler Functions:

        protected override enumGripStyle GripStyle
        {
            get { return enumGripStyle.RightCorner; }
        }

        public override void Rotate(Point point, enumHandleID handle)
        {
            base.Rotate(point, handle);
            // After the base rotation has updated _direction, the angle gets the same
            // DirectionConverter normalization that the Direction setter applies.
            _direction = (float)new DirectionConverter().ConvertFrom(_direction.ToString());
        }
        #endregion

        #region Methods:

        /// <summary>
        /// Tries the assignment on a clone so this field stays untouched; returns false when the
        /// property does not exist or when the setter or conversion throws, for example on a value
        /// of the wrong type.
        /// </summary>
        bool IsPropertySupported(string propertyName, object value)
        {
            PropertyInfo pi = this.GetType().GetProperty(propertyName);

            if (pi == null)
            {
                return false;
            }

            // check base barcode props cloned object
            BarcodeBase barcode = null;
            try
            {
                barcode = (BarcodeBase)this.Clone();
                pi.SetValue(barcode, value, null);
            }
            catch
            {
                return false;
            }
            return true;
        }

        bool IsDefaultSource()
        {
            // Builds a fresh default instance of the same concrete type through its public
            // parameterless constructor to compare against.
            BarcodeBase barcode = (BarcodeBase)Activator.CreateInstance(this.GetType(), false);

            if (barcode.Source.GetType() != this.Source.GetType())
            {
                return false;
            }
            // Counts as default only when both sources are FixSource with equal Text; any other
            // source kind returns false.
            if (barcode.Source is FixSource)
            {
                string bsText = ((FixSource)barcode.Source).Text;
                string text = ((FixSource)this.Source).Text;
                if (bsText != text)
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
            return true;
        }
        #endregion

        #region Public Static Properties:
        static public SortedDictionary<string, string> Symbologies
        {
            get
            {
                // Built on first access and reused afterwards.
                if (_symbologies == null)
                {
                    _symbologies = BuildSymbologyList();
                }
                return _symbologies;
            }
        }
        #endregion

        #region Functions, Event Handlers and assosiated Private stuffs:

        static SortedDictionary<string, string> BuildSymbologyList()
        {
            SortedDictionary<string, string> symbologyList = new SortedDictionary<string, string>();

            Type[] barcodeTypes = GetBarcodeTypes();
            string friendlyName;
            string xmlName;

            foreach (Type t in barcodeTypes)
            {
                friendlyName = GetBarcodeFriendlyName(t);
                xmlName = GetBarcodeXmlName(t);

                // Add throws if two types share an XML name, and a type missing either attribute
                // makes the whole build throw.
                symbologyList.Add(xmlName, friendlyName);
            }

            return symbologyList;
        }
        #endregion

        #region *** New Static Methods:

        static internal string GetBarcodeXmlName(Type bt)
        {
            try
            {
                // An explicit interface implementation is a private member named with the
                // interface's full name, a dot and the member name, so the lookup name is composed
                // that way.
                string fullName = string.Format("{0}.{1}", typeof(IBarcodeXmlProperties).FullName, typeof(IBarcodeXmlProperties).GetProperty("BarcodeType").Name);
                PropertyInfo pi = bt.GetProperty(fullName, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);

                object[] attributes = pi.GetCustomAttributes(true);
                if (attributes.Length > 0)
                {
                    // Only the first custom attribute is read, and it is expected to be the
                    // XmlNameMappingAttribute whose default value is the XML name.
                    XmlNameMappingAttribute xma = attributes[0] as XmlNameMappingAttribute;
                    return xma.DefaultValue.ToString();
                }
                else
                {
                    throw new ApplicationException("No XML barcode name found.");
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        static internal string GetBarcodeFriendlyName(Type bt)
        {
            try
            {
                // Only a FriendlyNameAttribute declared on the type itself is considered (inherit
                // false), for example "EAN13" on Ean13.
                object[] attributes = bt.GetCustomAttributes(typeof(FriendlyNameAttribute), false);
                if (attributes.Length > 0)
                {
                    FriendlyNameAttribute att = (FriendlyNameAttribute)attributes[0];
                    return att.Name;
                }
                else
                {
                    throw new ApplicationException("No XML barcode friendly name found.");
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        static public string GetBarcodeXmlName(string friendlyName)
        {
            foreach (KeyValuePair<string, string> kvp in Symbologies)
            {
                // The comparison lowercases both sides, so "ean13" matches the "EAN13" entry and
                // returns its key; when nothing matches, an exception is thrown.
                if (kvp.Value.ToLower().Equals(friendlyName.ToLower()))
                {
                    return kvp.Key;
                }
            }
            throw new ApplicationException("Faild to match barcode XML name to a friendly name.");
        }

        static public Type[] GetBarcodeTypes()
        {
            if (_barcodeTypes == null)
            {
                Type[] allTypes = Assembly.GetExecutingAssembly().GetTypes();
                List<Type> bcTypes = new List<Type>();

                foreach (Type t in allTypes)
                {
                    // Only types whose immediate base is BarcodeBase are collected, so a class
                    // deriving from a concrete barcode is not listed.
                    if (t.BaseType == typeof(BarcodeBase))
                    {
                        bcTypes.Add(t);
                    }
                }
                _barcodeTypes = bcTypes.ToArray();
            }

            return _barcodeTypes;
        }

        /// <summary>
        /// Requires barcodeObj to be a BarcodeBase. The new instance keeps the source its own
        /// constructor assigns, because only layout and identity state are copied over.
        /// </summary>
        static public BarcodeBase GetReplacement(object barcodeObj, string newName)
        {
            try
            {
                Type[] barcodeTypes = GetBarcodeTypes();
                BarcodeBase replacement = null;

                BarcodeBase original = barcodeObj as BarcodeBase;
                foreach (Type t in barcodeTypes)
                {
                    string barcodeTypeName = GetBarcodeXmlName(t);

                    // The XML name is matched ignoring case, so "EAN13" selects the Ean13 type.
                    if (barcodeTypeName.Equals(newName, StringComparison.CurrentCultureIgnoreCase))
                    {
                        replacement = (BarcodeBase)Activator.CreateInstance(t, new object[] { });
                        // The resolve handler is copied only when the original is hooked, so the
                        // replacement raises resolve requests to the same handler.
                        if (original.isHooked())
                        {
                            replacement._resolveHandler = original._resolveHandler;
                        }
                        replacement._location = original._location;
                        replacement._name = original.Name;
                        replacement._direction = original._direction;
                        replacement._anchorStyle = original.AnchorStyle;
                        replacement._visible = original._visible;
                        replacement.SetDirty();
                        return replacement;
                    }
                }
                // Reached when no barcode type has the requested XML name.
                throw new ApplicationException("Failed to create barcode object replacementment.");
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        #endregion
    }
}
