/*
 * Declares the text and text-box XML property contracts, plus public enums for units, anchor
 * positions and handle identifiers. Both interfaces inherit the standard and data property sets,
 * and the text-box one adds size, rows, delimiter, hyphen, alignment, margins, style and fit.
 */
using System;

namespace Ralnevan.Drawing
{
    internal interface ITextXmlProperties : IStandardXmlProperties, IDataXmlProperties
    {
        #region Properties
        string Anchor { get; set; }
        int Dir { get; set; }
        string FontType { get; }
        string FontName { get; set; }
        float FontSize { get; set; }
        int VMag { get; set; }
        int HMag { get; set; }
        #endregion
    }

    /// <summary>
    /// Redeclares every member of ITextXmlProperties instead of inheriting it. A text-box
    /// implementation therefore does not satisfy ITextXmlProperties, and the shared members must be
    /// kept in step by hand.
    /// </summary>
    internal interface ITextBoxXmlProperties : IStandardXmlProperties, IDataXmlProperties
    {
        #region Properties
        string Anchor { get; set; }
        int Dir { get; set; }
        string FontType { get; }
        string FontName { get; set; }
        float FontSize { get; set; }
        int VMag { get; set; }
        int HMag { get; set; }
        int Width { get; set; }
        int Height { get; set; }
        int Rows { get; set; }
        string Delimiter { get; set; }
        string Hyphen { get; set; }
        string Align { get; set; }
        int TopMargin { get; set; }
        int BottomMargin { get; set; }
        int LeftMargin { get; set; }
        int RightMargin { get; set; }
        string Style { get; set; }
        bool Fit { get; set; }
        #endregion
    }

    /// <summary>
    /// The display text for the members comes from the LocalizedEnumConverter type converter.
    /// </summary>
    [Serializable, System.ComponentModel.TypeConverterAttribute(typeof(Localization.LocalizedEnumConverter))]
    public enum Unit
    {
        /// <summary>
        /// Mílímetres. Linear measurement, 1mm = 1/1,000 of a metre.
        /// </summary>
        Millimetres = 0,
        /// <summary>
        /// Inches. Linear measurement, 72 points (i.e. points where 
        /// 1 point is 1/72 of an inch) per inch.
        /// </summary>
        Inches,
        /// <summary>
        /// Dots. Linear measurement, 1 dot = 1 pixel.
        /// </summary>
        Dots,
    };

    public enum enumAnchorStyles
    {
        /// <summary>
        /// None is -1, so TopLeft is 0 and BottomRight is 11, running row by row (top, mid, base,
        /// bottom) and left to right.
        /// </summary>
        None = -1,
        TopLeft,
        TopCenter,
        TopRight,
        MidLeft,
        MidCenter,
        MidRight,
        BaseLeft,
        BaseCenter,
        BaseRight,
        BottomLeft,
        BottomCenter,
        BottomRight
    };

    public enum enumHandleID
    {
        /// <summary>
        /// Empty is -1, so the eight edge and corner handles take 0 to 7 clockwise from TopLeft,
        /// and Rotate is 8.
        /// </summary>
        Empty = -1,
        TopLeft,
        TopCenter,
        TopRight,
        MidRight,
        BottomRight,
        BottomCenter,
        BottomLeft,
        MidLeft,
        Rotate
    }
}
