using System.ComponentModel;
using System.Drawing.Design;

namespace Ralnevan.Drawing.Base
{
    /// <summary>
    /// A function allows the user to use data from csv-files, midifing text etc.
    /// </summary>
    public class FunctionBase : BindableBase
    {
        private string _script;

        /// <summary>
        /// Standard constructor. Only present for serialization reasons and should not be used in code.
        /// </summary>
        protected FunctionBase(string script)
        {
            _script = script;
        }

        /// <summary>
        /// Gets or sets <see cref="FunctionBase"/>.
        /// </summary>
        [NotifyParentProperty(true)]
        virtual public string Script
        {
            get { return _script; }
            set
            {
                // Notification is raised only when the script actually changes; assigning the same
                // value is silent.
                if (_script != value)
                {
                    _script = value; PropertyHasChanged();
                }
            }
        }

        /// <summary>
        /// Throws NullReferenceException when function is null, since Script is read without a
        /// check.
        /// </summary>
        public static implicit operator string(FunctionBase function)
        {
            return function.Script;
        }

        /// <summary>
        /// Each cast creates a new instance.
        /// </summary>
        public static explicit operator FunctionBase(string script)
        {
            return new FunctionBase(script);
        }
    }
}
