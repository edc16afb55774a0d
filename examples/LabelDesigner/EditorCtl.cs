/*
 * A drop-down editor whose text box holds the value being edited. Evaluate raises the Evaluate
 * event, and the listener reads ValueForEvaluation and sets EvaluatedValue, which shows as "=
 * result" in the label. OK closes the drop-down through the EditorService that the caller assigns.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Ralnevan.Drawing.Base;

namespace LabelDesigner
{
    // The drop-down editor the formatting and script properties ask the host for: the text, an Evaluate
    // button that shows what the script engine makes of it, and OK.
    public class EditorCtl : UserControl, IEditorCtl
    {
        readonly TextBox _text = new TextBox { Multiline = true, Dock = DockStyle.Fill, ScrollBars = ScrollBars.Vertical };
        readonly Label _result = new Label { Dock = DockStyle.Bottom, Height = 20 };

        public EditorCtl()
        {
            Size = new Size(260, 110);
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 30, FlowDirection = FlowDirection.RightToLeft };
            Button ok = new Button { Text = "OK" }, eval = new Button { Text = "Evaluate" };
            // EditorService must be set before OK is clicked.
            ok.Click += (s, e) => EditorService.CloseDropDown();
            // With no listener, clicking Evaluate does nothing.
            eval.Click += (s, e) => { if (Evaluate != null) Evaluate(this, EventArgs.Empty); };
            // The panel flows right to left, so OK sits at the right edge and Evaluate sits to its
            // left.
            buttons.Controls.AddRange(new Control[] { ok, eval });
            Controls.AddRange(new Control[] { _text, _result, buttons });
        }

        public string Value { get { return _text.Text; } set { _text.Text = value; } }

        public IWindowsFormsEditorService EditorService { get; set; }

        public string ValueForEvaluation { get { return _text.Text; } }

        public string EvaluatedValue { set { _result.Text = "= " + value; } }

        public event EventHandler Evaluate;
    }
}
