/*
 * Converts between package files and folders: it describes a package's entries as XML, expands its
 * file entries into a folder, and builds a package from a folder tree. Reading goes through
 * PackageReader, enumerated as resource wrappers that carry a header struct type, an optional
 * path, an entry type, a checksum and data. Writing collects entries in a PackageBuilder and
 * writes its bytes in one call. Expansion checks each entry with Adler-32 and keeps output inside
 * the target folder. The methods share no state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.IO;

namespace Ralnevan.Package
{
    /// <summary>
    /// ¡¾°üÔÂ¡¿Stbºê´¦Àí×é¼þÕë¶Ô°üÉèÖÃµÄÀ©Õ¹·½·¨ÀàÐÍ
    /// </summary>
    public static class Utilities
    {
        #region Create PackageDescriptionXML

        /// <summary>
        /// ¡¾°üÔÂ¡¿´´½¨°üÏÂÆäÖÐ°üÎÄ¼þµÄÝÕÒªÎÄ¼þ£¬ÓÃÓÚÔÚ¹¤³Ì¹ÜÀíÖÐÌí¼Ó°üÎÄ¼þ¼°²½ÖèÖÐ¡£
        /// </summary>
        /// <param name="pkgPath">°üÎÄ¼þµÄ¾ø¶ÔÂ·¾¶¡£</param>
        /// <returns>¸ÃÝÕÒªÎÄ¼þµÄXML×Ö·û´®¡£</returns>
        /// <exception cref="System.IO.FileNotFoundException">ÊäÈëµÄÂ·¾¶²»ÊÇÖ¸Ïò´æÔÚµÄÎÄ¼þ¡£</exception>
        public static string CreatePackageDescriptionXml(string pkgPath)
        {
            // A missing package raises FileNotFoundException before any reader is created, so
            // callers never receive a partial XML string.
            if (!System.IO.File.Exists(pkgPath))
            {
                throw new FileNotFoundException("Must be valid file path.", pkgPath); 
            }
            StringBuilder output = new StringBuilder();
            // The writer fills the StringBuilder, and its content is only complete once Close at
            // the end has flushed it.
            XmlWriter xw = XmlWriter.Create(output);
            // write start document
            xw.WriteStartDocument();
            // write root startelement.
            xw.WriteStartElement("package");
            // write its name.
            xw.WriteAttributeString("name", Path.GetFileName(pkgPath));
            // write all of the resource.
            PackageReader pkgr = new PackageReader(pkgPath);
            foreach (var r in pkgr)
            {
                xw.WriteStartElement("item");
                xw.WriteAttributeString("type", r.StructType.Name);
                // Each entry becomes one item element whose type attribute is the header struct's
                // name. Its text is "first.lua" for Luac entries, the path for File entries that
                // have one, and empty for anything else, such as a path-less entry of another
                // header type.
                if (r.Path == null || r.StructType == typeof(PackageReader.LuacHeader))
                {
                    if (r.StructType == typeof(PackageReader.LuacHeader))
                    {
                        xw.WriteValue("first.lua");
                    }
                }
                else if (r.Path != null && r.StructType == typeof(PackageReader.FileHeader))
                {
                    xw.WriteValue(r.Path);
                }
                xw.WriteEndElement();
            }
            // write end document.
            xw.WriteEndDocument();
            // close it.
            xw.Close();
            // return xml context.
            return output.ToString();
        }
        #endregion

        #region Function - Expand
        /// <summary>
        /// ¡¾°üÔÂ¡¿ÒÔBPT°üÎÄ¼þÎª²ÎÕÕ£¬½âÑ¹18¡¢33°üÏÂµÄËùÓÐÎÄ¼þµ½Ä¿µÄÄ¿Â¼¡£
        /// </summary>
        /// <param name="pkgPath">°üÎÄ¼þµÄ¾ø¶ÔÂ·¾¶¡£</param>
        /// <param name="vrootPath">½âÑ¹ÎÄ¼þµ½µÄÄ¿µÄÄ¿Â¼¡£</param>
        /// <returns>É¨ÃèµÄÎÄ¼þÊýÄ¿¡£</returns>
        /// <exception cref="System.IO.FileNotFoundException">ÊäÈëµÄÂ·¾¶²»ÊÇÖ¸Ïò´æÔÚµÄÎÄ¼þ¡£</exception>
        public static int ExpandPackageFile(string pkgPath, string vrootPath)
        {
            // Without a callback, no entry can be skipped.
            return ExpandPackageFile(pkgPath, vrootPath, null);
        }

        /// <summary>
        /// ¡¾°üÔÂ¡¿ÒÔBPT°üÎÄ¼þÎª²ÎÕÕ£¬½âÑ¹18¡¢33°üÏÂµÄËùÓÐÎÄ¼þµ½Ä¿µÄÄ¿Â¼¡£
        /// </summary>
        /// <param name="pkgPath">°üÎÄ¼þµÄ¾ø¶ÔÂ·¾¶¡£</param>
        /// <param name="vrootPath">½âÑ¹ÎÄ¼þµ½µÄÄ¿µÄÄ¿Â¼¡£</param>
        /// <param name="beforeExpandingFileCallback">¿Ì¼ôÆ÷¡£</param>
        /// <returns>É¨ÃèµÄÎÄ¼þÊýÄ¿¡£</returns>
        /// <exception cref="System.IO.FileNotFoundException">ÊäÈëµÄÂ·¾¶²»ÊÇÖ¸Ïò´æÔÚµÄÎÄ¼þ¡£</exception>
        public static int ExpandPackageFile(string pkgPath, string vrootPath, BeforeExpandingFileDelegate beforeExpandingFileCallback)
        {
            if (!System.IO.File.Exists(pkgPath))
            {
                throw new FileNotFoundException("Must be valid file path.", pkgPath);
            }
            string rootPath = vrootPath;
            int fileCount = 0;
            PackageReader pkgr = new PackageReader(pkgPath);

            foreach (var r in pkgr)
            {
                string filePath = rootPath;
                // Entries without a path are written as first.lua in the root. Otherwise leading
                // and trailing slashes are trimmed and the rest are turned into the platform
                // separator, so "/etc/a.cfg" becomes rootPath\etc\a.cfg on Windows.
                if (r.Path == null)
                {
                    // FirstLua
                    filePath = Path.Combine(rootPath, "first.lua");
                }
                else
                {
                    filePath = Path.Combine(filePath, r.Path.Trim("/".ToCharArray()).Replace('/', Path.DirectorySeparatorChar));
                }
                bool cancelled = false;
                // if it is not cancelled, will do the rest of next steps.
                if (beforeExpandingFileCallback != null)
                {
                    // A callback returning true skips the entry. An exception thrown by the
                    // callback is swallowed, and the entry is then handled as not cancelled.
                    try
                    {
                        cancelled = beforeExpandingFileCallback(r);
                    }
                    catch (Exception)
                    {
                        
                    }
                }
                if (!cancelled)
                {
                    // data for checksum
                    List<byte> checkSumList = new List<byte>(PackageBuilder.CString(r.Path, Encoding.UTF8));
                    // The checksum input is the path from PackageBuilder.CString in UTF-8,
                    // followed by the entry data. An entry is written only if its Adler-32 equals
                    // CheckSum, its entry type is exactly FILE_ENT (so a value with COMP_ENT_FLG
                    // set does not match), and its target resolves inside rootPath. Other entries
                    // are passed over without notice.
                    checkSumList.AddRange(r.GetData());

                    // is CRC OK
                    if (Adler32.Calc(checkSumList.ToArray()) == r.CheckSum && r.EntryType == enumEntryType.FILE_ENT && IsUnderFolder(rootPath, filePath))
                    {
                        // create container of file.
                        string dir = Directory.GetParent(filePath).FullName;
                        // Parent folders are created on demand, and any existing file is deleted
                        // first so that WriteAllBytes starts from a fresh file.
                        if (!Directory.Exists(dir))
                        {
                            Directory.CreateDirectory(dir);
                        }
                        // Delete existed file.
                        DeleteFile(filePath);
                        // Create to local file.
                        System.IO.File.WriteAllBytes(filePath, r.GetData());
                    }
                }
                // Every enumerated entry is counted, including cancelled ones and those that
                // failed the checks, so the result is entries scanned rather than files written.
                fileCount++;
            }
            return fileCount;
        }
        /// <summary>
        /// Both paths are resolved to full paths, and a null or empty folder means the current
        /// directory. The trailing separator stops "C:\out" from accepting "C:\output\x", and the
        /// comparison ignores case.
        /// </summary>
        private static bool IsUnderFolder(string folder, string path)
        {
            string baseFull = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
            if (!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                baseFull += Path.DirectorySeparatorChar;
            }
            return Path.GetFullPath(path).StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// Does nothing if the file is absent, and replaces a read-only attribute with Archive so
        /// Delete can proceed. Any exception is swallowed.
        /// </summary>
        private static void DeleteFile(string file)
        {
            try
            {
                if (!System.IO.File.Exists(file))
                {
                    return;
                }
                FileAttributes attributes = System.IO.File.GetAttributes(file);
                if ((attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                {
                    System.IO.File.SetAttributes(file, FileAttributes.Archive);
                }
                System.IO.File.Delete(file);
            }
            catch (Exception)
            {
                
            }
        }
        #endregion

        #region Function - Build

        /// <summary>
        /// ¡¾°üÔÂ¡¿½«Ö¸¶¨Ä¿Â¼ÏÂËùÓÐÎÄ¼þ´´½¨³É°üÎÄ¼þ£¬²¢Ö¸¶¨ÎÄ¼þÂ·¾¶¡£
        /// </summary>
        /// <param name="folder">±»½âÑ¹µÄÄ¿Â¼¡£</param>
        /// <param name="packagePath">É¨Ãèºó²úÉúµÄ°üÂ·¾¶¡£</param>
        /// <returns>Êä³ö±»É¨ÃèµÄÎÄ¼þÊýÄ¿¡£</returns>
        public static int BuildPackageFileFromFolder(string folder, string packagePath)
        {
            // Every file under folder, at any depth, is visited. Its virtual path is the part
            // after folder once trailing separators are trimmed: folder "C:\pkg\" and file
            // "C:\pkg\etc\a.cfg" give "\etc\a.cfg".
            int fileCount = 0;
            PackageBuilder pkgb = new PackageBuilder();
            string[] files = Directory.GetFiles(folder, "*.*", SearchOption.AllDirectories);
            foreach (var file in files)
            {
                string physicFile = file;
                string virtualFile = file.Substring(folder.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar).Length);
                // A file directly in the root has directory name equal to a single separator and
                // is typed by extension. A .lua file becomes Luac, and a .bin file becomes Lan or
                // Kernel depending on IsLanBinary. Root files with other extensions are not added.
                // Files in subfolders become File entries with forward slashes, mode "0666" and
                // owner "user".
                if (Path.GetDirectoryName(virtualFile).Equals(Path.DirectorySeparatorChar.ToString()))
                {
                    switch (Path.GetExtension(file))
                    {
                        // lua file
                        case ".lua":
                            pkgb.Add(new Luac(physicFile));
                            break;
                        case ".bin":
                            // lan binary file
                            if (IsLanBinary(file))
                            {
                                pkgb.Add(new Lan(physicFile));
                            }
                            // other files.
                            else
                            {
                                pkgb.Add(new Kernel(physicFile));
                            }
                            break;
                    }
                }
                else
                {
                    pkgb.Add(new File(physicFile, virtualFile.Replace(@"\", "/"), "0666", "user"));
                }
                // Root files that were not added are still counted.
                fileCount++;
            }
            // The whole package is written in one step after all files are added, replacing any
            // file at packagePath.
            System.IO.File.WriteAllBytes(packagePath, pkgb.GetData());
            return fileCount;
        }

        /// <summary>
        /// Reads the entire file. It returns true only if the file has at least four bytes and
        /// those first four bytes equal the fixed signature; shorter files give false.
        /// </summary>
        public static bool IsLanBinary(string path)
        {
            byte[] data = System.IO.File.ReadAllBytes(path);
            byte[] magic = { 0x4C, 0x41, 0x4E, 0x20 };
            if (data.Length < magic.Length)
            {
                return false;
            }
            for (int i = 0; i < 4; i++)
            {
                if (data[i] != magic[i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns false for every path.
        /// </summary>
        public static bool IsMainBinary(string path)
        {
            return false;
        }

        /// <summary>
        /// Returns false for every path.
        /// </summary>
        public static bool IsBootBinary(string path)
        {
            return false;
        }
        
        #endregion
        /// <summary>
        /// Called once per entry before it is checked and written; returning true skips that entry.
        /// </summary>
        public delegate bool BeforeExpandingFileDelegate(PackageReader.ResourceWrapper resource);
    }
}
