using System;
using System.Collections.Generic;
using Ralnevan.SimpleDB.Generics;
using System.Text;
using Ralnevan.SimpleDB.Support;


namespace Ralnevan.SimpleDB
{
  /// <summary>
  /// Class that represents a row of a database table.
  /// </summary>
  public class Row
  {
    #region Private fields


    //The internal datarow
    private KeyedList<object> _row = new KeyedList<object>();
    //Indicates if the row was modified
    private bool _isDirty = false; //false means not modified
    //Indicates if the row is new (necessary to save)
    private bool _isNew = true;
    //The database table
    private Table _parent;
    /// <summary>
    /// Represents the table schema. Used to cast type when using the 
    /// indexers.
    /// </summary>
    private Column[] _columns;
    //The row id
    private int _id = -1;
    #endregion


    #region Constructors


    public Row()
    {
      _row = new KeyedList<object>();
    }
    /// <summary>
    /// Construct a row with the new values inserted.
    /// </summary>
    /// <param name="parent">The <see cref="Table"/> object used to construct the row</param>
    public Row(Table parent) : this()
    {
      _parent = parent;

      //Read the table columns
      this._columns = parent.Columns.ToArray ();

      //Construct and initialize with null values
      foreach (Column column in _columns)
      {
        _row.Add(column.Name, null);
      }
      //Auto mark as clean
      if (IsDirty) MarkClean();
      //Auto mark as new
      if (!IsNew) MarkNew();
    }
    /// <summary>
    /// Construct a row by reading a stored row
    /// </summary>
    /// <param name="parent">The parent correlation table instance</param>
    /// <param name="data">The stored row data</param>
    internal Row(  Table parent, int id, Dictionary<string,object> data) : this(parent)
    {
      this._id = id;
      foreach (KeyValuePair<string, object> field in data)
      {
        _row[field.Key] = field.Value;
      }
      //Auto mark as clean
      if (IsDirty) MarkClean();
      //Auto mark as new
      if (IsNew) MarkOld();
    }
    #endregion

    #region Public properties


    public bool IsNew { get { return _isNew; } }
    public void MarkNew() { _isNew = true; }
    public void MarkOld() { _isNew = false; }

    /// <summary>
    /// Indicate if the object was modified
    /// </summary>
    public bool IsDirty { get { return _isDirty; } }
    /// <summary>
    /// Mark a row like it was modified
    /// </summary>
    public void MarkDirty() { _isDirty = true; }

    /// <summary>
    /// Mark the row unmodified.
    /// </summary>
    public void MarkClean() { _isDirty = false; }

    /// <summary>
    /// The <see cref="Table"/> object
    /// </summary>
    public Table Parent { get { return _parent; } }


    /// <summary>
    /// Returns the columns object array.
    /// </summary>
    internal Column[] Columns { get { return _columns; } }
    /// <summary>
    /// The row Id in stored sequence
    /// </summary>
    internal int Id { get { return _id; } set { _id = value; } }
     
    /// <summary>
    /// The column value
    /// </summary>
    /// <param name="key">The column name</param>
    /// <returns>The column content</returns>
    public object this[string key]
    {
      get { return _row[key]; }
      set
      {
        Type type = GetColumnByName(_columns, key).Format.DataType;
        //Check if column allow null
        if (value == null && !GetColumnByName(_columns, key).AllowNull)
          throw new ApplicationException(String.Format("Column '{0}' do not allow null value.", key));
        if (value != null && !value.GetType().Equals(type))
        {
          throw new ApplicationException(String.Format("Type mismatch - must cast {0} to {1}", value.GetType().Name, type.Name));
        }
        //Set the value
        _row[key] = value;
        //Mark the row if it was modified
        if (!IsDirty) MarkDirty();

      }
    }

