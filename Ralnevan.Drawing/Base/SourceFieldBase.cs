/*
 * Base for fields whose text comes from a SourceBase. The Source setter moves the field's handlers
 * from the old source to the new one, forwards resolve requests to OnResolve, marks the field
 * dirty when the source's result changes, and reports source property changes as a change of this
 * field's Source. When the source itself reports a "Source" change, a SourceReplace resolve runs
 * and its result becomes the new source. The delegated converter shows a source by its friendly
 * name in a property grid and turns a typed name into a replacement source; SourceType does the
 * same swap by friendly name.
 */
using System;

using Ralnevan.Drawing.Source;
using Source = Ralnevan.Drawing.Source;
using System.ComponentModel;
using System.Globalization;
using BindableBase = Ralnevan.Drawing.Base.BindableBase;

namespace Ralnevan.Drawing.Base
{
    /// <summary>
    /// Get text to show by the standard notification mechanismen
    /// </summary>
    public abstract class SourceFieldBase : FieldBase, ISource, IDelegatedConvertion
    {
        #region *** Delegated converters:
        bool IDelegatedConvertion.CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            if (destinationType == typeof(SourceBase) || destinationType == typeof(string))
            {
                return true;
            }
            return false;
        }
        object IDelegatedConvertion.ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            // Only conversion to string is produced, giving the source's friendly name; any other
            // target or value yields null.
            if (destinationType == typeof(string) && typeof(SourceBase).IsInstanceOfType(value))
            {
                SourceBase sb = (SourceBase)value;
                return sb.GetFriendlyName();
            }
            return null;
        }
        bool IDelegatedConvertion.CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            // Reads context.PropertyDescriptor, so a context is required; text is accepted only
            // for a property declared exactly as SourceBase.
            if (context.PropertyDescriptor.PropertyType == typeof(SourceBase) && sourceType == typeof(string))
            {
                return true;
            }
            return false;
        }
        object IDelegatedConvertion.ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string[] splitter;
            string sourceName;
            SourceBase s;
            if (value is String && context.Instance is SourceFieldBase)
            {
                try
                {
                    // Only the part before the first ';' names the source, so "Name;rest" asks for
                    // "Name"; text without ';' is used whole.
                    splitter = ((string)value).Split(new char[] { ';' });
                    sourceName = splitter[0];

                    // The field's current source is passed along with the requested name to build
                    // the replacement.
                    s = SourceBase.GetReplacementSource(((SourceFieldBase)context.Instance).Source, sourceName);
                    return s;
                }
                catch
                {
                    throw new ArgumentException("Can not convert '{0}' to type Source", value.ToString());
                }
            }
            return false;
        }
        #endregion

        #region Locals:

        /// <summary>
        /// Assign only through the Source property, which owns the event subscriptions on this
        /// object.
        /// </summary>
        private SourceBase _source;
        #endregion

        #region Construction and Initializing methods:

        /// <summary>
        /// Standard constructor of the Ralnevan.Drawing.SourceFieldBase-class.
        /// </summary>
        public SourceFieldBase()
        {
        }

        #endregion

        #region Public Properties:

        [DisplayName("Source type")]
        [Category("Source")]
        [BindableBase.PropertySortOrder(40)]
        [Description("Specify source for data.")]
        [TypeConverter(typeof(ExpandableObjectConverterX))]
        public SourceBase Source
        {
            get
            {
                return this._source;
            }
            set
            {
                // Handlers are removed from the old source before the new one is attached, so no
                // source keeps stale handlers and none is subscribed twice.
                if (_source != value)
                {
                    bool propertyHasChanged = (_source == null);
                    if (_source != null)
                    {
                        _source.ResolveEvent -= _source_Resolve;
                        _source.PropertyChanged -= _source_PropertyChanged;
                        _source.ResultChanged -= _source_ResultChanged;
                        _source = null;
                    }
                    // Assigning null just detaches the old source and raises no notification.
                    if (value == null) return;
                    _source = value;
                    _source.Parent = this;
                    _source.ResolveEvent += _source_Resolve;
                    _source.PropertyChanged += _source_PropertyChanged;
                    _source.ResultChanged += _source_ResultChanged;
                    // The first assignment onto an empty field, as done in a constructor, raises
                    // no notification; replacing an existing source does.
                    if (!propertyHasChanged) PropertyHasChanged();
                }
            }
        }

        /// <summary>
        /// Returns or sets the value of the source type
        /// </summary>
        public string SourceType
        {
            get
            {
                return Source.GetFriendlyName();
            }
            set
            {
                // Setting the current friendly name keeps the existing source object rather than
                // building a replacement.
                if (value != Source.GetFriendlyName())
                {
                    Source = SourceBase.GetReplacementSource(Source, value);
                }
            }
        }
        #endregion

        #region Event Function and Event Handler Functions:

        private void _source_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A "Source" change from the source asks the resolver chain for a replacement; an
            // unsuccessful resolve or a result that is not a SourceBase throws an
            // ApplicationException.
            if (e.PropertyName == "Source")
            {
                ResolveEventArgs re = new ResolveEventArgs(enumResolveType.SourceReplace);
                _source_Resolve(this, re);
                if (re.Success)
                {
                    if (re.Result is SourceBase)
                    {
                        // Assigning through the property rewires the handlers before "Source" is
                        // announced explicitly.
                        this.Source = (SourceBase)re.Result;
                        PropertyHasChanged("Source");
                    }
                    else
                    {
                        throw new ApplicationException("Type error");
                    }
                }
                else
                {
                    throw new ApplicationException("Resolve error");
                }
            }
            else
            {
                // Any other property change on the source is reported as a change of this field's
                // Source.
                PropertyHasChanged("Source");
            }
        }

        private void _source_Resolve(object sender, ResolveEventArgs e)
        {
            // Resolve requests from the source are re-raised with this field as the sender.
            OnResolve(this, e);
        }

        private void _source_ResultChanged(object sender, EventArgs e)
        {
            // A new result from the source only marks the field dirty.
            this.SetDirty();
        }
        #endregion

        #region Public Methods:

        public override string GetValue()
        {
            // Without a source the displayed value is "-".
            if (_source == null) return "-";
            return _source.GetText();
        }
        #endregion

        #region ISource Members

        SourceBase ISource.Source
        {
            get
            {
                return Source;
            }
            set
            {
                Source = value;
            }
        }

        /// <summary>
        /// Forwards data resolution to the current source; throws if Source is null.
        /// </summary>
        void ISource.ResolveData()
        {
            if (this != null)
            {
                ((ISource)this).Source.ResolveData();
            }
        }

        #endregion
    }
}
