/*
 * Base for bindable drawing objects: it raises PropertyChanged, keeps a dirty flag, and presents
 * its properties to property grids in a chosen order with localized text. Property setters in
 * subclasses call PropertyHasChanged. That call records the changed name, sets the dirty flag and
 * raises the event unless FirePropertyChangeEvent is off. The name can be read through
 * GetPropertyNameSubjectForChange only while handlers run. The filtered GetProperties sorts
 * descriptors by PropertySortOrderAttribute and wraps each in a CustomPropertyDescriptor that
 * carries localized display name, category and description attributes.
 */
using System.ComponentModel;
using System.Collections.Generic;
using System.Diagnostics;
using System;
using Ralnevan.Drawing.Localization;

namespace Ralnevan.Drawing.Base
{
    public abstract class BindableBase : INotifyPropertyChanged, ICustomTypeDescriptor
    {
        /// <summary>
        /// Starts true, so a new object counts as changed until SetClean is called.
        /// </summary>
        private bool _isDirty = true;
        /// <summary>
        /// When false, OnPropertyChanged skips the event, but PropertyHasChanged still updates the
        /// name and dirty flag; SourceBase turns it off while it evaluates trial scripts.
        /// </summary>
        private bool _firePropertyChangeEvent = true;
        
                           #region PropertyChanged Logic
        
        /// <summary>
        /// Name of the property whose change is being raised; it is set just before the event and
        /// cleared right after, so it is null outside handlers.
        /// </summary>
        private string _propertyName;

        /// <summary>
        /// Takes the name from the calling method: frame 1 is the caller, and Substring(4) strips
        /// the accessor prefix, so "set_CurrentRowByKey" becomes "CurrentRowByKey". It must
        /// therefore be called directly from a property setter; any other caller yields a wrong
        /// name.
        /// </summary>
        protected void PropertyHasChanged()
        {
            string propertyName = new StackTrace().GetFrame(1).GetMethod().Name.Substring(4);
            PropertyHasChanged(propertyName);
        }

        /// <summary>
        /// Lets PropertyChanged handlers ask which property triggered the event; returns null
        /// outside a raise.
        /// </summary>
        internal string GetPropertyNameSubjectForChange()
        {
            return this._propertyName;
        }

        /// <summary>
        /// Same as the single-argument overload, but lets the caller choose the dirty state instead
        /// of always marking the object dirty.
        /// </summary>
        protected virtual void PropertyHasChanged(string propertyName, bool isDirty)
        {
            _propertyName = propertyName;
            _isDirty = isDirty;
            OnPropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void PropertyHasChanged(string propertyName)
        {
            _propertyName = propertyName;
            _isDirty = true;
            OnPropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The event is skipped when there are no subscribers or raising is switched off; the
        /// recorded name is cleared in both cases.
        /// </summary>
        protected void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null && _firePropertyChangeEvent)
            {
                PropertyChanged(sender, e);
            }
            _propertyName = null;
        }

        internal virtual void SetDirty()
        {
            _isDirty = true;
        }

        internal virtual void SetClean()
        {
            _isDirty = false;
        }

        /// <summary>
        /// Read by SourceBase.GetText to decide whether to resolve again; it is virtual, so
        /// subclasses can report their own state.
        /// </summary>
        internal virtual bool IsDirty
        {
            get
            {
                return _isDirty;
            }
        }

