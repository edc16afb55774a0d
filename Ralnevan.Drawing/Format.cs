/*
 * Holds a drawing layout as a bindable list of fields and converts it to and from XML. Create
 * parses a format element, builds each field from its fieldtype, barcode and source attributes,
 * and adds it through Add, which gives unnamed or clashing fields unique names. WriteXml and
 * WriteResolvedXml go the other way, copying each field's own field element under a format
 * element. Setters store old values as mementos, and PropertyHasChanged hands them to listeners
 * with the next change notification, then clears them. ReOrder moves fields with list events
 * paused and announces the move once at the end.
 */
namespace Ralnevan.Drawing
{
    using Ralnevan.Drawing.Base;
    using Ralnevan.Drawing.Common;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.IO;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Windows.Forms;
    using System.Xml;
    using Ralnevan.SimpleDB.Support;

    /// <summary>
    /// Every item is expected to implement IField, since Fields, the indexer, CheckFieldNames and
    /// the loops below cast each stored BindableBase to it.
    /// </summary>
    public class Format : BindingList<BindableBase> , INotifyPropertyChanged
    {
        /// <summary>
        /// XML element and attribute names shared by Create, WriteXml and WriteResolvedXml; the
        /// five format attribute names are also reserved field names in GetSchemaReservedWords.
        /// </summary>
        public const string FIELD_ELEMENT = "field";
        public const string FORMAT_DESIGNHEIGHT_ATTR = "design_height";
        public const string FORMAT_DESIGNWIDTH_ATTR = "design_width";
        public const string FORMAT_ELEMENT = "format";
        public const string FORMAT_NAME_ATTR = "name";
        public const string FORMAT_SELECTABLE_ATTR = "selectable";
        public const string FORMAT_TABLE_ATTR = "table";
        internal CanvasCtl _parent;
        /// <summary>
        /// Old values collected by the memento-recording setters and by ReOrder; the next
        /// PropertyHasChanged passes a copy to listeners and then empties this list.
        /// </summary>
        private List<PropertyMemento> _changedProperties = new List<PropertyMemento>();
        private int _design_height;
        private int _design_width;
        /// <summary>
        /// Starts true, so a new or freshly loaded format counts as changed until SetClean is
        /// called.
        /// </summary>
        private bool _isDirty = true;
        private bool _locked;
        private string _name = string.Empty;
        /// <summary>
        /// Name of the property being announced; set in PropertyHasChanged and reset to null once
        /// OnPropertyChanged has called the handlers, so it can only be read from inside a handler.
        /// </summary>
        private string _propertyName;
        /// <summary>
        /// Defaults to true, matching Create and WriteXml, which both treat a missing selectable
        /// attribute as true.
        /// </summary>
        private bool _selectable = true;
        private string _table;
        public event PropertyChangedEventHandler PropertyChanged;

        public Format(string name)
        {
            // List events are off while the Allow flags are set, since BindingList raises a reset
            // notification when one of those flags changes.
            this.RaiseListChangedEvents = false;
            this._name = name;
            this.AllowRemove = true;
            this.AllowEdit = true;
            this.AllowNew = true;
            this.RaiseListChangedEvents = true;
        }

        public Format(string name, float width, float heigth)
        {
            this.RaiseListChangedEvents = false;
            this._name = name;
            this.AllowRemove = true;
            this.AllowEdit = true;
            this.AllowNew = true;
            this.RaiseListChangedEvents = true;
        }

        /// <summary>
        /// Must be called before the backing field is assigned, so oldValue is the value being
        /// replaced; the memento is delivered by the next PropertyHasChanged.
        /// </summary>
        private void AddPropertyMemento(string propertyName, object oldValue)
        {
            this._changedProperties.Add(new PropertyMemento(this, propertyName, oldValue));
        }

        /// <summary>
        /// Gives a field a unique name before adding it: an empty name becomes the lowest free
        /// F-number and a name already in use becomes a numbered copy name. Fields whose source is
        /// a NullSource skip this check and keep their name as given, even if it is duplicated.
        /// </summary>
        public void Add(IField item)
        {
            if (!(item is ISource) || !(((ISource) item).Source is Source.NullSource))
            {
                List<string> names = new List<string>();
                foreach (IField field in this.Fields)
                {
                    names.Add(field.Name);
                }
                if (string.IsNullOrEmpty(item.Name))
                {
                    item.Name = this.GetNewFieldName();
                }
                else if (names.Contains(item.Name))
                {
                    item.Name = this.GetCopyFieldName(item.Name);
                }
            }
            base.Add((BindableBase) item);
        }

