/*
 * Parses a package file into an in-memory list of resources, each of which can later load its own
 * bytes back from the file. A package begins with a "PKG " header, followed by a table of item
 * headers; each item points to a typed header (script, file, kernel, boot, LAN or WLAN), which may
 * sit behind a compression header. If the magic does not match, Read tries to treat the whole file
 * as a single kernel, boot, LAN or WLAN image, in that order. StructReader turns raw bytes into
 * the header structs and swaps the fields marked EndianSwap. ResourceWrapper keeps only offsets
 * and lengths and reopens the package file whenever GetData is called, so that file must stay in
 * place for the reader's lifetime.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;
using System.Reflection;
using FieldAttributes = System.Reflection.FieldAttributes;
using Ionic.Zlib;

namespace Ralnevan.Package
{
    /// <summary>
    /// Enumerable over the resources found by Read; the list is filled once in the constructor and
    /// is not changed afterwards.
    /// </summary>
    public class PackageReader : IEnumerable<PackageReader.ResourceWrapper>
    {
        #region Package-wide definitions

        /// <summary>
        /// Pack = 1 with sequential layout makes the marshalled size match the file exactly: four
        /// UInt32 fields give 16 bytes, so the first item header is read at offset 16.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        struct PackageHeader
        {
            public const UInt16 HeaderVersionMajor = 1;
            public const UInt16 HeaderVersionMinor = 0;
            public const string HeaderMagicSig = "PKG ";

            /// <summary>
            /// Not endian-swapped: GetString turns it back into text in file byte order on a
            /// little-endian host, which is how it is compared with HeaderMagicSig.
            /// </summary>
            public UInt32 MagicSig;                /* "PKG " */
            /// <summary>
            /// Not marked EndianSwap, so it is kept as raw file bytes; nothing in this reader
            /// checks it.
            /// </summary>
            public UInt32 Version;                /* Major.Minor */

            /// <summary>
            /// Number of item headers that follow this header; Read and getToc both loop this many
            /// times.
            /// </summary>
            [EndianSwap]
            public UInt32 Items;           /* Number of entries */
            [EndianSwap]
            public UInt32 Flags;

            public PackageHeader(string magicSig, UInt32 version, UInt32 items, UInt32 flags)
            {
                // PadRight(4) fills short signatures with spaces and BitConverter takes only the
                // first four encoded bytes, so any string packs into one UInt32.
                MagicSig = BitConverter.ToUInt32(Encoding.Default.GetBytes(magicSig.PadRight(4)), 0);
                Version = version;
                Items = items;
                Flags = flags;
            }
        }

        /// <summary>
        /// One entry in the item table; Offset is absolute within the package and points at either
        /// a compression header or the typed header.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        struct ItemHeader
        {

            /// <summary>
            /// Swapped as a 32-bit value by the enum branch of EndianConvert; the top bit is masked
            /// off by the callers to get the base type.
            /// </summary>
            [EndianSwap]
            public enumEntryType EntryType; /*< Type of entry */
            [EndianSwap]
            public Int32 Offset;       /*< Offset of entry header from start of package */
            public ItemHeader(enumEntryType entryType, Int32 offset)
            {
                EntryType = entryType;
                Offset = offset;
            }
        }

        #endregion

        #region Struct overloads

        /// <summary>
        /// For FILE_ENT items, Data and PathOffs are relative to the start of this header, and so
        /// is UserOffs, which Read uses as an offset to a null-terminated string.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct FileHeader
        {

            [EndianSwap]
            public Int32 Data;   /*< Offset of data from the start of the file */
            [EndianSwap]
            public UInt32 Datalen;     /*< Length of data */
            [EndianSwap]
            public UInt32 Crc;         /*< CRC of data */
            [EndianSwap]
            public Int32 PathOffs;   /*< Offset of the null terminated source pathname from the start of the file */
            [EndianSwap]
            public UInt32 Mode;        /*< A posix style mode for the original file */
            [EndianSwap]
            public UInt32 UserOffs;  /*< Client supplied data - can be anything but often used for the destination pathname in the client device's filesystem. */

            public FileHeader(Int32 data, UInt32 datalen, UInt32 crc, Int32 pathOffs, UInt32 mode, UInt32 userOffs)
            {
                Data = data;
                Datalen = datalen;
                Crc = crc;
                PathOffs = pathOffs;
                Mode = mode;
                UserOffs = userOffs;
            }
        }

        /// <summary>
        /// Header for LUAC_ENT items; Data is relative to the item's offset when the item is
        /// uncompressed.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct LuacHeader
        {
            public const UInt16 HeaderVersionMajor = 1;
            public const UInt16 HeaderVersionMinor = 0;

            [EndianSwap]
            public int Data;  /*< Start of data */
            [EndianSwap]
            public uint Datalen;  /*< Length of data */
            [EndianSwap]
            public uint Crc;      /*< CRC of data */

            public LuacHeader(Int32 data, UInt32 datalen, UInt32 crc)
            {
                Data = data;
                Datalen = datalen;
                Crc = crc;
            }
        }

        /// <summary>
        /// No Pack setting; with these field sizes the marshalled size is still 24 bytes, and
        /// GetData uses that size to split the header from the payload.
        /// </summary>
        public struct BootHeader
        {
            public const UInt16 HeaderVersionMajor = 1;
            public const UInt16 HeaderVersionMinor = 0;
            public const string HeaderMagicSig = "BOOT";
            public UInt32 MagicSig;    /* "BOOT" */
            [EndianSwap]
            public UInt16 VersionMajor;
            [EndianSwap]
            public UInt16 VersionMinor;

            public UInt32 Platform;    /* Eg, "avci" */
            [EndianSwap]
            public UInt32 Length;     /* Length of data without padding */
            [EndianSwap]
            public UInt32 Crc;         /* CRC of data with padding */
            [EndianSwap]
            public UInt32 Comptime;    /* Time when boot was compiled */

            /// <summary>
            /// Parameter order is minor before major, the reverse of the field order.
            /// </summary>
            public BootHeader(
                string magicSig,
                UInt16 versionMinor,
                UInt16 versionMajor,
                string platform,
                UInt32 length,
                UInt32 crc,
                UInt32 comptime)
            {
                MagicSig = BitConverter.ToUInt32(Encoding.Default.GetBytes(magicSig.PadRight(4)), 0);
                VersionMajor = versionMajor;
                VersionMinor = versionMinor;
                Platform = BitConverter.ToUInt32(Encoding.Default.GetBytes(platform.PadRight(4)), 0);
                Length = length;
                Crc = crc;
                Comptime = comptime;
            }
        }

        /// <summary>
        /// Has no magic signature, so the legacy kernel check in Read depends only on the version
        /// and the length.
        /// </summary>
        public struct KernelHeader
        {
            public const UInt16 HeaderVersionMajor = 1;
            public const UInt16 HeaderVersionMinor = 0;
            [EndianSwap]
            public UInt16 VersionMajor;
            [EndianSwap]
            public UInt16 VersionMinor;

            public UInt32 Platform;    /* Eg, "avci", ptc3 */
            [EndianSwap]
            public UInt32 Length;     /* Length of packed image */
            [EndianSwap]
            public UInt32 Crc;         /* CRC of packed image */
            [EndianSwap]
            public UInt32 Comptime;    /* Time when kernel was compiled */

            [EndianSwap]
            public UInt32 Compressed;  /* Length of payload after header */
            [EndianSwap]
            public UInt32 Size;       /* Length of expanded image */

            [EndianSwap]
            public UInt32 Dst;        /* Destination address */
            [EndianSwap]
            public UInt32 End;        /* End point in memory of image */
            [EndianSwap]
            public UInt32 Entrypoint; /* Entry point for kernel */

            /// <summary>
            /// Marshalled as a fixed 33-character inline string, which sets the struct size that
            /// GetData uses to skip past the header.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 33)]
            public string Name;
            public KernelHeader(
                UInt16 versionMinor,
                UInt16 versionMajor,
                string platform,
                UInt32 length,
                UInt32 crc,
                UInt32 comptime,
                UInt32 compressed,
                UInt32 size,
                UInt32 dst,
                UInt32 end,
                UInt32 entrypoint,
                string name)
            {
                VersionMajor = versionMajor;
                VersionMinor = versionMinor;
                Platform = BitConverter.ToUInt32(Encoding.Default.GetBytes(platform.PadRight(4)), 0);
                Length = length;
                Crc = crc;
                Comptime = comptime;
                Compressed = compressed;
                Size = size;

                Dst = dst;
                End = end;
                Entrypoint = entrypoint;

                Name = name;
            }
        }
        /// <summary>
        /// Bytes that follow a resource's payload; GetData reads Length() bytes after the data and
        /// hands them back with the header or with the payload.
        /// </summary>
        public interface Trailer
        {
            byte[] ToBytes();
            int Length();
        }
        /// <summary>
        /// Zero-length trailer; ResourceWrapper uses it whenever null is passed, so GetData never
        /// has to check for a missing trailer.
        /// </summary>
        public struct NullTrailer : Trailer
        {
            public byte[] ToBytes()
            {
                return new byte[0];
            }
            public int Length()
            {
                return 0;
            }
        }
        /// <summary>
        /// A fixed 72-byte record after a LAN image; Read accepts it only when TrailerVersion is 10
        /// and Size is 72, and otherwise treats the LAN image as having no trailer.
        /// </summary>
        public struct LanTrailer : Trailer
        {
            public const UInt32 TrailerVersion10 = 10;
            /// <summary>
            /// Layout: version at 0, LanVersion at 4, LanDate at 20, LanTime at 36, Size at 68.
            /// </summary>
            public const UInt32 TrailerLength = 72; // 4 + 16 + 16 + 32 + 4

            [EndianSwap]
            public UInt32 TrailerVersion;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public string LanVersion;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public string LanDate;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string LanTime;
            [EndianSwap]
            public UInt32 Size;

            public LanTrailer(
                string lanVersion,
                string lanDate,
                string lanTime)
            {
                TrailerVersion = TrailerVersion10;
                LanVersion = lanVersion;
                LanDate = lanDate;
                LanTime = lanTime;
                Size = TrailerLength;
            }

            /// <summary>
            /// Rebuilds the on-disk form: the buffer is zero-filled, so strings shorter than their
            /// slot are left null-padded, and the two integers are written in reversed byte order.
            /// </summary>
            public byte[] ToBytes()
            {
                byte[] val;
                byte[] ret = new byte[Size];
                int offset = 0;

                // BitConverter gives host order; on a little-endian host the reversal yields
                // big-endian, matching the EndianSwap fields when read back.
                val = BitConverter.GetBytes(TrailerVersion);
                Array.Reverse(val);
                Buffer.BlockCopy(val, 0, ret, offset, Marshal.SizeOf(TrailerVersion));
                offset += 4;

                // The offset moves by the fixed slot width rather than by val.Length, so each
                // following field stays at its fixed position.
                val = Encoding.Default.GetBytes(LanVersion);
                Buffer.BlockCopy(val, 0, ret, offset, val.Length);
                offset += 16;
                val = Encoding.Default.GetBytes(LanDate);
                Buffer.BlockCopy(val, 0, ret, offset, val.Length);
                offset += 16;
                val = Encoding.Default.GetBytes(LanTime);
                Buffer.BlockCopy(val, 0, ret, offset, val.Length);
                offset += 32;

                val = BitConverter.GetBytes(Size);
                Array.Reverse(val);
                Buffer.BlockCopy(val, 0, ret, offset, Marshal.SizeOf(Size));

                return ret;
            }
            public int Length()
            {
                return (int)Size;
            }
        }

        /// <summary>
        /// A 20-byte header: three UInt32 and two UInt16 fields, with no padding needed.
        /// </summary>
        public struct LanHeader
        {
            public const UInt16 HeaderVersionMajor = 1;
            public const UInt16 HeaderVersionMinor = 0;
            public const string HeaderMagicSig = "LAN ";
            public UInt32 MagicSig;    /* "LAN " */

            [EndianSwap]
            public UInt16 VersionMajor;
            [EndianSwap]
            public UInt16 VersionMinor;

            public UInt32 Platform;    /* Eg, "avci" */
            [EndianSwap]
            public UInt32 Length;     /* Length of data without padding */
            [EndianSwap]
            public UInt32 Crc;         /* CRC of data with padding */

            public LanHeader(
                string magicSig,
                UInt16 versionMinor,
                UInt16 versionMajor,
                string platform,
                UInt32 length,
                UInt32 crc)
            {
                MagicSig = BitConverter.ToUInt32(Encoding.Default.GetBytes(magicSig.PadRight(4)), 0);
                VersionMajor = versionMajor;
                VersionMinor = versionMinor;
                Platform = BitConverter.ToUInt32(Encoding.Default.GetBytes(platform.PadRight(4)), 0);
                Length = length;
                Crc = crc;
            }
        }

        /// <summary>
        /// Like LanHeader, but with an extra HLen field; this reader loads HLen and does not use
        /// it.
        /// </summary>
        public struct WLanHeader
        {
            public const UInt16 HeaderVersionMajor = 1;
            public const UInt16 HeaderVersionMinor = 0;
            public const string HeaderMagicSig = "WLAN";
            public UInt32 MagicSig;    /* "WLAN" */

            [EndianSwap]
            public UInt16 VersionMajor;
            [EndianSwap]
            public UInt16 VersionMinor;

            public UInt32 Platform;    /* Eg, "avci" */

            [EndianSwap]
            public UInt32 HLen;
            [EndianSwap]
            public UInt32 Length;     /* Length of data without padding */
            [EndianSwap]
            public UInt32 Crc;         /* CRC of data with padding */

            public WLanHeader(
                string magicSig,
                UInt16 versionMinor,
                UInt16 versionMajor,
                string platform,
                UInt32 hLen,
                UInt32 length,
                UInt32 crc)
            {
                MagicSig = BitConverter.ToUInt32(Encoding.Default.GetBytes(magicSig.PadRight(4)), 0);
                VersionMajor = versionMajor;
                VersionMinor = versionMinor;
                Platform = BitConverter.ToUInt32(Encoding.Default.GetBytes(platform.PadRight(4)), 0);
                HLen = hLen;
                Length = length;
                Crc = crc;
            }
        }

        #endregion
        #region Helper classes
        /// <summary>
        /// Reads a struct of type T from a stream at a given absolute offset and converts its
        /// EndianSwap fields from big-endian.
        /// </summary>
        public class StructReader<T> where T : struct
        {
            /// <summary>
            /// Always seeks to offset before reading, so callers can mix reads at unrelated
            /// positions; offset is advanced past the struct, so the next sequential read begins
            /// right after it.
            /// </summary>
            public static T FromStream(Stream fs, ref Int32 offset)
            {
                byte[] data = null;
                int size = Marshal.SizeOf(typeof(T));

                fs.Position = offset;
                fs.Read(data = new byte[size], 0, size);

                // Example: a PackageHeader read at offset 0 leaves offset at 16.
                offset = (int)fs.Position;

                // The buffer is pinned so that PtrToStructure can copy from a fixed address; the
                // handle is freed right after the copy.
                GCHandle handle = GCHandle.Alloc(data, GCHandleType.Pinned);
                T retStruct = (T)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(T));
                handle.Free();

                // The struct is boxed once when passed to EndianConvert, and the reflection writes
                // change that box, so the unboxed result carries the swapped values.
                return (T)EndianConvert(retStruct);
            }
            private static Int32 SwapInt(Int32 source)
            {
                byte[] srcArr = BitConverter.GetBytes(source);
                Array.Reverse(srcArr);
                return BitConverter.ToInt32(srcArr, 0);
            }
            private static short SwapInt(short source)
            {
                byte[] srcArr = BitConverter.GetBytes(source);
                Array.Reverse(srcArr);
                return BitConverter.ToInt16(srcArr, 0);
            }
            /// <summary>
            /// Reverses all four bytes: 0x11223344 becomes 0x44332211.
            /// </summary>
            private static uint SwapInt(uint source)
            {
                return (source & 0x000000FF) << 24 | (source & 0x0000FF00) << 8 | (source & 0x00FF0000) >> 8 | (source & 0xFF000000) >> 24;
            }
            /// <summary>
            /// Swaps the two bytes: 0x1234 becomes 0x3412.
            /// </summary>
            private static UInt16 SwapInt(UInt16 source)
            {
                return (UInt16)(((source & 0x00FF) << 8) | ((source & 0xFF00) >> 8));
            }

            /// <summary>
            /// Byte-swaps, in place on the boxed struct, each public field marked EndianSwap;
            /// fields without the mark, such as the magic, platform and strings, are left in file
            /// order.
            /// </summary>
            private static object EndianConvert(object s)
            {
                Type type = s.GetType();
                // GetFields also returns the public constants, but they carry no EndianSwap mark
                // and are skipped.
                FieldInfo[] fields = type.GetFields();
                foreach (FieldInfo fieldInfo in fields)
                {
                    object[] attrs = fieldInfo.GetCustomAttributes(typeof(EndianSwapAttribute), false);
                    if (attrs.Length != 0)
                    {
                        if (fieldInfo.FieldType == typeof(uint))
                        {
                            fieldInfo.SetValue(s, SwapInt((uint)fieldInfo.GetValue(s)));
                        }
                        else if (fieldInfo.FieldType == typeof(Int32))
                        {
                            fieldInfo.SetValue(s, SwapInt((Int32)fieldInfo.GetValue(s)));
                        }
                        else if (fieldInfo.FieldType == typeof(UInt16))
                        {
                            fieldInfo.SetValue(s, SwapInt((UInt16)fieldInfo.GetValue(s)));
                        }
                        else if (fieldInfo.FieldType.IsEnum)
                        {
                            // Enum fields are swapped as 32-bit unsigned values.
                            fieldInfo.SetValue(s, SwapInt((uint)fieldInfo.GetValue(s)));
                        }
                        else
                        {
                            // A marked field of any type other than uint, int, UInt16 or an enum
                            // throws, so adding a marked field of a new type also needs a new
                            // branch here.
                            throw new System.ArgumentException();
                        }
                    }
                }
                return s;
            }
        }

        /// <summary>
        /// Describes one resource by its location in the package file; its bytes are loaded only on
        /// demand by GetData.
        /// </summary>
        public class ResourceWrapper
        {
            enumEntryType _type;
            string _description;
            string _pkgPath;

            /// <summary>
            /// Absolute file position used by GetData: the start of the data for script and file
            /// entries, and the start of the typed header for kernel, boot, LAN and WLAN entries.
            /// </summary>
            Int32 _offset;
            Int32 _length;
            object _resourceHeader;
            string _path;

            uint _checkSum;

            Trailer _trailer;
            /// <summary>
            /// Null when the item is uncompressed; when set, GetData decompresses and uses its
            /// Datalen to find the trailer.
            /// </summary>
            PackageBuilder.CompHeader? _ch = null;

            /// <summary>
            /// Extra per-resource values; file entries always get "user", and they get "compile"
            /// when their user string began with c or C.
            /// </summary>
            public Dictionary<string, object> Properties = new Dictionary<string, object>();

            public ResourceWrapper(enumEntryType type, string description, string path, string pkgPath, Int32 offset, Int32 length, uint checkSum, object resourceHeader, PackageBuilder.CompHeader? ch, Trailer trailer)
            {
                _type = type;
                _description = description;
                _path = path;
                _pkgPath = pkgPath;
                _offset = offset;
                _length = length;
                _resourceHeader = resourceHeader;
                _checkSum = checkSum;
                _ch = ch;

                // Replacing null with NullTrailer lets GetData always call _trailer.Length().
                _trailer = (trailer == null) ? new NullTrailer() : trailer;
            }
            public string Path { get { return _path; } }
            public Int32 ResourceOffset { get { return _offset; } }
            public int GetSize() { return _length; }
            /// <summary>
            /// NO_COMP when there is no compression header; otherwise the type stored in it.
            /// </summary>
            public enumCompType GetCompType()
            {
                if (!_ch.HasValue)
                {
                    return enumCompType.NO_COMP;
                }
                else
                {
                    return _ch.Value.CompType;
                }
            }
            /// <summary>
            /// Passing two null refs selects the combined form of GetData: header, payload and
            /// trailer in one array.
            /// </summary>
            public byte[] GetData()
            {
                byte[] header = null;
                byte[] trailer = null;
                return GetData(ref header, ref trailer);
            }
            /// <summary>
            /// Reopens the package, reads any bytes that come before the payload, then the payload
            /// (inflated if compressed), then the trailer. If both refs are non-null on entry, it
            /// fills them and returns only the payload; otherwise it returns header, payload and
            /// trailer joined. Any exception is caught, and the method returns whatever retBytes
            /// held at that point, which is null if it failed before allocation.
            /// </summary>
            public byte[] GetData(ref byte[] header, ref byte[] trailer)
            {
                byte[] retBytes = null;

                try
                {
                    byte[] prependBytes;
                    byte[] trailerBytes;
                    byte[] headerBytes;

                    using (FileStream fs = new System.IO.FileStream(_pkgPath, FileMode.Open, FileAccess.Read))
                    {
                        int offset = 0;
                        int headerLength = 0;
                        int length = _length;
                        int trailerLength = _trailer.Length();
                        // The runtime type of the stored header decides how many bytes come before
                        // the payload and whether they belong to the returned header.
                        Type structType = _resourceHeader.GetType();
                        // Script data lies right after its header, so the read starts one header
                        // size before _offset and those bytes become prependBytes.
                        if (structType == typeof(LuacHeader))
                        {
                            // only count header size, no offset
                            offset = Marshal.SizeOf(_resourceHeader);
                        }
                        else if (structType == typeof(FileHeader))
                        {
                            // only count data offset, no header
                            offset = ((FileHeader)_resourceHeader).Data;
                        }
                        else if (structType == typeof(BootHeader) ||
                            structType == typeof(KernelHeader) ||
                            structType == typeof(LanHeader) ||
                            structType == typeof(WLanHeader))
                        {
                            // count both header size and offset
                            headerLength = Marshal.SizeOf(_resourceHeader);

                            // Example: a LAN entry with Length 4096 and a 20-byte header gives 20
                            // header bytes plus 4076 payload bytes.
                            length -= headerLength;
                        }

                        // For a file entry, offset equals Data, so the read starts at the item's
                        // header: item at 1000 with Data 64 gives _offset 1064 and reads 64
                        // prepend bytes from 1000.
                        fs.Position = _offset - offset;

                        prependBytes = new byte[offset];
                        headerBytes = new byte[headerLength];
                        retBytes = new byte[length];
                        trailerBytes = new byte[trailerLength];

                        // These reads happen in file order: prepend, header, payload, trailer;
                        // each continues from where the one before stopped.
                        fs.Read(prependBytes, 0, prependBytes.Length);
                        fs.Read(headerBytes, 0, headerBytes.Length);
                        if (_ch == null)
                        {
                            fs.Read(retBytes, 0, retBytes.Length);
                        }
                        else
                        {
                            // The two skipped bytes are the zlib stream header, which
                            // DeflateStream does not accept, since it inflates raw deflate data.
                            if (_ch.Value.CompType == enumCompType.ZLIB)
                            {
                                long savepos = fs.Position;

                                //eh, we need to skip two bytes for zlib to decompress
                                fs.ReadByte();
                                fs.ReadByte();

                                // leaveOpen is true so that closing the DeflateStream leaves fs
                                // usable for the trailer read.
                                DeflateStream decomp = new DeflateStream(fs, CompressionMode.Decompress, true);
                                decomp.Read(retBytes, 0, length);
                                decomp.Close();

                                // The inflater may read ahead past the compressed data, so the
                                // position is set explicitly to the end of the Datalen compressed
                                // bytes before the trailer is read.
                                fs.Position = savepos + _ch.Value.Datalen;
                            }


                        }
                        fs.Read(trailerBytes, 0, trailerBytes.Length);


                        // The separate-parts form keeps the prepend bytes in header; the joined
                        // form below drops them and uses only headerBytes.
                        if (header != null && trailer != null)
                        {
                            header = new byte[prependBytes.Length + headerBytes.Length];
                            prependBytes.CopyTo(header, 0);
                            headerBytes.CopyTo(header, prependBytes.Length);

                            trailer = trailerBytes;
                        }
                        else
                        {
                            byte[] alltogether = new byte[headerBytes.Length + retBytes.Length + trailerBytes.Length];
                            headerBytes.CopyTo(alltogether, 0);
                            retBytes.CopyTo(alltogether, headerBytes.Length);
                            trailerBytes.CopyTo(alltogether, headerBytes.Length + retBytes.Length);
                            retBytes = alltogether;
                        }

                        return retBytes;
                    }
                }
                catch (Exception)
                {

                }

                return retBytes;
            }

            public enumEntryType EntryType
            {
                get
                {
                    return _type;
                }
            }

            public string Description
            {
                get
                {
                    return _description;
                }
            }

            public object Struct
            {
                get
                {
                    return _resourceHeader;
                }
            }
            public Type StructType
            {
                get
                {
                    return _resourceHeader.GetType();
                }
            }

            public uint CheckSum
            {
                get
                {
                    return _checkSum;
                }
            }
        }

        #endregion

        /// <summary>
        /// Path that every ResourceWrapper reopens; for byte-array input it is a temporary file.
        /// </summary>
        string _pkgPath = null;
        /// <summary>
        /// Set only by the byte-array constructor, so that the finalizer deletes only files this
        /// class created.
        /// </summary>
        bool _tmpFile = false;

        List<ResourceWrapper> _resources = null;

        /// <summary>
        /// Throws FileNotFoundException if the path does not exist; Read takes ownership of the
        /// stream and disposes it.
        /// </summary>
        public PackageReader(string path)
        {
            if (System.IO.File.Exists(path) == false)
            {
                throw new FileNotFoundException();
            }
            _pkgPath = path;

            // Read throws FileLoadException when no known format matches.
            Read(new System.IO.FileStream(_pkgPath, FileMode.Open, FileAccess.Read));
        }

        /// <summary>
        /// Writes the bytes to a temporary file because each resource reads its data back from a
        /// path.
        /// </summary>
        public PackageReader(byte[] data)
        {
            _tmpFile = true;
            _pkgPath = Path.GetTempFileName();
            System.IO.File.WriteAllBytes(_pkgPath, data);

            Read(new System.IO.FileStream(_pkgPath, FileMode.Open, FileAccess.Read));
        }
        /// <summary>
        /// Base entry type and compression type of one item, as returned by getToc.
        /// </summary>
        public struct tocInfo
        {
            public enumEntryType eType;
            public enumCompType cType;
        }

        /// <summary>
        /// Reads only the item table, without building resources; returns null when the file does
        /// not start with the package magic.
        /// </summary>
        public static tocInfo[] getToc(string path)
        {

            if (System.IO.File.Exists(path) == false)
            {
                throw new FileNotFoundException();
            }

            // Owned here and disposed by the using block below.
            Stream fs = new System.IO.FileStream(path, FileMode.Open, FileAccess.Read);


            Int32 offset = 0;
            tocInfo[] info = null;


            using (fs)
            {

                PackageHeader pkgHeader = StructReader<PackageHeader>.FromStream(fs, ref offset);

                string magicSig = GetString(pkgHeader.MagicSig);

                if (magicSig.StartsWith(PackageHeader.HeaderMagicSig))
                {
                    info = new tocInfo[pkgHeader.Items];
                    // Read item headers
                    for (int i = 0; i < pkgHeader.Items; ++i)
                    {
                        ItemHeader itemHeader = StructReader<ItemHeader>.FromStream(fs, ref offset);
                        // Clears the top bit to get the base entry type, the same mask Read uses.
                        info[i].eType = (itemHeader.EntryType & (enumEntryType)0x7FFFFFFF);
                        info[i].cType = enumCompType.NO_COMP;
                        if ((itemHeader.EntryType & enumEntryType.COMP_ENT_FLG) != 0)
                        {
                            //also get the compression type
                            int compHeaderOffset = itemHeader.Offset;
                            // Uses its own offset variable, so reading the compression header does
                            // not disturb the running offset of the item-table loop.
                            PackageBuilder.CompHeader ch = StructReader<PackageBuilder.CompHeader>.FromStream(fs, ref compHeaderOffset);
                            info[i].cType = ch.CompType;
                        }
                    }
                }

            }
            return info;
        }

        /// <summary>
        /// Removes the temporary file made by the byte-array constructor; any error is ignored,
        /// since an exception cannot be reported from here.
        /// </summary>
        ~PackageReader()
        {
            try
            {
                if (_tmpFile == true)
                {
                    System.IO.File.Delete(_pkgPath);
                }
            }
            catch
            {
            }
        }


        /// <summary>
        /// Fills _resources from the stream and disposes the stream. Item headers are all read
        /// first, then each item is parsed at its absolute offset. If the magic does not match, the
        /// four legacy single-image formats are tried at offset 0.
        /// </summary>
        void Read(FileStream fs)
        {
            Int32 offset = 0;
            int luaCount = 0;
            string description = null;
            string fileName = null;
            // Stays true unless the package path finishes or a legacy check matches; it decides
            // the exception at the end.
            bool invalidFormat = true;

            List<ItemHeader> itemHeaders = new List<ItemHeader>();
            _resources = new System.Collections.Generic.List<ResourceWrapper>();

            using (fs)
            {

                PackageHeader pkgHeader = StructReader<PackageHeader>.FromStream(fs, ref offset);

                string magicSig = GetString(pkgHeader.MagicSig);

                // StartsWith, not equality, on the decoded four bytes.
                if (magicSig.StartsWith(PackageHeader.HeaderMagicSig))
                {
                    // Read item headers
                    for (int i = 0; i < pkgHeader.Items; ++i)
                    {
                        ItemHeader itemHeader = StructReader<ItemHeader>.FromStream(fs, ref offset);
                        itemHeaders.Add(itemHeader);
                    }

                    // Read item data
                    foreach (ItemHeader itemHeader in itemHeaders)
                    {
                        // Compression is detected from COMP_ENT_FLG, before the type is masked.
                        bool compressed = ((itemHeader.EntryType & enumEntryType.COMP_ENT_FLG) != 0);
                        PackageBuilder.CompHeader? ch = null;
                        Trailer trailer = new NullTrailer();

                        enumEntryType type = (itemHeader.EntryType & (enumEntryType)0x7FFFFFFF);

                        int resourceOffset;
                        int compHeaderOffset = 0;
                        // Skip to the item
                        offset = itemHeader.Offset;

                        if (compressed == true)
                        {
                            // The compression header's HeaderOffs and Data are relative to where
                            // the compression header starts, so that position is kept in
                            // compHeaderOffset.
                            compHeaderOffset = offset;
                            ch = StructReader<PackageBuilder.CompHeader>.FromStream(fs, ref offset);
                            // offset now points at the typed header for the item.
                            offset = compHeaderOffset + (int)ch.Value.HeaderOffs;
                        }

                        switch (type)
                        {
                            case enumEntryType.LUAC_ENT:
                                LuacHeader luacHeader = StructReader<LuacHeader>.FromStream(fs, ref offset);

                                // Compressed: data at compHeaderOffset + Data. Uncompressed: the
                                // item offset plus the script header's Data field.
                                resourceOffset = (compressed) ? (compHeaderOffset + (int)ch.Value.Data) : itemHeader.Offset + luacHeader.Data;

                                // Scripts are named by their order among script entries: 1.lua,
                                // 2.lua and so on.
                                _resources.Add(new ResourceWrapper(type, "Install script:", string.Format("{0}.lua", ++luaCount), _pkgPath, resourceOffset, (int)luacHeader.Datalen, luacHeader.Crc, luacHeader, ch, trailer));
                                break;
                            case enumEntryType.FILE_ENT:
                                // Kept because PathOffs and UserOffs are relative to the start of
                                // the file header.
                                int fileHeaderOffset = offset;
                                FileHeader fileHeader = StructReader<FileHeader>.FromStream(fs, ref offset);

                                resourceOffset = (compressed) ? (compHeaderOffset + (int)ch.Value.Data) : itemHeader.Offset + fileHeader.Data;

                                // These helper reads restore the stream position, though later
                                // reads seek by offset anyway.
                                string filePath = ByteToNullTerminatedStr(fs, fileHeaderOffset + fileHeader.PathOffs);
                                string user = ByteToNullTerminatedStr(fs, fileHeaderOffset + (int)fileHeader.UserOffs);

                                ResourceWrapper resourceFile = new ResourceWrapper(type, string.Format("File:{0}", filePath), filePath, _pkgPath, resourceOffset, (int)fileHeader.Datalen, fileHeader.Crc, fileHeader, ch, trailer);
                                // A leading c or C is removed and sets "compile"; for example
                                // "c/bin/tool" is stored as user "/bin/tool" with compile true.
                                if (user.StartsWith("c", StringComparison.CurrentCultureIgnoreCase) == true)
                                {
                                    user = user.Substring(1);
                                    resourceFile.Properties.Add("compile", true);
                                }
                                resourceFile.Properties.Add("user", user);

                                _resources.Add(resourceFile);
                                break;
                            case enumEntryType.KERN_ENT:
                                // For header-type entries the resource starts at the typed header:
                                // past the compression header if compressed, or at the item offset
                                // if not.
                                resourceOffset = (compressed) ? offset : itemHeader.Offset;
                                KernelHeader kernelHeader = StructReader<KernelHeader>.FromStream(fs, ref offset);

                                // Comptime is read as seconds since the Unix epoch.
                                description = string.Format("Kernel:{0} {1}/{2}", kernelHeader.Name, GetString(kernelHeader.Platform), GetDateTimeFromEpochTime(kernelHeader.Comptime).ToString());
                                fileName = kernelHeader.Name + ".bin";

                                _resources.Add(new ResourceWrapper(type, description, fileName, _pkgPath, resourceOffset, (int)kernelHeader.Length, kernelHeader.Crc, kernelHeader, ch, trailer));
                                break;
                            case enumEntryType.BOOT_ENT:
                                resourceOffset = (compressed) ? offset : itemHeader.Offset;
                                BootHeader bootHeader = StructReader<BootHeader>.FromStream(fs, ref offset);

                                description = string.Format("Boot:{0}/{1}", GetString(bootHeader.Platform).Trim(), GetDateTimeFromEpochTime(bootHeader.Comptime).ToString());
                                fileName = GetString(bootHeader.Platform).Trim() + "_boot.bin";

                                _resources.Add(new ResourceWrapper(type, description, fileName, _pkgPath, resourceOffset, (int)bootHeader.Length, bootHeader.Crc, bootHeader, ch, trailer));
                                break;
                            case enumEntryType.LAN_ENT:
                                resourceOffset = (compressed) ? offset : itemHeader.Offset;
                                LanHeader lanHeader = StructReader<LanHeader>.FromStream(fs, ref offset);

                                // Finds the LAN trailer: after the compressed data when
                                // compressed, otherwise Length bytes after the header start, since
                                // Length includes the header.
                                offset = (int)(compressed ? (compHeaderOffset + ch.Value.Data + ch.Value.Datalen) : (resourceOffset + lanHeader.Length));

                                LanTrailer lanTrailer = StructReader<LanTrailer>.FromStream(fs, ref offset);

                                // Only a trailer with the expected version and size is attached;
                                // otherwise the NullTrailer stays and no version appears in the
                                // names.
                                if (lanTrailer.TrailerVersion == LanTrailer.TrailerVersion10 && lanTrailer.Size == LanTrailer.TrailerLength)
                                {
                                    fileName = string.Format("{0}_LAN_{1}.bin", GetString(lanHeader.Platform).Trim(), lanTrailer.LanVersion.Trim());
                                    description = string.Format("LAN:{1} {0}/{2}", GetString(lanHeader.Platform).Trim(), lanTrailer.LanVersion, lanTrailer.LanDate);

                                    trailer = lanTrailer;
                                }
                                else
                                {
                                    fileName = string.Format("{0}_LAN.bin", GetString(lanHeader.Platform).Trim());
                                    description = string.Format("LAN:{0} f/w", GetString(lanHeader.Platform).Trim());
                                }

                                _resources.Add(new ResourceWrapper(type, description, fileName, _pkgPath, resourceOffset, (int)lanHeader.Length, lanHeader.Crc, lanHeader, ch, trailer));
                                break;
                            case enumEntryType.WLAN_ENT:
                                resourceOffset = (compressed) ? offset : itemHeader.Offset;
                                WLanHeader wlanHeader = StructReader<WLanHeader>.FromStream(fs, ref offset);

                                fileName = string.Format("{0}_WLAN.bin", GetString(wlanHeader.Platform).Trim());
                                description = string.Format("WLAN:{0} f/w", GetString(wlanHeader.Platform).Trim());

                                _resources.Add(new ResourceWrapper(type, description, fileName, _pkgPath, resourceOffset, (int)wlanHeader.Length, wlanHeader.Crc, wlanHeader, ch, trailer));
                                break;
                        }
                    }
                    // Reached even if an item's type matches no case; such items are skipped
                    // without error.
                    invalidFormat = false;
                }
                else
                {
                    // try legacy kernel
                    offset = 0;
                    // Legacy kernel: the only check is that the file is at least Length long and
                    // the major version is 1, since there is no magic to compare.
                    fs.Position = offset;
                    KernelHeader kernelHeader = StructReader<KernelHeader>.FromStream(fs, ref offset);

                    if (fs.Length >= kernelHeader.Length && kernelHeader.VersionMajor == KernelHeader.HeaderVersionMajor)
                    {
                        description = string.Format("Kernel:{0} {1}/{2}", kernelHeader.Name, GetString(kernelHeader.Platform), GetDateTimeFromEpochTime(kernelHeader.Comptime).ToString());
                        fileName = kernelHeader.Name + ".bin";

                        // A legacy image is a single resource at file offset 0, with no
                        // compression header and no trailer.
                        _resources.Add(new ResourceWrapper(enumEntryType.KERN_ENT, description, fileName, _pkgPath, 0, (int)kernelHeader.Length, kernelHeader.Crc, kernelHeader, null, null));
                        invalidFormat = false;
                    }

                    // try legacy boot
                    if (invalidFormat == true)
                    {
                        offset = 0;
                        fs.Position = offset;
                        BootHeader bootHeader = StructReader<BootHeader>.FromStream(fs, ref offset);
                        magicSig = GetString(bootHeader.MagicSig);

                        // Legacy boot: requires the exact "BOOT" magic, the major version and a
                        // length that fits in the file.
                        if (fs.Length >= bootHeader.Length && magicSig == BootHeader.HeaderMagicSig && bootHeader.VersionMajor == BootHeader.HeaderVersionMajor)
                        {

                            description = string.Format("Boot:{0}/{1}", GetString(bootHeader.Platform).Trim(), GetDateTimeFromEpochTime(bootHeader.Comptime).ToString());
                            fileName = GetString(bootHeader.Platform).Trim() + "_boot.bin";

                            _resources.Add(new ResourceWrapper(enumEntryType.BOOT_ENT, description, fileName, _pkgPath, 0, (int)bootHeader.Length, bootHeader.Crc, bootHeader, null, null));
                            invalidFormat = false;
                        }
                    }

                    // try legacy lan
                    if (invalidFormat == true)
                    {
                        offset = 0;
                        fs.Position = offset;
                        LanHeader lanHeader = StructReader<LanHeader>.FromStream(fs, ref offset);
                        magicSig = GetString(lanHeader.MagicSig);

                        if (fs.Length >= lanHeader.Length && magicSig == LanHeader.HeaderMagicSig && lanHeader.VersionMajor == LanHeader.HeaderVersionMajor)
                        {
                            // The trailer is expected right after Length bytes, since Length
                            // counts from offset 0 and covers the header.
                            offset = (int)lanHeader.Length;

                            LanTrailer? lanTrailer = StructReader<LanTrailer>.FromStream(fs, ref offset);

                            if (lanTrailer.Value.TrailerVersion == LanTrailer.TrailerVersion10 && lanTrailer.Value.Size == LanTrailer.TrailerLength)
                            {
                                fileName = string.Format("{0}_LAN_{1}.bin", GetString(lanHeader.Platform).Trim(), lanTrailer.Value.LanVersion.Trim());
                                description = string.Format("LAN:{1} {0}/{2}", GetString(lanHeader.Platform).Trim(), lanTrailer.Value.LanVersion, lanTrailer.Value.LanDate);
                            }
                            else
                            {
                                fileName = string.Format("{0}_LAN.bin", GetString(lanHeader.Platform).Trim());
                                description = string.Format("LAN:{0} f/w", GetString(lanHeader.Platform).Trim());
                                // Set to null so that ResourceWrapper substitutes NullTrailer and
                                // GetData reads no trailer bytes.
                                lanTrailer = null;
                            }

                            _resources.Add(new ResourceWrapper(enumEntryType.LAN_ENT, description, fileName, _pkgPath, 0, (int)lanHeader.Length, lanHeader.Crc, lanHeader, null, lanTrailer));
                            invalidFormat = false;
                        }
                    }

                    //try legacy wlan
                    if (invalidFormat == true)
                    {
                        offset = 0;
                        fs.Position = offset;
                        WLanHeader wlanHeader = StructReader<WLanHeader>.FromStream(fs, ref offset);

                        magicSig = GetString(wlanHeader.MagicSig);

                        if (fs.Length >= wlanHeader.Length && magicSig == WLanHeader.HeaderMagicSig && wlanHeader.VersionMajor == WLanHeader.HeaderVersionMajor)
                        {
                            fileName = string.Format("{0}_WLAN.bin", GetString(wlanHeader.Platform).Trim());
                            description = string.Format("WLAN:{0} f/w", GetString(wlanHeader.Platform).Trim());
                            _resources.Add(new ResourceWrapper(enumEntryType.WLAN_ENT, description, fileName, _pkgPath, 0, (int)wlanHeader.Length, wlanHeader.Crc, wlanHeader, null, null));
                            invalidFormat = false;
                        }
                    }

                }

                // Thrown inside the using block, so the stream is still disposed.
                if (invalidFormat == true)
                {
                    throw new FileLoadException("Invalid file format.", _pkgPath);
                }
            }
        }

        /// <summary>
        /// Turns a packed four-character field back into text using the host byte order of
        /// BitConverter and the default encoding.
        /// </summary>
        public static string GetString(UInt32 u)
        {
            return Encoding.Default.GetString(BitConverter.GetBytes(u));
        }
        /// <summary>
        /// Treats the value as seconds since the Unix epoch; for example 86400 gives one day after
        /// it.
        /// </summary>
        DateTime GetDateTimeFromEpochTime(double epochTime)
        {
            return new DateTime(1970, 1, 1, 0, 0, 0, 0).AddSeconds(epochTime);
        }

        /// <summary>
        /// Uses a limit of 500 bytes for path and user strings.
        /// </summary>
        string ByteToNullTerminatedStr(FileStream fs, int offset)
        {
            return ByteToNullTerminatedStr(fs, offset, 500);
        }
        /// <summary>
        /// Reads bytes from offset until a NUL or until more than max bytes have been read, drops
        /// the last byte read, decodes as UTF-8, and restores the stream position. Example: bytes
        /// 61 62 00 give "ab".
        /// </summary>
        string ByteToNullTerminatedStr(FileStream fs, int offset, int max)
        {
            long pos = fs.Position;
            fs.Position = offset;
            List<byte> ret = new System.Collections.Generic.List<byte>();
            byte data;
            do
            {
                data = (byte)fs.ReadByte();
                ret.Add(data);
            } while (ret.Count <= max && data != '\0');
            // Removes the terminating NUL, or, when the limit is reached, the byte beyond max.
            ret.RemoveAt(ret.Count - 1);
            string str = Encoding.UTF8.GetString(ret.ToArray());
            fs.Position = pos;
            return str;
        }

        /// <summary>
        /// Resources appear in item-table order; a legacy file yields exactly one.
        /// </summary>
        public ResourceWrapper this[int index]
        {
            get
            {
                return _resources[index];
            }
        }
        public int Count
        {
            get
            {
                return _resources.Count;
            }
        }
        /// <summary>
        /// Both enumerators come straight from the underlying list.
        /// </summary>
        public IEnumerator<PackageReader.ResourceWrapper> GetEnumerator()
        {
            return _resources.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _resources.GetEnumerator();
        }

        byte[] GetResourceData(FileStream fs, Int32 offset, Int32 length)
        {
            byte[] ret = null;
            fs.Position = offset;
            fs.Read(ret = new byte[length], 0, length);

            return ret;
        }

        /// <summary>
        /// Same as the path constructor, including its exceptions.
        /// </summary>
        public static PackageReader Open(string path)
        {
            return new PackageReader(path);
        }

    }
}
