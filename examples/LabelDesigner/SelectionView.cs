using System;
using System.Collections.Generic;
using System.ComponentModel;
using Ralnevan.Drawing;
using Ralnevan.Drawing.Base;

namespace LabelDesigner
{
    // What the property grid shows for the selected fields: the primary field's own properties, each edit
    // made through FieldComposite.SetValue, so that the canvas records it for undo and replaces a barcode
    // whose symbology changes; converters, editors and value lists see the field itself as the instance.
    public class SelectionView : CustomTypeDescriptor
    {
        readonly FieldComposite _fields;

        public SelectionView(FieldComposite fields)
        {
            _fields = fields;
            Field = fields.PrimaryField;
        }

        /// <summary>The field shown (the primary field when the view was made).</summary>
        public IField Field { get; private set; }

        public override PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            List<PropertyDescriptor> list = new List<PropertyDescriptor>();
            foreach (PropertyDescriptor pd in TypeDescriptor.GetProperties(Field, attributes))
                list.Add(new Routed(pd, this));
            return new PropertyDescriptorCollection(list.ToArray());
        }

        public override PropertyDescriptorCollection GetProperties()
        {
            return GetProperties(null);
        }

        public override object GetPropertyOwner(PropertyDescriptor pd)
        {
            return Field;
        }

        class Routed : PropertyDescriptor
        {
            readonly PropertyDescriptor _pd;
            readonly SelectionView _view;

            public Routed(PropertyDescriptor pd, SelectionView view) : base(pd)
            {
                _pd = pd;
                _view = view;
            }

            public override Type ComponentType { get { return _pd.ComponentType; } }
            public override bool IsReadOnly { get { return _pd.IsReadOnly; } }
            public override Type PropertyType { get { return _pd.PropertyType; } }
            public override TypeConverter Converter { get { return _pd.Converter; } }
            public override object GetEditor(Type editorBaseType) { return _pd.GetEditor(editorBaseType); }
            public override bool CanResetValue(object component) { return false; }
            public override void ResetValue(object component) { }
            public override bool ShouldSerializeValue(object component) { return _pd.ShouldSerializeValue(_view.Field); }
            public override object GetValue(object component) { return _pd.GetValue(_view.Field); }
            public override void SetValue(object component, object value)
            {
                if (value is string && _pd.PropertyType == typeof(string))    // Mono's grid hands typed text on unconverted
                    value = _pd.Converter.ConvertFrom(_pd.Converter.ConvertTo(value, typeof(string)));
                _view._fields.SetValue(_pd.Name, value);
            }
        }
    }
}
