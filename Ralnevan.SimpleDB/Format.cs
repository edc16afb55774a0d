using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using Ralnevan.SimpleDB.Generics;
using Ralnevan.SimpleDB;
using Ralnevan.SimpleDB.Support;

namespace Ralnevan.SimpleDB
{
	public class Format : IDatabaseObject
	{
		/// <summary>
		/// XML name of the format element
		/// </summary>
		public const string FORMAT_ELEMENT = "format";
		/// <summary>
		/// XML name of the filed element
		/// </summary>
		public const string FIELD_ELEMENT = "field";
		/// <summary>
		/// XML name of the script element
		/// </summary>
		public const string SCRIPT_ELEMENT = "script";
		/// <summary>
		/// Name of the format"name"-attribute
		/// </summary>
		public const string FORMAT_NAME_ATTR = "name";
		/// <summary>
		/// Name of the format"table"-attribute		
		/// </summary>
		public const string FORMAT_TABLE_ATTR = "table";
		/// <summary>
		/// Name of the format"selectable"-attribute
		/// </summary>
		public const string FORMAT_SELECTABLE_ATTR = "selectable";
		/// <summary>
		/// Name of the format"designWidth"-attribute
		/// </summary>
		public const string FORMAT_DESIGNWIDTH_ATTR = "design_width";
		/// <summary>
		/// Name of the format"designHeight"-attribute
		/// </summary>
		public const string FORMAT_DESIGNHEIGHT_ATTR = "design_height";
		/// <summary>
		/// Name of the field"name"-attribute
		/// </summary>
		public const string FIELD_NAME_ATTR = "name";

		private bool _locked;
		private object _tag;
		private string _name = string.Empty;
		private string _table = string.Empty;
		private float _height = 400f;
		private float _width = 400f;
		private bool _selectable = true;
		private KeyedList<Field> _fields = new KeyedList<Field>();

		/// <summary>
		/// Constructor with format name for a table, designed height and width and a selectable flag
		/// </summary>
		/// <param name="name">Format name</param>
		/// <param name="table">Table name</param>
		/// <param name="width">Designed width</param>
		/// <param name="height">Designed height</param>
		/// <param name="selectable">Selectable</param>
		public Format(string name, string table, float width, float height, bool selectable)
		{
			_name = name;
			_table = table;
			_height = height;
			_width = width;
			_selectable = selectable;
		}

		/// <summary>
		/// Format name
		/// </summary>
		public string Name
		{
			get{return this._name;}
			set{this._name = value;}
		}

		/// <summary>
		/// Locked flag
		/// </summary>
		public bool Locked
		{
			get{return this._locked;}
			set{this._locked = value;}
		}

		/// <summary>
		/// Table name
		/// </summary>
		public string Table
		{
			get{return this._table;}
			set{this._table = value;}
		}

		/// <summary>
		/// Height
		/// </summary>
		public float Height
		{
			get{return this._height;}
			set{this._height = value;}
		}

		/// <summary>
		/// Width
		/// </summary>
		public float Width
		{
			get{return this._width;}
			set{this._width = value;}
		}

		/// <summary>
		/// Selectable
		/// </summary>
		public bool Selectadble
		{
			get{return this._selectable;}
			set{this._selectable = value;}
		}

		/// <summary>
		/// List of fields
		/// </summary>
		public KeyedList<Field> Fields
		{
			get{return this._fields;}
		}

		/// <summary>
		/// Write this format as xml string
		/// </summary>
		/// <returns>XML text</returns>
		public string WriteXml()
		{
			StringWriter sw = new StringWriterWithEncoding(System.Text.Encoding.UTF8);
			XmlTextWriter xw = new XmlTextWriter(sw);
			xw.Formatting = Formatting.Indented;
			try
			{
				xw.WriteStartDocument();
				this.WriteXml(xw);
				xw.WriteEndDocument();
			}
			catch (Exception)
			{
				throw;
			}
			string s = sw.ToString();
			xw.Close();
			sw.Close();
			return s;
		}


