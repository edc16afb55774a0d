/*
 * Describes the JAN8 barcode field. The constructor gives it a fixed sample data source when
 * formatter templates exist and a null source otherwise. The public properties feed the property
 * grid: their setters act only when the value changes, recalculating the size and then reporting
 * the change. The explicit XML interface members read and write the same backing fields directly,
 * so loading from XML neither resizes the field nor raises notifications. Height is a float in the
 * grid but an int in XML.
 */
namespace Ralnevan.Drawing.Fields
{
  using System.ComponentModel;
  using Ralnevan.Drawing.Base;

  [FriendlyName("JAN8")]
  public class Jan8 : BarcodeBase, IEanUpcBooklandFieldXmlProperties
  {
    protected float _height = 50;
    protected int _narrowWidth = 2;
    protected bool _humanReadable = true;

    public Jan8()
    {
      // Both branches seed the source with the same sample data; only the source type depends on
      // whether templates are loaded.
      if (Ralnevan.Drawing.Base.FormatterFunction.FormatterTemplates.Count > 0)
      {
        this.Source = new Ralnevan.Drawing.Source.FixSource(this, "49012347");
      }
      else
      {
        this.Source = new Ralnevan.Drawing.Source.NullSource(this, "49012347");
      }
    }

    #region Serialization properties

    #region Barcodefield
    public override string Symbology
    {
      get
      {
        return base.Symbology;
      }
      set
      {
        base.Symbology = value;
      }
    }

    /// <summary>
    /// The order is fixed: store the value, recalculate the size, then report the change. Assigning
    /// an equal value does nothing.
    /// </summary>
    [DefaultValue(50), DisplayName("Height"), Description("Barcode height."), BindableBase.PropertySortOrder(14), Category("Layout")]
    public virtual float Height
    {
      get
      {
        return _height;
      }
      set
      {
        if (_height != value)
        {
          _height = value;
          ResetSize();
          PropertyHasChanged();
        }
      }
    }

    [Category("Layout"), Description("Barcode X dimension."), DisplayName("Narrow width"), DefaultValue(2), BindableBase.PropertySortOrder(15)]
    public virtual int NarrowWidth
    {
      get
      {
        return _narrowWidth;
      }
      set
      {
        if (_narrowWidth != value)
        {
          _narrowWidth = value;
          ResetSize();
          PropertyHasChanged();
        }
      }
    }

    [DefaultValue(true), DisplayName("Human readable"), Description("Enable human readable."), BindableBase.PropertySortOrder(16), Category("Layout")]
    public virtual bool HumanReadable
    {
      get
      {
        return _humanReadable;
      }
      set
      {
        if (_humanReadable != value)
        {
          _humanReadable = value;
          ResetSize();
          PropertyHasChanged();
        }
      }
    }
    #endregion

    #region Xml properties for serialization and deserialization

    /// <summary>
    /// Each explicit member below reads or writes its backing field directly, skipping ResetSize
    /// and PropertyHasChanged.
    /// </summary>
    [Base.XmlNameMapping("name", "")]
    string IStandardXmlProperties.Name
    {
      get
      {
        return _name;
      }
      set
      {
        _name = value;
      }
    }

    [Base.XmlNameMapping("vPos", 100)]
    int IStandardXmlProperties.VPosition
    {
      get
      {
        return _location.Y;
      }
      set
      {
        // Point is a value type, so a new point is built with X kept and Y replaced.
        _location = new System.Drawing.Point(_location.X, value);
      }
    }

    [Base.XmlNameMapping("hPos", 100)]
    int IStandardXmlProperties.HPosition
    {
      get
      {
        return _location.X;
      }
      set
      {
        _location = new System.Drawing.Point(value, _location.Y);
      }
    }

    /// <summary>
    /// Always writes "barcode"; the setter throws away whatever the XML holds.
    /// </summary>
    [Base.XmlNameMapping("fieldtype", "")]
    string IStandardXmlProperties.FieldType
    {
      get
      {
        return "barcode";
      }
      set
      {
      }
    }

    [Base.XmlNameMapping("visible", "true")]
    bool IStandardXmlProperties.Visible
    {
      get
      {
        return _visible;
      }
      set
      {
        _visible = value;
      }
    }

    [Base.XmlNameMapping("dir", 0)]
    int IBarcodeXmlProperties.Dir
    {
      get
      {
        return (int)_direction;
      }
      set
      {
        _direction = value;
      }
    }

    /// <summary>
    /// Anchor is turned into a string and back through the TranslateAnchor overloads, with
    /// "TOP_LEFT" as the XML default.
    /// </summary>
    [Base.XmlNameMapping("anchor", "TOP_LEFT")]
    string IBarcodeXmlProperties.Anchor
    {
      get
      {
        return TranslateAnchor(_anchorStyle);
      }
      set
      {
        _anchorStyle = TranslateAnchor(value);
      }
    }

    /// <summary>
    /// Goes through the public Symbology property, so the base class handles the symbology value.
    /// </summary>
    [Base.XmlNameMapping("barcode", "jan8")]
    string IBarcodeXmlProperties.BarcodeType
    {
      get
      {
        return this.Symbology;
      }
      set
      {
        this.Symbology = value;
      }
    }

    /// <summary>
    /// The int cast truncates the float height, so a height of 50.7 is written as 50.
    /// </summary>
    [Base.XmlNameMapping("height", 50)]
    int IEanUpcBooklandFieldXmlProperties.Height
    {
      get
      {
        return (int)_height;
      }
      set
      {
        _height = value;
      }
    }

    [Base.XmlNameMapping("narrowWidth", 2)]
    int IEanUpcBooklandFieldXmlProperties.NarrowWidth
    {
      get
      {
        return _narrowWidth;
      }
      set
      {
        _narrowWidth = value;
      }
    }

    [Base.XmlNameMapping("humanreadable", true)]
    bool IEanUpcBooklandFieldXmlProperties.HumanReadable
    {
      get
      {
        return _humanReadable;
      }
      set
      {
        _humanReadable = value;
      }
    }
    /// <summary>
    /// XmlTraverse makes the serializer walk into the source object itself.
    /// </summary>
    [Base.XmlTraverse]
    Base.SourceBase IDataXmlProperties.Source
    {
      get
      {
        return this.Source;
      }
      set
      {
        this.Source = value;
      }
    }
    #endregion

    #endregion

  }

}
