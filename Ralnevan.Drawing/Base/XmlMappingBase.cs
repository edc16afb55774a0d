using System;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.XPath;

using Ralnevan.Drawing.Common;

using Ralnevan.Drawing.Fields;
using Ralnevan.Drawing.Source;
using Ralnevan.SimpleDB.Support;

namespace Ralnevan.Drawing.Base
{
  public abstract class XmlMappingBase : BindableBase
  {
    /// <summary>
    /// Writes a property list of properties marked 
    /// with XmlNameMappingAttribute attribute.  
    ///  
    /// Cannot call this function with a default constructed
    /// object as this function simply picks out the 
    /// properties that the field has deemed as "xml mapped"
    /// by using XmlNameMappingAttribute, it writes it's
    /// name and it's value to the output stream.
    ///  
    /// Used to store a field's properties in pdoc format 
    /// (pdoc being a design report that can be edited using
    /// the ralnevan designtime object
    /// </summary>
    /// <returns>ralnevan field xml</returns>
    public virtual string WriteXmlProperties ()
    {
      System.IO.StringWriter swStringWriter = new StringWriterWithEncoding (System.Text.Encoding.UTF8);

      XmlTextWriter tx = new XmlTextWriter (swStringWriter);

      string scriptXml = string.Empty;

      this.WriteXmlProperties (this, tx, out scriptXml);

      string ret = swStringWriter.ToString ();

      tx.Close ();
      swStringWriter.Close ();

      return ret;
    }

    private void WriteXmlProperties (
      object target,
      XmlTextWriter x,
      out string scriptXml)
    {
      scriptXml = string.Empty;

      var traverse = this != target;

      if (!traverse)
      {
        x.Formatting = Formatting.Indented;
        x.WriteStartDocument ();
        x.WriteStartElement ("field");
      }

      try
      {
        var properties = target.GetType ().GetProperties (    // find all the properties...
                                                               BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);

        foreach (PropertyInfo propertyInfo in properties)
        {
          var customAttributes = propertyInfo.GetCustomAttributes (false);

          foreach (object t in customAttributes)
          {
            switch (t)
            {
              case XmlNameMappingAttribute mappingAttribute:
                {
                  var value = propertyInfo.GetValue (target, null);

                  if (value != null)
                  {
                    var xmlPropertyValue = value.ToString ();

                    if (!string.IsNullOrEmpty (xmlPropertyValue))
                    {
                      if (propertyInfo.PropertyType == typeof (bool))
                      {
                        xmlPropertyValue = xmlPropertyValue.ToLower ();
                      }

                      switch (mappingAttribute.XmlAttributeName)
                      {
                        case "script":
                          scriptXml = xmlPropertyValue;
                          break;

                        case "barcode":
                        case "fieldtype":
                        case "index":
                          x.WriteAttributeString (mappingAttribute.XmlAttributeName, xmlPropertyValue);
                          break;

                        default:
                          if (mappingAttribute.DefaultValue == null)
                          {
                            x.WriteAttributeString (mappingAttribute.XmlAttributeName, xmlPropertyValue);
                          }
                          else if (!mappingAttribute.DefaultValue.ToString ().Equals (xmlPropertyValue))
                          {
                            x.WriteAttributeString (mappingAttribute.XmlAttributeName, xmlPropertyValue);
                          }

                          break;
                      }
                    }
                  }

                  break;
                }

              case XmlTraverseAttribute _:
                {
                  var value = propertyInfo.GetValue (target, null);

                  if (value != null)
                  {
                    string traversedScriptXml;
                    this.WriteXmlProperties (value, x, out traversedScriptXml);
                    if (traversedScriptXml.Length > 0)
                    {
                      scriptXml = traversedScriptXml;
                    }
                  }

                  break;
                }
            }
          }
        }
      }
      catch (Exception)
      {
        throw;
      }
      finally
      {
        if (!traverse)
        {
          if (scriptXml.Length > 0)
          {
            x.WriteStartElement ("script");
            x.WriteString (scriptXml);
            x.WriteEndElement ();
          }

          x.WriteEndElement ();
          x.WriteEndDocument ();
        }
      }
    }

