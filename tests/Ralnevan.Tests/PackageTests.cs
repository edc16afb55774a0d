/*
 * Builds packages of file, Luac, kernel and LAN items in temporary folders and reads them back
 * with PackageReader, checking entry types, data, paths, modes and compression. BuildSample gives
 * a fixed four-item package that the reader, handler and import tests start from, and their
 * indexes depend on its item order. Image and LanImage make deterministic bytes, so an expected
 * payload can be rebuilt and compared byte for byte. Further tests edit a package through
 * PackageHandler, copy an item between packages, and turn a folder into a package and back.
 */
using System.IO;
using System.Linq;
using System.Text;
using Ralnevan.Package;
using Xunit;
using PkgFile = Ralnevan.Package.File;

namespace Ralnevan.Tests
{
    public class PackageTests
    {
        static readonly byte[] Xml = Encoding.UTF8.GetBytes("<table name=\"T\">" + new string('x', 300) + "</table>");
        static readonly byte[] Lua = Encoding.UTF8.GetBytes("print('hello')\n");

        /// <summary>
        /// Each call gives a new, empty folder with a random name under the system temp path, so
        /// tests don't write into each other's folders.
        /// </summary>
        static string TempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            return dir;
        }

        // A firmware image: [magic] 00 01 00 00 "avci" BE-length, then a payload; the length counts the whole image.
        static byte[] Image(string magic, int size)
        {
            // Every byte starts as i % 7 (0,1,...,6,0,...), so the payload is predictable; the
            // header bytes then overwrite the start.
            byte[] b = Enumerable.Range(0, size).Select(i => (byte)(i % 7)).ToArray();
            Encoding.ASCII.GetBytes(magic + "\0\x01\0\0avci").CopyTo(b, 0);
            // The length goes in as four big-endian bytes after the magic and its 8 header bytes,
            // with the top two fixed at zero, so only sizes below 65536 come out whole. Example:
            // size 400 with an empty magic puts 0,0,1,144 at offsets 8 to 11.
            new byte[] { 0, 0, (byte)(size >> 8), (byte)size }.CopyTo(b, magic.Length + 8);
            return b;
        }

        static byte[] LanImage()
        {
            // A 300-byte image with the LAN magic, followed by the bytes of a
            // PackageReader.LanTrailer; each call builds an identical copy.
            return Image("LAN ", 300).Concat(new PackageReader.LanTrailer("1.2", "2024-05-01", "12:00").ToBytes()).ToArray();
        }

        /// <summary>
        /// The item order here is what readers see: 0 file (ZLIB, mode 0644, user property), 1
        /// Luac, 2 kernel (ZLIB), 3 LAN with no compression set.
        /// </summary>
        static string BuildSample(string dir)
        {
            PackageBuilder b = new PackageBuilder();
            b.Add(new PkgFile(Xml, "/ffs/t.xml", "0644", "user") { CompType = enumCompType.ZLIB });
            b.Add(new Luac(Lua));
            b.Add(new Kernel("k.bin") { Data = Image("", 400), CompType = enumCompType.ZLIB });
            b.Add(new Lan("l.bin") { Data = LanImage() });
            string pkg = Path.Combine(dir, "a.pkg");
            b.Write(pkg);
            return pkg;
        }

        [Fact]
        public void BuiltPackageReadsBackEveryItem()
        {
            PackageReader r = new PackageReader(BuildSample(TempDir()));
            Assert.Equal(new[] { enumEntryType.FILE_ENT, enumEntryType.LUAC_ENT, enumEntryType.KERN_ENT, enumEntryType.LAN_ENT }, r.Select(x => x.EntryType).ToArray());
            Assert.Equal(Xml, r[0].GetData());
            Assert.Equal("/ffs/t.xml", r[0].Path);
            Assert.Equal("user", r[0].Properties["user"]);
            Assert.Equal(enumCompType.ZLIB, r[0].GetCompType());
            // The mode string is stored as octal, so "0644" becomes 420 in the header.
            Assert.Equal(System.Convert.ToUInt32("644", 8), ((PackageReader.FileHeader)r[0].Struct).Mode);
            Assert.Equal(Lua, r[1].GetData());
            Assert.Equal(Image("", 400), r[2].GetData());
            Assert.Equal(enumCompType.ZLIB, r[2].GetCompType());
            Assert.Equal(LanImage(), r[3].GetData());
        }

        [Fact]
        public void KernelStartingLikeAByteOrderMarkIsPackedWhole()
        {
            byte[] kernel = Image("", 400);
            // FF FE is the UTF-16 little-endian byte order mark; the kernel must still read back
            // unchanged.
            kernel[0] = 0xff;
            kernel[1] = 0xfe;
            PackageBuilder b = new PackageBuilder();
            b.Add(new Kernel("k.bin") { Data = kernel });
            string pkg = Path.Combine(TempDir(), "k.pkg");
            b.Write(pkg);
            Assert.Equal(kernel, new PackageReader(pkg)[0].GetData());
        }

