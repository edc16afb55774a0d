/*
 * Links a drawing object to a named table and tracks its current row, both by key and by a
 * zero-based index that is shown one-based. The resolve handler given at construction serves the
 * list of values for a dropdown. That handler also passes to new links made from strings, so links
 * created from text share it.
 */
using System;
using System.ComponentModel;
using Ralnevan.Drawing.Base;
using ResolveEventArgs = Ralnevan.Drawing.Base.ResolveEventArgs;

namespace Ralnevan.Drawing
{
    public class TableLink : BindableBase, IDelegatedValueListing
    {
        private ResolveHandler _resolveHandler;
        private string _tableName;
        private string _currentRowByKey;      
        private int _currentRowByIndex;

        /// <summary>
        /// The row index starts at 0; the handler is kept for value listing and passed on to links
        /// made by ConvertFrom.
        /// </summary>
        internal TableLink(string tableName, string tableCurrentRowKey, ResolveHandler resolveHandler)
        {
            this._tableName = tableName;
            this._currentRowByKey = tableCurrentRowKey;
            this._resolveHandler = resolveHandler;
        }

        [Browsable(false)]
        [Description("Name of associated table")]
        [DisplayName("Table Name")]
        public string TableName
        {
            get { return this._tableName; }
            // Unlike the row setters, this raises no change notification.
            set { this._tableName = value; }
        }


        [Description("Current row key")]
        [Browsable(false)]
        [DisplayName("Current row")]
        [TypeConverter(typeof(StringConverterX))]
        public string CurrentRowByKey
        {
            get
            {
                return this._currentRowByKey;
            }
            set
            {
                if (this._currentRowByKey != value)
                { 
                    this._currentRowByKey = value;
                    this.PropertyHasChanged();
                }
            }
        }        

        [Browsable(true)]
        [TypeConverter(typeof(StringConverterX)), 
        Description("Current row index"), 
        DisplayName("Current row index")]
        public string CurrentRowByIndex
        {
            // Shown one-based: a stored 0 displays as "1", and entering "3" stores 2. Text that is
            // not a number is ignored, and a valid number raises a change even when the index is
            // unchanged.
            get { return (_currentRowByIndex + 1).ToString(); }
            set
            { 
                int index;
                if(int.TryParse(value, out index)) 
                { 
                    _currentRowByIndex = index - 1; 
                    PropertyHasChanged(); 
                }             
            }
        }

        /// <summary>
        /// Raw zero-based index, hidden from the grid; it notifies only on an actual change.
        /// </summary>
        [Browsable(false), DisplayName("Current index"), Description("Current row index"), TypeConverter(typeof(StringConverterX))]
        public int CurrentRowNumberByIndex
        {
            get { return this._currentRowByIndex; }
            set
            {
                if (this._currentRowByIndex != value)
                {
                    this._currentRowByIndex = value;
                    this.PropertyHasChanged();
                }
            }
        }

        /// <summary>
        /// Shows the table name, or null when none is set.
        /// </summary>
        public override string ToString()
        {
            return this.TableName;
        }
        #region Value Listing

        /// <summary>
        /// Calls the handler directly with a ListValues request. Any array result is wrapped and a
        /// ready collection is returned as is; a successful result of another type gives null. An
        /// unsuccessful resolve throws the exception it reported, and a missing handler throws.
        /// </summary>
        public TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            if (this._resolveHandler != null)
            {
                ResolveEventArgs e = new ResolveEventArgs(enumResolveType.ListValues, context);
                this._resolveHandler(this, e);
                if (e.Success)
                {
                    if (e.Result is Array)
                    {
                        return new TypeConverter.StandardValuesCollection((Array)e.Result);
                    }
                    else if (e.Result is TypeConverter.StandardValuesCollection)
                    {
                        return (TypeConverter.StandardValuesCollection)e.Result;
                    }
                }
                else
                {
                    throw e.Exception;
                }
            }
            else
            {
                throw new ApplicationException("No resolve handler.");

            }
            return null;
        }

        public bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the value unchanged; no conversion to string takes place here.
        /// </summary>
        public object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            return value;
        }

        public bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(TableLink) || sourceType == typeof(string))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// A string becomes a new link to that table name with no row key and this link's handler;
        /// other values are returned as they are.
        /// </summary>
        public object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            if (value is string)
            {
                return new TableLink((string)value, null, _resolveHandler);
            }
            return value;
        }

        #endregion
    }
}
