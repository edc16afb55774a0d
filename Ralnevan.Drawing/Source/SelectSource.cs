/*
 * Defines the select data source: a field source with a prompt, a list held as one string, and an
 * index, each raising a property change only when its value actually changes. The XmlNameMapping
 * attributes give the XML names and defaults of these properties, and PropertySortOrder 30 to 32
 * sets their display order.
 */
namespace Ralnevan.Drawing.Source
{
    using Ralnevan.Drawing.Base;
    using System;
    using System.ComponentModel;

    [LocalizedFriendlyName("Source_Select")]
    public class SelectSource : SourceBase
    {
        private string _list = "1,2,3,4,5";
        private string _prompt = "Prompt";
        /// <summary>
        /// Starts at 1, the same default the index XML mapping declares.
        /// </summary>
        private int _index = 1;

        internal SelectSource(SourceFieldBase parent)
            : base(parent)
        {
            // select is the source name that Format.Create maps to this class.
            this._source = "select";
        }

        [BindableBase.PropertySortOrder(30), DisplayName("Prompt"), XmlNameMapping("prompt", "")]
        public string Prompt
        {
            get
            {
                return this._prompt;
            }
            set
            {
                if (this._prompt != value)
                {
                    this._prompt = value;
                    this.PropertyHasChanged();
                }
            }
        }

        [BindableBase.PropertySortOrder(31), XmlNameMapping("list", ""), DisplayName("List")]
        public string List
        {
            get
            {
                return this._list;
            }
            set
            {
                if (this._list != value)
                {
                    this._list = value;
                    this.PropertyHasChanged();
                }
            }
        }

        [XmlNameMapping("index", 1), DisplayName("Index"), BindableBase.PropertySortOrder(32)]
        public int Index
        {
            get
            {
                return this._index;
            }
            set
            {
                if (this._index != value)
                {
                    this._index = value;
                    this.PropertyHasChanged();
                }
            }
        }
    }
}
