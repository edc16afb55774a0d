/*
 * Lists, searches and reads manifest resources as text. Overloads without an assembly use the
 * assembly that contains this class, not the caller's. A name returned by
 * SearchEmbeddedResourceName can be passed straight to GetTextEmbeddedResource.
 */
using System.Text;
using System.Reflection;
using System.IO;

namespace Ralnevan.Drawing.Common
{
    public static class Resource
    {
        /// <summary>
        /// Returns list of embedded resources for this assembly.
        /// </summary>
        /// <returns></returns>
        public static string[] GetEmbeddedReourceNames()
        {
            // GetExecutingAssembly here is the assembly containing this class.
            return GetEmbeddedReourceNames(Assembly.GetExecutingAssembly());
        }

        /// <summary>
        /// Returns list of embedded resources for the given assembly.
        /// </summary>
        /// <param name="assenbly"></param>
        /// <returns></returns>
        public static string[] GetEmbeddedReourceNames(Assembly assenbly)
        {
            return assenbly.GetManifestResourceNames();
        }

        public static string SearchEmbeddedResourceName(string regexNamePattern)
        {
            return SearchEmbeddedResourceName(Assembly.GetExecutingAssembly(), regexNamePattern);
        }

        public static string GetTextEmbeddedResource(Assembly assembly, string resourceName)
        {
            string contents = null;

            // GetManifestResourceStream returns null for an unknown name, and the StreamReader
            // constructor then throws ArgumentNullException; with no encoding given, the text is
            // read as UTF-8 unless a byte order mark says otherwise.
            using (StreamReader sr = new StreamReader(assembly.GetManifestResourceStream(resourceName)))
            {
                contents = sr.ReadToEnd();
                sr.Close();
            }
            return contents;
        }

        /// <summary>
        /// Returns the first embedded resource name matching the pattern, or null.
        /// </summary>
        /// <param name="assenbly"></param>
        /// <param name="regexNamePattern">Any text containg valid regex pattern.</param>
        /// <returns></returns>
        public static string SearchEmbeddedResourceName(Assembly assenbly, string regexNamePattern)
        {
            // Names are tested in the order the assembly returns them, and the first match wins.
            string[] resources = GetEmbeddedReourceNames(assenbly);
            foreach (string name in resources)
            {
                // Matching is case-insensitive and unanchored, so the pattern "logo\.png$" finds
                // "X.Images.Logo.PNG"; a null pattern makes Regex.Match throw.
                if (System.Text.RegularExpressions.Regex.Match(name, regexNamePattern,
                            System.Text.RegularExpressions.RegexOptions.IgnoreCase).Success)
                {
                    return name;
                }
            }
            return null;
        }

        public static string GetTextEmbeddedResource(Assembly assembly, string resourceName, System.Text.Encoding encoding)
        {
            string contents = null;

            // A byte order mark in the resource still takes precedence over the given encoding.
            using (StreamReader sr = new StreamReader(assembly.GetManifestResourceStream(resourceName), encoding))
            {
                contents = sr.ReadToEnd();
                sr.Close();
            }
            return contents;
        }
        /// <summary>
        /// Reads from the assembly containing this class with the default reader encoding.
        /// </summary>
        public static string GetTextEmbeddedResource(string resourceName)
        {
            return GetTextEmbeddedResource(Assembly.GetExecutingAssembly(), resourceName);
        }

    }
}
