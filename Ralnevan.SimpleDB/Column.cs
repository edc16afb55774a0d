using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Serialization;


namespace Ralnevan.SimpleDB
{
	[Serializable()]
	public class Column: ISerializable
	{
		#region Class attributes

		private string _name = string.Empty;

		/// <summary>
		/// With no format given, a column is a string column described as "%s".
		/// </summary>
		private Column.ColumnFormat _format = new Column.ColumnFormat("%s");

		/// <summary>
		/// Define if a column can allow null values or not.
		/// </summary>
		private bool _allowNull = true;

		/// <summary>
		/// Tyr when creates an index for sorting by number or ASCII.
		/// </summary>
		private bool _sortNumeric = false;

		/// <summary>
		/// Try when creates an index for this column in order to optimice the search. (not yet implemented)
		/// </summary>
		private bool _indexed = false;

		/// <summary>
		/// Forces the column to be unique and in case of a new row, it checks whether or not the new value alrady exists, declining the insertion. 
		/// </summary>
		private bool _unique = false;
		
		#endregion

		#region Constructors

		public Column()
		{
		}
	
		public Column(string name, Column.ColumnFormat format)
		{
			this._name = name;
			this._format = format;
			
			// Non-string columns sort numerically by default. The four-argument constructor takes
			// the setting as given and does not derive it.
			if (format.DataType != typeof(string))
			{
				_sortNumeric = true;
			}
		}

		public Column(string name, Column.ColumnFormat format, bool indexed)
		{
			this._name = name;
			this._format = format;
			this._indexed = indexed;

			if (format.DataType != typeof(string))
			{
				_sortNumeric = true;
			}
		}

		public Column(string name, Column.ColumnFormat format, bool indexed, bool sortNumeric)
		{
			this._name = name;
			this._format = format;
			this._indexed = indexed;
			this._sortNumeric = sortNumeric;
		}

		#endregion

		#region Public properties

		/// <summary>
		/// Get or set a value indicating whether the index of a string column must be sorted by number (true) or ASCII (false) 
		/// </summary>
		public bool SortNumeric
		{
			get
			{
				return this._sortNumeric;
			}
			set
			{
				this._sortNumeric = value;
			}
		}

		/// <summary>
		/// Gets or sets the name of the column
		/// </summary>
		public string Name
		{
			get
			{
				return this._name;
			}
			set
			{
				this._name = value;
			}
		}

		/// <summary>
		/// Gets or sets the the type of column
		/// </summary>
		public Column.ColumnFormat Format
		{
			get
			{
				return this._format;
			}
			set
			{
				this._format = value;
			}
		}

		/// <summary>
		/// Get or set whether the column is indexed or not. (not yet implemented)
		/// </summary>
		public bool Indexed
		{
			get
			{
				return this._indexed;
			}
			set
			{
				this._indexed = value;
			}
		}

		/// <summary>
		/// Allow the column to have null values
		/// </summary>
		public bool AllowNull
		{
			get 
			{ 
				return this._allowNull; 
			}
			set 
			{ 
				this._allowNull = value; 
			}
		}

		/// <summary>
		/// Forces the column to be unique and in case of a new row, it checks whether or not the new value alrady exists, declining the insertion. 
		/// </summary>
		public bool Unique
		{
			get
			{
				return _unique;
			}
			set
			{
				_unique = value;
			}
		}

		#endregion

		#region Public methods

		public static string GetFieldTypeDesc(char typeLetter, int length, int decimalPlaces)
		{
			// For example, ('n', 10, 2) gives "%10.2n". The dot is always written, even when
			// decimalPlaces is 0.
			return string.Format("%{0}.{1}{2}",length.ToString(),decimalPlaces.ToString(),typeLetter);
		}
		#endregion

		#region Nested Classes
		
		public class ColumnFormat
		{
			#region Class attributes

			/// <summary>
			/// Format desctription used in the DB definition file (i.e %10.32n)
			/// </summary>
			private string _formatDescriptor;

