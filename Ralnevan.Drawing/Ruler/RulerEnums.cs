/*
 * Enumerations for the ruler: Win32 mouse message identifiers, orientation, alignment and scale
 * unit choices.
 */
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace Ralnevan.Drawing.Ruler
{
    /// <summary>
    /// Identifies a Win32 mouse message.
    /// </summary>
    internal enum Msg
    {
        WM_MOUSEMOVE = 0x200,
        /// <summary>
        /// These are the standard Win32 values for the mouse leaving the client area and the
        /// non-client area.
        /// </summary>
        WM_MOUSELEAVE = 0x2A3,
        WM_NCMOUSELEAVE = 0x2A2
    }

    public enum enumOrientation
    {
      orHorizontal,
      orVertical,
      orHorizontalRev,
      orVerticalRev,
    }
    
    public enum enumRulerAlignment
    {
      raTopOrLeft,
      raMiddle,
      raBottomOrRight
    }

    public enum enumScaleMode
    {
        smPoints,
        smPixels,
        smCentimetres,
        smInches,
        smMillimetres,
    }
    
    
}
