/*
 * Declares the contracts that label fields implement. IField is the public contract a designer
 * surface uses for each field: drawing at a zoom level, hit testing the body and its sizing and
 * rotate handles, selection and drag, size and rotate state, XML round-tripping, and getting or
 * setting properties by name. The internal *XmlProperties interfaces are flat sets of scalar
 * properties for each kind of field. Fields implement them explicitly and tag each member with an
 * XML name and a default, as Jan8 and MicroQRCode do. IStandardXmlProperties carries the values
 * every field shares; IDataXmlProperties adds the data Source for fields that print data;
 * IBarcodeXmlProperties adds barcode type, anchor and direction.
 */
namespace Ralnevan.Drawing
{
  #region Using Directives

  using System.ComponentModel;
  using System.Drawing;
  using System.Text;
  using System;

  #endregion

  #region Interfaces

  #region IBarcodeXmlProperties
  /// <summary>
  /// Anchor is carried as a string and Dir as an int. Implementers convert to and from their anchor
  /// style and direction fields.
  /// </summary>
  internal interface IBarcodeXmlProperties : IStandardXmlProperties, IDataXmlProperties
  {
    string BarcodeType { get; set; }

    string Anchor { get; set; }

    int Dir { get; set; }

  }
  #endregion


  #region IBitmapTextXmlProperties
  /// <summary>
  /// FontType has only a getter, so it can be written to XML but never set from it.
  /// </summary>
  internal interface IBitmapTextXmlProperties : IStandardXmlProperties, IDataXmlProperties
  {
    string FontType { get; }

    string Anchor { get; set; }

    int Dir { get; set; }

    string Font { get; set; }

    int VMag { get; set; }

    int HMag { get; set; }

  }
  #endregion


  #region IBoxXmlProperties
  /// <summary>
  /// A box has width, height and outline thickness but no data source.
  /// </summary>
  internal interface IBoxXmlProperties : IStandardXmlProperties
  {
    string Anchor { get; set; }

    int Width { get; set; }

    int Height { get; set; }

    int Thickness { get; set; }

  }
  #endregion


  #region ICircleXmlProperties
  /// <summary>
  /// A circle is sized by a single diameter.
  /// </summary>
  internal interface ICircleXmlProperties : IStandardXmlProperties
  {
    string Anchor { get; set; }

    int Diameter { get; set; }

    int Thickness { get; set; }

  }
  #endregion


  #region ICode128XmlProperties
  /// <summary>
  /// IStandardXmlProperties and IDataXmlProperties are already inherited through
  /// IBarcodeXmlProperties, so listing them again adds no members. The same holds for the other
  /// barcode interfaces below.
  /// </summary>
  internal interface ICode128XmlProperties : IBarcodeXmlProperties, IStandardXmlProperties, IDataXmlProperties
  {
    int Height { get; set; }

    int NarrowWidth { get; set; }

    bool HumanReadable { get; set; }

  }
  #endregion

  #region ICode39CodabarI2Of5XmlProperties
  internal interface ICode39CodabarI2Of5XmlProperties : IBarcodeXmlProperties, IStandardXmlProperties, IDataXmlProperties
  {
    int Height { get; set; }

    string BarRatio { get; set; }

    int NarrowWidth { get; set; }

    bool HumanReadable { get; set; }

  }
  #endregion

  #region IDataXmlProperties
  /// <summary>
  /// Implementers mark Source with XmlTraverse, so serialization descends into the source object
  /// rather than writing it as a scalar.
  /// </summary>
  internal interface IDataXmlProperties
  {
    Ralnevan.Drawing.Base.SourceBase Source { get; set; }
  }
  #endregion


  #region IDatamatrixXmlProperties
  internal interface IDatamatrixXmlProperties : IBarcodeXmlProperties, IStandardXmlProperties, IDataXmlProperties
  {
    int CellSize { get; set; }

  }
  #endregion


  #region IEanUpcBooklandFieldXmlProperties
  internal interface IEanUpcBooklandFieldXmlProperties : IBarcodeXmlProperties, IStandardXmlProperties, IDataXmlProperties
  {
    int Height { get; set; }

    int NarrowWidth { get; set; }

    bool HumanReadable { get; set; }

  }
  #endregion

  #region IEanUpcCompositeXmlProperties
  internal interface IEanUpcCompositeXmlProperties : IBarcodeXmlProperties, IStandardXmlProperties, IDataXmlProperties
  {
    int NarrowWidth { get; set; }

  }
  #endregion

  #region IEllipseXmlProperties
  internal interface IEllipseXmlProperties : IStandardXmlProperties
  {
    string Anchor { get; set; }

    int Width { get; set; }

    int Height { get; set; }

    int Thickness { get; set; }

  }
  #endregion

  #region IField
  /// <summary>
  /// Direction is a float here, while the XML interfaces carry an integer Dir. Size has only a
  /// getter, unlike IMovable, so sizing happens through Sizing with a handle.
  /// </summary>
  public interface IField
  {
    string Name { get; set; }

    System.Drawing.Point Location { get; set; }

    System.Drawing.Size Size { get; }

    enumAnchorStyles AnchorStyle { get; set; }

    float Direction { get; set; }

    bool Visible { get; set; }

    bool Locked { get; set; }

    string WriteXml();

    void ReadXml(string xml);

    /// <summary>
    /// The zoom factor scales the drawing.
    /// </summary>
    void Draw(Graphics dc, float zoom);

    bool HitTest(Point point);

