/*
 * A data source whose content is a script Function, created with a script that returns the literal
 * 'script' and exposed as LuaString, which notifies listeners when a different Function is
 * assigned.
 */
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing.Design;
using System.Xml.Serialization;
using Ralnevan.Drawing.Base;

namespace Ralnevan.Drawing.Source
{
    [LocalizedFriendlyName("Source_Script")]
    public class ScriptSource : SourceBase
    {
        private Function _script;

        internal ScriptSource(SourceFieldBase parent) : base(parent) 
        {
            _source = "script";
            _script = new Function("return 'script'");
        }

        [DisplayName("Script")]
        [XmlNameMapping("lua", "")]
        [Description("")]
        [FunctionPlaceHolder]
        [BindableBase.PropertySortOrder(30)]
        public Function LuaString
        {
            get { return _script; }
            set { if (_script != value) {_script = value; PropertyHasChanged(); } }
        }
    }
}
