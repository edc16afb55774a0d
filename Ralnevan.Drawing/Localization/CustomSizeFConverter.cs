using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Ralnevan.Drawing.Localization
{
    /// <summary>
    /// Provides a converted for a System.Drawing.SizeF which exposes
    /// read-write access to its 'Width' and 'Height' properties.
    /// </summary>
    public class CustomSizeFConverter : System.Drawing.SizeFConverter
    {
        /// <summary>
        /// GetPropertiesSupported override.
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public override bool GetPropertiesSupported(ITypeDescriptorContext context)
        {
            // Returning true lets a property grid expand the size into child rows, which are then
            // supplied by GetProperties.
            return true;
        }

        /// <summary>
        /// Override the behaviour of GetProperties to only return the properties we want to
        /// make visible to the world.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="value"></param>
        /// <param name="attributes"></param>
        /// <returns></returns>
        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
        {
            // Get the base set of properties from the base class.
            PropertyDescriptorCollection originalProperties = base.GetProperties(context, value, attributes);

            List<PropertyDescriptor> customProperties = new List<PropertyDescriptor>();
            foreach (PropertyDescriptor property in originalProperties)
            {
                // Each base descriptor is wrapped rather than replaced, so only the display name
                // changes and values still flow through the base descriptor.
                customProperties.Add(new CustomSizePropertyDescriptor(property));
            }
            // Properties keep the order the base converter returned them in.
            return new PropertyDescriptorCollection(customProperties.ToArray());
        }
    }
}
