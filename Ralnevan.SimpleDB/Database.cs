/*
 * Holds a database model as three name-keyed collections of tables, formats and functions, and
 * turns it into text or an XML document. Each item is stored under its Name, so adding two items
 * with the same name to one collection throws, and Remove finds an item by its name alone.
 * WriteXml walks the collections in the order tables, formats, functions. ValidateXML checks an
 * XML string against a schema and reports through static state that its validation handler sets.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Ralnevan.SimpleDB.Generics;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using Ralnevan.SimpleDB.Support;
using System.Runtime.Serialization;

namespace Ralnevan.SimpleDB
{
	[Serializable()]
	public class Database : ISerializable
	{
		#region class attributes

		/// <summary>
		/// Holds the result of the last ValidateXML call; it is static, so every caller shares it
		/// and each validation overwrites it.
		/// </summary>
		static bool _xmlIsValid = true;
		static string _xmlValidationMessage = string.Empty;
		/// <summary>
		/// Kept as a plain string; nothing in this class turns it into a System.Text.Encoding.
		/// </summary>
		string _encoding = string.Empty;

		private KeyedList<Table> _tables;
		
		private KeyedList<Format> _formats;

		private KeyedList<Function> _functions;

		#endregion

		/// <summary>
		/// All three collections are created here, and the array constructor chains to this one so
		/// they exist before any item is added.
		/// </summary>
		public Database()
		{
			this._tables = new KeyedList<Table>();
			this._formats = new KeyedList<Format>();
			this._functions = new KeyedList<Function>();
		}


		/// <summary>
		/// Creates a database with the specified tables and formats.
		/// </summary>
		/// <param name="tables">Tables to add to the database.</param>
		/// <param name="formats">Formats to add to the database.</param>
		public Database(Table[] tables, Format[] formats, Function[] functions)
			:this()
		{
			// Null entries in the arrays are skipped, but a null array itself throws when
			// enumerated.
			foreach (Table table in tables)
			{
				if (table != null)
				{
					_tables.Add(table.Name, table);
				}
			}

			foreach (Format format in formats)
			{
				if (format != null)
				{
					_formats.Add(format.Name, format);
				}
			}

			foreach (Function fnc in functions)
			{
				if (fnc != null)
				{
					_functions.Add(fnc.Name, fnc);
				}
			}
		}

		/// <summary>
		/// Specify the database encoding. Currently this property is only for textfiles.
		/// </summary>
		public string Encoding
		{
			set
			{
				this._encoding = value;
			}
			get
			{
				return this._encoding;
			}
		}
		#region public properties

		public KeyedList<Table> Tables
		{
			get
			{
				return this._tables;
			}
		}

		public KeyedList<Format> Formats
		{
			get
			{
				return this._formats;
			}
		}

		public KeyedList<Function> Functions
		{
			get
			{
				return this._functions;
			}
		}

		#endregion


		#region public Add methods

		/// <summary>
		/// Keyed by format.Name; a second item with the same name makes the underlying
		/// OrderedDictionary throw an ArgumentException.
		/// </summary>
		public void Add(Format format)
		{
			this._formats.Add(format.Name, format);
		}

		public void Add(Table table)
		{
			this._tables.Add(table.Name, table);
		}

		public void Add(Function function)
		{
			this._functions.Add(function.Name, function);
		}

		public void AddRange(Table[] array)
		{
			foreach (Table table in array)
			{
				_tables.Add(table.Name, table);
			}
		}

		public void AddRange(Format[] array)
		{
			foreach (Format format in array)
			{
				_formats.Add(format.Name, format);
			}
		}

		public void AddRange(Function[] array)
		{
			foreach (Function fnc in array)
			{
				_functions.Add(fnc.Name, fnc);
			}
		}
		#endregion

		#region public remove methods

		public void Remove(Table table)
		{
			// Only the name is compared, so a different object with the same name is removed, and
			// an unknown name throws rather than being ignored.
			if (this._tables.Exists(table.Name))
			{
				_tables.Remove(table.Name);
			}
			else
			{
				throw new ApplicationException(string.Format("Table not found in database ({0}).", table.Name));
			}
		}

		public void Remove(Format format)
		{
			if (this._formats.Exists(format.Name))
			{
				_formats.Remove(format.Name);
			}
			else
			{
				throw new ApplicationException(string.Format("Format not found in database ({0}).", format.Name));
			}
		}

		public void Remove(Function fnc)
		{
			if (this._functions.Exists(fnc.Name))
			{
				_functions.Remove(fnc.Name);
			}
			else
			{
				throw new ApplicationException(string.Format("Function not found in database ({0}).", fnc.Name));
			}
		}

		public void Clear()
		{
			this._tables.Clear();
			this._formats.Clear();
			this._functions.Clear();
		}
		#endregion

		#region public utility methods

		/// <summary>
		/// Names come out in insertion order, because KeyedList enumerates its values in the order
		/// they were added.
		/// </summary>
		public string[] GetTableNames()
		{
			List<string> temp = new List<string>();
			foreach (Table t in this.Tables)
			{
				temp.Add(t.Name);
			}
			return temp.ToArray();
		}
		
		public string[] GetFormatNames()
		{
			List<string> temp = new List<string>();
			foreach (Format f in this.Formats)
			{
				temp.Add(f.Name);
			}
			return temp.ToArray();
		}
		
		public string[] GetColumnName(string tableName)
		{
			Table t = this.Tables[tableName];
			List<string> names = new List<string>();

			foreach (Column c in t.Columns)
			{
				names.Add(c.Name);
			}
			return names.ToArray();
		}

		#endregion
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			foreach (Table t in _tables)
			{
				// Items are joined with no separator, in the order tables, formats, functions.
				sb.Append(string.Format("{0}", t.ToString()));
			}
			foreach (Format f in _formats)
			{
				sb.Append(string.Format("{0}", f.ToString()));
			}
			foreach (Function fnc in _functions)
			{
				sb.Append(string.Format("{0}",fnc.ToString()));
			}
			return sb.ToString();
		}

		public string WriteXml()
		{
			StringWriter strWriter = new StringWriterWithEncoding(new UTF8Encoding());
			XmlTextWriter writer = new XmlTextWriter(strWriter);
			writer.Formatting = System.Xml.Formatting.Indented;
			
			try
			{
				writer.WriteStartDocument();
				writer.WriteStartElement("database");

				// An empty collection writes no wrapper element, so an empty database yields only
				// an empty database element.
				if (_tables.Count > 0)
				{
					writer.WriteStartElement("tables");
					foreach (Table t in _tables)
					{
						t.WriteXml(writer);
					}
					writer.WriteEndElement();
				}

			
				if (_formats.Count > 0)
				{
					writer.WriteStartElement("formats");
					foreach (Format f in _formats)
					{
						f.WriteXml(writer);
					}
					writer.WriteEndElement();
				}

				if (_functions.Count > 0)
				{
					writer.WriteStartElement("functions");
					foreach (Function fnc in _functions)
					{
						// Each function gives its XML as a string, so it is reparsed and only the
						// first function element found anywhere in it is copied into this writer;
						// when none is found, that function is left out.
						XmlDocument doc = new XmlDocument();
						doc.LoadXml(fnc.WriteXml());
						XmlNode node = doc.SelectSingleNode("//function");

						if (node != null)
						{
							node.WriteTo(writer);
						}
					}
					writer.WriteEndElement();
				}

				writer.WriteEndElement();
				writer.WriteEndDocument();
			}
			catch (Exception)
			{
				throw;
			}
			
			
			// The text is read only after WriteEndDocument has closed every open element.
			string xmlDB = strWriter.ToString();
			writer.Close();
			strWriter.Close();
			
			return xmlDB;
		}

        /// <summary>
        /// Returns the value of the node's path attribute, or null when the attribute is absent.
        /// </summary>
        private static string GetPath(XmlNode node)
        {
            string path = null;

            if (node.Attributes.GetNamedItem("path") != null)
            {
                path = node.Attributes.GetNamedItem("path").Value;
            }
            return path;
        }

		/// <summary>
		/// Tries to validate the xml model by using the xml schema
		/// </summary>
		/// <param name="xmlText">the xmlmodel</param>
		/// <param name="xmlSchemaText">the xmlschema</param>
		/// <returns>true if the model is valid, false otherwise</returns>
		public static bool ValidateXML(string xmlText, string xmlSchemaText)
		{
			return ValidateXML(xmlText, xmlSchemaText, false);
		}

		public static bool ValidateXML(string xmlText, string xmlSchemaText, bool preventThrowingException)
		{
			try
			{
				XmlReaderSettings settings = new XmlReaderSettings();
				
				// The schema and the handler must be in the settings before XmlReader.Create below
				// uses them.
				using (StringReader schemaReader = new StringReader(xmlSchemaText))
				{
					XmlReader schema = XmlReader.Create(schemaReader);
					settings.Schemas.Add(null, schema);
					settings.ValidationEventHandler +=new ValidationEventHandler(settings_ValidationEventHandler);
					settings.ValidationType = ValidationType.Schema;
					schemaReader.Close();
				}

				using(StringReader xmlTextReader = new StringReader(xmlText))
				{
					XmlReader reader = XmlReader.Create(xmlTextReader, settings);
					XmlDocument doc = new XmlDocument();
					
					// Loading the document drives validation; the handler throws on the first
					// reported error, so control jumps to the catch block with _xmlIsValid already
					// false.
					doc.Load(reader);
					xmlTextReader.Close();

					_xmlIsValid = true;
				}
			}
			catch (Exception)
			{
				_xmlIsValid = false;
				// With preventThrowingException set, errors are reported only through the false
				// return value.
				if (!preventThrowingException)
				{
					throw;
				}
			}
			return _xmlIsValid;
		}

		/// <summary>
		/// Records the message in a static field, then throws so that doc.Load stops at the first
		/// reported error instead of going on.
		/// </summary>
		private static void settings_ValidationEventHandler(object sender, ValidationEventArgs e)
		{
			_xmlIsValid = false;
			_xmlValidationMessage = e.Message;
			throw new XmlValidationException(e.Exception, sender);
		}

		#region inner classes

		/// <summary>
		/// Carries the original validation exception in InnerException1 and the handler's sender in
		/// Info; the base exception gets only the message, so its own InnerException stays null.
		/// </summary>
		public class XmlValidationException : Exception 
		{
			private Exception _innerException;
			private object _info;

			internal XmlValidationException(Exception innerException, object info)
				:base(innerException.Message)
			{
				this._innerException = innerException;
				this._info = info;
			}
			public Exception InnerException1
			{
				get 
				{ 
					return _innerException; 
				}
			}
			
			public object Info
			{
				get 
				{ 
					return _info; 
				}
			}
		}		
		
		#endregion inner classes

		#region ISerializable Members
		void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		#endregion
	}
}
