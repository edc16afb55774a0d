// Stands in for the label designer host's script engine (a Lua engine in the product's host, which is not in
// the tree). It answers CanvasCtl.ScriptingEvent from the field's source itself: fix/input text, counter start,
// the current time for time sources, the linked table row's column for table sources, the other field's text
// for copy sources, the list item for select sources; then runs the formatter templates it knows (below).
// A field's text is handed on to the copy sources that name it (the answer's 7th slot, Format.PushUpdates).
// It runs no Lua: a script source, a pre/round/post script or a custom formatter is reported as an error
// (a ResolverException, which the field shows in its error box).
using System;
using System.Collections;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Ralnevan.Drawing;
using Ralnevan.Drawing.Base;
using Ralnevan.Drawing.Source;
using Ralnevan.Scripting.Shared.Rendering;
using Ralnevan.SimpleDB;

namespace ScriptEngine
{
    public class Evaluator
    {
        readonly Func<string, Table> _tables;

        /// <param name="tables">Finds a table by name (null if there is none).</param>
        public Evaluator(Func<string, Table> tables)
        {
            _tables = tables;
        }

        // The formatter functions this engine runs, as templates under the friendly names the canvas knows.
        public static readonly string[][] FormatterTemplates =
        {
            new[] { "Default", "format(data.format)" },
            new[] { "Currency(sign)", "currency(2,sign)" },
            new[] { "Currency(text)", "currency(2,text)" },
            new[] { "Date&Time", "date(data.dateformat)" },
            new[] { "Number", "number(0)" },
            new[] { "Custom", "return data" },
        };

        /// <summary>Handler of CanvasCtl.ScriptingEvent: sets Result to
        /// {text, source value, pre-script, round, formatter, post-script, other fields' updates}.</summary>
        public void OnScripting(object sender, CanvasCtl.ScriptingEventArgs e)
        {
            SourceBase src = ((ISource)e.Field).Source;
            string[] values = { "", "", "", "", "" };
            try
            {
                DateTime time;
                values[0] = SourceText(src, e, out time);
                foreach (FunctionBase f in new FunctionBase[] { src.PreScript, src.Round, src.PostScript })
                    if (f != null && !string.IsNullOrEmpty(f.Script))
                        throw new ApplicationException("Scripts are not run by this script engine.");
                values[1] = values[0];
                values[2] = values[0];
                values[3] = Format(src.Formatter, values[0], time);
                values[4] = values[3];
                Hashtable copies = new Hashtable();     // the copy sources naming this field follow it (Format.PushUpdates)
                foreach (IField f in e.Format.Fields)
                {
                    CopySource c = f is ISource ? ((ISource)f).Source as CopySource : null;
                    if (c == null || c.Field != e.Field.Name || f == e.Field)
                        continue;
                    string text;
                    try { text = Format(c.Formatter, values[4], time); }
                    catch (Exception) { continue; }     // its own resolve reports the formatter's error
                    copies[f.Name] = new ArrayList { text, 0.0, new ArrayList { values[4], values[4], values[4], text, text }, new Hashtable() };
                }
                e.Result = new object[] { values[4], values[0], values[1], values[2], values[3], values[4], copies };
            }
            catch (Exception ex)
            {
                throw new ResolverException(ex.Message, string.Format("{0}: {1}", e.Field.Name, ex.Message), values, src.Source);
            }
        }

        string SourceText(SourceBase src, CanvasCtl.ScriptingEventArgs e, out DateTime time)
        {
            time = DateTime.Now;
            if (src is FixSource) return ((FixSource)src).Text;
            if (src is ImageFixSource) return ((ImageFixSource)src).Text;
            if (src is InputSource)
            {
                InputSource i = (InputSource)src;
                return string.IsNullOrEmpty(i.Value) ? i.DesignValue : i.Value;
            }
            if (src is CounterSource) return ((CounterSource)src).Start.ToString();
            if (src is TimeSource)
            {
                time = time.AddSeconds(((TimeSource)src).DateAdd);
                return time.ToString("yyyy-MM-dd HH:mm:ss");
            }
            if (src is SelectSource)
            {
                SelectSource s = (SelectSource)src;
                return s.List.Split(',')[s.Index - 1];
            }
            if (src is CopySource)
            {
                string name = ((CopySource)src).Field;
                foreach (IField f in e.Format.Fields)
                    if (f.Name == name && f != e.Field)
                        return f.GetValue();
                throw new ApplicationException(string.Format("No field '{0}' to copy.", name));
            }
            if (src is TableSource)
            {
                Table table = e.Table == null ? null : _tables((string)e.Table);
                if (table == null)
                    throw new ApplicationException(string.Format("No table '{0}'.", e.Table));
                int row = (int)e.Row;
                if (row < 0 || row >= table.Rows.Count)
                    throw new ApplicationException(string.Format("No row {0} in table '{1}'.", row + 1, table.Name));
                string column = ((TableSource)src).Column;
                if (table.Columns[column] == null)
                    throw new ApplicationException(string.Format("No column '{0}' in table '{1}'.", column, table.Name));
                return Convert.ToString(table.Rows[row][column], CultureInfo.InvariantCulture);
            }
            throw new ApplicationException(string.Format("Source '{0}' is not run by this script engine.", src.Source));
        }

