using System;
using System.ComponentModel;
using System.Reflection;

namespace Ralnevan.Drawing.Localization
{
	/// <summary>
	/// Base class for custom properties descriptors.
	/// </summary>
	public class CustomPropertyDescriptor : PropertyDescriptor
	{
		#region Attributes
		private object _instance;
		private PropertyDescriptor _origPropertyDescriptor;
		#endregion Attributes

		#region Constructors
		/// <summary>
		/// The name comes from the original descriptor, but the given attributes replace the
		/// original's. This lets localized attributes such as LocalizedDefaultValueAttribute take
		/// effect.
		/// </summary>
		public CustomPropertyDescriptor(object instance, PropertyDescriptor origPropertyDescriptor, Attribute[] attributes)
			: base(origPropertyDescriptor.Name, attributes)
		{
			_instance = instance;
			_origPropertyDescriptor = origPropertyDescriptor;
		}
		#endregion Constructors

		#region Implementation details

		private string GetID()
		{
			return _origPropertyDescriptor.Name;
		}

		#endregion Implementation details

		#region Properties

		public override string Name
		{
			get
			{
				return base.Name;
			}
		}

		public override string Description
		{
			get { return base.Description; }
		}

		public override Type ComponentType
		{
			get { return _origPropertyDescriptor.ComponentType; }
		}

		public override Type PropertyType
		{
			get { return _origPropertyDescriptor.PropertyType; }
		}

		#endregion Properties

		#region Type converters

		public override object GetEditor(Type editorBaseType)
		{
			return base.GetEditor(editorBaseType);
		}

		#endregion Type converters

		#region Misc

		public override object GetValue(object component)
		{
			object ret = null;
			try
			{
				// Reads the public property named Name from the component that is passed in. Any
				// failure, including a missing property, returns null instead of throwing.
				ret = component.GetType().InvokeMember((this.Name),
					BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty, null, component, null);
			}
			catch
			{

			}

			return ret;
		}

		public override void SetValue(object component, object value)
		{
			// Translate input value just accepted enum by PropertyGrid - like string into correct Enum type
			if (_origPropertyDescriptor.PropertyType.IsEnum)
			{
				// For enums the grid can hand over the display string. It is parsed by member
				// name, and a name not in the enum throws.
				value = Enum.Parse(_origPropertyDescriptor.PropertyType, value.ToString());
			}
			component.GetType().InvokeMember((this.Name),
					BindingFlags.Instance | BindingFlags.Public | BindingFlags.SetProperty, null, component, new object[] { value });
		}

		public override bool ShouldSerializeValue(object component)
		{
			try
			{
				// Read the default value, if it does...
				object convertedDefValue;
				bool isDefault;

				// A DefaultValueAttribute takes precedence; a ShouldSerializeName method is
				// consulted only when no usable default exists.
				if (checkDefaultValue(component, out isDefault, out convertedDefValue))
				{
					return !isDefault;
				}
				// If it could not read the default value, check if implemented
				// a method ShouldSerializeMyPropertyName to handle sterilaztion.
				bool shouldSerialize;
				if (invokeShouldSerialize(component, out shouldSerialize))
				{
					return shouldSerialize;
				}
			}
			catch
			{
			}

			// default
			return true;
		}

		public override bool CanResetValue(object component)
		{
			// Try to read the default value first
			object convertedDefValue;
			bool isDefault;

			if (checkDefaultValue(component, out isDefault, out convertedDefValue))
			{
				return !isDefault;
			}

			// If it could not read the default value, check if implemented
			// a method ShouldSerializeMyPropertyName to handle sterilaztion.
			bool shouldSerialize;
			if (invokeShouldSerialize(component, out shouldSerialize))
			{
				return shouldSerialize;
			}

			// If could not read the default value and no ShouldSerialize method,
			// check if the is a ResetMyPropertyName method.
			MethodInfo resetMethod = null;
			// Only a parameterless ResetName method on the component type qualifies.
			resetMethod = MemberDescriptor.FindMethod(this.ComponentType, "Reset" + this.Name, new Type[0], null);

			// Property can be reset
			if (resetMethod != null)
			{
				return true;
			}

			// No way to reset the property
			return false;
		}

