/*
 * Connects a CanvasCtl to a format file on disk: it loads the file's XML into the canvas, writes
 * it back when a save is requested, and answers the canvas's scripting and resolve events from
 * files in the format file's folder. Process-wide hooks are installed on the first Attach only,
 * behind a static flag: formatter templates, the render engine factory, font name resolving and
 * the property editors. Handlers for each canvas are added on every call. The table lookup built
 * in Attach is shared by the Evaluator and by Resolve, and Resolve fills in image paths and the
 * drop-down value lists of the property grid.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using Ralnevan.Drawing;
using Ralnevan.Drawing.Base;
using Ralnevan.Drawing.Source;
using Ralnevan.SimpleDB;
using ScriptEngine;
using ResolveEventArgs = Ralnevan.Drawing.Base.ResolveEventArgs;

namespace LabelDesigner
{
    // The host's part of CanvasCtl: render engine, script engine, formatter templates, fonts, value lists,
    // image paths, saving and the editors of the formatting/script properties. Tables are SimpleDB table
    // files (NAME.xml) and images are files, both next to the format file.
    public static class Designer
    {
        /// <summary>
        /// Set by the first Attach so that the static events get their handlers only once; any
        /// later canvas shares those handlers.
        /// </summary>
        static bool _served;

        public static void Attach(CanvasCtl canvas, string formatPath)
        {
            string dir = Path.GetDirectoryName(Path.GetFullPath(formatPath));
            if (!_served)
            {
                _served = true;
                foreach (string[] t in Evaluator.FormatterTemplates)
                    FormatterFunction.FormatterTemplates[t[0]] = t[1];
                FormatterFunction.DefaultFormatterKey = "Default";
                CanvasCtl.RequestRenderEngine += (s, e) => CanvasCtl.RenderEngine = new RenderEngine.Renderer();
                Ralnevan.Drawing.FontConverter.SetBitmapFontList(CanvasCtl.RenderEngine.GetBitmapFonts());
                // The typeface is the font file's bare name, so "fonts/Arial.ttf" resolves to
                // "Arial".
                Ralnevan.Drawing.FontConverter.ResolveFontname += (s, e) => e.TypefaceName = Path.GetFileNameWithoutExtension(e.FontFilename);
                // One handler serves all four editors, and each opening of an editor gets a new
                // EditorCtl.
                EventHandler<InitiatePropertyEditorEventArgs> editor = (s, e) => e.Editor = new EditorCtl();
                FunctionUITypeEditor.InitPropertyEditor += editor;
                InputFormatUITypeEditor.InitPropertyEditor += editor;
                DefaultFormattingUITypeEditor.InitPropertyEditor += editor;
                DateFormattingUITypeEditor.InitPropertyEditor += editor;
            }
            // There is no cache: the file is read from disk on every call. For the name "Stock" it
            // reads Stock.xml in the format's folder, and a null name or a missing file gives
            // null.
            Func<string, Table> table = name => name != null && File.Exists(Path.Combine(dir, name + ".xml"))
                ? Table.Create(File.ReadAllText(Path.Combine(dir, name + ".xml"))) : null;
            canvas.ScriptingEvent += new Evaluator(table).OnScripting;
            canvas.ResolveEvent += (s, e) => Resolve(canvas, dir, table, s, e);
            // The save overwrites the format file that was loaded, at the same path.
            canvas.SaveRequested += (s, e) => File.WriteAllText(formatPath, canvas.FormatXml);
            canvas.FormatXml = File.ReadAllText(formatPath);
            canvas.Refresh();
        }

        static void Resolve(CanvasCtl canvas, string dir, Func<string, Table> table, object sender, ResolveEventArgs e)
        {
            // The name is taken relative to the format's folder. If it is already rooted,
            // Path.Combine returns it unchanged. This case then ends at the next check, because
            // the type is not ListValues.
            if (e.ResolveType == enumResolveType.ResolveImagePath)
                e.Result = Path.Combine(dir, ((Ralnevan.Drawing.Fields.Image)sender).ImagePathOrName);
            if (e.ResolveType != enumResolveType.ListValues)
                return;
            PropertyDescriptor pd = e.Context.PropertyDescriptor;
            List<string> values = new List<string>();
            // Every .xml file in the folder whose text contains "<table" is offered, listed by its
            // name without the extension.
            if (pd.PropertyType == typeof(TableLink))
            {
                foreach (string f in Directory.GetFiles(dir, "*.xml"))
                    if (File.ReadAllText(f).Contains("<table"))
                        values.Add(Path.GetFileNameWithoutExtension(f));
            }
            else if (e.Context.Instance is TableSource && pd.Name == "Column" && table(canvas.Format.Table) != null)
            {
                foreach (Column c in table(canvas.Format.Table).Columns)
                    values.Add(c.Name);
            }
            else if (e.Context.Instance is TableLink && pd.Name == "CurrentRowByIndex" && table(canvas.Format.Table) != null)
            {
                // Rows are offered by number starting from 1, so a table with 3 rows gives "1",
                // "2" and "3".
                for (int i = 1; i <= table(canvas.Format.Table).Rows.Count; i++)
                    values.Add(i.ToString());
            }
            else if (e.Context.Instance is ImageFixSource)
            {
                // The extension is lowered before the check, so "Logo.PNG" is listed as well.
                foreach (string f in Directory.GetFiles(dir))
                    if (Array.IndexOf(new[] { ".png", ".bmp", ".gif", ".jpg" }, Path.GetExtension(f).ToLower()) >= 0)
                        values.Add(Path.GetFileName(f));
            }
            else
                return;
            // Any other property has already returned, leaving Result as it was. A matching case
            // with nothing found sets an empty array.
            e.Result = values.ToArray();
        }
    }
}
