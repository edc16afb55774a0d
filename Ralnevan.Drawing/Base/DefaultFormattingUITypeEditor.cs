/*
 * Provides a drop-down property-grid editor for a formatter string that owns no editing control of
 * its own. EditValue takes the FormatterFunction being edited, remembers its Parent, and raises
 * the static InitPropertyEditor event so that a subscriber supplies the control through the event
 * args. That control is loaded with the current string and shown in the drop-down; when it closes,
 * its Value becomes the result. While it is open, the control's Evaluate event runs
 * _editorCtl_Evaluate, which briefly puts the candidate format on the parent's formatter, asks the
 * parent for the evaluated text, and then restores the original formatter state. A handler must be
 * attached to InitPropertyEditor before any edit, or the edit throws.
 */
namespace Ralnevan.Drawing.Base
{
  using System;
  using System.Drawing.Design;
  using System.Windows.Forms.Design;
  using System.ComponentModel;
  using System.Windows.Forms;

  public class DefaultFormattingUITypeEditor : UITypeEditor
  {

    #region variables
    /// <summary>
    /// The control handed back by the InitPropertyEditor subscriber, kept in a field so the
    /// Evaluate handler can read the candidate format from it and write the preview back into it.
    /// </summary>
    private IEditorCtl _editorCtl;
    /// <summary>
    /// The SourceBase that owns the edited FormatterFunction; its Formatter is overwritten for the
    /// length of each evaluation and then restored.
    /// </summary>
    private SourceBase _parent;
    private string _propertyName;
    /// <summary>
    /// Each entry packs three bracketed parts: a format pattern, a sample output, and a
    /// description. Some descriptions contain their own bracketed ranges such as [01,31], so a
    /// parser cannot treat the first closing bracket after the sample as the end of the entry.
    /// </summary>
    private string[] dateFormats = new string[] { "[%a][Tue][The locale's abbrivated weekday name. Locale is set in printer setup (Regional/Language/Locale).]",
      "[%A][Tuesday][The locale's full weekday name. Locale is set in printer setup (Regional/Language/Locale).]",
      "[%b][Nov][The locale's abbreviated month name. Locale is set in printer setup (Regional/Language/Locale).]",
      "[%B][November][The locale's full month name. Locale is set in printer setup (Regional/Language/Locale).]",
      "[%OB][November][The locale's alternative full month name (usually a capitalized version for beginning sentences, in case of locales that have lower case names for month). Locale is set in printer setup (Regional/Language/Locale).]",
      "[%e %OB %Y][25 November 2008][The locale's appropriate date representation. Locale is set in printer setup (Regional/Language/Locale).]",
      "[%C][20][The year divided by 100 and truncated to an integer, as a decimal number [00,99].]",
      "[%d][25][The day of the month as a decimal number [01,31].]",
      "[%D][11/25/08][Month as a decimal number [01,12],the day of the month as a decimal number [01,31] and the last two digits of the year as a decimal number [00,99] all separeted by a '/'.]",
      "[%e][25][The day of the month as a decimal number [1,31], as single digit is preceded by a space.]",
      "[%F][2008-11-25][ISO 8601:2000 standard format.]",
      "[%j][330][The day of the year as a decimal number [001,366].]",
      "[%m][11][The month as a decimal number [01,12].]",
      "[%u][2][The weekday as a decimal number [1,7], 1 representing Monday.]",
      "[%U][47][The week number of the year as a decimal number [00,53]. The first Sunday in January is the first day of week 1; days in the new year before this are in week 0.]",
      "[%v][25-Nov-2008][The day of the month as a decimal number [1,31], as single digit is preceded by a space, the locale's abbreviated month name and the year as a decimal number all separated by a '-'. Locale is set in printer setup (Regional/Language/Locale).]",
      "[%V][48][The week day number of the year as a decimal number [01,53].If December 29th,30th or 31st is a Monday, it and the following days are part of week 1 of the following year.]",
      "[%w][2][The weekday as a decimal number [0,6], with 0 representing Sunday.]",
      "[%W][47][The wek number of the year as a decimal number [00,53]. The first Monday of January is the forst day of week 1; days in the new year before are in week 0.]",
      "[%x][25/11/2008][The locale's appropriate date representation. Locale is set in printer setup (Regional/Language/Locale).]",
      "[%y][08][The last two digits of the year as a decimal number [00,99].]",
      "[%Y][2008][The year as a decimal number.]",
      "[%e%m%y][251108][ddmmyy]",
      "[%e/%m/%y][25/11/08][dd/mm/yy]",
      "[%e-%m-%y][25-11-08][dd-mm-yy]",
      "[%e.%m.%y][25.11.08][dd.mm.yy]",
      "[%m%e%y][112508][mmddyy]",
      "[%m/%e/%y][11/25/08][mm/dd/yy]",
      "[%m-%e-%y][11-25-08][mm-dd-yy]",
      "[%m.%e.%y][11.25.08][mm.dd.yy]",
      "[%y%m%e][081125][yymmdd]",
      "[%y/%m/%e][08/11/25][yy/mm/dd]",
      "[%y-%m-%e][08-11-25][yy-mm-dd]",
      "[%y.%m.%e][08.11.25][yy.mm.dd]",
      "[%e%m%Y][25112008][ddmmyyyy]",
      "[%e/%m/%Y][25/11/2008][dd/mm/yyyy]",
      "[%e-%m-%Y][25-11-2008][dd-mm-yyyy]",
      "[%e.%m.%Y][25.11.2008][dd.mm.yyyy]",
      "[%m%e%Y][11252008][mmddyyyy]",
      "[%m/%e/%Y][11/25/2008][mm/dd/yyyy]",
      "[%m-%e-%Y][11-25-2008][mm-dd-yyyy]",
      "[%m.%e.%Y][11.25.2008][mm.dd.yyyy]",
      "[%Y%m%e][20081125][yyyymmdd ]",
      "[%Y/%m/%e][2008/11/25][yyyy/mm/dd]",
      "[%Y-%m-%e][2008-11-25][yyyy-mm-dd]",
      "[%Y.%m.%e][2008.11.25][yyyy.mm.dd]"
    };
    /// <summary>
    /// Time patterns in the same three-part bracketed layout as dateFormats.
    /// </summary>
    private string[] timeFormats = new string[] {"[%H][20][The hour (24-hour clock) as a decimal number [00,23].]",
      "[%I][08][The hour (12-hour clock) asa decimal number [01,12].]",
      "[%k][20][The hour (24-hour clock),formatted with leading spaces if single digit [0,23].]",
      "[%l][ 8][The hour (12-hour clock),formatted with leading spaces if single digit [1,12].]",
      "[%M][32][The minute as a decimal number [0,59].]",
      "[%p][PM][The locale's equivalent of either a.m or p.m. Locale is set in printer setup (Regional/Language/Locale).]",
      "[%r][08:32:04 PM][The time in the locale's a.m. and p.m. notation. Locale is set in printer setup (Regional/Language/Locale).]",
      "[%R][20:32][The time in 24-hour notation (hour:minute).]",
      "[%s][1227641524][The time in seconds from EPOCH (1970-01-01 00:00:00).]",
      "[%S][04][The second as a decimal number [00,60].]",
      "[%T][20:32:04][The hour (24-hour clock) as a decimal number [00,23],the minute as a decimal number [0,59] and the second as a decimal number [00,60] separated by a ':'.]",
      "[%X][20:32:04][The locale's appropriate time representation. Locale is set in printer setup (Regional/Language/Locale).]",
      "[%H:%M][20:32][24 hour format HH:MM]",
      "[%H/%M][20/32][24 hour format HH/MM]",
      "[%H-%M][20-32][24 hour format HH-MM]",
      "[%H.%M][20.32][24 hour format HH.MM]",
      "[%H:%M:%S][20:32:04][24 hour format HH:MM:SS]",
      "[%H/%M/%S][20/32/04][24 hour format HH/MM/SS]",
      "[%H-%M-%S][20-32-04][24 hour format HH-MM-SS]",
      "[%H.%M.%S][20.32.04][24 hour format HH.MM.SS]",
      "[%I:%M %p][08:32 PM][12 hour clock HH:MM AM/PM]",
      "[%I/%M %p][08/32 PM][12 hour clock HH/MM AM/PM]",
      "[%I-%M %p][08-32 PM][12 hour clock HH-MM AM/PM]",
      "[%I.%M %p][08.32 PM][12 hour clock HH.MM AM/PM]",
      "[%I:%M:%S %p][08:32:04 PM][12 hour clock HH:MM:SS AM/PM]",
      "[%I/%M/%S %p][08/32/04 PM][12 hour clock HH/MM/SS AM/PM]",
      "[%I-%M-%S %p][08-32-04 PM][12 hour clock HH-MM-SS AM/PM]",
      "[%I.%M.%S %p][08.32.04 PM][12 hour clock HH.MM.SS AM/PM]",
      "[%p %I:%M][PM 08:32][12 hour clock AM/PM HH:MM]",
      "[%p %I/%M][PM 08/32][12 hour clock AM/PM HH/MM]",
      "[%p %I-%M][PM 08-32][12 hour clock AM/PM HH-MM]",
      "[%p %I.%M][PM 08.32][12 houd clock AM/PM HH.MM]",
      "[%p %I:%M:%S][PM 08:32:04][12 hour clock AM/PM HH:MM:SS]",
      "[%p %I/%M/%S][PM 08/32/04][12 hour clock AM/PM HH/MM/SS]",
      "[%p %I-%M-%S][PM 08-32-04][12 hour clock AM/PM HH-MM-SS]",
      "[%p %I.%M.%S][PM 08.32.04][12 hour clock AM/PM HH.MM.SS]"};
    /// <summary>
    /// Holds the descriptor context from the most recent EditValue call.
    /// </summary>
    private ITypeDescriptorContext _context;
    #endregion

