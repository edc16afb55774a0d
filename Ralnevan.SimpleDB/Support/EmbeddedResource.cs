/*
 * Lists, searches and reads manifest resources, by default in the assembly containing this code; a
 * name is found by regex and then read as text.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;


namespace Ralnevan.SimpleDB.Support
{
  public static class EmbeddedResource
  {
    public static string[] GetEmbeddedReourceNames()
    {
      return GetEmbeddedReourceNames(Assembly.GetExecutingAssembly());
    }
    public static string[] GetEmbeddedReourceNames(Assembly assenbly)
    {
      return assenbly.GetManifestResourceNames();
    }


    /// <summary>
    /// Return the embedded resource name by regex pattern.
    /// </summary>
    /// <param name="regexNamePattern">Regex pattern by name</param>
    /// <returns>First result found. Null if not encoutered.</returns>
    public static string SearchEmbeddedResourceName(string regexNamePattern)
    {
      return SearchEmbeddedResourceName(Assembly.GetExecutingAssembly(), regexNamePattern);
    }
    public static string SearchEmbeddedResourceName(Assembly assenbly, string regexNamePattern)
    {
      string[] names = GetEmbeddedReourceNames(assenbly);
      foreach (string name in names)
      {
        // Unanchored, case-insensitive match: the first name in manifest order containing the
        // pattern wins, and null is returned when none does.
        if (Regex.Match(name, regexNamePattern, RegexOptions.IgnoreCase).Success)
          return name;
      }
      return null;
    }


    public static string GetTextEmbeddedResource(Assembly assembly, string resourceName)
    {
      string resource = null;
      // GetManifestResourceStream returns null for an unknown name, so the StreamReader
      // constructor throws rather than returning an empty string.
      using (StreamReader r = new StreamReader(assembly.GetManifestResourceStream(resourceName)))
      {
        resource = r.ReadToEnd();
        r.Close();
      }
      return resource;
    }
    public static string GetTextEmbeddedResource(string resourceName)
    {

      if (resourceName == null) 
        throw new NullReferenceException("Embedded resource name not allows null value.");

      // Any failure while opening or reading is rethrown as an ApplicationException carrying only
      // the resource name.
      try
      {
        return GetTextEmbeddedResource(Assembly.GetExecutingAssembly(), resourceName);
      }
      catch (Exception)
      {
        throw new ApplicationException(String.Format ("Embedded resource error ({0}).",resourceName.ToString()));
      }
    }
  }
}