        static string Format(FormatterFunction f, string text, DateTime time)
        {
            if (f == null) return text;
            Match m = Regex.Match(f.Script ?? "", @"^(\w+)\(([\w,\.]*)\)$");
            string[] args = m.Groups[2].Value.Split(',');
            string s;
            switch (m.Success ? m.Groups[1].Value : "")
            {
                case "format":
                    s = Regex.Replace(f.Format ?? "%s", @"%(-?)(\d*)s", x =>
                    {
                        int w = x.Groups[2].Value.Length > 0 ? int.Parse(x.Groups[2].Value) : 0;
                        return x.Groups[1].Value == "-" ? text.PadRight(w) : text.PadLeft(w);
                    });
                    break;
                case "date":
                    DateTime d;
                    s = StrFTime(f.DateFormat ?? "%c", DateTime.TryParse(text, out d) ? d : time);
                    break;
                case "number":
                case "currency":
                    decimal n = decimal.Parse(text, NumberStyles.Number, CultureInfo.InvariantCulture);
                    NumberFormatInfo nf = CultureInfo.CurrentCulture.NumberFormat;
                    s = n.ToString("N" + args[0], nf);
                    if (args.Length > 1)
                        s = args[1] == "sign" ? nf.CurrencySymbol + s : s + " " + RegionInfo.CurrentRegion.ISOCurrencySymbol;
                    break;
                default:
                    throw new ApplicationException("Custom formatter scripts are not run by this script engine.");
            }
            return f.Prefix + s + f.Postfix;
        }

        // The strftime conversions the date formatter's editor offers.
        static string StrFTime(string format, DateTime t)
        {
            StringBuilder sb = new StringBuilder();
            CultureInfo c = CultureInfo.CurrentCulture;
            for (int i = 0; i < format.Length; i++)
            {
                if (format[i] != '%' || i + 1 == format.Length) { sb.Append(format[i]); continue; }
                char k = format[++i];
                if (k == 'O' && i + 1 < format.Length) k = format[++i];
                switch (k)
                {
                    case 'a': sb.Append(t.ToString("ddd", c)); break;
                    case 'A': sb.Append(t.ToString("dddd", c)); break;
                    case 'b': sb.Append(t.ToString("MMM", c)); break;
                    case 'B': sb.Append(t.ToString("MMMM", c)); break;
                    case 'c': sb.Append(t.ToString("g", c)); break;
                    case 'C': sb.Append((t.Year / 100).ToString("00")); break;
                    case 'd': sb.Append(t.ToString("dd")); break;
                    case 'D': sb.Append(t.ToString("MM'/'dd'/'yy")); break;
                    case 'e': sb.Append(t.Day.ToString().PadLeft(2)); break;
                    case 'F': sb.Append(t.ToString("yyyy-MM-dd")); break;
                    case 'H': sb.Append(t.ToString("HH")); break;
                    case 'I': sb.Append(t.ToString("hh")); break;
                    case 'j': sb.Append(t.DayOfYear.ToString("000")); break;
                    case 'k': sb.Append(t.Hour.ToString().PadLeft(2)); break;
                    case 'l': sb.Append((t.Hour % 12 == 0 ? 12 : t.Hour % 12).ToString().PadLeft(2)); break;
                    case 'm': sb.Append(t.ToString("MM")); break;
                    case 'M': sb.Append(t.ToString("mm")); break;
                    case 'p': sb.Append(t.Hour < 12 ? "AM" : "PM"); break;
                    case 'r': sb.Append(t.ToString("hh:mm:ss ") + (t.Hour < 12 ? "AM" : "PM")); break;
                    case 'R': sb.Append(t.ToString("HH:mm")); break;
                    case 's': sb.Append(((long)(t.ToUniversalTime() - new DateTime(1970, 1, 1)).TotalSeconds).ToString()); break;
                    case 'S': sb.Append(t.ToString("ss")); break;
                    case 'T': case 'X': sb.Append(t.ToString("HH:mm:ss")); break;
                    case 'u': sb.Append(t.DayOfWeek == DayOfWeek.Sunday ? 7 : (int)t.DayOfWeek); break;
                    case 'v': sb.Append(t.Day.ToString().PadLeft(2) + t.ToString("'-'MMM'-'yyyy", c)); break;
                    case 'w': sb.Append((int)t.DayOfWeek); break;
                    case 'x': sb.Append(t.ToString("d", c)); break;
                    case 'y': sb.Append(t.ToString("yy")); break;
                    case 'Y': sb.Append(t.ToString("yyyy")); break;
                    case '%': sb.Append('%'); break;
                    default: sb.Append('%').Append(k); break;
                }
            }
            return sb.ToString();
        }
    }
}
