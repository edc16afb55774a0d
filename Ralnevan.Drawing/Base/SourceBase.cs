/*
 * Holds one value source of a field together with the script chain applied to its value:
 * pre-script, round, formatter and post-script. The source computes nothing itself. GetText,
 * EvaluateProperty and GetStandardValues raise the resolve event, and subscribers return an object
 * array whose entry 0 becomes the text and whose entries 1 to 5 become the five displayed results.
 * A dirty flag decides when GetText resolves again, and ResolveData clears a stored error and
 * marks the source dirty. Static helpers find the concrete source types by reflection and build
 * replacement sources that take over the current scripts and data.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

using Ralnevan.Drawing.Source;

namespace Ralnevan.Drawing.Base
{
    public abstract class SourceBase : BindableBase, IDelegatedValueListing
    {
        /// <summary>
        /// Field that owns this source; replacement sources are created with the same parent, and
        /// the allowed source types are read from its type.
        /// </summary>
        private SourceFieldBase _parent = null;

        #region Fields

        private Function _preScript;
        private Function _round;
        private FormatterFunction _formatter;
        private Function _postScript;
        /// <summary>
        /// Defaults to "fix"; within this class only the private setter of Source changes it.
        /// </summary>
        protected String _source = "fix";
        /// <summary>
        /// Last resolved text; null means it was never resolved, which forces GetText to resolve.
        /// </summary>
        protected string _data;
        private ResolveHandler _resolveHandler;
        /// <summary>
        /// The five results shown by the Value properties, in order: source value, pre-script,
        /// round, formatter and post-script. PublishEvalResults replaces the whole array.
        /// </summary>
        private string[] _retValue = { string.Empty, string.Empty, string.Empty, string.Empty, string.Empty };
        /// <summary>
        /// Failure caught by OnResolve; GetText rethrows it until ResolveData or a later resolve
        /// clears it.
        /// </summary>
        private Exception _error = null;

        #endregion



        #region Ctor

        protected SourceBase(SourceFieldBase parent)
        {
            _parent = parent;
            // A NullSource gets no functions or formatter, so these fields stay null for it.
            if (GetType() != typeof(NullSource))
            {
                _preScript = new Function("");
                _round = new Function("");
                _postScript = new Function("");
                // The default formatter is built from its template, parented here and hooked so
                // that its changes surface as a "Formatter" change on this source.
                _formatter = FormatterFunction.Factory(FormatterFunction.FormatterTemplates[FormatterFunction.DefaultFormatterKey]);
                _formatter.Parent = this;
                _formatter.PropertyChanged += _formatter_PropertyChanged;
            }
            // The base flag already starts true; this only acts when a subclass's IsDirty override
            // reports clean, so a new source resolves on its first GetText.
            if (!IsDirty)
            {
                SetDirty();
            }
        }

        /// <summary>
        /// Returns the Name of a FriendlyNameAttribute declared on the concrete type itself,
        /// ignoring inherited ones, or null when there is none.
        /// </summary>
        internal string GetFriendlyName()
        {
            object[] obj = this.GetType().GetCustomAttributes(typeof(FriendlyNameAttribute), false);
            if (obj.Length > 0)
            {
                FriendlyNameAttribute f = (FriendlyNameAttribute)obj[0];
                return f.Name;
            }
            else
            {
                return null;
            }
        }


        #endregion

        #region Property Description

        internal SourceFieldBase Parent
        {
            get { return _parent; }
            set
            {
                if (_parent != value)
                {
                    _parent = value;
                }
            }
        }

        #endregion

        #region Events Logic

        public event EventHandler ResultChanged;

        protected virtual void OnResultChanged()
        {
            if (this.ResultChanged != null)
                ResultChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Replaces the five results, marks the source clean and raises ResultChanged; callers pass
        /// entries 1 to 5 of a resolve array, so the array has five entries.
        /// </summary>
        public void PublishEvalResults(string[] value)
        {
            _retValue = value;
            SetClean();
            OnResultChanged();
        }
        #endregion

        #region Property Description

        /// <summary>
        /// Cached list of direct SourceBase subclasses, filled once by the private GetSourceTypes.
        /// </summary>
        private static Type[] _sourceTypes = null;

        /// <summary>
        /// The sort orders pair each function with the Value property after it, e.g. Round (37) is
        /// followed by RoundValue (38).
        /// </summary>
        [PropertySortOrder(29)]
        [XmlNameMapping("source", "fix"), DefaultValue(typeof(FixSource)), DisplayName("Source"), Browsable(false)]
        public virtual string Source
        {
            get
            {
                return _source;
            }
            private set
            {
                if (_source != value)
                {
                    _source = value;
                    PropertyHasChanged();
                }
            }
        }

        [DisplayName("Value"), Description("Value returned Source."), DefaultValue(null), PropertySortOrder(34)]
        public string SourceValue
        {
            get
            {
                // Each Value property prefixes its slot with "=", so a resolved source value "12"
                // shows as "=12".
                return string.Format("={0}", this._retValue[0]);                
            }
        }

        [XmlNameMapping("prescript", ""), FunctionPlaceHolder, PropertySortOrder(35), DisplayName("Pre-script"), Description("")]
        public virtual Function PreScript
        {
            get
            {
                return _preScript;
            }
            set
            {
                if (_preScript != value)
                {
                    _preScript = value;
                    PropertyHasChanged();
                }
            }
        }

        [Description("Value returned by Pre-Script function."), DisplayName("Value"), PropertySortOrder(36)]
        public string PreScriptValue
        {
            get
            {
                return string.Format("={0}", this._retValue[1]);
            }
        }

        [Description(""), DisplayName("Round"), PropertySortOrder(37), XmlNameMapping("round", ""), FunctionPlaceHolder]
        public virtual Function Round
        {
            get
            {
                return _round;
            }
            set
            {
                if (_round != value)
                {
                    _round = value;
                    PropertyHasChanged();
                }
            }
        }

        [DisplayName("Value"), Description("Value returned by Round function."), PropertySortOrder(38)]
        public string RoundValue
        {
            get
            {
                return string.Format("={0}", this._retValue[2]);
            }
        }

        [DisplayName("Formatter"), PropertySortOrder(39)]
        [XmlNameMapping("formatter", null), DefaultValue("Default"), TypeConverter(typeof(FormatterFunctionConverter))]
        [FunctionPlaceHolder, Description(""), XmlTraverse]
        public FormatterFunction Formatter
        {
            get
            {
                return _formatter;
            }
            set
            {
                if (_formatter != value)
                {
                    // The incoming formatter takes over the outgoing one's state through
                    // CopyValueFrom. The old one is then detached from this source, so its later
                    // changes no longer reach here.
                    if (_formatter != null)
                    {
                        // save changes to expression in this new formatter.
                        value.CopyValueFrom(_formatter);

                        _formatter.Parent = null;
                        _formatter.PropertyChanged -= _formatter_PropertyChanged;
                    }

                    _formatter = value;
                    _formatter.Parent = this;
                    _formatter.PropertyChanged += _formatter_PropertyChanged;
                    PropertyHasChanged();
                }
            }
        }

        /// <summary>
        /// Switching type by friendly name builds a fresh formatter from that name's template,
        /// carrying over Format, DateFormat, Prefix and Postfix. It assigns the result through
        /// Formatter so that the setter's rehooking runs.
        /// </summary>
        public string FormatterType
        {
            get
            {
                return Formatter.FriendlyName;
            }
            set
            {
                if (value != Formatter.FriendlyName)
                {
                    Formatter = FormatterFunction.Factory(value, FormatterFunction.FormatterTemplates[value], Formatter.Format, Formatter.DateFormat, Formatter.Prefix, Formatter.Postfix);
                }

            }
        }

        [PropertySortOrder(40), Description("Data returned by Formatter function."), DisplayName("Data")]
        public string FormatterValue
        {
            get
            {
                return string.Format("={0}", this._retValue[3]);
            }
        }

        #region IFunctionPlaceholder Helpers and props

        /// <summary>
        /// Passes on any change inside the formatter as a change of the Formatter property, which
        /// also marks this source dirty.
        /// </summary>
        private void _formatter_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            PropertyHasChanged("Formatter");
        }
        #endregion

        [PropertySortOrder(41), XmlNameMapping("postscript", ""), Description(""), FunctionPlaceHolder, DisplayName("Post-Script")]
        public virtual Function PostScript
        {
            get
            {
                return _postScript;
            }
            set
            {
                if (_postScript != value)
                {
                    _postScript = value;
                    PropertyHasChanged();
                }
            }
        }

        [Description("Data returned by Post-Script function."), DisplayName("Data"), PropertySortOrder(42)]
        public string PostScriptValue
        {
            get
            {
                return string.Format("={0}", this._retValue[4]);
            }
        }

        #endregion

        public override string ToString()
        {
            return base.ToString();
        }

        #region Evaluation Logic

        #region LuaSrcipt

        /// <summary>
        /// Tries a candidate script for one function property without keeping it: the script is
        /// swapped in with events off, a resolve runs, and the original is put back in finally. The
        /// property name picks the array entry through the keys list; "Round" is at 3, which
        /// matches GetText's layout where entry 3 feeds RoundValue. Unknown properties, failed
        /// resolves and any exception give null.
        /// </summary>
        internal string EvaluateProperty(string propertyName, string propertyValue)
        {
            string retValue = null;
            PropertyInfo pInfo = GetType().GetProperty(propertyName);
            if (pInfo != null)
            {
                FunctionBase f = (FunctionBase)pInfo.GetValue(this, null);
                // The function's ToString is taken as its current script and restored afterwards.
                string stash = f.ToString();
                try
                {
                    // Set tempory script for evaluation
                    this.FirePropertyChangeEvent = false; // do not raise property changes during evaluation

                    // temporarily set Function.Script
                    f.Script = propertyValue;

                    ResolveEventArgs e = new ResolveEventArgs(enumResolveType.SourceResolve);
                    OnResolve(this, e);

                    if (e.Exception == null && e.Result is object[]) 
                    {

                       List<string> keys = new List<string>(new string[] { "", "LuaString", "PreScript", "Round", "Formatter", "PostScript" });
                        int ordinal = keys.IndexOf(propertyName);
                        retValue = ((object[])e.Result)[ordinal] as string;
                    }
                }
                catch { }
                finally
                {
                    // set Function.Script back to original setting.
                    f.Script = stash;
                    // Events are switched back on whatever their state was before the call.
                    this.FirePropertyChangeEvent = true; // reset flag for event raising
                }
            }
            return retValue;
        }

        /// <summary>
        /// Reads a Function-typed property by name through reflection; returns null when no such
        /// property exists.
        /// </summary>
        private Function GetFunctionPropertyValue(string propertyName)
        {
            PropertyInfo pInfo = GetType().GetProperty(propertyName, typeof(Function));
            if (pInfo != null)
            {
                return (Function)pInfo.GetValue(this, null);
            }            
            return null;
        }

        #endregion

        /// <summary>
        /// Resolves again only when the source is dirty or was never resolved; otherwise it returns
        /// the cached text. The source is marked clean before resolving, and a handler exception
        /// from OnResolve propagates from here.
        /// </summary>
        public virtual string GetText() 
        {
            if (IsDirty || _data == null)
            {
                SetClean();
                if (_data == null)
                {
                    // Placeholder that keeps _data non-null even if the resolve below publishes
                    // nothing.
                    _data = "null";
                }

                ResolveEventArgs e = new ResolveEventArgs(enumResolveType.SourceResolve);
                OnResolve(this, e);
                // Set when no handler is attached. The one-element replacement fails the length
                // check below, so _data and the results keep their previous values.
                if (e.Exception != null)
                {
                    e.Result = new object[] { "0990" };
                }

                if (e.Result is object[])
                {
                    object[] s = e.Result as object[];
                    // Arrays shorter than six are ignored. Entries that are neither null nor
                    // string are dropped, so later entries shift down by one for each dropped
                    // entry.
                    if (s.Length >= 6)
                    {
                       List<string> stringList = new List<string>();

                        foreach (object o in s)
                        {
                            if (o == null || o is String)
                            {
                                stringList.Add(o == null ? null : o.ToString());
                            }
                        }

                        // Entry 0 is the text; entries 1 to 5 become the five displayed results.
                        _data = stringList[0];

                        string[] results = new string[] { stringList[1], stringList[2], stringList[3], stringList[4], stringList[5] };

                        PublishEvalResults(results);

                    }
                }
                else
                {
                    // Any result that is not an object array counts as a type error.
                    throw new ApplicationException("Type error");
                }
            }

            // An error stored by an earlier failed resolve is rethrown even when the cached text
            // would be returned, until ResolveData clears it.
            if (_error != null)
                throw _error;

            return _data;
        }

        /// <summary>
        /// Accepts results produced elsewhere, with the same six-entry layout and filtering as
        /// GetText, without raising a resolve; shorter arrays are ignored.
        /// </summary>
        internal virtual void PushText(object[] results)
        {
            if (results.Length >= 6)
            {
               List<string> stringList = new List<string>();
                foreach (object o in results)
                {
                    if (o == null || o is String)
                    {
                        stringList.Add(o == null ? null : o.ToString());
                    }
                }
               _data = stringList[0];

                string[] retVals = new string[] { stringList[1], stringList[2], stringList[3], stringList[4], stringList[5] };

                PublishEvalResults(retVals);
               SetClean();
            }
        }

        #region Resolve Logic

        /// <summary>
        /// Invalidates the cached text so the next GetText resolves again, and forgets any stored
        /// error.
        /// </summary>
        public void ResolveData()
        {
            _error = null;
            SetDirty();
        }

        /// <summary>
        /// Backed by a private delegate so that OnResolve can check for subscribers and invoke
        /// them.
        /// </summary>
        public event ResolveHandler ResolveEvent
        {
            add { _resolveHandler += value; }
            remove { _resolveHandler -= value; }
        }

        /// <summary>
        /// Runs every subscriber with the same args, and results come back through e. A subscriber
        /// exception is stored in _error and rethrown. With no subscriber, e.Exception is set
        /// instead of throwing.
        /// </summary>
        public void OnResolve(object sender, ResolveEventArgs e)
        {
            if (_resolveHandler != null)
            {
                _error = null;
                try
                {
                    _resolveHandler(sender, e);
                }
                catch (Exception ex)
                {
                    _error = ex;
                    throw ex;
                }
            }
            else
            {
                e.Exception = new ApplicationException("Event not handled.");
            }
        }

        #endregion

        #region ValueListing

        /// <summary>
        /// Friendly names of all direct SourceBase subclasses in this assembly; types without a
        /// FriendlyNameAttribute are left out.
        /// </summary>
        public static string[] GetSourceNames()
        {
           List<string> retVal = new List<string>();

            foreach (Type t in GetSourceTypes())
            {
                object[] obj = t.GetCustomAttributes(typeof(FriendlyNameAttribute), false);
                if (obj.Length > 0)
                {
                    FriendlyNameAttribute f = (FriendlyNameAttribute)obj[0];
                    retVal.Add(f.Name);
                }
            }

            return retVal.ToArray();
        }

        /// <summary>
        /// Scans the executing assembly once; only types whose immediate base is SourceBase count,
        /// so deeper subclasses are not listed.
        /// </summary>
        private static Type[] GetSourceTypes()
        {
            if (_sourceTypes == null)
            {
                System.Reflection.Assembly a = System.Reflection.Assembly.GetExecutingAssembly();
                Type[] types = a.GetTypes();
               List<Type> sourceTypes = new List<Type>();

                foreach (Type t in types)
                {
                    if (t.BaseType == typeof(SourceBase))
                    {
                        sourceTypes.Add(t);
                    }

                }
                _sourceTypes = sourceTypes.ToArray();
            }
            return _sourceTypes;
        }

        /// <summary>
        /// An allow-list attribute on the field type, inherited ones included, wins. Otherwise a
        /// deny-list is subtracted from all source types. A field type with neither attribute
        /// throws.
        /// </summary>
        public static Type[] GetSourceTypes(Type sourceFieldBaseType)
        {
            // for sourcefield types
            object[] obj = sourceFieldBaseType.GetCustomAttributes(typeof(SourceTypesAllowedAttribute), true);
            if (obj.Length > 0)
            {
                SourceTypesAllowedAttribute f = (SourceTypesAllowedAttribute)obj[0];
                return f.SourceTypes;
            }

            // for rulefield types
            obj = sourceFieldBaseType.GetCustomAttributes(typeof(SourceTypesNotAllowedAttribute), true);
            if (obj.Length > 0)
            {
                SourceTypesNotAllowedAttribute f = (SourceTypesNotAllowedAttribute)obj[0];

               List<Type> availTypes = new List<Type>(GetSourceTypes());

                foreach (Type t in f.SourceTypes)
                {
                    availTypes.Remove(t);
                }

                return availTypes.ToArray();
            }

            throw new ApplicationException("Unexpected execution path :(.");
        }

        /// <summary>
        /// Builds one candidate of every allowed, browsable source type for the current source's
        /// parent field, leaving out TableSource when hideTableSource is true. Each candidate
        /// shares the current pre-script, round and post-script objects and the data, but keeps its
        /// own default formatter.
        /// </summary>
        public static SourceBase[] GetReplacementSources(SourceBase currentSource, bool hideTableSource)
        {
            SourceFieldBase parentField = currentSource._parent;

            Type[] allowed = GetSourceTypes(parentField.GetType());
            List<SourceBase> retVal = new List<SourceBase>();
            foreach (Type t in allowed)
            {
                if (t != typeof(TableSource) || !hideTableSource)
                {
                bool isBrowsable = true;
                    object[] obj = t.GetCustomAttributes(false);
                    foreach (Attribute attrib in obj)
                    {
                        if (attrib is BrowsableAttribute)
                        {
                            // The last BrowsableAttribute found decides; types without one are
                            // listed.
                            isBrowsable = ((BrowsableAttribute)attrib).Browsable;
                        }
                    }

                    if (isBrowsable)
                    {
                        // Uses the non-public constructor that takes the parent field.
                        SourceBase replSource = (SourceBase)Activator.CreateInstance(t, BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { parentField }, null);
                        replSource._preScript = currentSource._preScript;
                        replSource._round = currentSource._round;
                        replSource._postScript = currentSource._postScript;
                        replSource._data = currentSource._data;
                        retVal.Add(replSource);
                    }
                }
            }
            return retVal.ToArray();
        }

        /// <summary>
        /// Matches friendly names case-insensitively. The same name as the current source returns
        /// the current instance, and a name with no allowed match returns null.
        /// </summary>
        public static SourceBase GetReplacementSource(SourceBase current, string newFriendlyName)
        {
            SourceFieldBase parentField = current._parent;

            Type[] allowed = GetSourceTypes(parentField.GetType());

            SourceBase retVal = null;
            if (current.GetFriendlyName().ToLower().Equals(newFriendlyName.ToLower()))
            {
                retVal = current;
            }
            else
            {
                foreach (Type t in allowed)
                {
                    object[] obj = t.GetCustomAttributes(typeof(FriendlyNameAttribute), false);
                    if (obj.Length > 0)
                    {
                        FriendlyNameAttribute f = (FriendlyNameAttribute)obj[0];
                        if (f.Name.ToLower().Equals(newFriendlyName.ToLower()))
                        {
                            retVal = (SourceBase)Activator.CreateInstance(t, BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { current._parent }, null);
                            retVal._preScript = current._preScript;
                            retVal._round = current._round;
                            retVal._postScript = current._postScript;
                            retVal._data = current._data;
                            // The old source drops its formatter handler before the formatter
                            // moves. The setter then calls CopyValueFrom on the carried formatter
                            // with the new source's default formatter, detaches that default and
                            // parents the carried one to the new source.
                            current.UnhookFormatter();
                            retVal.Formatter = current.Formatter;
                            break;
                        }
                    }
                }
            }
            return retVal;
        }

        private void UnhookFormatter()
        {
            _formatter.PropertyChanged -= _formatter_PropertyChanged;
        }

        #region ValueListing

        /// <summary>
        /// Asks subscribers for list values. A string array or a ready collection is accepted; any
        /// other result, or an unsuccessful resolve, throws.
        /// </summary>
        public TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            TypeConverter.StandardValuesCollection retVal = new TypeConverter.StandardValuesCollection(new string[0]);

            ResolveEventArgs e = new ResolveEventArgs(enumResolveType.ListValues, context);
            OnResolve(this, e);
            if (e.Success)
            {
                if (e.Result is string[])
                {
                    retVal = new TypeConverter.StandardValuesCollection((string[])e.Result);
                }
                else if (e.Result is TypeConverter.StandardValuesCollection)
                {
                    retVal = (TypeConverter.StandardValuesCollection)e.Result;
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
            return retVal;
        }
        #endregion
        #endregion
        #endregion


        #region PropertyCache Object
        /// <summary>
        /// Two-level store keyed first by source type name, then by property name.
        /// </summary>
        private class PropertyCache
        {
            private Dictionary<string,Dictionary<string,object>> _cache = new Dictionary<string,Dictionary<string,object>>();

            public PropertyCache(){
            }

            /// <summary>
            /// Adding an existing key replaces its value.
            /// </summary>
            public void Add(string sourceTypeName, string propertyName, object value){
                Dictionary<string,object> pDict = null;
                if(!_cache.ContainsKey(sourceTypeName)){
                    _cache.Add(sourceTypeName, new Dictionary<string,object>());
                }
                if(_cache.ContainsKey(sourceTypeName)){
                    pDict = _cache[sourceTypeName];
                    if(pDict.ContainsKey(propertyName))
                    {
                        pDict.Remove(propertyName);
                    }
                    pDict.Add(propertyName, value);
                }
            }

            /// <summary>
            /// A missing type or property name throws KeyNotFoundException from the dictionary
            /// indexer.
            /// </summary>
            public object ReadProperty(string sourceTypeName, string propertyName){
                return _cache[sourceTypeName][propertyName];
            }            

        }
        #endregion
    }
}
