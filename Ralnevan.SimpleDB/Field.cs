/*
 * Models a named field with a name-keyed, insertion-ordered list of string properties; each
 * FieldProperty is a mutable name and value pair.
 */
using Ralnevan.SimpleDB.Generics;

namespace Ralnevan.SimpleDB
{
	public class Field
	{
		private string _name = string.Empty;
		/// <summary>
		/// Created once and exposed only through a getter, so callers add properties through the
		/// returned list.
		/// </summary>
		private KeyedList<FieldProperty> _fieldProperties = new KeyedList<FieldProperty>();

		public Field(string name)
		{
			this._name = name;
		}

		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}

		public KeyedList<FieldProperty> FieldProperties
		{
			get { return _fieldProperties; }
		}

	}

	public class FieldProperty
	{
		private string _name;
		private string _value;

		public FieldProperty(string name, string value)
		{
			_name = name;
			_value = value;
		}

		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}

		public string Value
		{
			get { return _value; }
			set { _value = value; }
		}
		
		public override string ToString()
		{
			// For name "width" and value "10" this yields "width=10"; a null value gives "width=".
			return string.Format("{0}={1}",_name,_value);
		}
	}
}