    /// <summary>
    /// The column value
    /// </summary>
    /// <param name="index">The column index</param>
    /// <returns>The column content</returns>
    public object this[int index]
    {
      get { return _row[index]; }
      set
      {

        try
        {
          if (value is string)
            value = (value as string).Trim();
          Type type = _columns[index].Format.DataType;

          if (index==0)
          {
            //Force the first column like a primary key
            if (type==typeof(string) && _columns[index].AllowNull)
              _columns[index].AllowNull = false;
            if (!_columns[index].Unique)
              _columns[index].Unique = true;
          }

          //Check if column allow null
          if (!_columns[index].AllowNull && value == null)
            throw new ApplicationException(String.Format("Column '{0}' do not allow null value.", GetColumnName(index)));

          //Check if column in unique and the value exists in column
          if (_columns[index].Unique && ExistsInColumn(GetColumnName(index), value))
            throw new ApplicationException(String.Format("Column '{0}' must have unique value.", GetColumnName(index)));

          //Convert for column type
          if (value != null && type != value.GetType())
            value = Convert.ChangeType(value, type);

          //Only mark dirty if the new value is differente
          if (_row[index] != value)
          {
            //Set the value
            _row[index] = value;
            //Mark the row if it was modified
            if (!IsDirty) MarkDirty();
          }
        }
        catch (ApplicationException)
        {
          throw;
        }
        catch (Exception)
        {
          throw new ApplicationException(String.Format("Type mismatch - must cast {0} to {1}",
                                                       value != null ? value.GetType().Name : "[NULL]",
                                                       _row[index] != null ? _row[index].GetType().Name : "[NULL]"));
        }

      }
    }
    

    #endregion

    #region Public Methods


    /// <summary>
    /// Returns a copy of all values in the row.
    /// </summary>
    public object[] GetItemArray()
    {
      return _row.ToArray();
    }

    /// <summary>
    /// Used for internal operation
    /// </summary>
    /// <param name="index"></param>
    /// <param name="value"></param>
    private void SetValue(int index, object value)
    {
      _row[index] = value;
    }


    public bool ExistsInColumn(string columnName, object value)
    {
      //Flag
      bool exists = false;

      //Verify if column name exists
      if (!_parent.Columns.Exists(columnName))
        throw new ApplicationException(string.Format("Column name '{0}' not found.", columnName));

      //Cast the value
      Type type = _parent.Columns[columnName].Format.DataType;
      if (value != null && type != value.GetType()) value = Convert.ChangeType(value, type);

      //check if column exits
      foreach (Row row in _parent.Rows)
      {
        if (row[columnName] != null && row[columnName].Equals(value))
        {
          exists = true;
          break;
        }
      }

      //return the flag
      return exists;
    }

    /// <summary>
    /// Returns the number of columns in the row (table)
    /// </summary>
    public int ColumnCount { get { return _row.Count; } }

    /// <summary>
    /// Returns a column name by index.
    /// </summary>
    /// <param name="index">The column index (0 to n-1)</param>
    /// <returns>The table column name</returns>
    public string GetColumnName(int index)
    {
      return _columns[index].Name;
    } 
    /// <summary>
    /// Returns the column format string.
    /// </summary>
    /// <param name="index">The column index (0 to n-1)</param>
    /// <returns>Return the column format string.</returns>
    public string GetColumnFormat(int index)
    {
      return _columns[index].Format;
    }
    
    /// <summary>
    /// Returns a <see cref="Column"/> object by name
    /// </summary>
    /// <param name="columns">Collection</param>
    /// <param name="columnName">The column name</param>
    /// <returns>A <see cref="Column"/></returns>
    private Column GetColumnByName(Column[] columns, string columnName)
    {
      Column column = null;
      foreach (Column c in columns)
      {
        if (c.Name.Equals(columnName)) 
        {
          column = c;
          break;
        }
      }
      return column;
    }
    
    /// <summary>
    /// Returns a string array.
    /// </summary>
    /// <returns>A dropped row string.</returns>
    public override string ToString()
    {
      StringBuilder sb = new StringBuilder();

      //array all columns´s names
      string[] columnNames = new string[_row.Keys.Count];
      _row.Keys.CopyTo(columnNames, 0);

      //array all columns´s values
      object[] columnValues = new object[_row.Values.Count];
      _row.Values.CopyTo(columnValues, 0);

      //write all row columns separed by a symbol "||"
      for (int i = 0; i < columnValues.Length; i++)
        sb.AppendFormat("{0}({2})='{1}'||", columnNames[i],
                                         columnValues[i] !=null ? columnValues[i].ToString() : "[NULL]",
                                         columnValues[i] != null ? columnValues[i].GetType().Name : "[NULL]");
      return sb.ToString().TrimEnd('|');
    }
    #endregion



  }

}
