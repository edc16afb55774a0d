/*
 * Serializes a list of package items into one binary image: a 16-byte package header, then a
 * directory with one type-and-offset record per item, then each item's entry bytes in the same
 * order. GetData builds every entry first. Along the way, compressEntry may zlib-compress an
 * entry's payload, put a CompHeader in front of it, and overwrite the item's CompType with the
 * compression that was actually applied. A second pass then reads that CompType to set each
 * record's compressed flag and sums the finished entry lengths into offsets. The nested structs
 * write their numeric fields big-endian through CopyBytes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Ionic.Zlib;

namespace Ralnevan.Package
{
    /// <summary>
    /// Keeps items in insertion order, which is also their order in the directory and in the data
    /// section of the built package.
    /// </summary>
    public class PackageBuilder
    {
        /// <summary>
        /// Caller-owned value; nothing in the builder reads it.
        /// </summary>
        private object _tag;
        private List<PackageItem> _items;
        /// <summary>
        /// When false, File and Luac entries store a zero Crc; the checksums inside compressEntry
        /// are computed either way.
        /// </summary>
        private bool _checkSumEnabled = true;

        public PackageBuilder()
        {
            _items = new List<PackageItem>();
        }

        public object Tag
        {
            get { return _tag; }
            set { _tag = value; }
        }

        public PackageItem this[int index]
        {
            get { return _items[index]; }
        }

        public void Add(PackageItem item)
        {
            _items.Add(item);
        }

        public void Remove(PackageItem item)
        {
            _items.Remove(item);
        }

        public void RemoveAt(int index)
        {
            _items.RemoveAt(index);
        }

        public void Clear()
        {
            _items.Clear();
        }

        public int Count
        {
            get { return _items.Count; }
        }

        public bool CheckSumEnabled
        {
            get { return _checkSumEnabled; }
            set { _checkSumEnabled = value; }
        }

        public void Write(string path)
        {
            // The whole image is built in memory before the file is written, so an exception from
            // GetData leaves no file behind.
            System.IO.File.WriteAllBytes(path, GetData());
        }

        /// <summary>
        /// Each call serializes the current items again and may change their CompType, so a ZLIB
        /// item whose data did not shrink is NO_COMP afterwards and is not compressed on later
        /// calls.
        /// </summary>
        public byte[] GetData()
        {
            List<byte> pkg = new List<byte>();

            uint itemCount = (uint)_items.Count;

            //Header
            PackageHeader header = new PackageHeader("PKG ", 0x00010000, itemCount, 0x00000000);
            pkg.AddRange(header.ToBytes());

            //All directory entries are followed by the package's data
            List<byte[]> pkgEntries = new List<byte[]>();
            // Every branch either adds exactly one array to pkgEntries or throws, which keeps
            // pkgEntries aligned by index with _items for the directory pass.
            foreach (PackageItem item in _items)
            {
                int entrySize = 0;
                if (item is Boot)
                {
                    // These three kinds share one layout: a fixed header of the reader struct's
                    // size, then the image; the item's data must be at least that long.
                    entrySize = Marshal.SizeOf(typeof(PackageReader.BootHeader));
                }
                else if (item is Kernel)
                {
                    entrySize = Marshal.SizeOf(typeof(PackageReader.KernelHeader));
                }
                else if (item is Wlan)
                {
                    entrySize = Marshal.SizeOf(typeof(PackageReader.WLanHeader));
                }

                if (entrySize != 0)
                {
                    byte[] data = item.GetData();

                    byte[] entryHeader = new byte[entrySize];
                    byte[] imageData = new byte[data.Length - entryHeader.Length];

                    Array.Copy(data, 0, entryHeader, 0, entryHeader.Length);
                    Array.Copy(data, entryHeader.Length, imageData, 0, imageData.Length);

                    List<byte> pkgEntry = new List<byte>();

                    //compress
                    item.CompType = compressEntry(item, ref imageData, ref pkgEntry, entryHeader.Length);

                    // compressEntry has already put any CompHeader into pkgEntry, so it lands
                    // before the entry header, and imageData now holds either the compressed
                    // stream or the original bytes.
                    pkgEntry.AddRange(entryHeader);
                    pkgEntry.AddRange(imageData);

                    pkgEntries.Add(pkgEntry.ToArray());
                }
                else if (item is Lan)
                {
                    entrySize = Marshal.SizeOf(typeof(PackageReader.LanHeader));
                    byte[] entryHeader = new byte[entrySize];

                    byte[] data = item.GetData();
                    List<byte> pkgEntry = new List<byte>();

                    // An uncompressed Lan item is copied whole, trailer included, without being
                    // split.
                    if(item.CompType == enumCompType.NO_COMP)
                    {
                        pkgEntry.AddRange(data);
                        pkgEntries.Add(pkgEntry.ToArray());

                        continue;
                    }

                    byte[] trailer = new byte[0];
                    MemoryStream ms = new MemoryStream(data);
                    // The trailer candidate is read from the last TrailerLength bytes of the data.
                    int trailerOffset = (int)(ms.Length - PackageReader.LanTrailer.TrailerLength);
                    PackageReader.LanTrailer lanTrailer = PackageReader.StructReader<PackageReader.LanTrailer>.FromStream(ms, ref trailerOffset);
                    // It counts as a trailer only if both its version and size match; otherwise
                    // trailer stays empty and everything after the header is treated as Lan data.
                    if (lanTrailer.TrailerVersion == PackageReader.LanTrailer.TrailerVersion10 && lanTrailer.Size == PackageReader.LanTrailer.TrailerLength)
                    {
                        trailer = new byte[PackageReader.LanTrailer.TrailerLength];
                    }

                    // Only the middle part goes through compression, so the entry header and
                    // trailer stay uncompressed around it.
                    byte[] lanData = new byte[data.Length - entrySize - trailer.Length];

                    Array.Copy(data, 0, entryHeader, 0, entryHeader.Length);
                    Array.Copy(data, entryHeader.Length, lanData, 0, lanData.Length);
                    // With an empty trailer this copies nothing.
                    Array.Copy(data, entryHeader.Length + lanData.Length, trailer, 0, trailer.Length);

                    //Compress
                    item.CompType = compressEntry(item, ref lanData, ref pkgEntry, entrySize);

                    // Output order is CompHeader (if compressed), entry header, Lan data, trailer.
                    pkgEntry.AddRange(entryHeader);
                    pkgEntry.AddRange(lanData);
                    pkgEntry.AddRange(trailer);

                    pkgEntries.Add(pkgEntry.ToArray());
                }
                else if (item is File)
                {
                    byte[] ddata = item.GetData();

                    // Both strings are stored NUL-terminated, so each length includes one extra
                    // byte.
                    byte[] target = CString(((File)item).Target, Encoding.UTF8);
                    byte[] user = CString(((File)item).User, Encoding.UTF8);

                    List<byte> crcDataList = new List<byte>(target);
                    List<byte> pkgEntry = new List<byte>();

                    uint crc = 0;

                    //Must be calculated before compression. Included: target, data.
                    crcDataList.AddRange(ddata);
                    // The checksum covers the NUL-terminated target followed by the uncompressed
                    // data, not the user string.
                    if (CheckSumEnabled)
                    {
                        crc = Adler32.Calc(crcDataList.ToArray());
                    }

                    // Datalen is the uncompressed length; the offsets are filled in below.
                    FileEntry entry = new FileEntry(0, (uint)ddata.Length, crc, 0, 0, 0);

                    // Offsets count from the start of FileEntry: its 24 bytes plus target "/a" (3
                    // bytes) and user "root" (5 bytes) give PathOffs 24, UserOffs 27 and Data 32.
                    entry.PathOffs = entry.ToBytes().Length;
                    entry.UserOffs = (uint)(entry.PathOffs + target.Length);
                    // Mode is parsed as an octal string, so "755" becomes 493; a string with
                    // non-octal digits throws.
                    entry.Mode = Convert.ToUInt32(((File)item).Mode, 8);
                    entry.Data = (int)entry.UserOffs + user.Length;

                    //compress
                    item.CompType = compressEntry(item, ref ddata, ref pkgEntry, Marshal.SizeOf(typeof(FileEntry)) + target.Length + user.Length);

                    // When the entry is compressed, the CompHeader already in pkgEntry comes
                    // before this FileEntry, and only ddata after the user string is compressed.
                    pkgEntry.AddRange(entry.ToBytes());
                    pkgEntry.AddRange(target);
                    pkgEntry.AddRange(user);
                    pkgEntry.AddRange(ddata);

                    pkgEntries.Add(pkgEntry.ToArray());
                }
                else if (item is Luac)
                {
                    byte[] ddata = item.GetData();

                    uint crc = 0;

                    if (CheckSumEnabled)
                    {
                        // Unlike File entries, this checksum covers only the data.
                        crc = Adler32.Calc(ddata);
                    }

                    LuacEntry entry = new LuacEntry(0, (uint)ddata.Length, crc);
                    // Data equals the 12-byte LuacEntry size, so the payload starts right after
                    // it.
                    entry.Data = entry.ToBytes().Length;

                    List<byte> pkgEntry = new List<byte>();

                    //compress
                    item.CompType = compressEntry(item, ref ddata, ref pkgEntry, Marshal.SizeOf(typeof(LuacEntry)));

                    pkgEntry.AddRange(entry.ToBytes());
                    pkgEntry.AddRange(ddata);

                    pkgEntries.Add(pkgEntry.ToArray());
                }
                else if (item is ImportPkgEmbeddedResource)
                {
                    List<byte> pkgEntry = new List<byte>();

                    var entryHeader = new byte[0];
                    var trailer = new byte[0];

                    // The resource hands back its own entry header and trailer through the ref
                    // arguments; only the returned middle part is compressed.
                    var data = item.GetData(ref entryHeader, ref trailer);
                    item.CompType = compressEntry(item, ref data, ref pkgEntry, entryHeader.Length);

                    pkgEntry.AddRange(entryHeader);
                    pkgEntry.AddRange(data);
                    pkgEntry.AddRange(trailer);

                    pkgEntries.Add(pkgEntry.ToArray());
                }
                else
                {
                    // Any other item type aborts the build.
                    throw new ApplicationException();
                }
            }

            //Directory
            int offset = Marshal.SizeOf(typeof(PackageHeader)) + (pkgEntries.Count * Marshal.SizeOf(typeof(PkgItem)));
            // offset starts past the header and the whole directory; pos walks pkgEntries in step
            // with _items, which holds because the first pass added one entry per item.
            int pos = 0;
            List<PkgItem> pkgItems = new List<PkgItem>();
            foreach (PackageItem item in _items)
            {
                PkgItem pkgi = new PkgItem();

                // Read after the first pass, so the flag reflects whether compressEntry actually
                // compressed, not what the caller requested.
                enumEntryType isComp = item.CompType == enumCompType.NO_COMP ? enumEntryType.Empty : enumEntryType.COMP_ENT_FLG;

                if (item is Boot)
                {
                    pkgi = new PkgItem(enumEntryType.BOOT_ENT | isComp, offset);
                }
                else if (item is Kernel)
                {
                    pkgi = new PkgItem(enumEntryType.KERN_ENT | isComp, offset);
                }
                else if (item is Lan)
                {
                    pkgi = new PkgItem(enumEntryType.LAN_ENT | isComp, offset);
                }
                else if (item is Wlan)
                {
                    pkgi = new PkgItem(enumEntryType.WLAN_ENT | isComp, offset);
                }
                else if (item is File)
                {
                    pkgi = new PkgItem(enumEntryType.FILE_ENT | isComp, offset);
                }
                else if (item is Luac)
                {
                    pkgi = new PkgItem(enumEntryType.LUAC_ENT | isComp, offset);
                }
                else if (item is ImportPkgEmbeddedResource)
                {
                    // the metadata type is expected to be correct
                    pkgi = new PkgItem(((ImportPkgEmbeddedResource)item).GetEntryType()|isComp, offset);
                }
                else
                {
                    throw new ApplicationException();
                }

                pkgItems.Add(pkgi);
                // With a 16-byte header, n items and a directory record of d bytes, item 0 sits at
                // 16 + n*d and item 1 at that plus item 0's entry length.
                offset += pkgEntries[pos].Length;
                pos++;
            }

            //Write directory
            foreach (PkgItem pkgi in pkgItems)
            {
                // Directory records follow the header in item order; the entry bytes come after
                // them.
                pkg.AddRange(pkgi.ToBytes());
            }

            //Write files
            foreach (byte[] pkgEntry in pkgEntries)
            {
                pkg.AddRange(pkgEntry);
            }

            return pkg.ToArray();
        }

        /// <summary>
        /// Only ZLIB items are compressed. On success, data is replaced by the wrapped stream, a
        /// CompHeader is appended to pkgEntry and ZLIB is returned; otherwise both are left
        /// untouched and NO_COMP is returned. entSize is the byte count the caller writes between
        /// the CompHeader and the payload.
        /// </summary>
        private static enumCompType compressEntry(PackageItem item, ref byte[] data, ref List<byte> pkgEntry, int entSize)
        {
            if (item.CompType == enumCompType.ZLIB)
            {
                // Checksum of the uncompressed input; it becomes the stream's last four bytes.
                uint crc = Adler32.Calc(data);
                MemoryStream zlibStream = new MemoryStream();
                // leaveOpen keeps zlibStream readable after Close, and Close flushes the final
                // deflate block, so Length is complete.
                DeflateStream comp = new DeflateStream(zlibStream, CompressionMode.Compress, true);
                comp.Write(data, 0, data.Length);
                comp.Flush();
                comp.Close();
                // The size test compares the raw deflate output with the input; the 6 wrapper
                // bytes are added only afterwards.
                if (zlibStream.Length < data.Length)
                {
                    //Replace old data with compressed data if size is smaller
                    zlibStream.Position = 0;
                    // Layout is 2 zlib header bytes, the deflate bytes, then 4 checksum bytes; for
                    // example, 500 deflate bytes give a 506-byte array.
                    data = new byte[zlibStream.Length + 2 /* ZLIB HEADER */  + 4 /* Checksum */];
                    data[0] = 0x78;
                    data[1] = 0x01;
                    zlibStream.Read(data, 2, (int)zlibStream.Length);
                    // Both offsets count from the start of the CompHeader: the entry header starts
                    // right after it, and the payload starts entSize bytes later.
                    uint dataOffset = (uint)(Marshal.SizeOf(typeof(CompHeader)) + entSize);
                    uint headerOffset = (uint)Marshal.SizeOf(typeof(CompHeader));

                    //Write Compression checksum in last 4 bytes
                    data[data.Length - 4] = (byte)(crc >> 24);
                    data[data.Length - 3] = (byte)(crc >> 16 & 0xFF);
                    data[data.Length - 2] = (byte)(crc >> 8 & 0xFF);
                    data[data.Length - 1] = (byte)(crc & 0xFF);
                    // This Crc covers the wrapped bytes, header and trailing checksum included,
                    // whereas the trailing checksum covers the uncompressed input.
                    CompHeader compHeader = new CompHeader(dataOffset, (uint)data.Length, Adler32.Calc(data), (uint)item.CompType, headerOffset, 10000);
                    pkgEntry.AddRange(compHeader.ToBytes());
                    return enumCompType.ZLIB;
                }
            }

            return enumCompType.NO_COMP;
        }

        /// <summary>
        /// Appends a NUL before encoding, so "ab" becomes three bytes ending in 0.
        /// </summary>
        public static byte[] CString(string data, Encoding encoding)
        {
            data += "\x00";
            return encoding.GetBytes(data);
        }

        private static int CopyBytes(byte[] src, byte[] dst, int dstOffset)
        {
            return CopyBytes(src, dst, dstOffset, false);
        }

        /// <summary>
        /// On little-endian hosts, a true flag reverses src in place, turning BitConverter's
        /// little-endian bytes into big-endian. It returns src.Length so callers can advance their
        /// write position.
        /// </summary>
        private static int CopyBytes(byte[] src, byte[] dst, int dstOffset, bool reverseOrderForBigEnd)
        {
            if (BitConverter.IsLittleEndian)
            {
                if (reverseOrderForBigEnd)
                {
                    Array.Reverse(src);
                }
            }

            Buffer.BlockCopy(src, 0, dst, dstOffset, src.Length);
            return src.Length;
        }

