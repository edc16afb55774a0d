/*
 * Holds a named Lua script along with metadata read from it. The three-argument constructor
 * extracts a call signature and reads LuaDoc-style comment tags into a description, an argument
 * list and a return list. Setting Script later re-reads the tags through the same parser, which
 * clears and refills the shared description and lists each time. WriteXml writes the function as a
 * function element whose script is stored as CDATA. Create reverses this by validating XML text
 * against an embedded schema and rebuilding Function objects through the three-argument
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Ralnevan.SimpleDB.Support;
using System.Xml;




namespace Ralnevan.SimpleDB
{
  /// <summary>
  /// Represents a database function.
  /// </summary>
  public class Function: IDatabaseObject
  {

    private bool _locked = false;
    private string _functionType;
    private string _name = String.Empty;
    private string _signature = String.Empty;
    private string _script = String.Empty;
    private string _description = String.Empty;
    private List<Argument> _arguments = new List<Argument>();
    private List<Return> _returns = new List<Return>();
    private object _tag;

    /// <summary>
    /// Constructs a function.
    /// </summary>
    /// <param name="name">The function name</param>
    /// <param name="script">The Lua script</param>
    public Function(string name, string script)
    {
      // Only stores the values; no parsing runs, so Signature, Description, Arguments and Returns
      // stay empty and FunctionType stays null until Script is set.
      _name = name;
      _script = script;
    }

    public Function(string name, string script, string functionType)
    {
      _name = name;
      _script = script;
      _functionType = functionType;
      ParseSignature(script);
      ParseLuaDoc(script);
    }
    


    #region Public properties


    /// <summary>
    /// Indicates if the function are locked.
    /// </summary>
    public bool Locked { get { return _locked; } set { _locked = value; } }
    
    /// <summary>
    /// Indicates the function name.
    /// </summary>
    public string Name { get { return _name; } set { _name = value; } }
    
    /// <summary>
    /// Indicates the function type.
    /// </summary>
    public string FunctionType { get { return _functionType; } set { _functionType = value; } }
    
    /// <summary>
    /// Returns the function signature.
    /// </summary>
    public string Signature { get { return _signature; } }

    /// <summary>
    /// Indicates the Lua script.
    /// </summary>
    public string Script 
    {
      get
      {
        return _script;
      }
      set
      {
        _script = value;
        // Rebuilds the description, arguments and returns from the new text; _signature keeps the
        // value found at construction.
        ParseLuaDoc(_script);
      }
    }
    
    /// <summary>
    /// Describe the function.
    /// </summary>
    public string Description { get { return _description; } set { _description = value; } }
    
    /// <summary>
    /// Describe the function arguments
    /// </summary>
    public List<Argument> Arguments { get { return _arguments; } }
    
    /// <summary>
    /// Describe the function returns
    /// </summary>
    public List<Return> Returns { get { return _returns; } }
    


    #endregion



    #region Public methods

    public override string ToString()
    {
      return _name;
    }
    #endregion

    #region Hellper functions

    private void ParseSignature(string script)
    {
      // Group 1 captures a parenthesised list of word characters, spaces, dots and commas that
      // follows "function" after optional whitespace, so a name of "add" and "add = function(a,
      // b)" give "add(a, b)"; if nothing matches, the signature stays empty.
      Match fs = Regex.Match(script, @"function\s*(\([\w\s_.,]*\))");
      if (fs.Success && fs.Groups.Count > 1)
      {
        _signature = _name + fs.Groups[1].Value;
      }
    }

    //-- Parse script documentation
    //-- @tag description about what i do
    //-- @param star optional description
    //-- @return optional description
    //-- These tag are proposed by LuaDoc (http://keplerproject.github.io/luadoc/)

    /// <summary>
    /// Reads the description, arguments and returns from the script comments.
    /// </summary>
    /// <param name="script">The Lua script</param>
    /// <example>
    /// '-- @tag description about what i do
    /// '-- @param star optional description
    /// '-- @return optional description
    /// </example>
    private void ParseLuaDoc(string script)
    {
      // Clearing first makes each call replace rather than extend earlier results; if no line
      // starts with "---", tag stays empty and the final HandleTag does nothing, leaving
      // everything cleared.
      _description = String.Empty;
      _arguments.Clear();
      _returns.Clear();

      string tag = String.Empty;
      string tagText = String.Empty;

      // Splitting on both CR and LF with empty entries removed treats CRLF as one break and drops
      // blank lines, so a blank line does not end the comment block.
      string[] lines = script.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);



      foreach (string line in lines)
      {
        if (String.IsNullOrEmpty(tag))
        {
          if (!line.StartsWith("---")) continue;
          tag = "description";
        }

        // The match is not anchored, so any line containing two or more dashes continues the
        // block, and the first line without them ends parsing; group 1 is the text after the
        // dashes and one optional space.
        Match m = Regex.Match(line, @"\-\-+\s?(.*)$");
        if (!m.Success) break;
        string commentText = m.Groups[1].Value;

        // A line such as "@param a first value" starts a new tag after the tag being built is
        // handed to HandleTag; untagged lines add to the current text, joined by newlines.
        Match m1 = Regex.Match(commentText, @"@(\w+)\s+(.*)");

        if (m1.Success)
        {
          HandleTag(tag, tagText);
          tag = m1.Groups[1].Value;
          tagText = m1.Groups[2].Value;
        }
        else if (String.IsNullOrEmpty(tagText))
        {
          tagText = commentText;
        }
        else
        {
          tagText = tagText + "\n" + commentText;
        }
      }

      // Flushes the last tag, which no later @ line would hand over. Trace: "--- Adds", "-- @param
      // a first", "-- @return sum", "return a + b" gives description "Adds", argument a with
      // "first", and return "sum".
      HandleTag(tag, tagText);

    }

    private void HandleTag(string tag, string text)
    {
      switch (tag)
      {
        case "description":
          _description = text;
          break;
        case "param":
          // The name is the first run of word characters and dots, and Singleline lets the
          // description span newline-joined lines; a name with nothing after it fails the required
          // whitespace and adds no argument.
          Match m = Regex.Match(text, @"^([\w.]+)\s+(.*)?$", RegexOptions.Singleline);
          if (m.Success && m.Groups[1].Success)
          {
            _arguments.Add(new Argument(m.Groups[1].Value, m.Groups[2].Success ? m.Groups[2].Value : String.Empty));
          }
          break;
        case "return":
          _returns.Add(new Return(text));
          break;  
      }

    }

    #endregion


    #region helper classes

    //-- @param tag
    public class Argument
    {
      private string _name;
      private string _description;

      public string Name { get { return _name; } }
      public string Description { get { return _description; } }

      public Argument(string name, string description)
      {
        _name = name;
        _description = description;
      }
    }

    //-- @return tag
    public class Return
    {
      private string _description;
      public string Description { get { return _description; } }
      public Return(string description)
      {
        _description = description;
      }
    }

    #endregion


    #region Xml members

    internal void WriteXml(System.Xml.XmlTextWriter x)
    {
      x.Formatting = System.Xml.Formatting.Indented;
      try
      {
        x.WriteStartElement("function");
        x.WriteAttributeString("name", this._name);
        x.WriteAttributeString("type", this._functionType);
        // The attribute appears only when locked and then reads "true"; Create treats its absence
        // as unlocked.
        if (this.Locked) x.WriteAttributeString("locked", this._locked.ToString().ToLower());
        // Splits between "]]" and ">" so no CDATA section contains the "]]>" terminator: "a]]>b"
        // is written as sections "a]]" and ">b", which InnerText joins back when read.
        foreach (string cdata in Regex.Split(this._script ?? String.Empty, @"(?<=\]\])(?=>)")) x.WriteCData(cdata);
        x.WriteEndElement();
      }
      catch (Exception)
      {
        throw;
      }
    }

    public string WriteXml()
    {
      // A plain StringWriter reports UTF-16, which XmlTextWriter would name in the declaration;
      // this writer reports UTF-8 instead.
      StringWriter sr = new StringWriterWithEncoding(new UTF8Encoding());
      XmlTextWriter x = new XmlTextWriter(sr);
      x.Formatting = Formatting.Indented;
      try
      {
        x.WriteStartDocument();
        this.WriteXml(x);
        x.WriteEndDocument();
      }
      catch (Exception)
      {
        throw;
      }
      string xmlResultString = sr.ToString();
      x.Close();
      sr.Close();

      return xmlResultString;
    }

    public static Function Create(string xmlText)
    {
      List<Function> functionCollection = new List<Function>();
      try
      {
        // The schema is the first embedded resource whose name matches the pattern "Function.xsd"
        // case-insensitively, and the text is validated against it before any node is read.
        string xsd = EmbeddedResource.GetTextEmbeddedResource(EmbeddedResource.SearchEmbeddedResourceName("Function.xsd"));
        Database.ValidateXML(xmlText, xsd);


        XmlDocument xmlDoc = new XmlDocument();
        xmlDoc.XmlResolver = null;
        xmlDoc.LoadXml(xmlText);
        XmlNodeList selectedNodes = xmlDoc.SelectNodes("//function");
        string name;
        string type;
        string script;
        Function function;

        XmlNode n;
        foreach (XmlNode node in selectedNodes)
        {
          n = null;
          name = String.Empty;
          n = node.Attributes.GetNamedItem("name");
          if (n != null) name = n.Value;
          
          type = String.Empty;
          n = node.Attributes.GetNamedItem("type");
          if (n != null) type= n.Value;
          
          // InnerText concatenates the CDATA sections written by WriteXml, so the script comes
          // back whole, and the three-argument constructor parses its signature and LuaDoc data.
          script = node.InnerText;
          function = new Function(name, script, type);

          n = node.Attributes.GetNamedItem("locked");
          if (n != null) 
          {
            bool locked=false;
            bool.TryParse(n.Value, out locked);
            function.Locked =locked;
          }
          
          functionCollection.Add(function);
        }

      }
      catch (Exception)
      {
        throw;
      }

      // Every function element found is built, but only the first in document order is returned.
      return functionCollection.ToArray()[0];

    }

    /// <summary>
    /// Arbitrary object associated with the function.
    /// </summary>
    public object Tag { get { return _tag; } set { _tag = value; } }
  }
  #endregion

}
