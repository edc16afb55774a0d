/*
 * Four edge identifiers numbered 0 to 3, plus a delegate returning evaluated field text.
 */
namespace Ralnevan.Drawing
{
  using System;

  public enum Edge
  {
    Left = 0,
    Right = 1,
    Top = 2,
    Bottom = 3
  }

  public delegate String EvaluateFieldDataDelegate(object sender, EventArgs e);
}