    /// <summary>
    /// Returns which sizing handle, if any, lies under the point. The result is passed to Sizing as
    /// the handle argument.
    /// </summary>
    enumHandleID HitTestSizingEars(Point point);

    /// <summary>
    /// Rotate handles are tested separately from sizing handles; the result feeds Rotate.
    /// </summary>
    enumHandleID HitTestRotateEars(Point point);

    Rectangle BoundingRect { get; }

    Region BoundingRegion { get; }

    /// <summary>
    /// Gives the area to repaint after the field changes.
    /// </summary>
    Region GetInvalidRegion();

    bool IsSelected { get; set; }

    event EventHandler IsSelectedChanged;

    bool IsDirty { get; }

    /// <summary>
    /// The offset between the mouse and the field while it is dragged.
    /// </summary>
    Point MouseOffset { get; set; }

    bool IsDragged { get; set; }

    bool IsSized { get; set; }

    bool IsRotated { get; set; }

    void Sizing(Point point, enumHandleID handle);

    void Rotate(Point point, enumHandleID handle);

    /// <summary>
    /// Switches the field between its sizing modes.
    /// </summary>
    void ToggleSizingMode();

    event Ralnevan.Drawing.Base.ResolveHandler ResolveEvent;

    /// <summary>
    /// The overload without arguments returns the field's value as a string; the other reads a
    /// named property as an object.
    /// </summary>
    string GetValue();

    object GetValue(string propertyName);

    void SetValue(string propertyName, object value);

    event PropertyChangedEventHandler PropertyChanged;
  }
  #endregion

  #region IGs1128CompositeXmlProperties
  internal interface IGs1128CompositeXmlProperties : IBarcodeXmlProperties, IStandardXmlProperties, IDataXmlProperties
  {
    int Height { get; set; }

    int NarrowWidth { get; set; }

  }
  #endregion

  #region IGs1128XmlProperties
  internal interface IGs1128XmlProperties : IBarcodeXmlProperties, IStandardXmlProperties, IDataXmlProperties
  {
    int Height { get; set; }

    int NarrowWidth { get; set; }

    bool HumanReadable { get; set; }

    bool HumanReadableBelow { get; set; }

  }
  #endregion

  #region IGs128DatabarXmlProperties
  internal interface IGs128DatabarXmlProperties : IBarcodeXmlProperties, IStandardXmlProperties, IDataXmlProperties
  {
    int NarrowWidth { get; set; }

  }
  #endregion

  #region IImageFieldXmlProperties
  internal interface IImageFieldXmlProperties : IStandardXmlProperties, IDataXmlProperties
  {
    string Anchor { get; set; }

    int VMag { get; set; }

    int HMag { get; set; }

    int Width { get; set; }

    int Height { get; set; }

  }
  #endregion

  #region ILineXmlProperties
  /// <summary>
  /// A line is described by horizontal and vertical deltas instead of width and height, and has no
  /// anchor.
  /// </summary>
  internal interface ILineXmlProperties : IStandardXmlProperties
  {
    int HDelta { get; set; }

    int VDelta { get; set; }

    int Thickness { get; set; }

  }
  #endregion

  #region IMaxiCodeXmlProperties
  internal
  interface IMaxiCodeXmlProperties : IBarcodeXmlProperties, IStandardXmlProperties, IDataXmlProperties
  {
    int Number { get; set; }

    int MaxNumber { get; set; }

  }
  #endregion

  #region IMovable
  /// <summary>
  /// Unlike IField, Size here can be set, and moves are reported through LocationChanged.
  /// </summary>
  public interface IMovable
  {
    Point Location { get; set; }

    Point Origin { get; set; }

    float Direction { get; set; }

    Size Size { get; set; }

    bool Visible { get; set; }

    event EventHandler<LocationChangedEventArgs> LocationChanged;
  }
  #endregion

  #region IPdf417XmlProperties
  internal interface IPdf417XmlProperties : IBarcodeXmlProperties, IStandardXmlProperties, IDataXmlProperties
  {
    int Rows { get; set; }

    int Columns { get; set; }

    int SecurityLevel { get; set; }

    bool Truncate { get; set; }

    int CellWidth { get; set; }

    int CellHeight { get; set; }

  }
  #endregion

  #region IQrcodeXmlProperties
  internal interface IQrcodeXmlProperties : IBarcodeXmlProperties, IStandardXmlProperties, IDataXmlProperties
  {
    int CellSize { get; set; }

    string CorrectionLevel { get; set; }

    int Encoding { get; set; }

  }
  #endregion

  #region IScalableTextXmlProperties
  internal interface IScalableTextXmlProperties: IStandardXmlProperties, IDataXmlProperties
  {
    string Anchor { get; set; }

    int Dir { get; set; }

    string FontName { get; set; }

    float FontSize { get; set; }
  }
  #endregion

  #region ISource
  /// <summary>
  /// A field that carries data exposes its source and re-reads that data on demand through
  /// ResolveData.
  /// </summary>
  public interface ISource
  {
    Ralnevan.Drawing.Base.SourceBase Source { get; set; }

    void ResolveData();
  }
  #endregion

  #region IStandardXmlProperties
  /// <summary>
  /// Implementers map HPosition and VPosition onto the X and Y of the field's location.
  /// </summary>
  internal interface IStandardXmlProperties
  {
    string Name { get; set; }

    int HPosition { get; set; }

    int VPosition { get; set; }

    string FieldType { get; set; }

    bool Visible { get; set; }

  }
  #endregion

  #endregion
}