			/// <summary>
			/// Stores .NET real type
			/// </summary>
			private Type _type;

			/// <summary>
			/// Stores the maximun length of the type (by default is the native length of the type. i.e for integer 32)
			/// </summary>
			private int _length;

			/// <summary>
			/// Stores the maximun decimal positions
			/// </summary>
			private int _decimals;

			/// <summary>
			/// for integers make them unsigned so the index supports positive only.
			/// </summary>
			private bool _unsigned = false;

			/// <summary>
			/// User defined, keeps user information related to this column.
			/// </summary>
			public object Tag = null;
			
			#endregion Class attributes
			

			#region Constructor

			public ColumnFormat(string formatDescriptor)
			{
				this._formatDescriptor = formatDescriptor;
				// Throws ArgumentException when the descriptor does not match the accepted
				// grammar.
				Parse();
			}

			public ColumnFormat(Type type):this(type,0,0)
			{
			}

			public ColumnFormat(Type type, int length):this(type,length,0)
			{
			}

			public ColumnFormat (Type type, int length, int decimals,bool unsigned)
			{
				this._unsigned = unsigned;
				this._type = type;
				this._length = length;
				this._decimals = decimals;
				// The descriptor is produced from the type. Unsupported types throw
				// ArgumentException.
				this._formatDescriptor = CreateLuaFormatStr();
			}

			public ColumnFormat(Type type, int length, int decimals)
				:this(type,length,decimals,false)
			{
			}

			#endregion

			#region Private methods

			/// <summary>
			/// This method reads the _formatDescriptor and stores the corresponding values
			/// </summary>
			private void Parse()
			{
				// Decimal places are accepted only with f or n. "%s", "%10d" and "%10.2f" pass,
				// while "%10.2d" is rejected.
				const string valueRange = @"(?:\d*(?:s|u|d|f|n)|\d*(?:\.\d+)*(?:f|n))";
			
				Regex rgx = new Regex(@"^%" + valueRange +"$");

				if (!rgx.Match(this._formatDescriptor).Success)
				{
					throw new ArgumentException("Invalid format descriptor");
				}

				// For "%10.2n" this yields len 10, decimals 2 and type n. Groups that are not
				// present leave the fields at 0.
				rgx = new Regex(@"^%(?<len>\d+)*\.*(?<decimals>\d+)*(?<type>[sfudn])$");

				Match m = rgx.Match(this._formatDescriptor);
			
				if (m.Success)
				{
					Group g = m.Groups["len"];
					if (g.Success)
					{
						_length = int.Parse(g.Value);
					}

					g = m.Groups["decimals"];
					
					if (g.Success)
					{
						_decimals = int.Parse(g.Value);
					}

					g = m.Groups["type"];

					if (g.Success)
					{
						switch (g.Value.ToLower())
						{
							case "s":
								_type = typeof(string);
								break;
							case "d":
								// int.MaxValue has 10 digits, so lengths 0 to 8 give int and
								// lengths of 9 or more give long. For example, "%8d" is int and
								// "%9d" is long.
								if (_length < int.MaxValue.ToString().Length-1)
								{
									_type = typeof(int);
								}
								else
								{
									_type = typeof(long);
								}
								break;
							case "u":
								// uint.MaxValue also has 10 digits, so the same threshold of 9
								// applies.
								if (_length < uint.MaxValue.ToString().Length-1)
								{
									_type = typeof(uint);
								}
								else
								{
									_type = typeof(ulong);
								}
								break;
							case "f":
								_type = typeof(decimal);
								break;
							case "n":
								_type = typeof(decimal);
								// The n format is a decimal that is always flagged unsigned.
								_unsigned = true;
								break;
						}
					}
				}
			}

