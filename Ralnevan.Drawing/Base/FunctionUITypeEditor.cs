/*
 * Shows a property-grid drop-down whose editing control is created by the handler attached to the
 * static InitPropertyEditor event. EditValue raises that event and shows the control the handler
 * placed in the event arguments. When the drop-down closes, EditValue turns the edited text into a
 * string or a Function, depending on the property type. While the drop-down is open, the control's
 * Evaluate event is routed to the owning SourceBase. A handler must be attached before any edit,
 * otherwise OnInitPropertyEditor throws.
 */
using System;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Drawing.Design;
using System.ComponentModel;

namespace Ralnevan.Drawing.Base
{
    public class FunctionUITypeEditor : UITypeEditor
    {
        /// <summary>
        /// Control of the drop-down now open; EditValue and the Evaluate handler both use it.
        /// </summary>
        private IEditorCtl _editorCtl;
        /// <summary>
        /// The object being edited when it is a SourceBase, otherwise null, which leaves Evaluate
        /// unconnected.
        /// </summary>
        private SourceBase _parent;
        private string _propertyName;

        #region Overrides of UITypeEditor

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            // Drop-down style makes the grid show an arrow button that calls EditValue.
            return UITypeEditorEditStyle.DropDown;
        }


        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // Without an editor service the incoming value is returned unchanged.
            IWindowsFormsEditorService editorService = provider.GetService(typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;
            if (editorService != null)
            {
                if (context != null)
                {
                    _parent = context.Instance as SourceBase;
                    _propertyName = context.PropertyDescriptor.Name;
                    // The handler receives this editor as initiator and must set Editor to a
                    // UserControl implementing IEditorCtl, because the line after the call casts
                    // it.
                    InitiatePropertyEditorEventArgs ea = new InitiatePropertyEditorEventArgs(context, value, this);
                    OnInitPropertyEditor(this, ea);
                    _editorCtl = (IEditorCtl)ea.Editor;
                    // Convert.ToString turns a null value into an empty string.
                    _editorCtl.Value = Convert.ToString(value);
                    //connecting ...
                    _editorCtl.EditorService = editorService;
                    if (_parent != null)
                    {
                        _editorCtl.Evaluate += new EventHandler(_editorCtl_Evaluate);
                    }
                    // DropDownControl blocks until the drop-down closes, so the reads below see
                    // the final text.
                    editorService.DropDownControl((Control)_editorCtl);
                    // String properties keep the raw text; any other property type gets a new
                    // Function built from that text.
                    if (context.PropertyDescriptor.PropertyType == typeof(string))
                    {
                        value = _editorCtl.Value;
                    }
                    else
                    {
                        value = new Function(_editorCtl.Value);
                    }
                    ((Control)_editorCtl).Dispose();
                }
            }
            return value;
        }

        #endregion
        /// <summary>
        /// Evaluates the edited value through the parent source.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>

        void _editorCtl_Evaluate(object sender, EventArgs e)
        {
            if (_parent != null)
            {
                // The parent evaluates the text for the property by name, and the result is
                // written back into the control.
                _editorCtl.EvaluatedValue = _parent.EvaluateProperty(_propertyName, _editorCtl.ValueForEvaluation);
            }
            else
            {
                throw new ApplicationException("No handler for 'EvaluateLuaScript' event.");
            }
        }

        public static bool IsEventConnected
        {
            get
            {
                return !(InitPropertyEditor == null);
            }
        }

        /// <summary>
        /// Static, so one handler serves every instance of this editor.
        /// </summary>
        public static event EventHandler<InitiatePropertyEditorEventArgs> InitPropertyEditor;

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
    }
}