    /// <summary>
    /// DropDown makes the property grid show an arrow button and host the control inside its own
    /// drop-down area.
    /// </summary>
    public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
    {
      return UITypeEditorEditStyle.DropDown;
    }

    public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
    {
      // Outside a Windows Forms editing host the service is absent, and the value then goes back
      // unchanged.
      IWindowsFormsEditorService svc =
          provider.GetService(typeof(IWindowsFormsEditorService))
          as IWindowsFormsEditorService;
      if (svc != null && context != null)
      {
        _context = context;
        // context.Instance must be a FormatterFunction, or the cast throws InvalidCastException.
        _parent = ((FormatterFunction)context.Instance).Parent;
        // If the parent type has a property named "Formatter", this yields that same name; if it
        // has none, GetProperty returns null and reading Name throws.
        _propertyName = _parent.GetType().GetProperty("Formatter").Name;
        // The subscriber must set e.Editor. That object has to implement IEditorCtl for the cast
        // below and must also be a Control for DropDownControl.
        InitiatePropertyEditorEventArgs e = new InitiatePropertyEditorEventArgs(context, value, this);
        OnInitPropertyEditor(this, e);
        _editorCtl = (IEditorCtl)e.Editor;
        // A null value goes through this cast as null; any other non-string value throws.
        _editorCtl.Value = (string)value;
        _editorCtl.EditorService = svc;
        _editorCtl.Evaluate += new EventHandler(_editorCtl_Evaluate);
        // DropDownControl blocks until the drop-down closes, so the Value read on the next line is
        // the user's final text.
        svc.DropDownControl((Control)_editorCtl);
        value = _editorCtl.Value;
        ((Control)_editorCtl).Dispose();
      }
      // Returns the edited string, or the untouched value when no editor service or context was
      // available.
      return value;
    }