			private string	CreateLuaFormatStr()
			{
				string luaFormatStr=null;

				// The switch compares the lowercase Type.Name, for example "int32" or "decimal".
				switch (_type.Name.ToLower())
				{
					case "string":
						// A length of 0 or less is left out: "%s" for no length, "%20s" for length
						// 20.
						luaFormatStr = string.Format("%{0}s",_length <= 0 ? "" : _length.ToString());
						break;
					case "int64":
					case "int32":
					case "int16":
					case "int":
						luaFormatStr = string.Format("%{0}d",_length <= 0 ? "" : _length.ToString());
						break;
					case "uint64":
					case "uint32":
					case "uint16":
					case "uint":
						luaFormatStr = string.Format("%{0}u",_length <= 0 ? "" : _length.ToString());
						break;
					case "single":
					case "float":
					case "double":
					case "decimal":
					{
						if (!_unsigned)
						{
							luaFormatStr = string.Format("%{0}{1}f",_length <=0 ? "" : _length.ToString(),_decimals <= 0 ? "" : "." + _decimals.ToString());
						}
						else
						{
							// Unsigned decimals take the n suffix instead of f. A length of 10
							// with 2 decimals gives "%10.2n".
							goto case "unsigned decimal";
						}
						break;
					}
					case "unsigned decimal":
						luaFormatStr = string.Format("%{0}{1}n",_length <=0 ? "" : _length.ToString(),_decimals <= 0 ? "" : "." + _decimals.ToString());
						_unsigned = true;
						break;
					default:
						throw new ArgumentException("Unsupported type");
				}
				return luaFormatStr;
			}

			#endregion

			#region public methods

			public string CreateManagedFormatStr()
			{
				string netFormatStr=null;

				switch (_type.Name.ToLower())
				{
					case "string":
						netFormatStr = string.Format("s",_length <= 0 ? "" : _length.ToString());
						break;
					case "int64":
					case "int32":
					case "int16":
					case "int":
						// Integer types are formatted with no decimal places.
						netFormatStr = "F0";
						break;
					case "uint64":
					case "uint32":
					case "uint16":
					case "uint":
						netFormatStr = "F0";
						break;
					case "single":
					case "float":
					case "double":
					case "decimal":
					{
						// Only the decimal count is used. For example, 2 decimals gives "F2".
						netFormatStr = string.Format("F{1}",_length <=0 ? "" : _length.ToString(),_decimals.ToString());
						break;
					}
					default:
						throw new ArgumentException("Unsupported type");
				}
				return netFormatStr;
			}

			#endregion

			#region Properties

			public bool IsUnsigned
			{
				get
				{
					return _unsigned;
				}
				set
				{
					// The flag can only change for decimal columns. For any other type the set is
					// ignored.
					if (this.DataType==typeof(decimal))
					{
						this._unsigned = value;
					}
				}
			}

			/// <summary>
			/// .NET Real data type
			/// </summary>
			public Type DataType
			{
				get
				{
					return _type;
				}
			}

			public bool IsIntegerType()
			{
				// True only for int. A long column, such as one from "%9d", returns false. The
				// same holds for uint in IsUnsigendIntegerType.
				return this._type == typeof(int);
			}

			public bool IsStringType()
			{
				return this._type == typeof(string);
			}

			public bool IsUnsigendIntegerType()
			{
				return this._type == typeof(uint);
			}

			/// <summary>
			/// Maximun length for the data type
			/// </summary>
			public int MaxLength
			{
				get 
				{
					return this._length;
				}
			}

			public bool IsFloatType()
			{
				return this._type == typeof(decimal);
			}

			public bool IsSupportingDecimals()
			{
				return this._type == typeof(decimal);	
			}

			/// <summary>
			/// Maximun decimal places supported for this type (i.e 10.23)
			/// </summary>
			public int MaxDigitsAfterDecimalSeparator
			{
				get
				{
					return this._decimals;
				}
			}
			#endregion

			#region Overrided methods

			public override string ToString()
			{
				return _formatDescriptor;
			}

			#endregion

			#region Conversion operators

			/// <summary>
			/// Parses the string and throws ArgumentException on an invalid descriptor.
			/// </summary>
			public static explicit operator ColumnFormat (string formatStr)
			{
				return new ColumnFormat(formatStr);
			}