        internal bool FirePropertyChangeEvent
        {
            get
            {
                return _firePropertyChangeEvent;
            }
            set
            {
                _firePropertyChangeEvent = value;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

                                #endregion


        #region Property Description

        /// <summary>
        /// Sets a property's place in the filtered GetProperties list; lower values come first, and
        /// properties without it follow all marked ones.
        /// </summary>
        public class PropertySortOrderAttribute : Attribute
        {
            private int _sortOrder;

            public PropertySortOrderAttribute(int sortOrder)
            {
                this._sortOrder = sortOrder;
            }

            public int SortOrder
            {
                get
                {
                    return this._sortOrder;
                }
                set
                {
                    this._sortOrder = value;
                }
            }
        }

        #region ICustomTypeDescriptor Members

        /// <summary>
        /// These members forward to TypeDescriptor for the runtime type, so they report class-level
        /// metadata unchanged; only the filtered GetProperties is customized.
        /// </summary>
        AttributeCollection ICustomTypeDescriptor.GetAttributes()
        {
            return TypeDescriptor.GetAttributes(GetType());
        }

        string ICustomTypeDescriptor.GetClassName()
        {
            return TypeDescriptor.GetClassName(GetType());
        }

        string ICustomTypeDescriptor.GetComponentName()
        {
            return TypeDescriptor.GetComponentName(GetType());
        }

        TypeConverter ICustomTypeDescriptor.GetConverter()
        {
            return TypeDescriptor.GetConverter(GetType());
        }

        EventDescriptor ICustomTypeDescriptor.GetDefaultEvent()
        {
            return TypeDescriptor.GetDefaultEvent(GetType());
        }

        PropertyDescriptor ICustomTypeDescriptor.GetDefaultProperty()
        {
            return TypeDescriptor.GetDefaultProperty(GetType());
        }

        object ICustomTypeDescriptor.GetEditor(Type editorBaseType)
        {
            return TypeDescriptor.GetEditor(GetType(), editorBaseType);
        }

        EventDescriptorCollection ICustomTypeDescriptor.GetEvents(Attribute[] attributes)
        {
            return TypeDescriptor.GetEvents(GetType(), attributes);
        }

        EventDescriptorCollection ICustomTypeDescriptor.GetEvents()
        {
            return TypeDescriptor.GetEvents(GetType());
        }

        /// <summary>
        /// Keys in the SortedDictionary set the order of the returned descriptors, so no two
        /// properties can share a key.
        /// </summary>
        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties(Attribute[] attributes)
        {
            PropertyDescriptorCollection propertyDescriptorCollection = TypeDescriptor.GetProperties(GetType(), attributes);
            SortedDictionary<int, PropertyDescriptor> sortedDictionary = new SortedDictionary<int, PropertyDescriptor>();
            // Unmarked properties get keys counting up toward int.MaxValue in declaration order.
            // With three unmarked properties the keys are MaxValue-3, MaxValue-2 and MaxValue-1,
            // so they keep their order after all marked ones.
            int sortIndex = propertyDescriptorCollection.Count;
            foreach (PropertyDescriptor pd in propertyDescriptorCollection)
            {
                bool hasSortAttr = false;
                foreach (Attribute attr in pd.Attributes)
                {
                    if (attr is PropertySortOrderAttribute)
                    {
                        PropertySortOrderAttribute p = attr as PropertySortOrderAttribute;
                        // A sort order that is already taken leaves hasSortAttr false, so this
                        // property falls through to an unmarked slot instead of replacing the
                        // first one.
                        if (sortedDictionary.ContainsKey(p.SortOrder))
                            break;
                        else
                            sortedDictionary.Add(p.SortOrder, pd);
                        hasSortAttr = true;
                        break;
                    }
                }
                if (!hasSortAttr)
                {
                    sortedDictionary.Add(int.MaxValue - sortIndex, pd);
                    sortIndex--;
                }
            }

            List<CustomPropertyDescriptor> customPropertyDescriptors = new List<CustomPropertyDescriptor>();
            foreach (PropertyDescriptor pd in sortedDictionary.Values)
            {

                /* Custom Property Localization */


                List<Attribute> attrs = new List<Attribute>();

                // copy new attributes into custom property descriptor (localized descriptions, category, displayname, etc).
                foreach (Attribute at in pd.Attributes)
                {
                    // Display name, category and description are swapped for localized versions
                    // keyed by component type name, property name and a suffix, e.g.
                    // "Foo.Bar.category", and the original text is passed along with the key.
                    // Other attributes are kept as they are.
                    if (at is DisplayNameAttribute)
                    {
                        string localKey = string.Format("{0}.{1}.displayName", pd.ComponentType.Name, pd.Name);
                        attrs.Add(new LocalizedDisplayNameAttribute(localKey, ((DisplayNameAttribute)at).DisplayName));
                        continue;
                    }
                    else if (at is CategoryAttribute)
                    {
                        string localCategoryKey = string.Format("{0}.{1}.category", pd.ComponentType.Name, pd.Name);
                        attrs.Add(new LocalizedCategoryAttribute(localCategoryKey, ((CategoryAttribute)at).Category));
                        continue;
                    }
                    else if (at is DescriptionAttribute)
                    {
                        string localDescriptionKey = string.Format("{0}.{1}.description", pd.ComponentType.Name, pd.Name);
                        attrs.Add(new LocalizedDescriptionAttribute(localDescriptionKey, ((DescriptionAttribute)at).Description));
                        continue;
                    }
                    attrs.Add(at);
                }

                // Bool and enum properties also get localized converters; other types keep their
                // existing converter.
                if(pd.PropertyType == typeof(bool))
                    attrs.Add(new TypeConverterAttribute(typeof(LocalizedBooleanConverter)));
                else if (pd.PropertyType.IsEnum)
                    attrs.Add(new TypeConverterAttribute(typeof(LocalizedEnumConverter)));
                
                // The wrapper is bound to this instance and the original descriptor, with the
                // rebuilt attribute array.
                CustomPropertyDescriptor p = new CustomPropertyDescriptor(this, pd, attrs.ToArray());

                customPropertyDescriptors.Add(p);
            }

            return new PropertyDescriptorCollection(customPropertyDescriptors.ToArray());
        }

        /// <summary>
        /// The parameterless overload returns plain descriptors, with no sort order or
        /// localization.
        /// </summary>
        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties()
        {
            return TypeDescriptor.GetProperties(GetType());
        }

        /// <summary>
        /// Every descriptor reads and writes values on this object itself.
        /// </summary>
        object ICustomTypeDescriptor.GetPropertyOwner(PropertyDescriptor pd)
        {
            return this;
        }

        #endregion

        #endregion
    }
}