        /// <summary>
        /// Returns each field name that occurs more than once or equals a reserved word, listing
        /// each such name once, or null when all names pass. Matching is case-sensitive. Example:
        /// names F1, F1, table, F2 give F1 and table.
        /// </summary>
        public string[] CheckFieldNames()
        {
            List<string> names = new List<string>();
            List<string> duplicates = new List<string>();
            List<string> reservedWords = new List<string>(GetSchemaReservedWords());
            foreach (IField field in this)
            {
                string item = field.Name;
                if (names.Contains(item))
                {
                    if (!duplicates.Contains(item))
                    {
                        duplicates.Add(item);
                    }
                }
                else if (reservedWords.Contains(item))
                {
                    // Reserved names are never added to names, so every further copy of one also
                    // reaches this branch; the Contains check keeps it listed once.
                    if (!duplicates.Contains(item))
                    {
                        duplicates.Add(item);
                    }
                }
                else
                {
                    names.Add(item);
                }
            }
            if (duplicates.Count == 0)
            {
                return null;
            }
            return duplicates.ToArray();
        }

        /// <summary>
        /// Builds a format from an XML string whose root element is format. Missing attributes keep
        /// their defaults: empty name, no table, selectable, unlocked and a design size of 0. A
        /// malformed document or a non-integer design size raises an exception, while a field node
        /// that fails to build is skipped by the inner catch and the rest still load.
        /// </summary>
        public static Format Create(string xmlFormat)
        {
            Format format = null;
            try
            {
                XmlDocument document = new XmlDocument();
                // With no resolver, external resources referenced by the document are not fetched.
                document.XmlResolver = null;
                document.LoadXml(xmlFormat);
                // Selected from the document node, so this only matches when the root element is
                // named format; otherwise nothing is read and null is returned.
                XmlNodeList formatNodes = document.SelectNodes(FORMAT_ELEMENT);
                if (formatNodes.Count > 0)
                {
                    XmlNode parent = formatNodes[0];
                    XmlNode item = parent.Attributes.GetNamedItem(FORMAT_NAME_ATTR);
                    string name = string.Empty;
                    if (item != null)
                    {
                        name = item.Value;
                    }
                    // List events stay off while fields are added; the finally block turns them
                    // back on.
                    format = new Format(name) {
                        RaiseListChangedEvents = false
                    };
                    item = parent.Attributes.GetNamedItem(FORMAT_TABLE_ATTR);
                    if (item != null)
                    {
                        format._table = item.Value;
                    }
                    item = parent.Attributes.GetNamedItem(FORMAT_SELECTABLE_ATTR);
                    if (item != null)
                    {
                        // Only the text true, in any letter case, keeps the format selectable; any
                        // other value, such as yes or 1, clears it.
                        format._selectable = item.Value.ToLower().Equals(bool.TrueString.ToLower());
                    }
                    item = parent.Attributes.GetNamedItem("locked");
                    if (item != null)
                    {
                        bool locked = false;
                        // A value TryParse cannot read leaves the format unlocked.
                        bool.TryParse(item.Value, out locked);
                        format._locked = locked;
                    }
                    int width = 0;
                    item = parent.Attributes.GetNamedItem(FORMAT_DESIGNWIDTH_ATTR);
                    if (item != null)
                    {
                        // int.Parse throws on non-numeric text, and this is outside the per-field
                        // catch, so the whole load fails.
                        width = int.Parse(item.Value);
                    }
                    // Zero counts as not set, the same rule WriteXml uses when it leaves out a
                    // zero size.
                    if (width != 0)
                    {
                        format._design_width = width;
                    }
                    int height = 0;
                    item = parent.Attributes.GetNamedItem(FORMAT_DESIGNHEIGHT_ATTR);
                    if (item != null)
                    {
                        height = int.Parse(item.Value);
                    }
                    if (height != 0)
                    {
                        format._design_height = height;
                    }
                    // Field nodes are read in document order, which becomes their order in the
                    // list.
                    XmlNodeList fieldNodes = parent.SelectNodes(FIELD_ELEMENT);
                    foreach (XmlNode fieldNode in fieldNodes)
                    {
                        // Each field is built in its own try, so one bad field node does not stop
                        // the others from loading.
                        try
                        {
                            string fieldName = null;
                            item = fieldNode.Attributes.GetNamedItem("name");
                            if (item != null)
                            {
                                fieldName = item.Value;
                            }
                            // Without a fieldtype attribute the field is a Text. The fieldtype
                            // match is case-sensitive, and a value matching no case leaves
                            // newfield null so the node is skipped.
                            string fieldType = "text";
                            item = fieldNode.Attributes.GetNamedItem("fieldtype");
                            if (item != null)
                            {
                                fieldType = item.Value;
                            }
                            IField newfield = null;
                            switch (fieldType)
                            {
                                case "textbox":
                                    newfield = new Ralnevan.Drawing.Fields.TextBox();
                                    break;

                                case "text":
                                    newfield = new Ralnevan.Drawing.Fields.Text();
                                    break;

                                case "barcode":
                                    {
                                        // The barcode attribute picks the symbology, matched
                                        // without regard to case and defaulting to code39; codabar
                                        // and nw7, and 2of5i and int2of5, are aliases. An unknown
                                        // value throws, and the catch below drops that field.
                                        string barcodeType = "code39";
                                        item = fieldNode.Attributes.GetNamedItem("barcode");
                                        if (item != null)
                                        {
                                            barcodeType = item.Value;
                                        }
                                        switch (barcodeType.ToLower())
                                        {
                                            case "code39":
                                                newfield = new Ralnevan.Drawing.Fields.Code39();
                                                break;

                                            case "code128":
                                                newfield = new Ralnevan.Drawing.Fields.Code128();
                                                break;

                                            case "codabar":
                                            case "nw7":
                                                newfield = new Ralnevan.Drawing.Fields.Codabar();
                                                break;

                                            case "2of5i":
                                            case "int2of5":
                                                newfield = new Ralnevan.Drawing.Fields.Int2Of5();
                                                break;

                                            case "ean8":
                                                newfield = new Ralnevan.Drawing.Fields.Ean8();
                                                break;

                                            case "jan8":
                                                newfield = new Ralnevan.Drawing.Fields.Jan8();
                                                break;

                                            case "ean13":
                                                newfield = new Ralnevan.Drawing.Fields.Ean13();
                                                break;

                                            case "jan13":
                                                newfield = new Ralnevan.Drawing.Fields.Jan13();
                                                break;

                                            case "upca":
                                                newfield = new Ralnevan.Drawing.Fields.UpcA();
                                                break;

                                            case "upce":
                                                newfield = new Ralnevan.Drawing.Fields.UpcE();
                                                break;

                                            case "bookland":
                                                newfield = new Ralnevan.Drawing.Fields.Bookland();
                                                break;

                                            case "gs1128":
                                                newfield = new Ralnevan.Drawing.Fields.Gs1128();
                                                break;

                                            case "gs1databar":
                                                newfield = new Ralnevan.Drawing.Fields.Gs1Databar();
                                                break;

                                            case "gs1databart":
                                                newfield = new Ralnevan.Drawing.Fields.Gs1DatabarTruncated();
                                                break;

                                            case "gs1databars":
                                                newfield = new Ralnevan.Drawing.Fields.Gs1DatabarStacked();
                                                break;

                                            case "gs1databarso":
                                                newfield = new Ralnevan.Drawing.Fields.Gs1DatabarStackedOmnidir();
                                                break;

                                            case "gs1databarl":
                                                newfield = new Ralnevan.Drawing.Fields.Gs1DatabarLimited();
                                                break;

                                            case "upcac":
                                                newfield = new Ralnevan.Drawing.Fields.UpcAComposite();
                                                break;

                                            case "upcec":
                                                newfield = new Ralnevan.Drawing.Fields.UpcEComposite();
                                                break;

                                            case "ean13c":
                                                newfield = new Ralnevan.Drawing.Fields.Ean13Composite();
                                                break;

                                            case "ean8c":
                                                newfield = new Ralnevan.Drawing.Fields.Ean8Composite();
                                                break;

                                            case "jan13c":
                                                newfield = new Ralnevan.Drawing.Fields.Jan13Composite();
                                                break;

                                            case "jan8c":
                                                newfield = new Ralnevan.Drawing.Fields.Jan8Composite();
                                                break;

                                            case "gs1128cab":
                                                newfield = new Ralnevan.Drawing.Fields.Gs1128Cab();
                                                break;

                                            case "gs1128cc":
                                                newfield = new Ralnevan.Drawing.Fields.Gs1128Cc();
                                                break;

                                            case "datamatrix":
                                                newfield = new Ralnevan.Drawing.Fields.DataMatrix();
                                                break;

                                            case "qrcode":
                                                newfield = new Ralnevan.Drawing.Fields.QRCode();
                                                break;

                                            case "microqrcode":
                                                newfield = new Ralnevan.Drawing.Fields.MicroQRCode();
                                                break;

                                            case "pdf417":
                                                newfield = new Ralnevan.Drawing.Fields.Pdf417();
                                                break;

                                            case "maxicode":
                                                newfield = new Ralnevan.Drawing.Fields.MaxiCode();
                                                break;

                                            default:
                                                throw new ApplicationException(string.Format("Barcode type '{0}' not implemented.", barcodeType.ToLower()));
                                        }
                                    }
                                    break;

                                case "line":
                                    newfield = new Ralnevan.Drawing.Fields.Line();
                                    break;

                                case "image":
                                    newfield = new Ralnevan.Drawing.Fields.Image();
                                    break;

                                case "box":
                                    newfield = new Ralnevan.Drawing.Fields.Box();
                                    break;

                                case "circle":
                                    newfield = new Ralnevan.Drawing.Fields.Circle();
                                    break;

                                case "ellipse":
                                    newfield = new Ralnevan.Drawing.Fields.Ellipse();
                                    break;
                            }
                            // Fields that are not SourceFieldBase get no source here and go
                            // straight to naming and ReadXml.
                            if (newfield is SourceFieldBase)
                            {
                                item = fieldNode.Attributes.GetNamedItem("data");
                                // A data attribute, or source set to null, gives a NullSource
                                // holding the data value, or an empty string when data is absent.
                                // Such fields are not renamed by Add.
                                if (item != null || fieldNode.SelectSingleNode("@source[.='null']") != null)
                                {
                                    ((SourceFieldBase) newfield).Source = new Source.NullSource((SourceFieldBase) newfield, item != null ? item.Value : "");
                                }
                                else
                                {
                                    // Without a source attribute the source is fix, for which
                                    // Image fields get ImageFixSource and all others FixSource. An
                                    // unknown source name throws and the field is dropped.
                                    string sourceType = "fix";
                                    item = fieldNode.Attributes.GetNamedItem("source");
                                    if (item != null)
                                    {
                                        sourceType = item.Value;
                                    }
                                    SourceBase source = null;
                                    switch (sourceType.ToLower())
                                    {
                                        case "copy":
                                            item = fieldNode.Attributes.GetNamedItem("field");
                                            source = new Source.CopySource((SourceFieldBase) newfield);
                                            break;

                                        case "counter":
                                            source = new Source.CounterSource((SourceFieldBase) newfield);
                                            break;

                                        case "table":
                                            source = new Source.TableSource((SourceFieldBase) newfield);
                                            break;

                                        case "fix":
                                            if (newfield is Ralnevan.Drawing.Fields.Image)
                                            {
                                                source = new Source.ImageFixSource((SourceFieldBase) newfield);
                                            }
                                            else
                                            {
                                                source = new Source.FixSource((SourceFieldBase) newfield);
                                            }
                                            break;

                                        case "input":
                                            source = new Source.InputSource((SourceFieldBase) newfield);
                                            break;

                                        case "script":
                                            source = new Source.ScriptSource((SourceFieldBase) newfield);
                                            break;

                                        case "select":
                                            source = new Source.SelectSource((SourceFieldBase) newfield);
                                            break;

                                        case "time":
                                            source = new Source.TimeSource((SourceFieldBase) newfield);
                                            break;

                                        default:
                                            throw new ApplicationException(string.Format("Unknown source in '{0}'.", fieldNode.OuterXml));
                                    }
                                    string formatterTemplate = FormatterFunction.FormatterTemplates[FormatterFunction.DefaultFormatterKey];
                                    item = fieldNode.Attributes.GetNamedItem("formatter");
                                    if (item != null)
                                    {
                                        formatterTemplate = item.Value;
                                    }
                                    source.Formatter = FormatterFunction.Factory(formatterTemplate);
                                    ((SourceFieldBase) newfield).Source = source;
                                }
                            }
                            // The name from the node is set first, ReadXml then reads the field's
                            // settings from its own node, and Add gives the field a new name if it
                            // clashes with one already loaded.
                            if (newfield != null)
                            {
                                if (fieldName != null)
                                {
                                    newfield.Name = fieldName;
                                }
                                newfield.ReadXml(fieldNode.OuterXml);
                                format.Add(newfield);
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                throw exception;
            }
            finally
            {
                // Re-enables list events on any format built so far, whether loading finished or
                // threw.
                if (format != null)
                {
                    format.RaiseListChangedEvents = true;
                }
            }
            return format;
        }

        /// <summary>
        /// Drops the first parenthesised number and everything after it, then returns the lowest
        /// name(n), from n = 1, that no field uses. Example: for Price(2) with Price, Price(1) and
        /// Price(2) present, the base is Price, Price(1) and Price(2) are taken, so Price(3) is
        /// returned.
        /// </summary>
        private string GetCopyFieldName(string name)
        {
            int counter = 1;
            string candidate = null;
            Match match = Regex.Match(name, @"(\(\d+\))");
            List<string> names = new List<string>();
            foreach (IField field in this.Fields)
            {
                names.Add(field.Name);
            }
            if (match.Success)
            {
                name = name.Substring(0, match.Index);
            }
            do
            {
                candidate = string.Format("{0}({1})", name, counter.ToString());
                counter++;
            }
            while (names.Contains(candidate));
            return candidate;
        }

        /// <summary>
        /// Returns the lowest of F1, F2 and so on that no field uses; with F1 and F3 present it
        /// returns F2.
        /// </summary>
        private string GetNewFieldName()
        {
            int counter = 1;
            string candidate = null;
            List<string> names = new List<string>();
            foreach (IField field in this.Fields)
            {
                names.Add(field.Name);
            }
            do
            {
                candidate = string.Format("F{0}", counter.ToString());
                counter++;
            }
            while (names.Contains(candidate));
            return candidate;
        }

        /// <summary>
        /// Returns the name of the property being announced; outside a PropertyChanged handler it
        /// is null.
        /// </summary>
        internal string GetPropertyNameSubjectForChange()
        {
            return this._propertyName;
        }

        /// <summary>
        /// CheckFieldNames reports any field named like one of these format attributes or
        /// timestamp. A new array is built on every call.
        /// </summary>
        public static string[] GetSchemaReservedWords()
        {
            return new string[] { FORMAT_NAME_ATTR, FORMAT_TABLE_ATTR, FORMAT_SELECTABLE_ATTR, FORMAT_DESIGNWIDTH_ATTR, FORMAT_DESIGNHEIGHT_ATTR, "timestamp" };
        }

        /// <summary>
        /// values maps field names to an ArrayList message. A field is updated only when message[0]
        /// is non-null and message[1] is a double equal to 0. Source fields get six strings through
        /// PushText, message[0] followed by the five entries of message[2], with nulls sent as
        /// empty strings. Each matched field then has its runtime overrides replaced. Returns true
        /// when at least one source field was pushed.
        /// </summary>
        internal bool PushUpdates(Hashtable values)
        {
            bool pushed = false;
             
            foreach (IField field in this.Fields)
            {
                ArrayList message = values[field.Name] as ArrayList;
                // message must hold at least four entries, since indexes 2 and 3 are read below. A
                // field with no entry in values gets a null message and is left unchanged.
                if (((message != null) && (message[0] != null)) && ((((message != null) && (message[0] != null)) && (message[1] is double)) && (double.Parse(message[1].ToString()) == 0.0)))
                {
                    if (field is ISource)
                    {
                        ISource source = (ISource) field;
                        // Example: message[2] as a table with keys 1 and 3 holding a and c becomes
                        // a, null, c, null, null, so PushText receives message[0], a, an empty
                        // string, c, and two empty strings.
                        ArrayList subValues = this.MakeArrayList(message[2], 5);
                        source.Source.PushText(new object[] { 
                        (message[0] == null) ? "" : message[0].ToString(), (subValues[0] == null) ? "" : subValues[0].ToString(), (subValues[1] == null) ? "" : subValues[1].ToString(), (subValues[2] == null) ? "" : subValues[2].ToString(), (subValues[3] == null) ? "" : subValues[3].ToString(), (subValues[4] == null) ? "" : subValues[4].ToString()
                     });
                        pushed = true;
                    }
                    FieldBase fieldBase = field as FieldBase;
                    // Overrides from an earlier push are discarded so only the current message
                    // applies.
                    if (fieldBase.RuntimeOverrides == null)
                    {
                        fieldBase.RuntimeOverrides = new Dictionary<string, string>();
                    }
                    else
                    {
                        fieldBase.RuntimeOverrides.Clear();
                    }
                    if (message[3] is Hashtable)
                    {
                        foreach (DictionaryEntry entry in (Hashtable) message[3])
                        {
                            // Keys and values are stored as their string forms.
                            fieldBase.RuntimeOverrides.Add(entry.Key.ToString(), entry.Value.ToString());
                        }
                    }
                    else if (!fieldBase.Visible)
                    {
                        // Without an override table, a hidden field is made visible for this push.
                        fieldBase.RuntimeOverrides.Add("visible", "true");
                    }
                }
            }
            return pushed;
        }

        /// <summary>
        /// Takes the property name from the calling method: a setter compiled as set_Table yields
        /// Table once the four-character prefix is cut off. It must therefore be called directly
        /// from a property setter.
        /// </summary>
        protected void PropertyHasChanged()
        {
            StackTrace trace = new StackTrace();
            string name = trace.GetFrame(1).GetMethod().Name.Substring(4);
            this.PropertyHasChanged(name);
        }

        /// <summary>
        /// Marks the format dirty and raises PropertyChanged. When mementos are pending, listeners
        /// get a FormatPropertyChangedEventArgs holding a copy of them and the pending list is
        /// cleared after the handlers run; otherwise plain event args are used. Name and Locked
        /// record no memento, so changing either alone raises plain args.
        /// </summary>
        protected virtual void PropertyHasChanged(string propertyName)
        {
            this._propertyName = propertyName;
            this._isDirty = true;
            if (this._changedProperties.Count == 0)
            {
                this.OnPropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
            else
            {
                this.OnPropertyChanged(this, new FormatPropertyChangedEventArgs(propertyName, this._changedProperties));
                this._changedProperties.Clear();
            }
        }

        /// <summary>
        /// Calls the handlers with the given sender, then clears the stored property name, which is
        /// why GetPropertyNameSubjectForChange only sees it during this call.
        /// </summary>
        protected void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(sender, e);
            }
            this._propertyName = null;
        }

        /// <summary>
        /// No fixed size is passed, so the result is neither padded nor cut.
        /// </summary>
        private ArrayList MakeArrayList(object o)
        {
            return this.MakeArrayList(o, -1);
        }

        /// <summary>
        /// A Hashtable whose keys read as integers becomes a list with key n at position n,
        /// counting from 1, and nulls in the gaps; keys that are not integers are dropped. An
        /// ArrayList is used as the same instance, so resizing changes the caller's list. Any other
        /// input gives an empty list. With fixSize of 0 or more, the list is then cut or padded
        /// with nulls to exactly that length.
        /// </summary>
        private ArrayList MakeArrayList(object o, int fixSize)
        {
            ArrayList list = new ArrayList();
            if (o is Hashtable)
            {
                Hashtable hashtable = o as Hashtable;
                SortedList<int, object> sortedList = new SortedList<int, object>();
                foreach (DictionaryEntry entry in hashtable)
                {
                    int key;
                    if (int.TryParse(entry.Key.ToString(), out key))
                    {
                        sortedList.Add(key, entry.Value);
                    }
                }
                foreach (KeyValuePair<int, object> pair in sortedList)
                {
                    // Example: keys 1 and 3 add a, then one null, then c, giving a, null, c. A key
                    // of 0 or below gets no slot of its own and is simply appended in key order.
                    while (pair.Key > (list.Count + 1))
                    {
                        list.Add(null);
                    }
                    list.Add(pair.Value);
                }
            }
            else if (o is ArrayList)
            {
                list = o as ArrayList;
            }
            if ((fixSize > -1) && (list.Count != fixSize))
            {
                while (list.Count > fixSize)
                {
                    list.RemoveAt(list.Count - 1);
                }
                while (list.Count < fixSize)
                {
                    list.Add(null);
                }
            }
            return list;
        }

        /// <summary>
        /// Lets another object's ListChanged be re-raised as this list's own ListChanged; the
        /// original sender is not passed on.
        /// </summary>
        public void OnListChanged(object sender, ListChangedEventArgs e)
        {
            this.OnListChanged(e);
        }

        protected override void OnListChanged(ListChangedEventArgs e)
        {
            base.OnListChanged(e);
        }

        /// <summary>
        /// Removes the item by reference; a field not in the list leaves the list unchanged.
        /// </summary>
        public void Remove(IField item)
        {
            base.Remove((BindableBase) item);
        }

        /// <summary>
        /// Moves the given fields to sit just before placeBefore, or at the end when placeBefore is
        /// null or not in the list. Fields not in the list are ignored, and fields already in a
        /// block right before the target stay put. Throws ArgumentException when placeBefore is
        /// among the fields. List events are paused during the moves; afterwards one ItemMoved
        /// event and a Fields change are raised, the change carrying each moved field's old index.
        /// </summary>
        public void ReOrder(IField[] fields, IField placeBefore)
        {
            this.RaiseListChangedEvents = false;
            int index = this.IndexOf((BindableBase) placeBefore);
            if (index < 0)
            {
                index = base.Count;
            }
            // Walks back over moving fields that already sit right before the target, so lastIndex
            // ends on the nearest item that is not moving, or -1. Example: moving D before E in A,
            // B, C, D, E gives lastIndex 2, and D is left where it is.
            int lastIndex = index - 1;
            for (; lastIndex >= 0; lastIndex--)
            {
                if (Array.IndexOf<IField>(fields, this[lastIndex]) < 0)
                {
                    break;
                }
            }
            try
            {
                List<IField> list = new List<IField>(fields);
                if (list.Contains(placeBefore))
                {
                    throw new ArgumentException();
                }
                foreach (IField field in fields)
                {
                    if (this.Contains((BindableBase) field))
                    {
                        int currentIndex = this.IndexOf((BindableBase) field);
                        // Only fields outside the block between lastIndex and index are moved.
                        if ((currentIndex <= lastIndex) || (currentIndex >= index))
                        {
                            int targetIndex;
                            this._changedProperties.Add(new ListPropertyMemento(this, "Move", field, currentIndex));
                            this.Remove(field);
                            // A field from before the target: removing it shifts the target left
                            // by one, so it goes in at lastIndex and index drops with it. Example:
                            // moving A before D in A, B, C, D, E gives index 3 and lastIndex 2;
                            // after removal A is inserted at 2, giving B, C, A, D, E.
                            if (currentIndex < lastIndex)
                            {
                                targetIndex = lastIndex;
                                index--;
                            }
                            else
                            {
                                targetIndex = index;
                            }
                            if (targetIndex < base.Count)
                            {
                                base.Insert(targetIndex, (BindableBase) field);
                            }
                            else
                            {
                                base.Add((BindableBase) field);
                            }
                            // The next field moved to the target goes in after this one.
                            index++;
                        }
                    }
                }
            }
            finally
            {
                // Runs even after the ArgumentException, so events come back on and listeners are
                // still told of a move and a Fields change.
                this.RaiseListChangedEvents = true;
                this.OnListChanged(new ListChangedEventArgs(ListChangedType.ItemMoved, index));
                this.PropertyHasChanged("Fields");
            }
        }

        /// <summary>
        /// Only clears the flag; setters and ReOrder set it again through PropertyHasChanged.
        /// </summary>
        internal virtual void SetClean()
        {
            this._isDirty = false;
        }

        internal virtual void SetDirty()
        {
            this._isDirty = true;
        }

        /// <summary>
        /// Serialises the whole format into an indented XML string with an XML declaration, using
        /// the writer overload below; Create can read the result back.
        /// </summary>
        public string WriteXml()
        {
            StringWriter writer = new StringWriterWithEncoding(Encoding.UTF8);
            XmlTextWriter x = new XmlTextWriter(writer) {
                Formatting = Formatting.Indented
            };
            try
            {
                x.WriteStartDocument();
                this.WriteXml(x);
                x.WriteEndDocument();
            }
            catch (Exception)
            {
                throw;
            }
            string str = writer.ToString();
            x.Close();
            writer.Close();
            return str;
        }

        /// <summary>
        /// Writes one format element, leaving out attributes that hold their defaults, which Create
        /// reads back as the same defaults: name and table only when non-empty, selectable only
        /// when false, design size only when non-zero and locked only when true. Each field's own
        /// WriteXml output is parsed and its first field element copied in, in list order; output
        /// with no field element adds nothing.
        /// </summary>
        public void WriteXml(XmlTextWriter x)
        {
            x.Formatting = Formatting.Indented;
            try
            {
                x.WriteStartElement(FORMAT_ELEMENT);
                if ((this._name != null) && !(this._name == string.Empty))
                {
                    x.WriteAttributeString(FORMAT_NAME_ATTR, this._name);
                }
                if ((this._table != null) && !(this._table == string.Empty))
                {
                    x.WriteAttributeString(FORMAT_TABLE_ATTR, this._table);
                }
                if (!this._selectable)
                {
                    x.WriteAttributeString(FORMAT_SELECTABLE_ATTR, this._selectable.ToString().ToLower());
                }
                if (this._design_width != 0)
                {
                    x.WriteAttributeString(FORMAT_DESIGNWIDTH_ATTR, this._design_width.ToString());
                }
                if (this._design_height != 0)
                {
                    x.WriteAttributeString(FORMAT_DESIGNHEIGHT_ATTR, this._design_height.ToString());
                }
                if (this.Locked)
                {
                    x.WriteAttributeString("locked", this.Locked.ToString().ToLower());
                }
                foreach (IField field in this.Fields)
                {
                    XmlDocument document = new XmlDocument();
                    document.LoadXml(field.WriteXml());
                    XmlNode node = document.SelectSingleNode("//field");
                    if (node != null)
                    {
                        node.WriteTo(x);
                    }
                }
                x.WriteEndElement();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Same as WriteXml, but the content comes from WriteResolvedXml.
        /// </summary>
        public string GetResolvedXml()
        {
            StringWriter writer = new StringWriterWithEncoding(Encoding.UTF8);
            XmlTextWriter x = new XmlTextWriter(writer) {
                Formatting = Formatting.Indented
            };
            try
            {
                x.WriteStartDocument();
                this.WriteResolvedXml(x);
                x.WriteEndDocument();
            }
            catch (Exception)
            {
                throw;
            }
            string str = writer.ToString();
            x.Close();
            writer.Close();
            return str;
        }

        /// <summary>
        /// Writes a format element always named direct print, with no table, selectable or locked
        /// attribute and a design size only when positive. Each field contributes the field element
        /// from its WriteXmlResolved output, so every item is cast to FieldBase.
        /// </summary>
        public void WriteResolvedXml(XmlTextWriter x)
        {
            x.Formatting = Formatting.Indented;
            try
            {
                x.WriteStartElement(FORMAT_ELEMENT);
                x.WriteAttributeString(FORMAT_NAME_ATTR, "direct print");
                if (this.DesignWidth > 0)
                {
                    x.WriteAttributeString(FORMAT_DESIGNWIDTH_ATTR, this.DesignWidth.ToString());
                }
                if (this.DesignHeight > 0)
                {
                    x.WriteAttributeString(FORMAT_DESIGNHEIGHT_ATTR, this.DesignHeight.ToString());
                }
                foreach (IField field in this.Fields)
                {
                    FieldBase fieldBase = (FieldBase) field;
                    XmlDocument document = new XmlDocument();
                    document.LoadXml(fieldBase.WriteXmlResolved());
                    XmlNode node = document.SelectSingleNode("//field");
                    if (node != null)
                    {
                        node.WriteTo(x);
                    }
                }
                x.WriteEndElement();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Lets every source field resolve its data, then marks every field dirty, treating each
        /// item as a FieldBase.
        /// </summary>
        public void ResolveAll()
        {
            foreach (IField field in this.Fields)
            {
                if (field is ISource)
                {
                    ((ISource) field).ResolveData();
                }
                (field as FieldBase).SetDirty();
            }
        }

        /// <summary>
        /// Read-only typed view of the base list; an index outside 0 to Count - 1 throws.
        /// </summary>
        public IField this[int index]
        {
            get
            {
                return (IField) base[index];
            }
        }

        internal virtual bool IsDirty
        {
            get
            {
                return this._isDirty;
            }
        }

        /// <summary>
        /// Table, Selectable, DesignWidth and DesignHeight record the old value as a memento before
        /// changing it, so the next notification carries it; Name and Locked do not.
        /// </summary>
        public string Table
        {
            get
            {
                return this._table;
            }
            // Assigning the current value does nothing: no memento, no event and no change to the
            // dirty flag.
            set
            {
                if (this._table != value)
                {
                    this.AddPropertyMemento("Table", this._table);
                    this._table = value;
                    this.PropertyHasChanged();
                }
            }
        }

        public string Name
        {
            get
            {
                return this._name;
            }
            set
            {
                if (this._name != value)
                {
                    this._name = value;
                    this.PropertyHasChanged();
                }
            }
        }

        public bool Locked
        {
            get
            {
                return this._locked;
            }
            set
            {
                if (this._locked != value)
                {
                    this._locked = value;
                    this.PropertyHasChanged();
                }
            }
        }

        public bool Selectable
        {
            get
            {
                return this._selectable;
            }
            set
            {
                if (this._selectable != value)
                {
                    this.AddPropertyMemento("Selectable", this._selectable);
                    this._selectable = value;
                    this.PropertyHasChanged();
                }
            }
        }

        public int DesignWidth
        {
            get
            {
                return this._design_width;
            }
            set
            {
                if (this._design_width != value)
                {
                    this.AddPropertyMemento("DesignWidth", this._design_width);
                    this._design_width = value;
                    this.PropertyHasChanged();
                }
            }
        }

        public int DesignHeight
        {
            get
            {
                return this._design_height;
            }
            set
            {
                if (this._design_height != value)
                {
                    this.AddPropertyMemento("DesignHeight", this._design_height);
                    this._design_height = value;
                    this.PropertyHasChanged();
                }
            }
        }

        /// <summary>
        /// Builds a new array on every call, so it is a snapshot: changing the array does not
        /// change the list, and the list may change while the array is enumerated.
        /// </summary>
        public IField[] Fields
        {
            get
            {
                List<IField> list = new List<IField>();
                foreach (BindableBase item in base.Items)
                {
                    list.Add((IField) item);
                }
                return list.ToArray();
            }
        }

        /// <summary>
        /// Change args that also carry the mementos pending when the change was announced.
        /// </summary>
        public class FormatPropertyChangedEventArgs : PropertyChangedEventArgs
        {
            public List<PropertyMemento> ChangedProperties { get; private set; }

            public FormatPropertyChangedEventArgs(string propertyName, List<PropertyMemento> changedProperties)
                : base(propertyName)
            {
                // Copied because PropertyHasChanged clears its own list right after the handlers
                // return.
                this.ChangedProperties = new List<PropertyMemento>(changedProperties);
            }
        }
    }
}
