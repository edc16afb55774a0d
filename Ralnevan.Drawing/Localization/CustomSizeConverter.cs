/*
 * Wraps each sub-property that SizeConverter exposes for a Size in a CustomSizePropertyDescriptor,
 * so the grid expands Width and Height through those descriptors.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Collections.Generic;

namespace Ralnevan.Drawing.Localization
{
	public class CustomSizeConverter : SizeConverter
	{
		public override bool GetPropertiesSupported(ITypeDescriptorContext context)
		{
			// Returning true lets the property grid expand a Size value into its sub-properties.
			return true;
		}

		public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
		{
			PropertyDescriptorCollection propertyDescriptorCollection = base.GetProperties(context, value, attributes);
			List<PropertyDescriptor> pdl = new List<PropertyDescriptor>();
			foreach (PropertyDescriptor pd in propertyDescriptorCollection)
			{
				pdl.Add(new CustomSizePropertyDescriptor(pd));
			}

			return new PropertyDescriptorCollection(pdl.ToArray());

		}
	}
}
