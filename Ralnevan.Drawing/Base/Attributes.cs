using System;

namespace Ralnevan.Drawing.Base
{

    /// <summary>
    /// Attribute to map a xml attribute to a property
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class XmlNameMappingAttribute : Attribute
    {
        private string _xmlAttributeName = string.Empty;
        /// <summary>
        /// Always overwritten by the constructor, which is the only one, so this initial value is
        /// never observed.
        /// </summary>
        private object _defaultValue = string.Empty;

        /// <summary>
        /// Maps a xml attribute to a property
        /// </summary>
        public XmlNameMappingAttribute(string xmlAttributeName, object defaultValue)
            : base()
        {
            _xmlAttributeName = xmlAttributeName;
            // Stored as an object without conversion, so readers must cast it to the mapped
            // property's type themselves.
            _defaultValue = defaultValue;
        }

        /// <summary>
        /// Xml attribute name
        /// </summary>
        /// <value>string: Xml Attribute Name to map</value>
        /// <returns>string: Xml Attribute Name to map</returns>
        public string XmlAttributeName
        {
            get { return _xmlAttributeName; }
        }

        public object DefaultValue
        {
            get { return _defaultValue; }
        }
    }


    /// <summary>
    /// Attribute to flag field as a function placeholder to be replaced with the value of a function.
    /// </summary>
    public class FunctionPlaceHolderAttribute : Attribute
    {
        private string _functionType;

        /// <summary>
        /// Flags a function placeholder without a function type
        /// </summary>
        public FunctionPlaceHolderAttribute() : base ()
        {
            // A null FunctionType marks a placeholder with no function type, so readers of this
            // attribute must handle null.
            _functionType = null;
        }
        
        /// <summary>
        /// Flags a function placeholder of the given function type
        /// </summary>
        public FunctionPlaceHolderAttribute(string functionType) : base()
        {
            _functionType = functionType;
        }

        /// <summary>
        /// Function type
        /// </summary>
        /// <value>string: Function type identifier name to map</value>
        /// <returns>string: Function type identifier name to map</returns>
        public string FunctionType
        {
            get { return _functionType; }
            // The public setter also lets the type be given as a named argument in the attribute
            // usage.
            set { _functionType = value; }
        }
    }


    /// <summary>
    /// Only properties can carry this attribute. It holds no state, so its presence alone is the
    /// flag.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class XmlTraverseAttribute : Attribute
    {
        /// <summary>
        /// Traverses a Property to search for nested properties to be mapped to a Xml node
        /// </summary>
        /// <remarks>Only public properties (Get) of a mapped property will be analysed.</remarks>
        public XmlTraverseAttribute() : base()
        {
        }

    }
}
