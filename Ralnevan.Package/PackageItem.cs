/*
 * Models the entries of a package. The base class holds a path, optional in-memory data and a
 * compression type. GetData prefers the in-memory bytes and otherwise reads the file at the path;
 * for text items it also strips a leading byte order mark. Most subclasses only fix the
 * constructor, while File adds a target, a mode and a user. ImportPkgEmbeddedResource instead
 * pulls its bytes, on demand, from an entry of another package chosen by index.
 */
using System;
using System.Collections.Generic;

using System.IO;

namespace Ralnevan.Package
{
    public abstract class PackageItem
    {
        protected string _path;
        protected byte[] _data;
        protected enumCompType _compType;

        public string Path { get { return _path; } set { _path = value; } }
        public byte[] Data { get { return _data; } set { _data = value; } }
        public enumCompType CompType { get { return _compType; } set { _compType = value; } }

        /// <summary>
        /// The base version leaves header and trailer unchanged. ImportPkgEmbeddedResource
        /// overrides it to let its package reader fill them.
        /// </summary>
        public virtual byte[] GetData(ref byte[] header, ref byte[] trailer)
        {
            return GetData();
        }
        public virtual byte[] GetData()
        {
            byte[] data = null;
            // In-memory data takes precedence. Without it, the file is read again on every call
            // and not cached.
            if (_data == null && System.IO.File.Exists(_path))
            {
                data = System.IO.File.ReadAllBytes(_path);
            }
            else
                data = _data;

            // only text items carry a byte order mark; a firmware image is kept as it is
            return this is File || this is Luac ? RemoveBOM(data) : data;
        }

        /// <summary>
        /// Patterns are tried in list order, and that order matters: a little-endian UTF-32 mark,
        /// FF FE 00 00, begins with the UTF-16 one, FF FE. Checked the other way round, such data
        /// would lose only two bytes. A match returns a shorter copy; otherwise the same array
        /// comes back.
        /// </summary>
        private byte[] RemoveBOM(byte[] data)
        {
            byte[] BEUTF32 = new byte[] { 0x00, 0x00, 0xfe, 0xff };
            byte[] LEUTF32 = new byte[] { 0xff, 0xfe, 0x00, 0x00 };
            byte[] BEUTF16 = new byte[] { 0xfe, 0xff };
            byte[] LEUTF16 = new byte[] { 0xff, 0xfe };
            byte[] UTF8 = new byte[] { 0xef, 0xbb, 0xbf };
            List<byte[]> boms = new List<byte[]>();
            boms.Add(BEUTF32);
            boms.Add(LEUTF32);
            boms.Add(BEUTF16);
            boms.Add(LEUTF16);
            boms.Add(UTF8);

            foreach (byte[] bom in boms)
            {
                bool has_bom = true;
                for (int i = 0; i < bom.Length; i++)
                {
                    // Data shorter than a pattern cannot carry that mark.
                    if (data.Length <= i)
                    {
                        has_bom = false;
                        break;
                    }
                    if (data[i] != bom[i])
                    {
                        has_bom = false;
                        break;
                    }
                }
                if (has_bom)
                {
                    byte[] ubuf = new byte[data.Length - bom.Length];
                    Buffer.BlockCopy(data, bom.Length, ubuf, 0, ubuf.Length);
                    return ubuf;
                }
            }
            return data;
        }

    }

    public class Boot : PackageItem
    {
        public Boot(string path)
        {
            _path = path;
        }
    }
    public class Kernel : PackageItem
    {
        public Kernel(string path)
        {
            _path = path;
        }
    }
    public class Lan : PackageItem
    {
        public Lan(string path)
        {
            _path = path;
        }
    }
    public class Wlan : PackageItem
    {
        public Wlan(string path)
        {
            _path = path;
        }
    }
    public class Luac : PackageItem
    {
        public Luac(string path)
        {
            _path = path;
        }
        public Luac(byte[] data)
        {
            _data = data;
        }
    }
    public class File : PackageItem
    {
        string _target;
        string _mode;
        string _user;

        /// <summary>
        /// Built from a path, the bytes are read by GetData when needed. The other constructor
        /// holds them in memory.
        /// </summary>
        public File(string path, string target, string mode, string user)
        {
            _path = path;
            _target = target;
            _mode = mode;
            _user = user;
        }
        public File(byte[] data, string target, string mode, string user)
        {
            _data = data;
            _target = target;
            _mode = mode;
            _user = user;
        }

        public string Target { get { return _target; } set { _target = value; } }
        public string Mode { get { return _mode; } set { _mode = value; } }
        public string User { get { return _user; } set { _user = value; } }
    }

    public class ImportPkgEmbeddedResource : PackageItem
    {
        int _index;
        enumEntryType _type;
        public ImportPkgEmbeddedResource(string path, int index, enumEntryType type)
        {
            _path = path;
            _index = index;
            _type = type;
            // Reads the source package's table of contents only to take this entry's compression
            // type. index must lie within it, or the array access throws.
            PackageReader.tocInfo[] toc = PackageReader.getToc(path);
            _compType = toc[index].cType;
        }
        public int Index { get { return _index; } set { _index = value; } }

        public enumEntryType GetEntryType()
        {
            return _type;
        }

        public override byte[] GetData()
        {
            byte[] header = null, trailer = null;
            return GetData(ref header, ref trailer);
        }
        public override byte[] GetData(ref byte[] header, ref byte[] trailer)
        {
            // Opens a new reader on the source package for every call. This override returns the
            // entry's bytes without stripping any byte order mark.
            PackageReader pkgr = new PackageReader(_path);
            return pkgr[_index].GetData(ref header, ref trailer);
        }
    }
}