		public override void ResetValue(object component)
		{
			// Try to read the default value, if it does...
			object convertedDefValue;
			bool isDefault;
			if (checkDefaultValue(component, out isDefault, out convertedDefValue))
			{
				// A string default goes through the property's converter in invariant form, so a
				// typed property receives its own type rather than the raw string.
				this.SetValue(component, convertedDefValue is string ? Converter.ConvertFromInvariantString((string)convertedDefValue) : convertedDefValue);
				return;
			}

			// If it could not read the default value, check if implemented
			// a method ResetMyPropertyName to handle the reset.
			MethodInfo resetMethod = null;
			resetMethod = MemberDescriptor.FindMethod(this.ComponentType, "Reset" + this.Name, new Type[0], null);

			if (resetMethod != null)
			{
				resetMethod.Invoke(component, null);
			}
		}

		/// <summary>
		/// Read-only if readonly is explicit declared OR no setter is available
		/// </summary>
		public override bool IsReadOnly
		{
			get
			{
				// An explicit ReadOnlyAttribute among the supplied attributes overrides the
				// original descriptor, in either direction.
				object attr = GetAttribute(typeof(ReadOnlyAttribute));
				if (attr != null)
				{
					ReadOnlyAttribute roa = (ReadOnlyAttribute)attr;
					return roa.IsReadOnly;
				}

				// Default
				return _origPropertyDescriptor.IsReadOnly;
			}
		}

		#endregion Misc

		#region Implementation details

		private object GetDefaultValue()
		{
			// No value set
			return null;
		}

		private bool invokeShouldSerialize(object component, out bool bShouldSerialize)
		{
			MethodInfo mi = null;
			// With no ShouldSerialize method the out value stays true, and the return value false
			// tells the caller to fall back.
			bShouldSerialize = true; // default value

			// Find ShouldSerialize Method. Returntype of must be bool.
			mi = MemberDescriptor.FindMethod(ComponentType, "ShouldSerialize" + Name, new Type[0], typeof(bool));

			// Did we found it method?
			if (mi != null)
			{
				// Invoke the ShouldSerialize Method
				object ret = mi.Invoke(component, null);
				// Set returned value. Method returns a boolean.
				bShouldSerialize = (bool)ret;

				// We handled it.
				return true;
			}

			// We don't have an this method implemented.
			return false;
		}

		private bool objCmp(Object o1, Object o2)
		{
			if ((o1.GetType().IsClass) || (o2.GetType().IsClass) || (o1.GetType() != o2.GetType()))
			{
				return o1.Equals(o2);
			}
			else
			{
				if (o1 == o2)
				{
					return true;
				}
				return false;
			}

		}

		private bool checkDefaultValue(object component, out bool IsEqual, out object convertedDefValue)
		{
			IsEqual = false;
			// Define an object to hold the default value
			convertedDefValue = null;

			// Default value was successful read
			bool bSuccess = false;

			// Read the default value
			DefaultValueAttribute dva = GetAttribute(typeof(DefaultValueAttribute)) as DefaultValueAttribute;

			// A null default counts as having no default, so callers move on to the
			// ShouldSerialize or Reset methods.
			if ((dva != null) && (dva.Value != null))
			{
				// Equality is by string form in the current culture. For example, a default of 5
				// and a value of 5 both give "5" and count as default.
				string defVal = dva.Value.ToString();
				// Set the return value
				IsEqual = defVal.Equals(Convert.ToString(GetValue(component)));

				// Set the return value
				convertedDefValue = dva.Value;

				// We have succesfully read the default value
				bSuccess = true;
			}
			return bSuccess;
		}

		/// <summary>
		/// Get Attribute
		/// </summary>
		/// <param name="attrType"></param>
		/// <returns></returns>
		internal Object GetAttribute(Type attrType)
		{
			// The first attribute assignable to the type wins, so subclasses match.
			// LocalizedDefaultValueAttribute is found as a DefaultValueAttribute.
			foreach (Attribute attr in Attributes)
			{
				if (IsAssignableFrom(attr.GetType(), attrType))
				{
					return attr;
				}
			}
			return null;
		}
		/// <summary>
		/// Determine if baseType is assignable from type
		/// </summary>
		internal static bool IsAssignableFrom(Type type, Type baseType)
		{
			return baseType.IsAssignableFrom(type);
		}

		#endregion Implementation details
	}
}
