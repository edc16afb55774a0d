/*
 * Drives CanvasCtl the way the LabelDesigner example's host does: each case copies the sample
 * format into its own temp directory, opens it through Designer.Attach, then acts by painting,
 * simulated mouse events, property descriptors from a SelectionView, or the fields' sources.
 * Context stands in for the property grid so converters and UI editors can be called directly,
 * with drop-down editors handed to a callback. Cases cover drawing and error boxes, inserting
 * fields, grid editing, source and symbology changes, data and scripting results, saving, and
 * resolving formats for printing.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Xml.Linq;
using Ralnevan.Drawing;
using Ralnevan.Drawing.Base;
using Ralnevan.Drawing.Fields;
using Ralnevan.Drawing.Fonts;
using Ralnevan.Drawing.Source;
using LabelDesigner;
using Xunit;

namespace Ralnevan.Tests
{
    // The jobs of examples/LabelDesigner: CanvasCtl joined to its host the way the example joins it (Designer.Attach).
    [Collection("CanvasCtl")]
    public class LabelDesignerTests
    {
        // A copy of the example's sample format (with its table and image) in a new directory, with more fields if given.
        static string Sample(string moreFields = "")
        {
            // Walks up from the output directory until one holding examples/LabelDesigner is
            // found; if none exists up to the root, GetDirectoryName yields null and Path.Combine
            // throws.
            string src = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(src, "examples", "LabelDesigner")))
                src = Path.GetDirectoryName(src);
            src = Path.Combine(src, "examples", "LabelDesigner");
            // A new directory per call keeps cases that save, or delete the directory, from
            // touching each other's files.
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            foreach (string f in new[] { "products.xml", "logo.png" })
                File.Copy(Path.Combine(src, f), Path.Combine(dir, f));
            // Extra fields are spliced in just before the closing format tag, so they follow the
            // sample's own fields in order.
            File.WriteAllText(Path.Combine(dir, "sample.xml"), File.ReadAllText(Path.Combine(src, "sample.xml")).Replace("</format>", moreFields + "</format>"));
            return Path.Combine(dir, "sample.xml");
        }

        static CanvasCtl Open(string path)
        {
            // A fixed size gives the mouse and painting cases a known client area.
            CanvasCtl canvas = new CanvasCtl { Size = new Size(600, 500) };
            Designer.Attach(canvas, path);
            return canvas;
        }

        /// <summary>
        /// DrawToBitmap runs a full paint; the first case relies on it to measure every field and
        /// record any error before checking them.
        /// </summary>
        static Bitmap Paint(CanvasCtl canvas)
        {
            Bitmap bm = new Bitmap(canvas.Width, canvas.Height);
            canvas.DrawToBitmap(bm, new Rectangle(Point.Empty, canvas.Size));
            return bm;
        }

        /// <summary>
        /// Calls Control's protected handler by name through reflection, so the canvas's own
        /// overrides run as for a real left click at the given client point.
        /// </summary>
        static void Mouse(CanvasCtl canvas, string handler, Point at)
        {
            typeof(Control).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(canvas, new object[] { new MouseEventArgs(MouseButtons.Left, 1, at.X, at.Y, 0) });
        }

        static IField Field(CanvasCtl canvas, string name)
        {
            // Single throws when the name is absent or repeated.
            return canvas.Format.Fields.Single(f => f.Name == name);
        }

        // The grid's view of the field selected on the canvas, as the example's window shows it.
        static PropertyDescriptorCollection Select(CanvasCtl canvas, string name)
        {
            canvas.CurrentField = Field(canvas, name);
            return TypeDescriptor.GetProperties(new SelectionView(canvas.SelectedFields));
        }

        // What a property grid hands to converters and editors.
        class Context : ITypeDescriptorContext, IServiceProvider, IWindowsFormsEditorService
        {
            /// <summary>
            /// The descriptor is looked up by name on the instance itself, which is what converters
            /// and editors read from the context.
            /// </summary>
            public Context(object instance, string property) { Instance = instance; PropertyDescriptor = TypeDescriptor.GetProperties(instance)[property]; }
            public object Instance { get; private set; }
            public PropertyDescriptor PropertyDescriptor { get; private set; }
            public IContainer Container { get { return null; } }
            /// <summary>
            /// Must be set before an editor opens a drop-down, since DropDownControl invokes it
            /// directly.
            /// </summary>
            public Action<Control> DropDown;
            /// <summary>
            /// Only the editor service is offered, and it is this object, so an editor's drop-down
            /// reaches the DropDown callback.
            /// </summary>
            public object GetService(Type t) { return t == typeof(IWindowsFormsEditorService) ? this : null; }
            public bool OnComponentChanging() { return true; }
            public void OnComponentChanged() { }
            public void DropDownControl(Control control) { DropDown(control); }
            public void CloseDropDown() { }
            /// <summary>
            /// Every dialog reports OK without being shown.
            /// </summary>
            public DialogResult ShowDialog(Form dialog) { return DialogResult.OK; }
        }

        [Fact]
        public void LoadedFormatDrawsEveryFieldAndAFailingFieldShowsItsErrorBox()
        {
            // The extra image names a file the sample directory lacks, giving 14 fields with
            // exactly one failing.
            CanvasCtl canvas = Open(Sample("<field fieldtype=\"image\" name=\"Lost\" hPos=\"300\" vPos=\"300\" value=\"missing.png\" />"));

            // The paint pass is what fills each field's size and error.
            Paint(canvas);

            IField[] fields = canvas.Format.Fields;
            Assert.Equal(14, fields.Length);
            Assert.All(fields.Where(f => f.Name != "Lost"), f => Assert.Null(((FieldBase)f).Error));
            Assert.All(fields.Where(f => f.Name != "Lost"), f => Assert.False(f.Size.IsEmpty));
            Assert.Contains("missing.png", ((FieldBase)fields.Single(f => f.Name == "Lost")).ErrorMsg);
        }
    
        [Fact]
        public void EachFieldTypeIsPlacedWhereTheMouseClicks()
        {
            CanvasCtl canvas = Open(Sample());
            IField[] made = { new Text(), new Ralnevan.Drawing.Fields.TextBox(), new Code128(), new Box(), new Circle(), new Ellipse(), new Ralnevan.Drawing.Fields.Image("logo.png"), new Line() };
            Point click = new Point(200, 300);

            foreach (IField f in made)
            {
                // The expected location maps the client click to screen and then to label
                // coordinates, as the canvas does.
                Point at = canvas.PointToLabel(canvas.PointToScreen(click));
                canvas.CurrentField = f;
                // Insert mode with the field as current makes the next mouse-up place that field.
                canvas.Mode = CanvasCtl.enumMode.insert;
                Mouse(canvas, "OnMouseDown", click);
                // Only a line takes a drag; the move sets its end 40 by 10 from the start, which
                // the Delta check below reads.
                if (f is Line)
                    Mouse(canvas, "OnMouseMove", click + new Size(40, 10));
                Mouse(canvas, "OnMouseUp", click + new Size(40, 10));
                Assert.Equal(at, f.Location);
                // Each placement returns the canvas to edit mode.
                Assert.Equal(CanvasCtl.enumMode.edit, canvas.Mode);
            }
            Paint(canvas);

            // The sample holds 13 fields, so the inserted ones follow them in insertion order.
            Assert.Equal(made, canvas.Format.Fields.Skip(13));
            Assert.Equal(new Size(40, 10), ((Line)made[7]).Delta);
            Assert.All(made, f => Assert.Null(((FieldBase)f).Error));
        }

        [Fact]
        public void GridEditsFieldsThroughItsValueListsConvertersAndEditors()
        {
            CanvasCtl canvas = Open(Sample());
            PropertyDescriptor font = Select(canvas, "Title")["Font"];
            Context fontContext = new Context(Field(canvas, "Title"), "Font");
            // The font list offered for Title: the sample's scalable fonts, then bitmap sizes.
            object[] fonts = font.Converter.GetStandardValues(fontContext).Cast<object>().ToArray();
            TableSource product = (TableSource)((ISource)Field(canvas, "Product")).Source;
            FormatterFunction formatter = ((ISource)Field(canvas, "Fix")).Source.Formatter;
            // When the Format editor drops down, this enters "<%s>" and presses Evaluate; the
            // preview then shows the format applied to Fix's data ABC123.
            Context formatContext = new Context(formatter, "Format") { DropDown = c => {
                ((IEditorCtl)c).Value = "<%s>";
                c.Controls.OfType<FlowLayoutPanel>().Single().Controls.OfType<Button>().Single(b => b.Text == "Evaluate").PerformClick();
                Assert.Equal("= <ABC123>", c.Controls.OfType<Label>().Single().Text); } };

            // The last font goes through a string and back before being set, the path the grid
            // takes; a null component means the SelectionView descriptor applies the value to the
            // selected fields.
            font.SetValue(null, font.Converter.ConvertFromString(fontContext, font.Converter.ConvertToString(fontContext, fonts.Last())));
            // If the property has no UITypeEditor, edited stays null and the check below fails.
            object edited = formatContext.PropertyDescriptor.GetEditor(typeof(System.Drawing.Design.UITypeEditor)) is System.Drawing.Design.UITypeEditor editor
                ? editor.EditValue(formatContext, formatContext, formatter.Format) : null;

            Assert.Equal(new[] { "SatoSans.ttf", "SatoSerif.ttf", "SatoMono.ttf", "8x16", "12x24", "16x32" }, fonts.Select(f => ((FontBase)f).Name));
            Assert.Equal("16x32", ((Text)Field(canvas, "Title")).Font.Name);
            Assert.IsType<FontBitmap>(((Text)Field(canvas, "Title")).Font);
            Assert.Equal("<%s>", edited);
            // The editor hands back the new text but the formatter keeps "%s" until someone
            // assigns it.
            Assert.Equal("%s", formatter.Format);
            // The column list comes from the linked table's header, and the formatter list from
            // the available formatter kinds by friendly name.
            Assert.Equal(new[] { "Code", "Name", "Price" }, new Context(product, "Column").PropertyDescriptor.Converter.GetStandardValues(new Context(product, "Column")).Cast<string>());
            Assert.Equal(new[] { "Default", "Currency(sign)", "Currency(text)", "Date&Time", "Number", "Custom" },
                new Context(product, "Formatter").PropertyDescriptor.Converter.GetStandardValues(new Context(product, "Formatter")).Cast<FormatterFunction>().Select(f => f.FriendlyName));
        }

        [Fact]
        public void GridShowsInBoldOnlyTheValuesThatDifferFromTheirDefault()
        {
            PropertyDescriptorCollection grid = Select(Open(Sample()), "Fix");

            // ShouldSerializeValue is what the grid uses for bold: HPos differs from its default,
            // Height and AnchorStyle do not.
            Assert.True(grid["HPos"].ShouldSerializeValue(null));
            Assert.False(grid["Height"].ShouldSerializeValue(null));
            Assert.False(grid["AnchorStyle"].ShouldSerializeValue(null));
        }

        [Fact]
        public void GridTakesBooleanAndEnumTextItHasNotShownYet()
        {
            CanvasCtl canvas = Open(Sample());
            PropertyDescriptorCollection grid = Select(canvas, "Fix");

            // Text typed straight in, not picked from a shown list, is still converted and applied
            // to the field.
            grid["HumanReadable"].SetValue(null, grid["HumanReadable"].Converter.ConvertFromString(new Context(Field(canvas, "Fix"), "HumanReadable"), "false"));
            grid["AnchorStyle"].SetValue(null, grid["AnchorStyle"].Converter.ConvertFromString(new Context(Field(canvas, "Fix"), "AnchorStyle"), "MidCenter"));

            Assert.False(((Code128)Field(canvas, "Fix")).HumanReadable);
            Assert.Equal(enumAnchorStyles.MidCenter, Field(canvas, "Fix").AnchorStyle);
        }

        [Fact]
        public void SourceConverterAnswersWithoutAContext()
        {
            TypeConverter source = Select(Open(Sample()), "Fix")["Source"].Converter;

            Assert.True(source.CanConvertFrom(typeof(string)));
            // Without a context the converter hands the text back unchanged instead of building a
            // source.
            Assert.Equal("Counter", source.ConvertFromString("Counter"));
        }

        [Fact]
        public void BarcodeSymbologyAndSourceTypeChangeInPlace()
        {
            CanvasCtl canvas = Open(Sample());
            PropertyDescriptorCollection grid = Select(canvas, "Fix");
            Context source = new Context(Field(canvas, "Fix"), "Source");
            // The offered sources shown by name, as the grid's drop-down would list them.
            string[] sourceTypes = grid["Source"].Converter.GetStandardValues(source).Cast<object>().Select(s => grid["Source"].Converter.ConvertToString(source, s)).ToArray();

            grid["Source"].SetValue(null, grid["Source"].Converter.ConvertFromString(source, "Counter"));
            // The grid is fetched again after the source change before setting Symbology.
            Select(canvas, "Fix")["Symbology"].SetValue(null, "code39");

            Assert.Contains("Counter", sourceTypes);
            Assert.Contains("Fixed", sourceTypes);
            // Changing symbology puts a Code39 in the same slot 9 with the same name and the
            // counter source just set, whose first value is "1".
            Assert.IsType<Code39>(canvas.Format[9]);
            Assert.Equal("Fix", canvas.Format[9].Name);
            Assert.IsType<CounterSource>(((ISource)canvas.Format[9]).Source);
            Assert.Equal("1", canvas.Format[9].GetValue());
        }

        [Fact]
        public void SourceTypeChangeKeepsTheRoundScript()
        {
            // The added field has a counter source carrying a round script.
            CanvasCtl canvas = Open(Sample("<field fieldtype=\"text\" name=\"Rounded\" hPos=\"300\" vPos=\"330\" source=\"counter\" round=\"return data\" />"));
            PropertyDescriptorCollection grid = Select(canvas, "Rounded");
            Context source = new Context(Field(canvas, "Rounded"), "Source");

            object[] offered = grid["Source"].Converter.GetStandardValues(source).Cast<object>().ToArray();
            grid["Source"].SetValue(null, grid["Source"].Converter.ConvertFromString(source, "Fixed"));

            // Every source offered already carries the field's round script, so switching to any
            // of them keeps it.
            Assert.All(offered, s => Assert.Equal("return data", ((SourceBase)s).Round.Script));
            Assert.IsType<FixSource>(((ISource)Field(canvas, "Rounded")).Source);
            Assert.Equal("return data", ((ISource)Field(canvas, "Rounded")).Source.Round.Script);
        }

        [Fact]
        public void SourcesResolveIntoFieldTextAndFollowTheLinkedTablesCurrentRow()
        {
            CanvasCtl canvas = Open(Sample());
            // Values of the source-backed fields in format order, taken before the table's row
            // moves.
            string[] before = canvas.Format.Fields.OfType<ISource>().Select(f => ((IField)f).GetValue()).ToArray();

            // Moving the linked table to the row at index 2 changes only the table-bound fields,
            // here to Bananas at 0.99.
            canvas.CurrentTable.CurrentRowByIndex = "2";

            Assert.Equal("Sample label", before[0]);
            Assert.Equal("logo.png", before[2]);
            Assert.Equal("Apples", before[3]);
            Assert.EndsWith("1.50", before[4]);
            Assert.Equal("ABC123", before[5]);
            Assert.Equal("1001", before[6]);
            // The date field starts with today's date, formatted year first.
            Assert.StartsWith(DateTime.Now.ToString("yyyy-MM-dd "), before[7]);
            Assert.Equal("ABC123", before[8]);
            Assert.Equal("Bananas", Field(canvas, "Product").GetValue());
            Assert.EndsWith("0.99", Field(canvas, "Price").GetValue());
        }

        [Fact]
        public void AnEmptyEntryInTheScriptEnginesAnswerKeepsTheOthersInTheirSlots()
        {
            CanvasCtl canvas = Open(Sample());
            canvas.ScriptingEvent += (s, e) => ((object[])e.Result)[2] = null;    // the pre-script gave nothing
            SourceBase fix = ((ISource)Field(canvas, "Fix")).Source;

            // Resolving raises ScriptingEvent; the handler above empties slot 2 of the engine's
            // answer.
            fix.ResolveData();

            // With slot 2 empty the pre-script value is just "=", yet the post-script slot still
            // gives "=ABC123" and the data is unchanged, so later slots are read where they stand.
            Assert.Equal("ABC123", Field(canvas, "Fix").GetValue());
            Assert.Equal("=", fix.PreScriptValue);
            Assert.Equal("=ABC123", fix.PostScriptValue);
        }

        [Fact]
        public void AnUpdateOfAnotherFieldWithFewerResultsReachesIt()
        {
            CanvasCtl canvas = Open(Sample());
            canvas.ScriptingEvent += (s, e) =>
            {
                // Slot 6 holds a table of updates for other fields, keyed by field name.
                Hashtable updates = (Hashtable)((object[])e.Result)[6];
                // The handler only acts when an update for Copy is present; its entry is replaced
                // by a shorter list, yet Copy still takes "Pushed" while Fix keeps its own data.
                if (updates.ContainsKey("Copy"))
                    updates["Copy"] = new ArrayList { "Pushed", 0.0, new ArrayList { "Pushed" }, new Hashtable() };
            };

            ((ISource)Field(canvas, "Fix")).Source.ResolveData();

            Assert.Equal("ABC123", Field(canvas, "Fix").GetValue());
            Assert.Equal("Pushed", Field(canvas, "Copy").GetValue());
        }

        [Fact]
        public void AFormatWithoutATableLoadedAfterOneWithATableHasNoTable()
        {
            CanvasCtl canvas = Open(Sample());

            // Replacing the format with one that names no table drops the previous table instead
            // of carrying it over.
            canvas.FormatXml = "<format name=\"plain\" design_width=\"200\" design_height=\"100\"><field fieldtype=\"text\" name=\"P\" source=\"table\" column=\"Name\" /></format>";

            Assert.Null(canvas.CurrentTable);
            // A table-bound field then fails with a message about the missing table.
            Assert.Contains("No table", Assert.ThrowsAny<Exception>(() => Field(canvas, "P").GetValue()).Message);
        }

        [Fact]
        public void SavedFormatReloadsToTheSameLabel()
        {
            // The extra field carries already-resolved data, which the reload is expected to keep.
            string path = Sample("<field fieldtype=\"text\" name=\"Done\" hPos=\"300\" vPos=\"360\" data=\"resolved\" />");
            CanvasCtl canvas = Open(path);
            canvas.CurrentField = Field(canvas, "Title");
            // A dotted property path reaches into the selected field's source to change its text.
            canvas.SelectedFields.SetValue("Source.Text", "Saved label");

            canvas.Save();
            CanvasCtl reopened = Open(path);

            // Save writes back to the file that was opened, and the reopened canvas's XML matches
            // the file exactly.
            Assert.Equal(File.ReadAllText(path), reopened.FormatXml);
            Assert.Equal(canvas.Format.Fields.Select(f => f.Name), reopened.Format.Fields.Select(f => f.Name));
            Assert.Equal("Saved label", Field(reopened, "Title").GetValue());
            Assert.Equal("resolved", Field(reopened, "Done").GetValue());
        }

        [Fact]
        public void ASaveThatFailsReachesTheCaller()
        {
            string path = Sample();
            CanvasCtl canvas = Open(path);
            // Removing the whole directory makes the save target unreachable.
            Directory.Delete(Path.GetDirectoryName(path), true);

            // The save's exception is passed on to the caller, not caught.
            Assert.Throws<DirectoryNotFoundException>(() => canvas.Save());
        }

        [Fact]
        public void ResolvedFormatForPrintingHoldsTheResolvedTextsAndNamesItsFontsAndImages()
        {
            // The added text box uses a second scalable font, so two fonts are reported in use.
            CanvasCtl canvas = Open(Sample("<field fieldtype=\"textbox\" name=\"Small\" hPos=\"20\" vPos=\"350\" font=\"SatoSerif.ttf\" value=\"print\" />"));

            string resolved = canvas.GetResolvedFormat();
            Format reloaded = Format.Create(resolved);

            XElement[] fields = XDocument.Parse(resolved).Root.Elements("field").ToArray();
            Assert.Equal("Apples", (string)fields.Single(f => (string)f.Attribute("name") == "Product").Attribute("data"));
            Assert.Equal("1001", (string)fields.Single(f => (string)f.Attribute("name") == "Serial").Attribute("data"));
            // The resolved XML fixes each field's text as a data attribute, so fields reloaded
            // from it carry no live source yet show the same values.
            Assert.All(reloaded.Fields.OfType<ISource>(), f => Assert.IsType<NullSource>(f.Source));
            Assert.Equal(canvas.Format.Fields.Select(f => f.GetValue()), reloaded.Fields.Select(f => f.GetValue()));
            // Fonts are listed in the order the fields use them, and only the scalable ones; the
            // bitmap fonts are left out.
            Assert.Equal(new[] { "SatoSans.ttf", "SatoSerif.ttf" }, canvas.GetScalableFontsInUse());
            Assert.Equal(new[] { "logo.png" }, canvas.GetImagesInUse());
        }

        [Fact]
        public void ResolvedFormatOfAFieldThatFailsToResolveReportsTheFailure()
        {
            CanvasCtl canvas = Open(Sample("<field fieldtype=\"text\" name=\"Weight\" hPos=\"300\" vPos=\"330\" source=\"table\" column=\"Weight\" />"));

            // A column missing from the table stops the whole resolve with an error naming that
            // column.
            Assert.Contains("No column 'Weight'", Assert.ThrowsAny<Exception>(() => canvas.GetResolvedFormat()).Message);
        }
    }
}