    /// <summary>
    /// Entry point for reading reading a field's property list stored
    /// in its xml representation. 
    ///  
    /// Should not be called directly by the user. 
    /// </summary>
    /// <param name="xmlField">ralnevan xml representation of a field</param>
    public virtual void ReadXmlProperties (string xmlField)
    {
      //reads all properties that the field has defined as being
      //readable from xml.
      this.ReadXmlProperties (xmlField, this);
    }

    private void ReadXmlProperties (
      string xmlField,
      object target)
    {
      // Most properties SHOULD be ok to change as much as they want, we
      // have modified setters for some properties though and there may need to be
      // more and without turning the property change event off we would get vicious
      // circles from some of these property setters.
      // 
      // We should keep this until We are sure that not firing events doesn't have
      // a bad effect on the preview generation when we close the design window with
      // unsaved changes.
      //

      var saveFirePropertyChangeEvent = target is BindableBase && ((BindableBase)target).FirePropertyChangeEvent;

      if (target is BindableBase)
      {
        ((BindableBase)target).FirePropertyChangeEvent = false;
      }

      try
      {
        var xDefaultValueTable = new Dictionary<string, object> ();
        //all the properties in xml file
        var xPropertyInfoTable = new Hashtable ();

        //all the properties in this file.
        var properties = target.GetType ().GetProperties (
                                                          BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);

        foreach (PropertyInfo propertyInfo in properties)
        {
          var customAttributes = propertyInfo.GetCustomAttributes (false);

          foreach (object attribute in customAttributes)
          {
            switch (attribute)
            {
              case XmlNameMappingAttribute mappingAttribute:
                {
                  xPropertyInfoTable.Add (mappingAttribute.XmlAttributeName, propertyInfo);
                  xDefaultValueTable.Add (mappingAttribute.XmlAttributeName, mappingAttribute.DefaultValue);
                  break;
                }

              case XmlTraverseAttribute _:
                {
                  var value = propertyInfo.GetValue (target, null);

                  if (value != null)
                  {
                    this.ReadXmlProperties (xmlField, value);
                  }

                  break;
                }
            }
          }
        }
        {
          var xmlDoc = new XmlDocument ();
          xmlDoc.LoadXml (xmlField);
          var xmlRootNode = xmlDoc
                             .SelectSingleNode ("field");

          if (xmlRootNode == null)
          {
            throw new ApplicationException ("Not a field tag.");
          }

          string importProperty = string.Empty;
          string importValue = string.Empty;

          //go thorough the xml nodes and properties/attributes
          //of this node and set the corresponding value in the
          //corresponding property in this field.
          if (xmlRootNode.InnerXml.Length > 0)
          {
            importProperty = "script";
            if (xPropertyInfoTable.ContainsKey (importProperty))
            {
              var scriptNode = xmlRootNode
                                .SelectSingleNode ("script");
              importValue = scriptNode.InnerText;
              {
                var propInfoForProp = (PropertyInfo)xPropertyInfoTable[importProperty];
                var newValue = Convert.ChangeType (importValue, propInfoForProp.PropertyType);
                propInfoForProp.SetValue (target, newValue, null);
              }
            }
          }

          foreach (XmlNode fieldAttribute in xmlRootNode.Attributes)
          {
            importProperty = fieldAttribute.Name;
            importValue = fieldAttribute.Value;

            if (!xPropertyInfoTable.ContainsKey (importProperty))
            {
              continue;
            }

            {
              var propInfoForProp = (PropertyInfo)xPropertyInfoTable[importProperty];
              object newValue = null;
              try
              {
                if (propInfoForProp.PropertyType == typeof (FormatterFunction))
                {
                  newValue = TypeDescriptor
                              .GetConverter (typeof (FormatterFunction))
                              .ConvertFromString (importValue);
                }
                else if (propInfoForProp.PropertyType == typeof (Function))
                {
                  newValue = TypeDescriptor
                              .GetConverter (typeof (Function))
                              .ConvertFromString (importValue);
                }
                else
                {
                  newValue = Convert.ChangeType (importValue, propInfoForProp.PropertyType);
                }

                if (target is Ralnevan.Drawing.Fields.Text && propInfoForProp.Name.ToLower () == "font")
                {
                  var something = newValue.ToString ();
                }

                propInfoForProp.GetValue (target, null);

                if (propInfoForProp.CanWrite)
                {
                  propInfoForProp.SetValue (target, newValue, null);
                }

                xPropertyInfoTable.Remove (importProperty);
              }
              catch (TargetInvocationException)
              {
                //this is because some properties have get
                //accessors that throw exceptions when nothing
                //has been set.
              }
              catch (Exception)
              {
#if DEBUG
                var badPropertyInfo = propInfoForProp.ToString ();
                var propType = propInfoForProp.PropertyType.ToString ();
                
                Console.WriteLine (
                  $"{nameof (badPropertyInfo)} : {badPropertyInfo}, {nameof (propType)} : {propType}");

#endif
              }
            }
          }

          if (target.GetType ().Name != typeof (NullSource).Name)
          {
            foreach (DictionaryEntry entry in xPropertyInfoTable)
            {
              string name = entry.Key.ToString ();
              var propInfo = (PropertyInfo)entry.Value;
              var defaultValue = xDefaultValueTable[name];

              if (defaultValue == null)
              {
                continue;
              }

              {
                try
                {
                  if (propInfo.PropertyType == typeof (bool))
                  {
                    defaultValue = Convert.ChangeType (defaultValue, propInfo.PropertyType);
                  }

                  if (!propInfo.CanWrite)
                  {
                    continue;
                  }

                  if (propInfo.PropertyType == typeof (FormatterFunction))
                  {
                    object nValue = TypeDescriptor.GetConverter (typeof (FormatterFunction)).ConvertFromString (
                                                                                                                (string)
                                                                                                                defaultValue);

                    if (nValue != null)
                    {
                      propInfo.SetValue (target, nValue, null);
                    }
                  }
                  else if (propInfo.PropertyType == typeof (Function))
                  {
                    object nValue = TypeDescriptor.GetConverter (typeof (Function)).ConvertFromString (
                                                                                                       (string) defaultValue);

                    if (nValue != null)
                    {
                      propInfo.SetValue (target, nValue, null);
                    }
                  }
                  else
                  {
                    propInfo.SetValue (target, defaultValue, null);
                  }
                }
                catch (Exception)
                {
                }
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        throw ex;
      }
      finally
      {
        if (target is BindableBase)
        {
          ((BindableBase)target).FirePropertyChangeEvent = saveFirePropertyChangeEvent;
        }
      }
    }

    protected string TranslateAnchor (enumAnchorStyles anchor)
    {
      string ret = null;
      switch (anchor)
      {
        case enumAnchorStyles.TopLeft:
          {
            ret = "TOP_LEFT";
            break;
          }

        case enumAnchorStyles.TopCenter:
          {
            ret = "TOP_CENTER";
            break;
          }

        case enumAnchorStyles.TopRight:
          {
            ret = "TOP_RIGHT";
            break;
          }

        case enumAnchorStyles.MidLeft:
          {
            ret = "MID_LEFT";
            break;
          }

        case enumAnchorStyles.MidCenter:
          {
            ret = "MID_CENTER";
            break;
          }

        case enumAnchorStyles.MidRight:
          {
            ret = "MID_RIGHT";
            break;
          }

        case enumAnchorStyles.BaseLeft:
          {
            ret = "BASE_LEFT";
            break;
          }


        case enumAnchorStyles.BaseCenter:
          {
            ret = "BASE_CENTER";
            break;
          }

        case enumAnchorStyles.BaseRight:
          {
            ret = "BASE_RIGHT";
            break;
          }

        case enumAnchorStyles.BottomLeft:
          {
            ret = "BOTTOM_LEFT";
            break;
          }

        case enumAnchorStyles.BottomCenter:
          {
            ret = "BOTTOM_CENTER";
            break;
          }

        case enumAnchorStyles.BottomRight:
          {
            ret = "BOTTOM_RIGHT";
            break;
          }
      }


      return ret;
    }

    protected enumAnchorStyles TranslateAnchor (string anchor)
    {
      enumAnchorStyles ret = enumAnchorStyles.TopLeft;
      switch (anchor)
      {
        case "TOP_LEFT":
          ret = enumAnchorStyles.TopLeft;
          break;
        case "TOP_CENTER":
          ret = enumAnchorStyles.TopCenter;
          break;
        case "TOP_RIGHT":
          ret = enumAnchorStyles.TopRight;
          break;
        case "MID_LEFT":
          ret = enumAnchorStyles.MidLeft;
          break;
        case "MID_CENTER":
          ret = enumAnchorStyles.MidCenter;
          break;
        case "MID_RIGHT":
          ret = enumAnchorStyles.MidRight;
          break;
        case "BASE_LEFT":
          ret = enumAnchorStyles.BaseLeft;
          break;
        case "BASE_CENTER":
          ret = enumAnchorStyles.BaseCenter;
          break;
        case "BASE_RIGHT":
          ret = enumAnchorStyles.BaseRight;
          break;
        case "BOTTOM_LEFT":
          ret = enumAnchorStyles.BottomLeft;
          break;
        case "BOTTOM_CENTER":
          ret = enumAnchorStyles.BottomCenter;
          break;
        case "BOTTOM_RIGHT":
          ret = enumAnchorStyles.BottomRight;
          break;
        default:
          Debug.Assert (false, string.Format ("Unknown String {0}.  Don't know how to translate.", anchor));
          break;
      }

      return ret;
    }

    protected string TranslateStyle (Ralnevan.Drawing.Fields.TextBox.enumStyle style)
    {
      string ret = null;
      switch (style)
      {
        case Ralnevan.Drawing.Fields.TextBox.enumStyle.Normal:
          {
            ret = "NORMAL";
            break;
          }
        case Ralnevan.Drawing.Fields.TextBox.enumStyle.Inverse:
          {
            ret = "INVERSE";
            break;
          }
      }

      return ret;
    }

    protected Ralnevan.Drawing.Fields.TextBox.enumStyle TranslateStyle (string style)
    {
      var ret = Ralnevan.Drawing.Fields.TextBox.enumStyle.Normal;
      switch (style)
      {
        case "NORMAL":
          ret = Ralnevan.Drawing.Fields.TextBox.enumStyle.Normal;
          break;
        case "INVERSE":
          ret = Ralnevan.Drawing.Fields.TextBox.enumStyle.Inverse;
          break;
      }

      return ret;
    }

    public virtual string WriteXmlResolved ()
    {
      System.IO.StringWriter swStringWriter = new StringWriterWithEncoding (System.Text.Encoding.UTF8);

      XmlTextWriter tx = new XmlTextWriter (swStringWriter);

      this.WriteXmlResolved ((FieldBase)this, tx);

      string ret = swStringWriter.ToString ();

      tx.Close ();
      swStringWriter.Close ();

      return ret;
    }

    private void WriteXmlResolved (
      FieldBase target,
      XmlTextWriter x)
    {
      x.Formatting = Formatting.Indented;
      x.WriteStartDocument ();
      x.WriteStartElement ("field");

      try
      {
        var properties = target.GetType ().GetProperties (
                                                          BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);

        foreach (PropertyInfo propertyInfo in properties)
        {
          var customAttributes = propertyInfo.GetCustomAttributes (false);

          foreach (object attribute in customAttributes)
          {
            if (!(attribute is XmlNameMappingAttribute))
            {
              continue;
            }

            var mappingAttribute = (XmlNameMappingAttribute)attribute;
            string xmlPropertyValue = propertyInfo.GetValue (target, null).ToString ();

            if (xmlPropertyValue.Length <= 0)
            {
              continue;
            }

            switch (mappingAttribute.XmlAttributeName)
            {
              case "barcode":
              case "fieldtype":
              case "index":
                {
                  x.WriteAttributeString (mappingAttribute.XmlAttributeName, xmlPropertyValue);
                  continue;
                }
            }

            if (propertyInfo.PropertyType == typeof (bool))
            {
              xmlPropertyValue = xmlPropertyValue.ToLower ();
            }

            if (mappingAttribute.DefaultValue == null || !mappingAttribute.DefaultValue.ToString ().Equals (xmlPropertyValue))
            {
              x.WriteAttributeString (mappingAttribute.XmlAttributeName, xmlPropertyValue);
            }
          }
        }

        {
          if (target is ISource)
          {
            {
              string sourceResolvedValue = ((ISource)target).Source.GetText ();
              string visibleProperty = target.GetOverridedProperty ("visible");
              var visible = string.IsNullOrEmpty (visibleProperty)
                              ? target.Visible
                              : bool.Parse (visibleProperty);

              if (visible)
              {
                x.WriteAttributeString ("data", sourceResolvedValue);
              }
            }
          }
        }
      }
      catch (Exception)
      {
        throw;
      }

      x.WriteEndElement ();
      x.WriteEndDocument ();
    }
  }
}