#pragma warning disable 0169

        /// <summary>
        /// Four 32-bit fields, 16 bytes with Pack = 1.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        struct PackageHeader
        {
            public uint MagicSig;
            public uint Version;
            public uint Items;
            public uint Flags;

            public PackageHeader(string magicSig, uint version, uint items, uint flags)
            {
                // The four ASCII bytes are read as a host-order uint and later written back
                // without reversal, so on little-endian hosts they keep their character order in
                // the output. The string needs at least four characters.
                MagicSig = BitConverter.ToUInt32(Encoding.ASCII.GetBytes(magicSig), 0);
                Version = version;
                Items = items;
                Flags = flags;
            }

            public byte[] ToBytes()
            {
                int size = Marshal.SizeOf(this);
                byte[] packageData = new byte[size];

                // Fields are written only on little-endian hosts; otherwise the returned array
                // stays zero-filled. The structs below follow the same pattern.
                if (BitConverter.IsLittleEndian)
                {
                    int pos = 0;

                    pos += CopyBytes(BitConverter.GetBytes(MagicSig), packageData, pos);
                    pos += CopyBytes(BitConverter.GetBytes(Version), packageData, pos, true);
                    pos += CopyBytes(BitConverter.GetBytes(Items), packageData, pos, true);
                    pos += CopyBytes(BitConverter.GetBytes(Flags), packageData, pos, true);
                }

                return packageData;
            }
        }

        /// <summary>
        /// One directory record: the entry type flags and the entry's absolute offset within the
        /// package.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        struct PkgItem
        {
            public enumEntryType EntryType;
            public int Offset;

            public PkgItem(enumEntryType entryType, int offset)
            {
                EntryType = entryType;
                Offset = offset;
            }

            public byte[] ToBytes()
            {
                int size = Marshal.SizeOf(this);
                byte[] packageData = new byte[size];

                if (BitConverter.IsLittleEndian)
                {
                    int pos = 0;

                    // The cast to uint writes EntryType as 4 bytes.
                    pos += CopyBytes(BitConverter.GetBytes((uint)EntryType), packageData, pos, true);
                    pos += CopyBytes(BitConverter.GetBytes(Offset), packageData, pos, true);
                }

                return packageData;
            }
        }

        /// <summary>
        /// Six 32-bit fields (24 bytes). Offsets count from the start of this struct, and Datalen
        /// is the uncompressed size.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        struct FileEntry
        {
            public int Data;
            public uint Datalen;
            public uint Crc;
            public int PathOffs;
            public uint Mode;
            public uint UserOffs;

            public FileEntry(int data, uint datalen, uint crc, int pathOffs, uint mode, uint userOffs)
            {
                Data = data;
                Datalen = datalen;
                Crc = crc;
                PathOffs = pathOffs;
                Mode = mode;
                UserOffs = userOffs;
            }

            public byte[] ToBytes()
            {
                int size = Marshal.SizeOf(this);
                byte[] packageData = new byte[size];

                if (BitConverter.IsLittleEndian)
                {
                    int pos = 0;

                    pos += CopyBytes(BitConverter.GetBytes(Data), packageData, pos, true);
                    pos += CopyBytes(BitConverter.GetBytes(Datalen), packageData, pos, true);
                    pos += CopyBytes(BitConverter.GetBytes(Crc), packageData, pos, true);
                    pos += CopyBytes(BitConverter.GetBytes(PathOffs), packageData, pos, true);
                    pos += CopyBytes(BitConverter.GetBytes(Mode), packageData, pos, true);
                    pos += CopyBytes(BitConverter.GetBytes(UserOffs), packageData, pos, true);
                }

                return packageData;
            }
        }

        /// <summary>
        /// Three 32-bit fields (12 bytes) written ahead of the Luac data.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        struct LuacEntry
        {
            public int Data;
            public uint Datalen;
            public uint Crc;

            public LuacEntry(int data, uint datalen, uint crc)
            {
                Data = data;
                Datalen = datalen;
                Crc = crc;
            }

            public byte[] ToBytes()
            {
                int size = Marshal.SizeOf(this);
                byte[] packageData = new byte[size];

                if (BitConverter.IsLittleEndian)
                {
                    int pos = 0;

                    pos += CopyBytes(BitConverter.GetBytes(Data), packageData, pos, true);
                    pos += CopyBytes(BitConverter.GetBytes(Datalen), packageData, pos, true);
                    pos += CopyBytes(BitConverter.GetBytes(Crc), packageData, pos, true);
                }

                return packageData;
            }
        }

        /// <summary>
        /// Written ahead of an entry whose payload compressEntry compressed; every field is
        /// big-endian in the output.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct CompHeader
        {
            [EndianSwap]
            public uint Data;
            [EndianSwap]
            public uint Datalen;
            [EndianSwap]
            public uint Crc;
            [EndianSwap]
            public enumCompType CompType;
            [EndianSwap]
            public uint HeaderOffs;
            [EndianSwap]
            public uint BlockSize;

            public CompHeader(uint data, uint datalen, uint crc, uint compType, uint headerOffs, uint blockSize)
            {
                Data = data;
                Datalen = datalen;
                Crc = crc;
                CompType = (enumCompType)compType;
                HeaderOffs = headerOffs;
                BlockSize = blockSize;
            }

            public byte[] ToBytes()
            {
                int size = Marshal.SizeOf(this);
                byte[] packageData = new byte[size];

                if (BitConverter.IsLittleEndian)
                {
                    int pos = 0;

                    pos += CopyBytes(BitConverter.GetBytes(Data), packageData, pos, true);
                    pos += CopyBytes(BitConverter.GetBytes(Datalen), packageData, pos, true);
                    pos += CopyBytes(BitConverter.GetBytes(Crc), packageData, pos, true);
                    // CompType is written as a 4-byte value through the cast.
                    pos += CopyBytes(BitConverter.GetBytes((uint)CompType), packageData, pos, true);
                    pos += CopyBytes(BitConverter.GetBytes(HeaderOffs), packageData, pos, true);
                    pos += CopyBytes(BitConverter.GetBytes(BlockSize), packageData, pos, true);
                }

                return packageData;
            }
        }

#pragma warning restore 0169
    }
}
