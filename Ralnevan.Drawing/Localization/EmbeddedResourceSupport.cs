using System.Text.RegularExpressions;
using System.IO;
using System.Reflection;


namespace Ralnevan.Drawing.Localization
{
    /// <summary>
    /// A support class intended to be used for embedded resources. It can list resource names and read text content from resources.
    /// </summary>
    public static class  EmbeddedResourceSupport
    {
        public static string[] GetEmbeddedResourceNames()
        {
            // GetExecutingAssembly is the assembly holding this class, not the caller's.
            return GetEmbeddedResourceNames(Assembly.GetExecutingAssembly()); 
        }

		/// <summary>
		/// Return embedded resource names.
		/// </summary>
		/// <param name="assembly">Where to look for the resources.</param>
		/// <returns>The manifest resource names.</returns>
        public static string[] GetEmbeddedResourceNames( Assembly assembly)
        {
			// Load the resource names.
			return assembly.GetManifestResourceNames();
        }

		/// <summary>
		/// Searches only this library's own resources. Returns null when no name matches.
		/// </summary>
		public static string SearchEmbeddedResourceName(string regexNamePattern)
		{
			return SearchEmbeddedResourceName(Assembly.GetExecutingAssembly(), regexNamePattern);
		}


		/// <summary>
		/// Return a textual resource.
		/// </summary>
        /// <param name="assembly">Where to look for the resource.</param>
		/// <param name="resourceName">The name of the resource.</param>
		public static string GetTextEmbeddedResource(Assembly assembly, string resourceName)
		{
			// Without an explicit encoding, StreamReader reads UTF-8 unless a byte order mark says
			// otherwise. An unknown resourceName yields a null stream, which the StreamReader
			// constructor rejects with an exception.
			string result = null;

			// Read the text file content.	
			using (StreamReader reader = new StreamReader(assembly.GetManifestResourceStream(resourceName)))
			{
                result = reader.ReadToEnd();
                reader.Close();
            }
			return result;
		}

		/// <summary>
		/// Search a name in assembly
		/// </summary>
		/// <param name="assembly">Where to look for the resource.</param>
		/// <param name="regexNamePattern">A regular expression matched against the resource names.</param>
		/// <returns>The first matching resource name, or null if none matches.</returns>
		public static string SearchEmbeddedResourceName(Assembly assembly, string regexNamePattern)
		{
			// Search the resource names for a name.
			string[] names = GetEmbeddedResourceNames(assembly);
			// search for all names
			foreach (string name in names)
			{
				// The pattern is unanchored and case-insensitive, so "strings" also matches
				// "App.Strings.txt". The first match in manifest order wins.
				Match match = Regex.Match(name, regexNamePattern, RegexOptions.IgnoreCase);

				if (match.Success)
				{
					return name;
				}
			}	
			// not found:
			return null;
		}

		/// <summary>
		/// Use this overload for resources that are not UTF-8 and have no byte order mark.
		/// </summary>
		public static string GetTextEmbeddedResource(Assembly assembly, string resourceName, System.Text.Encoding encoding)
		{
			string result = null;

			// Read the text file content.	
            using (StreamReader reader = new StreamReader(assembly.GetManifestResourceStream(resourceName), encoding))
			{
                result = reader.ReadToEnd();
                reader.Close();
            }
			return result;
        }		
        
        /// <summary>
		/// Return a textual resource.
		/// </summary>
        /// <remarks>This method assumes that the embedded resource is available in the executing assembly.</remarks>
		/// <param name="resourceName">The name of the resource.</param>
		public static string GetTextEmbeddedResource(string resourceName)
		{
            return GetTextEmbeddedResource(Assembly.GetExecutingAssembly(), resourceName);
        }
    }
}
