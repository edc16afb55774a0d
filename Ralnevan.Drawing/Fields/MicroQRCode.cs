/*
 * Describes the Micro QRCode field in the same way as the other barcode fields. The constructor
 * picks a fixed sample source when formatter templates exist and a null source otherwise. The
 * public CellSize, Correctionlevel and Encoding setters act only on a change, recalculating the
 * size and then reporting it. Correctionlevel and Encoding get their grid choices from type
 * converters. The explicit IQrcodeXmlProperties and IStandardXmlProperties members set the same
 * fields directly for XML loading, with no resize or notification.
 */
namespace Ralnevan.Drawing.Fields
{
  using System.ComponentModel;
  using Ralnevan.Drawing.Base;

  [FriendlyName("Micro QRCode")]
  public class MicroQRCode : BarcodeBase, IQrcodeXmlProperties
  {
    protected int _cellSize = 4;
    protected string _correctionLevel = "M";
    protected int _encoding = 4;

    public MicroQRCode()
    {
      // Both branches use the same sample data; only the source type depends on whether templates
      // are loaded.
      if (Ralnevan.Drawing.Base.FormatterFunction.FormatterTemplates.Count > 0)
      {
        this.Source = new Ralnevan.Drawing.Source.FixSource(this, "123456ABCDEF");
      }
      else
      {
        this.Source = new Ralnevan.Drawing.Source.NullSource(this, "123456ABCDEF");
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
    /// Setting the same cell size again does nothing; a new one resizes the field and then reports
    /// the change.
    /// </summary>
    [DisplayName("Cell Size"), Description("Barcode cell size."), DefaultValue(4), BindableBase.PropertySortOrder(14), Category("Layout")]
    public virtual int CellSize
    {
      get
      {
        return _cellSize;
      }
      set
      {
        if (_cellSize != value)
        {
          _cellSize = value;
          ResetSize();
          PropertyHasChanged();
        }
      }
    }

    /// <summary>
    /// The converter supplies the values the property grid offers. The public name spells "level"
    /// in lower case, while the XML member is CorrectionLevel; both use the same field.
    /// </summary>
    [TypeConverter(typeof(QrCodeCorrectionLevelConverter))]
    [DisplayName("Correction level"), Description("Barcode redundancy."), BindableBase.PropertySortOrder(15), DefaultValue("M"), Category("Layout")]
    public virtual string Correctionlevel
    {
      get
      {
        return _correctionLevel;
      }
      set
      {
        if (_correctionLevel != value)
        {
          _correctionLevel = value;
          ResetSize();
          PropertyHasChanged();
        }
      }
    }

    /// <summary>
    /// An int whose listed choices come from QrCodeEncodingConverter; the default of 4 matches the
    /// XML default.
    /// </summary>
    [TypeConverter(typeof(QrCodeEncodingConverter))]
    [DisplayName("Encoding"), Description("Barcode data encoding."), BindableBase.PropertySortOrder(16), Category("Layout"), DefaultValue(4)]
    public virtual int Encoding
    {
      get
      {
        return _encoding;
      }
      set
      {
        if (_encoding != value)
        {
          _encoding = value;
          ResetSize();
          PropertyHasChanged();
        }
      }
    }
    #endregion


    #region Xml properties for serialization and deserialization

    /// <summary>
    /// The explicit members below assign backing fields directly, so loading XML triggers neither
    /// ResetSize nor PropertyHasChanged.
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
        // Builds a new Point because Point is a value type, keeping X and replacing Y.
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
    /// Always writes "barcode"; values read from XML are thrown away.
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
    /// Converts between the anchor style and its string form, with "TOP_LEFT" as the default.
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
    /// Routes through the public Symbology property, with "microqrcode" as the XML default.
    /// </summary>
    [Base.XmlNameMapping("barcode", "microqrcode")]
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
    /// Unlike the public CellSize setter, this one does not recalculate the size.
    /// </summary>
    [Base.XmlNameMapping("cellSize", 4)]
    int IQrcodeXmlProperties.CellSize
    {
      get
      {
        return _cellSize;
      }
      set
      {
        _cellSize = value;
      }
    }

    /// <summary>
    /// Stores the correction level string as given, with no validation.
    /// </summary>
    [Base.XmlNameMapping("correctionLevel", "M")]
    string IQrcodeXmlProperties.CorrectionLevel
    {
      get
      {
        return _correctionLevel;
      }
      set
      {
        _correctionLevel = value;
      }
    }

    [Base.XmlNameMapping("encoding", 4)]
    int IQrcodeXmlProperties.Encoding
    {
      get
      {
        return _encoding;
      }
      set
      {
        _encoding = value;
      }
    }

    /// <summary>
    /// Marked so the serializer descends into the source object rather than writing it as a scalar.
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