    #region public static methods

    /// <summary>
    /// Lets callers check whether a subscriber is attached before an edit, because
    /// OnInitPropertyEditor throws when none is.
    /// </summary>
    public static bool IsEventConnected
    {
      get
      {
        return null != InitPropertyEditor;
      }
    }

    #endregion


    #region private events

    /// <summary>
    /// Produces a preview of the candidate format. It first snapshots the formatter's Format,
    /// Prefix and Postfix and turns off change notification on both the parent and the formatter.
    /// It then puts the candidate in Format and empties Prefix and Postfix, so the preview shows
    /// only the formatted value. For example, with Format "%d" and Prefix "Date: ", the evaluation
    /// runs with the candidate and no prefix, after which "%d" and "Date: " are put back.
    /// </summary>
    private void _editorCtl_Evaluate(object sender, EventArgs e)
    {
      String[] s = { _parent.Formatter.Format, _parent.Formatter.Prefix, _parent.Formatter.Postfix };
      try
      {
        // Notifications are switched off before any assignment, so the temporary values never
        // reach listeners as real edits.
        _parent.FirePropertyChangeEvent = false;
        _parent.Formatter.FirePropertyChangeEvent = false;
        _parent.Formatter.Format = _editorCtl.ValueForEvaluation;
        _parent.Formatter.Prefix = "";
        _parent.Formatter.Postfix = "";
        if (_parent != null)
        {
          // The parent evaluates its "Formatter" property using the formatter's string form, which
          // now carries the candidate format.
          _editorCtl.EvaluatedValue = _parent.EvaluateProperty(_propertyName, _parent.Formatter.ToString());
        }
        else
        {
          throw new ApplicationException("No handler for 'EvaluateLuaScript' event.");
        }
      }
      finally
      {
        // The finally block restores the three values even if evaluation throws. Notifications are
        // switched back on only after all three are restored, so restoring does not fire change
        // events either.
        _parent.Formatter.Format = s[0];
        _parent.Formatter.Prefix = s[1];
        _parent.Formatter.Postfix = s[2];
        _parent.Formatter.FirePropertyChangeEvent = true;
        _parent.FirePropertyChangeEvent = true;
      }
    }

    #endregion

    #region  InitPropertyEditor event

    /// <summary>
    /// Static, so one subscription serves every instance of this editor; the handler decides which
    /// control to create for the given context and value.
    /// </summary>
    public static event EventHandler<InitiatePropertyEditorEventArgs> InitPropertyEditor;

    /// <summary>
    /// Forwards to the static event's handlers and throws ApplicationException when none is
    /// attached, so EditValue never goes on without a control.
    /// </summary>
    public void OnInitPropertyEditor(object sender, InitiatePropertyEditorEventArgs e)
    {
      if (InitPropertyEditor != null)
      {
        InitPropertyEditor(sender, e);
      }
      else
      {
        throw new ApplicationException("No handler for 'RequestFunctions' event.");
      }
    }

    #endregion
  }
}
