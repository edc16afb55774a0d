using System;
using System.ComponentModel;

namespace Ralnevan.Drawing.Localization
{
    /// <summary>
    /// Makes the 'Width' and 'Height' properties of a System.Drawing.SizeF
    /// bindable.
    /// </summary>
    public class CustomSizePropertyDescriptor : System.ComponentModel.PropertyDescriptor
    {
        /// <summary>
        /// Every member except DisplayName forwards to this descriptor unchanged.
        /// </summary>
        private PropertyDescriptor _originalPropertyDescriptor;

        /// <summary>
        /// Creates new instance of CustomSizePropertyDescriptor class.
        /// </summary>
        /// <param name="originalPropertyDescriptor">Original property descriptor.</param>
        public CustomSizePropertyDescriptor(PropertyDescriptor originalPropertyDescriptor) : base(originalPropertyDescriptor)
        {
            // The base constructor copies name and attributes; the wrapped instance is kept to
            // forward value access and reset calls.
            _originalPropertyDescriptor = originalPropertyDescriptor;
        }

        /// <summary>
        /// Can the property be reseted?
        /// </summary>
        /// <param name="component">component to check.</param>
        /// <returns></returns>
        public override bool CanResetValue(object component)
        {
            return _originalPropertyDescriptor.CanResetValue(component);
        }

        /// <summary>
        /// Display name for this property.
        /// </summary>
        public override string DisplayName
        {
            // A new attribute is built on every read; the result is not cached.
            get
            {
                // first check if this is a localized property

                string key = String.Format("{0}.{1}.displayName",
                  _originalPropertyDescriptor.ComponentType.Name,
                  _originalPropertyDescriptor.Name);
                // The key joins component type name, property name and a fixed suffix, e.g. type
                // SizeF and property Width give "SizeF.Width.displayName".
                LocalizedDisplayNameAttribute localizedDisplayNameAttribute =
                   new LocalizedDisplayNameAttribute(key,
                   _originalPropertyDescriptor.DisplayName);
                // When the attribute yields null the property shows an empty name, not the wrapped
                // descriptor's name.
                if (localizedDisplayNameAttribute.DisplayName != null)
                {
                    return localizedDisplayNameAttribute.DisplayName;
                }

                // otherwise no display name
                return "";
            }
        }

        /// <summary>
        /// The type of the object this property belongs to - always the same type as
        /// the original property descriptor.
        /// </summary>
        public override Type ComponentType
        {
            // Matching the wrapped descriptor's component type keeps the wrapper applicable to the
            // same objects.
            get
            {
                // return the same ComponentType as the original property descriptor
                return _originalPropertyDescriptor.ComponentType;
            }
        }

        /// <summary>
        /// Gets the value of the property
        /// </summary>
        /// <param name="component">The component the property belongs to.</param>
        /// <returns>The value of the property.</returns>
        public override object GetValue(object component)
        {
            return _originalPropertyDescriptor.GetValue(component);
        }

        /// <summary>
        /// <code>true</code> if the property is readonly
        /// </summary>
        public override bool IsReadOnly
        {
            get
            {
                // Read-only state is taken as is, so wrapping alone never makes a property
                // writable.
                return _originalPropertyDescriptor.IsReadOnly;
            }
        }

        /// <summary>
        /// The type of the 'Width' or 'Height' property - acording to the property
        /// descriptor this property descriptor wraps - that is, this property
        /// descriptor once wraps the Width and once the Height property.
        /// </summary>
        public override Type PropertyType
        {
            get
            {
                return _originalPropertyDescriptor.PropertyType;
            }
        }

        /// <summary>
        /// Resets the value to the default value.
        /// </summary>
        /// <param name="component">The component for which the value is to be reseted.</param>
        public override void ResetValue(object component)
        {
            _originalPropertyDescriptor.ResetValue(component);
        }

        /// <summary>
        /// Sets the value of the object.
        /// </summary>
        /// <param name="component">The component for which the value is to be set.</param>
        /// <param name="value">The value to be set.</param>
        public override void SetValue(object component, object value)
        {
            _originalPropertyDescriptor.SetValue(component, value);
        }

        /// <summary>
        /// Should the value be serialized?
        /// </summary>
        /// <param name="component">The component for which to check.</param>
        /// <returns><code>true</code> if the value should be serialized.</returns>
        public override bool ShouldSerializeValue(object component)
        {
            return _originalPropertyDescriptor.ShouldSerializeValue(component);
        }
    }
}
