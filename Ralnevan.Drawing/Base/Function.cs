using System.ComponentModel;

namespace Ralnevan.Drawing.Base
{
    /// <summary>
    /// Represent function element than can be attached to a source.	
    /// </summary>
    /// <example>
    /// <code>
    /// Function _fcn = Function.Factory("%file=\"myFile.csv\"");
    /// </code>
    /// Creates a function element that reads all data from <i>myFile.csv</i>
    /// </example>
    [TypeConverter(typeof(FunctionConverter))]
    public class Function : FunctionBase
    {
        #region Architecture Info:
        // NOTE: How does the formatting limiters work
        //
        // The jscript and vbscript processors should use a common script interface. 
        // The scipt interface may then identify the different scripts, pass them on to
        // the correct scripting engine and join the output of the scripts.
        //
        // The formatting is the 'own' mini script language.
        //
        // Some notes on how it works:
        //
        // There are two types of formatters:
        //
        //  1. The first one is the "sources" that may query information for the filename
        //     or the database or other 'sources'. These sources may then take the parameters
        //     that comes after the source-defining statement as a replacment 
        //     for the current source formatter(s). 
        //     Formatter are just strings that represent replacment strings for 
        //     other strings. Formatters are char positioned and has no fixed form,
        //     The only rule is that they take a 'from' and a 'to' value and stores them in
        //     a data structure. 
        //
        // A complicating circumstance is that we want to combine global and local formatters. For
        // instance we want to put all "n/a" values to " ". This may be done locally by using
        // a "<n/a|' '|... local formatters or globally by using the "%file=... formatting using
        // "[n/a|' ']" formatting. 
        //
        // Regular expression syntax:
        // Lookbehinf will be 'most common for delimiters' contrar to 'most common for special chars          
        #endregion

        #region Construction and Intializing:

        /// <summary>
        /// Standard constructor.
        /// </summary>
        public Function(string script)
            : base(script)
        {
        }
        #endregion

        #region Public properties:

        /// <summary>
        /// Hidden from the property grid; the override adds only this attribute and passes through
        /// to the base.
        /// </summary>
        [Browsable(false)]
        override public string Script
        {
            get
            {
                return base.Script;
            }
            set { base.Script = value; }
        }

        /// <summary>
        /// Implicit, so a Function can stand wherever a string is expected. A null function throws
        /// NullReferenceException.
        /// </summary>
        public static implicit operator string(Function function)
        {
            return function.Script;
        }

        /// <summary>
        /// Wraps the text as is, without parsing or checking. Unlike FormatterFunction.Factory,
        /// null or empty text still yields an instance.
        /// </summary>
        public static explicit operator Function(string script)
        {
            return new Function(script);
        }

        #endregion
        #region Abstract methods implementation:
        /// <summary>
        /// Same text as the implicit string conversion.
        /// </summary>
        override public string ToString()
        {
            return this.Script;
        }
        #endregion




        #region *** Factory Method for objects of type Source:

        /// <summary>
        /// Always returns a new instance and never null, with no checking; same result as the
        /// explicit cast from string.
        /// </summary>
        static public Function Factory(string script)
        {
            return new Function(script);
        }
        #endregion
    }
}
