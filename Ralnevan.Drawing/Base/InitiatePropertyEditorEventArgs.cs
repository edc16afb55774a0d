/*
 * Carries the grid context and current value to InitPropertyEditor handlers, together with either
 * the initiating type editor or an editor control. Every member is settable, so a handler can put
 * the control it creates into Editor for the caller to read back.
 */
using System;
using System.Windows.Forms;
using System.Drawing.Design;
using System.ComponentModel;

namespace Ralnevan.Drawing.Base
{
    public class InitiatePropertyEditorEventArgs : EventArgs
    {

        private UITypeEditor _uiTypeEditor;
        private UserControl _editor;
        
        private ITypeDescriptorContext _context;
        private object _value;

        /// <summary>
        /// Sets Editor directly and leaves UiTypeEditor null.
        /// </summary>
        public InitiatePropertyEditorEventArgs(ITypeDescriptorContext context, object value, UserControl editor)
        {
            _context = context;
            _value = value;
            _editor = editor;
        }
        
        /// <summary>
        /// Records the initiating type editor and leaves Editor null until a handler fills it in.
        /// </summary>
        public InitiatePropertyEditorEventArgs(ITypeDescriptorContext context, object value, UITypeEditor initiator)
        {
            _context = context;
            _value = value;
            _uiTypeEditor = initiator;
        }

        public UITypeEditor UiTypeEditor
        {
            get { return _uiTypeEditor; }
            set { _uiTypeEditor = value; }
        }

        /// <summary>
        /// FunctionUITypeEditor reads this after raising its event and casts it to IEditorCtl.
        /// </summary>
        public UserControl Editor
        {
            get { return _editor; }
            set { _editor = value; }
        }
        
        public ITypeDescriptorContext Context
        {
            get { return _context; }
            set { _context = value; }
        }

        public object Value
        {
            get { return _value; }
            set { _value = value; }
        }
    }
}