			public static implicit operator string (ColumnFormat formatStr)
			{
				return formatStr.ToString();
			}

			#endregion

			#region static methods

			/// <summary>
			/// Keys come from StringResources. Add throws if two of the resource strings are equal.
			/// </summary>
			public static Dictionary<string, Type> GetDataTypes()
			{
				Dictionary<string, Type> types = new Dictionary<string, Type>();

				Type[] supportedTypes = new Type[]
				{
					typeof(string),
					typeof(int),
					typeof(uint),
					typeof(decimal)
				};

				foreach (Type t in supportedTypes)
				{
					switch (t.Name.ToLower())
					{
						case "int32":
						case "int":
							types.Add(StringResources.Type_int32,t);
							break;
						case "uint32":
						case "uint":
							types.Add(StringResources.Type_uint32,t);
							break;
						case "decimal":
							types.Add(StringResources.Type_decimal,t);
							break;
						case "string":
							types.Add(StringResources.Type_string,t);
							break;
						default:
							types.Add(t.Name.ToLower(),t);
							break;
					}
				}

				// The unsigned decimal key maps to the same decimal type as the plain decimal key.
				types.Add(StringResources.Type_udecimal,typeof(decimal));

				return types;
			}

			public static Dictionary<string, CFDataType> GetLocalizedDataTypes()
			{
				Dictionary<string, CFDataType> types = new Dictionary<string, CFDataType>();

				types.Add(StringResources.Type_string,new CFDataType(typeof(string), StringResources.Type_string));
				types.Add(StringResources.Type_int32, new CFDataType(typeof(int), StringResources.Type_int32));
				types.Add(StringResources.Type_uint32, new CFDataType(typeof(uint), StringResources.Type_uint32));
				types.Add(StringResources.Type_decimal, new CFDataType(typeof(decimal), StringResources.Type_decimal));

				CFDataType udecimal = new CFDataType(typeof(decimal), StringResources.Type_udecimal);
				// This entry differs from the plain decimal one only by its unsigned flag.
				udecimal.IsUnsigned = true;
				types.Add(StringResources.Type_udecimal, udecimal);
				
				return types;
			}

			public static object ResolveDataType(ColumnFormat dataType, object value)
			{
				object valueCopy = null;

				if (dataType.DataType == typeof(decimal))
				{
					// A null decimal value resolves to 0, not null.
					if (value == null)
					{
						value = 0;
					}
					string nfs = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;

					string strValue = value.ToString();
					// A "." is turned into the current culture's separator so that "1.5" still
					// parses where the separator is ",".
					strValue = strValue.Replace(".", nfs);
					// An empty string, or a value that is only a sign or a separator, is treated
					// as 0. Any other unparseable text makes decimal.Parse throw.
					if (strValue == "-"+nfs || strValue == nfs || strValue == "-" || strValue == "")
					{
						strValue = "0";
					}
					 
					valueCopy = decimal.Parse(strValue, NumberStyles.Any);
				}
				else
				{
					// Null stays null for non-decimal types. Convert.ChangeType can throw for
					// values that cannot be converted.
					if (value != null)
					{
						valueCopy = Convert.ChangeType(value, dataType.DataType);
					}
				}
				return valueCopy;
			}

			#endregion

			#region Inner classes

			public class CFDataType
			{
				public bool IsUnsigned
				{
					get { return _isUnsigned; }
					set { _isUnsigned = value; }
				}

				private Type _dataType;
				private string _localizedName;
				private bool _isUnsigned;

				public CFDataType(Type type, string localizedName)
				{
					_dataType = type;
					_localizedName = localizedName;
				}

				public Type GetNativeType()
				{
					return _dataType;
				}

				/// <summary>
				/// Returns the localized name so the instance can be shown directly in lists.
				/// </summary>
				public override string ToString()
				{
					return _localizedName;
				}
			}

			#endregion
		}
		#endregion

		#region ISerializable Members

		protected Column(SerializationInfo info, StreamingContext context)
		{
		}

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		#endregion
	}
}