        [Fact]
        public void HandlerAddsUpdatesRemovesAndRebuilds()
        {
            string dir = TempDir();
            PackageHandler h = new PackageHandler();
            h.LoadPackageFile(BuildSample(dir));
            string t = Path.Combine(dir, "t.txt"), d = Path.Combine(dir, "d.txt");
            System.IO.File.WriteAllText(t, "one");
            // The same target path is added twice; the path list below has one /data/t.txt,
            // holding the second content, "two".
            h.AddResource(t, "/data/t.txt", enumEntryType.FILE_ENT);
            System.IO.File.WriteAllText(t, "two");
            h.AddResource(t, "/data/t.txt", enumEntryType.FILE_ENT);
            System.IO.File.WriteAllText(d, "disk");
            PackageItemWrapperFile piw = new PackageItemWrapperFile(new PkgFile(d, "/ffs/d.txt", "0666", "user"));
            h.AddFileResource(piw);
            // DataSize is the size of the disk file, 4 bytes for "disk", before the data is
            // replaced in memory.
            Assert.Equal(4, piw.DataSize);
            h.UpdateResourceData(piw, Encoding.UTF8.GetBytes("edited"));
            // Removing the Luac item moves the kernel and LAN to indexes 1 and 2, so the two new
            // files end up at 3 and 4 in the rebuilt package.
            h.RemoveResource(h.Cast<PackageItemWrapper>().First(x => x.EntryType == enumEntryType.LUAC_ENT));
            string pkg = h.BuildNewPackage(Path.Combine(dir, "b.pkg"), true);

            PackageReader r = new PackageReader(pkg);
            Assert.Equal(new[] { "/ffs/t.xml", "/data/t.txt", "/ffs/d.txt" }, r.Where(x => x.EntryType == enumEntryType.FILE_ENT).Select(x => x.Path).ToArray());
            Assert.Equal(Xml, r[0].GetData());
            Assert.Equal("two", Encoding.UTF8.GetString(r[3].GetData()));
            Assert.Equal("edited", Encoding.UTF8.GetString(r[4].GetData()));
        }

        [Fact]
        public void ItemImportedFromAnotherPackageKeepsItsData()
        {
            string dir = TempDir(), src = BuildSample(dir);
            PackageBuilder b = new PackageBuilder();
            b.Add(new Luac(Lua));
            // Item 0 of the sample is taken by index, with its entry type from the source's table
            // of contents; behind the Luac it becomes index 1.
            b.Add(new ImportPkgEmbeddedResource(src, 0, PackageReader.getToc(src)[0].eType));
            b.Write(Path.Combine(dir, "c.pkg"));

            PackageReader r = new PackageReader(Path.Combine(dir, "c.pkg"));
            Assert.Equal(Xml, r[1].GetData());
            Assert.Equal("/ffs/t.xml", r[1].Path);
            Assert.Equal(enumCompType.ZLIB, r[1].GetCompType());
        }

        [Fact]
        public void FolderBuildsIntoPackageAndExpandsBack()
        {
            string dir = TempDir(), src = Path.Combine(dir, "src"), exp = Path.Combine(dir, "exp"), pkg = Path.Combine(dir, "f.pkg");
            Directory.CreateDirectory(Path.Combine(src, "ffs"));
            System.IO.File.WriteAllBytes(Path.Combine(src, "ffs", "t.xml"), Xml);
            System.IO.File.WriteAllBytes(Path.Combine(src, "first.lua"), Lua);
            System.IO.File.WriteAllBytes(Path.Combine(src, "lan.bin"), LanImage());

            // Three files give three items, and t.xml gets its path relative to the folder,
            // /ffs/t.xml.
            Assert.Equal(3, Utilities.BuildPackageFileFromFolder(src + Path.DirectorySeparatorChar, pkg));
            PackageReader r = new PackageReader(pkg);
            // Sorted before comparing, since the order in which the folder's files are added isn't
            // asserted.
            Assert.Equal(new[] { enumEntryType.FILE_ENT, enumEntryType.LUAC_ENT, enumEntryType.LAN_ENT }, r.Select(x => x.EntryType).OrderBy(x => x).ToArray());
            Assert.Equal("/ffs/t.xml", r.Single(x => x.EntryType == enumEntryType.FILE_ENT).Path);
            string xml = Utilities.CreatePackageDescriptionXml(pkg);
            Assert.Contains("<item type=\"FileHeader\">/ffs/t.xml</item>", xml);
            Assert.Contains("<item type=\"LuacHeader\">first.lua</item>", xml);

            // Expanding writes the three items back under exp, recreating the ffs subfolder.
            Assert.Equal(3, Utilities.ExpandPackageFile(pkg, exp));
            Assert.Equal(Xml, System.IO.File.ReadAllBytes(Path.Combine(exp, "ffs", "t.xml")));
        }
    }
}
