/*
 * Keeps an ordered list of package entries wrapped for editing, filled from a package file and
 * written back out as a new package. LoadPackageFile turns each PackageReader resource into a
 * typed PackageItem through FromResourceWrapper, which also classifies it with GetFileType. The
 * add methods look entries up by path, case-insensitively. A match has its data replaced and
 * raises the update event instead of gaining a duplicate; a new entry raises the added event.
 * BuildNewPackage hands the items to PackageBuilder in list order.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using System.IO;

using Ralnevan.Package.Properties;

namespace Ralnevan.Package
{
    public class PackageHandler : IEnumerable
    { 
        public delegate void AddedResourceDelegate(PackageItemWrapper piw);
        public delegate void UpdatedResourceDelegate(PackageItemWrapper piw);
        /// <summary>
        /// Insertion order is kept, and it is the order used for enumeration and for the built
        /// package.
        /// </summary>
        List<PackageItemWrapper> _PkgItems = null;
        /// <summary>
        /// Set only by LoadPackageFile; it stays empty until a package has been loaded.
        /// </summary>
        string _PkgPath = "";
        string _TargetPath = null;

        /// <summary>
        /// Backing delegates for the two events. They are null while nothing is subscribed, which
        /// AddedResource and ResourceUpdated check before invoking.
        /// </summary>
        AddedResourceDelegate _AddedResourceEvent = null;
        UpdatedResourceDelegate _ResourceUpdatedEvent = null;

        public event AddedResourceDelegate OnResourceAdded
        {
            add { _AddedResourceEvent += value; }
            remove { _AddedResourceEvent -= value; }
        }
        public event UpdatedResourceDelegate OnResourceUpdated
        {
            add { _ResourceUpdatedEvent += value; }
            remove { _ResourceUpdatedEvent -= value; }
        }

        public string PackagePath
        {
            get { return _PkgPath; }
        }
        public string TargetPath
        {
            get { return _TargetPath; }
            set { _TargetPath = value; }
        }

        public PackageHandler()
        {
            _PkgItems = new List<PackageItemWrapper>();
            _TargetPath = "/ffs/";
        }

        /// <summary>
        /// True as soon as one entry is a Kernel, Lan or Wlan item. Boot and Luac entries alone
        /// give false, and so does an empty list.
        /// </summary>
        public bool HasFirmware
        {
            get
            {
                foreach (PackageItemWrapper piw in _PkgItems)
                {
                    if (piw.PackageItem is Kernel
                        || piw.PackageItem is Lan
                        || piw.PackageItem is Wlan)
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Compares lowercased paths, so "/FFS/A.XML" finds "/ffs/a.xml". Entries without a path
        /// are skipped, and the first match wins. filepath itself must not be null, since ToLower
        /// is called on it.
        /// </summary>
        public PackageItemWrapper FindResource(string filepath)
        {
            foreach (PackageItemWrapper piw in _PkgItems)
            {
                if (piw.Path==null)
                    continue;
                if (piw.Path.ToLower() == filepath.ToLower())
                    return piw;
            }
            return null;
        }

        private PackageItemWrapper FromResourceWrapper(PackageReader.ResourceWrapper rw, byte[] pkgdata)
        {
            PackageItem pkgItem;
            PackageItemWrapper pkgItemWrapper;

            // Each entry type maps to its own PackageItem subclass. An unknown type throws, and
            // that aborts LoadPackageFile with the list only partly filled.
            switch (rw.EntryType)
            {
                case enumEntryType.LUAC_ENT:
                    // Luac takes its data in the constructor, so the path has to be assigned
                    // separately.
                    pkgItem = new Luac(rw.GetData());
                    pkgItem.Path = rw.Path;
                    pkgItemWrapper = new PackageItemWrapperReadonly(pkgItem);
                    break;
                case enumEntryType.FILE_ENT:
                    {
                        PackageReader.FileHeader fh = (PackageReader.FileHeader)rw.Struct;
                        // The owner string is stored just before the resource data, and its length
                        // is the gap between the Data and UserOffs offsets. With UserOffs 100 and
                        // Data 105, userLength is 5, and 4 bytes are decoded starting at
                        // ResourceOffset - 5, so the final byte is dropped.
                        int userLength = (int)(fh.Data - fh.UserOffs);
                        string user = System.Text.Encoding.UTF8.GetString(pkgdata, rw.ResourceOffset - userLength, userLength - 1);
                        // The numeric mode is shown as octal padded to four digits: a Mode of 420
                        // becomes "644" and then "0644".
                        string mode = Convert.ToString(fh.Mode, 8).PadLeft(4, '0');
                        pkgItem = new File(rw.GetData(), rw.Path, mode, user);
                        pkgItem.Path = rw.Path;
                        // Only File entries get the editable file wrapper; every other entry type
                        // is wrapped read-only.
                        pkgItemWrapper = new PackageItemWrapperFile((File)pkgItem);
                    } break;
                case enumEntryType.KERN_ENT:
                    pkgItem = new Kernel(rw.Path);
                    pkgItem.Data = rw.GetData();
                    pkgItemWrapper = new PackageItemWrapperReadonly(pkgItem);
                    break;
                case enumEntryType.BOOT_ENT:
                    pkgItem = new Boot(rw.Path);
                    pkgItem.Data = rw.GetData();
                    pkgItemWrapper = new PackageItemWrapperReadonly(pkgItem);
                    break;
                case enumEntryType.LAN_ENT:
                    pkgItem = new Lan(rw.Path);
                    pkgItem.Data = rw.GetData();
                    pkgItemWrapper = new PackageItemWrapperReadonly(pkgItem);
                    break;
                case enumEntryType.WLAN_ENT:
                    pkgItem = new Wlan(rw.Path);
                    pkgItem.Data = rw.GetData();
                    pkgItemWrapper = new PackageItemWrapperReadonly(pkgItem);
                    break;
                default:
                    throw new System.ApplicationException("Invalid entry in package.");
            }
            // These assignments come after the switch so that every branch gets them. GetFileType
            // needs the finished wrapper, because it inspects the entry's data.
            pkgItemWrapper.PackageItem.CompType = rw.GetCompType();
            pkgItemWrapper.Type = GetFileType(pkgItemWrapper);
            pkgItemWrapper.EntryType = rw.EntryType;
            return pkgItemWrapper;
        }
        private FileType.FileTypes GetFileType(PackageItemWrapper piw)
        {
            string ext;

            // The extension is the text after the last dot. A path without a dot makes LastIndexOf
            // return -1, so Substring(0) yields the whole path: "README" gives "README", and
            // "init.lua" gives "lua".
            if (piw.Path != null)
            {
                int idx = piw.Path.LastIndexOf('.');
                ext = piw.Path.Substring(idx + 1);
            }
            else
                ext = "";
            try
            {
                // Only File entries are classified by extension and content. Any other item is
                // classified by its class alone.
                if (piw.PackageItem is File)
                {
                    switch (ext.ToLower())
                    {
                        case "xml":
                            // For XmlDocument, SelectSingleNode with a bare name matches the root
                            // element, so the root's name picks the type. An unrecognised root
                            // falls through to Other. With XmlResolver null, external references
                            // are not fetched. Malformed data throws XmlException, and the catch
                            // blocks pass it on to the caller.
                            System.Xml.XmlDocument xdoc = new System.Xml.XmlDocument();
                            xdoc.XmlResolver = null;
                            xdoc.Load(new MemoryStream(piw.Data));
                            if (xdoc.SelectSingleNode("format") != null)
                                return FileType.FileTypes.Format;
                            if (xdoc.SelectSingleNode("table") != null)
                                return FileType.FileTypes.Table;
                            if (xdoc.SelectSingleNode("function") != null)
                                return FileType.FileTypes.Function;
                            if (xdoc.SelectSingleNode("configTbl") != null)
                                return FileType.FileTypes.Profile;
                            break;
                        case "ttf":
                        case "otf":
                            return FileType.FileTypes.Font;
                        case "bmp":
                            return FileType.FileTypes.Image;
                        case "lua":
                            {
                                // A Lua file is a Profile only when its first line starts with
                                // "configTbl". Empty data makes ReadLine return null, which gives
                                // Other.
                                MemoryStream ms = new MemoryStream(piw.Data);
                                using (TextReader tr = new StreamReader(ms))
                                {
                                    string firstLine = tr.ReadLine();
                                    if (firstLine != null && firstLine.StartsWith("configTbl"))
                                        return FileType.FileTypes.Profile;
                                }
                                return FileType.FileTypes.Other;
                            };
                    }
                }
                else if (piw.PackageItem is Luac)
                {
                    return FileType.FileTypes.LUAC;
                }
                else if (piw.PackageItem is Lan)
                {
                    return FileType.FileTypes.LAN;
                }
                else if (piw.PackageItem is Wlan)
                {
                    return FileType.FileTypes.WLAN;
                }
                else if (piw.PackageItem is Boot)
                {
                    return FileType.FileTypes.BOOT;
                }
                else if (piw.PackageItem is Kernel)
                {
                    return FileType.FileTypes.KERNEL;
                }
            }
            catch (System.Xml.XmlException e)
            { throw e; }
            catch (Exception e)
            { throw e; }
            // Reached by File entries with an unlisted extension, by XML files whose root is not
            // one of the four names, and by items of any class not tested above.
            return FileType.FileTypes.Other;
        }

        /// <summary>
        /// The file is read twice: PackageReader enumerates the entries, and the raw bytes are
        /// needed because FromResourceWrapper reads the owner strings at absolute offsets. Loaded
        /// entries raise no added events.
        /// </summary>
        public void LoadPackageFile(string path)
        {
            _PkgPath = path;
            _PkgItems.Clear();
            PackageReader pkgr = new PackageReader(path);
            // Presets the capacity from the reader's entry count, so the list does not grow while
            // being filled.
            _PkgItems.Capacity = pkgr.Count;
            byte[] pkgData = System.IO.File.ReadAllBytes(path);
            foreach (PackageReader.ResourceWrapper rw in pkgr)
            {
                PackageItemWrapper pkgItemWrapper = FromResourceWrapper(rw, pkgData);
                _PkgItems.Add(pkgItemWrapper);
            }
        }

        /// <summary>
        /// When the path already exists, only the existing entry's data is replaced, the passed
        /// wrapper is not stored, and the update event fires instead of the added event.
        /// </summary>
        public void AddFileResource(PackageItemWrapperFile piw)
        {
            PackageItemWrapper existing = FindResource(piw.Path);
            if (existing != null)
            {
                UpdateResourceData(existing, piw.Data);
                return;
            }

            _PkgItems.Add(piw);
            AddedResource(piw);
        }

        /// <summary>
        /// source is the package path used for lookup, and a match only gets its data replaced. A
        /// missing file on disk returns silently with no event.
        /// </summary>
        public void AddResource(string filename, string source, enumEntryType entrytype)
        {
            if (!System.IO.File.Exists(filename))
                return;

            PackageItem pi = null;
            PackageItemWrapper pw = null;
            
            byte[] data = null;
            FileInfo fi = new FileInfo(filename);
            string name = fi.Name;

            pw = FindResource(source);
            if (pw != null)
            {
                UpdateResourceData(pw, System.IO.File.ReadAllBytes(filename));
                return;
            }

            switch (entrytype)
            {
                // Only file entries use source as their path and target. A new file entry gets
                // mode "0666" and user "user".
                case enumEntryType.FILE_ENT:
                    data = System.IO.File.ReadAllBytes(filename);
                    pi = new File(data, source, "0666", "user");
                    pi.Path = source;
                    pw = new PackageItemWrapperFile((File)pi);
                    break;
                case enumEntryType.BOOT_ENT:
                    data = System.IO.File.ReadAllBytes(filename);
                    // Firmware entries are named by the bare file name from disk, without its
                    // directory.
                    pi = new Boot(name);
                    pi.Data = data;
                    pw = new PackageItemWrapperReadonly(pi);
                    break;
                case enumEntryType.KERN_ENT:
                    data = System.IO.File.ReadAllBytes(filename);
                    pi = new Kernel(name);
                    pi.Data = data;
                    pw = new PackageItemWrapperReadonly(pi);
                    break;
                case enumEntryType.LAN_ENT:
                    data = System.IO.File.ReadAllBytes(filename);
                    pi = new Lan(name);
                    pi.Data = data;
                    pw = new PackageItemWrapperReadonly(pi);
                    break;
                case enumEntryType.LUAC_ENT:
                    data = System.IO.File.ReadAllBytes(filename);
                    // A Luac entry built from data carries no path.
                    pi = new Luac(data);
                    pw = new PackageItemWrapperReadonly(pi);
                    break;
                case enumEntryType.WLAN_ENT:
                    data = System.IO.File.ReadAllBytes(filename);
                    pi = new Wlan(name);
                    pi.Data = data;
                    pw = new PackageItemWrapperReadonly(pi);
                    break;
            }

            pw.Type = GetFileType(pw);
            _PkgItems.Add(pw);
            AddedResource(pw);
        }

        /// <summary>
        /// Only the data changes and the update event fires; Type keeps whatever value it was given
        /// when the entry was added.
        /// </summary>
        public void UpdateResourceData(PackageItemWrapper piw, byte[] data)
        {
            piw.Data = data;
            ResourceUpdated(piw);
        }

        /// <summary>
        /// Removes the first entry equal to piw and does nothing if it is absent. No event is
        /// raised.
        /// </summary>
        public void RemoveResource(PackageItemWrapper piw)
        {
            _PkgItems.Remove(piw);
        }

        /// <summary>
        /// Returns null without writing when the file exists and overwrite is false, otherwise the
        /// filename written. Only each wrapper's PackageItem reaches the builder.
        /// </summary>
        public string BuildNewPackage(string filename, bool overwrite)
        {
            if (System.IO.File.Exists(filename) && !overwrite)
                return null;

            PackageBuilder bld = new PackageBuilder();
            foreach (PackageItemWrapper piw in _PkgItems)
            {
                bld.Add(piw.PackageItem);
            }
            bld.Write(filename);
            return filename;
        }

        private void AddedResource(PackageItemWrapper piw)
        {
            if (_AddedResourceEvent != null)
                _AddedResourceEvent(piw);
        }
        private void ResourceUpdated(PackageItemWrapper piw)
        {
            if (_ResourceUpdatedEvent != null)
                _ResourceUpdatedEvent(piw);
        }

        /// <summary>
        /// Iterates the live list, so adding or removing resources during a foreach makes the
        /// List&lt;T&gt; enumerator throw InvalidOperationException.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            foreach(PackageItemWrapper piw in _PkgItems)
            {
                yield return piw;
            }
            yield break;
        }
    }
}