		/// <summary>
		/// Write the format as a XML element
		/// </summary>
		/// <param name="x">XmlTextWriter</param>
		public void WriteXml(XmlTextWriter x)
		{
			x.Formatting = Formatting.Indented;
			try
			{
				// <format>
				x.WriteStartElement(FORMAT_ELEMENT);

				// 'format' attribute
				if (this._name != null && this._name!="")
				{
					x.WriteAttributeString(FORMAT_NAME_ATTR, this._name);
				}

				// 'locked' attribute
				if (this.Locked)
				{
					x.WriteAttributeString("locked", this._locked.ToString().ToLower());
				}

				// 'table' attribute
				if (this._table != null && this._table!="")
				{
					x.WriteAttributeString(FORMAT_TABLE_ATTR, this._table);
				}

				// 'selectable' attribute
				if (!this._selectable)
				{
					x.WriteAttributeString(FORMAT_SELECTABLE_ATTR, this._selectable.ToString().ToLower());
				}

				// 'width' attribute
				if (this._width != 0)
				{
					x.WriteAttributeString(FORMAT_DESIGNWIDTH_ATTR, this._width.ToString());
				}

				// 'height' attribute
				if (this._height != 0)
				{
					x.WriteAttributeString(FORMAT_DESIGNHEIGHT_ATTR, this._height.ToString());
				}

				// List of fields
				foreach(Field fieldItem in this.Fields)
				{
					x.WriteStartElement(FIELD_ELEMENT);

					x.WriteAttributeString(FIELD_NAME_ATTR, fieldItem.Name);

					// All fieldProperty's name attributes ('type', 'left', 'top' etc.)
					foreach (FieldProperty item in fieldItem.FieldProperties)
					{
						// The 'script' property is write outside the attributes
						if (item.Name != SCRIPT_ELEMENT)
						{
							x.WriteAttributeString(item.Name, item.Value);
						}
					}
					// The 'script' attribute as an element
					if (fieldItem.FieldProperties.Exists(Format.SCRIPT_ELEMENT))
					{
						x.WriteElementString(SCRIPT_ELEMENT, fieldItem.FieldProperties[Format.SCRIPT_ELEMENT].Value);
					}

					// </field>
					x.WriteEndElement();
				}

				// </format>
				x.WriteEndElement();
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// Cached format schema
		/// </summary>
		private static string _formatSchema;

		/// <summary>
		/// Create a Format from a XML string
		/// </summary>
		/// <param name="xmlText">XML text</param>
		/// <returns>Format object</returns>
		public static Format Create(string xmlText)
		{
			Format returnFormat = null;
			try
			{
				if (_formatSchema == null)
				{
					// Load the schema from the embedded resource
					_formatSchema = EmbeddedResource.GetTextEmbeddedResource(EmbeddedResource.SearchEmbeddedResourceName("Format.xsd"));
				}
				Database.ValidateXML(xmlText, _formatSchema);

				// Create an XML document from the text
				XmlDocument doc = new XmlDocument();
				doc.XmlResolver = null;
				doc.LoadXml(xmlText);

				// Get the element format
				XmlNode formatNode = doc.SelectSingleNode(FORMAT_ELEMENT);
				if (formatNode != null)
				{
					XmlNode node;
					string name = string.Empty;
					node = formatNode.Attributes.GetNamedItem(FORMAT_NAME_ATTR);
					if (node != null)
					{
						name = node.Value;
					}

					string table = string.Empty;
					node = formatNode.Attributes.GetNamedItem(FORMAT_TABLE_ATTR);
					if (node != null)
					{
						table = node.Value;
					}
					
					bool selectable = true;
					node = formatNode.Attributes.GetNamedItem(FORMAT_SELECTABLE_ATTR);
					if (node != null)
					{
						selectable = (node.Value.ToLower().Equals(bool.TrueString.ToLower()) == true);
					}
					
					float designWidth = 0;
					node = formatNode.Attributes.GetNamedItem(FORMAT_DESIGNWIDTH_ATTR);
					if (node != null)
					{
						designWidth = float.Parse(node.Value);
					}

					float designHeight = 0;
					node = formatNode.Attributes.GetNamedItem(FORMAT_DESIGNHEIGHT_ATTR);
					if (node != null)
					{
						designHeight = float.Parse(node.Value);
					}

					node = formatNode.Attributes.GetNamedItem("locked");
					bool locked = false;
					if (node != null)
					{
						bool.TryParse(node.Value, out locked);
					}
					returnFormat = new Format(name, table, designWidth, designHeight, selectable);
					returnFormat.Locked = locked;
					// Find all fields
					XmlNodeList fieldNodeList = formatNode.SelectNodes(FIELD_ELEMENT);
					foreach (XmlNode item in fieldNodeList)
					{
						// Get the fields name
						node = item.Attributes.GetNamedItem(FIELD_NAME_ATTR);
						if (node != null)
						{
							name = node.Value;
						}

						// Create a new field
						Field fieldItem = new Field(name);

						// Add the script element - If found
						XmlNode scriptNode = item.SelectSingleNode(SCRIPT_ELEMENT);
						if (scriptNode != null)
						{
							fieldItem.FieldProperties.Add(SCRIPT_ELEMENT, new FieldProperty(SCRIPT_ELEMENT, scriptNode.InnerText));
						}

						// All other attribute names and values
						foreach (XmlNode atNode in item.Attributes)
						{
							if (atNode.Name != FIELD_NAME_ATTR)
							{
								FieldProperty fp = new FieldProperty(atNode.Name, atNode.Value);
								fieldItem.FieldProperties.Add(fp.Name, fp);
							}
						}
						// Make sure we don't have the field - If so, change the name until success!
						int i = 1;
						while (returnFormat.Fields.Exists(fieldItem.Name) == true)
						{
							fieldItem.Name = fieldItem.Name + "_renamed" + i.ToString();
						}
						returnFormat.Fields.Add(fieldItem.Name, fieldItem);
					}
				}
			}
			catch (Exception)
			{
				throw;
			}
			return returnFormat;
		}

		/// <summary>
		/// User-defined data
		/// </summary>
		public object Tag
		{
			get{return this._tag;}
			set{this._tag = value;}
		}

		/// <summary>
		/// Format-element reserved word list
		/// </summary>
		/// <returns>String array</returns>
		public static string[] GetSchemaReservedWords()
		{
			return new string[] 
				{
					FORMAT_NAME_ATTR,
					FORMAT_TABLE_ATTR,
					FORMAT_SELECTABLE_ATTR,
					FORMAT_DESIGNWIDTH_ATTR,
					FORMAT_DESIGNHEIGHT_ATTR,
					"timestamp"
				};
		}
	}
}
