using System;
using System.ComponentModel;
using System.Windows.Forms.Design;

namespace Ralnevan.Drawing.Base
{
    /// <summary>
    /// This interface defines the methods that must be implemented by an 
    /// underlying control within a control custom editor object.
    /// </summary>
    public interface IEditorCtl
    {
        /// <summary>
        /// Text placed in the control before it drops down and read back after it closes.
        /// </summary>
        string Value
        {
            get;
            set;
        }

        IWindowsFormsEditorService EditorService
        {
            set;
            get;
        }

        /// <summary>
        /// Text the control offers for evaluation. The result is written back through the
        /// write-only EvaluatedValue.
        /// </summary>
        string ValueForEvaluation { get; }

        string EvaluatedValue { set; }
        event System.EventHandler Evaluate;
    }
 
    internal interface IDelegatedValueListing
    {
        TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context);
    }

    internal interface IDelegatedConvertion
    {
        bool CanConvertTo(ITypeDescriptorContext context, Type destinationType);
        object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType);
        bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType);
        object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value);
    }

    /// <summary>
    /// A ResolveEventArgs carries one of these so the resolve handler knows what is asked.
    /// SourceResolve drives evaluation and text, and ListValues drives the standard values list.
    /// </summary>
    public enum enumResolveType
    {
        ResolveImagePath = 0,
        SourceResolve = 1,
        ListValues = 2,
        SourceReplace = 3,
        ResolveFont = 4,
        RenderBitmap = 5,
        ResolveFieldName = 6,
        AllowedChars = 7,
    }

    /// <summary>
    /// Represents the method that will handle the resolve events.
    /// </summary>
    /// <param name="e"><see cref="ResolveEventArgs"/> that contains the event data.</param>
    public delegate void ResolveHandler(object sender, ResolveEventArgs e);
}
