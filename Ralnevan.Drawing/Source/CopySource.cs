/*
 * A source, tagged "copy" by its constructor, that holds one field name as a string and is written
 * to and read from xml as the "field" attribute.
 */
using System.ComponentModel;

using Ralnevan.Drawing.Base;
using Ralnevan.Drawing.Common;

using Ralnevan.Drawing.Fields;

namespace Ralnevan.Drawing.Source
{
  [LocalizedFriendlyName("Source_Copy")]
  public class CopySource : SourceBase
  {
    private string _field = string.Empty;

    internal CopySource ( SourceFieldBase parent ) : base (parent)
    {
      this._source = "copy";
    }

    [BindableBase.PropertySortOrderAttribute(30)]
    [XmlNameMappingAttribute("field", "")]
    [DisplayName("Field")]
    [TypeConverter(typeof(StringConverterX))]
    public string Field
    {
      get { return this._field; }
      set
      {
        // Assigning the same value again does not raise a change notification.
        if (this._field != value)
        {
          this._field = value;
          this.PropertyHasChanged();
        }
      }
    }
  }
}
