/*
 * A command-line front end for package files: the first argument picks the command, and the rest
 * are passed to the package library. The exit code is 0 on success, 2 for a usage error or an
 * unknown command, and 1 when anything in the command throws. In that last case the message's
 * first line goes to standard error.
 */
using System;
using System.IO;
using System.Linq;
using Ralnevan.Package;

namespace PackageTool
{
    // Each command is one call of Ralnevan.Package.
    static class Program
    {
        static int Main(string[] args)
        {
            string cmd = args.Length > 0 ? args[0] : "";
            // "list" and "describe" need two arguments and every other command needs three. So
            // "add p.pkg" alone prints the usage, and so do no arguments at all, since the empty
            // command needs three.
            if (args.Length < (cmd == "list" || cmd == "describe" ? 2 : 3))
            {
                Console.Error.WriteLine("usage: PackageTool build FOLDER OUT.pkg | expand PKG FOLDER | list PKG | describe PKG | add PKG FILE | remove PKG INDEX");
                return 2;
            }
            try
            {
                switch (cmd)
                {
                    case "build":
                        Console.WriteLine("{0} files", Utilities.BuildPackageFileFromFolder(args[1], args[2]));
                        break;
                    case "expand":
                        Console.WriteLine("{0} items", Utilities.ExpandPackageFile(args[1], args[2]));
                        break;
                    case "list":
                        // Each entry prints as one tab-separated line, with the checksum in 8 hex
                        // digits. When an entry has no "user" property, TryGetValue leaves null
                        // and the last column prints empty.
                        foreach (PackageReader.ResourceWrapper r in new PackageReader(args[1]))
                        {
                            object user;
                            r.Properties.TryGetValue("user", out user);
                            Console.WriteLine("{0}\t{1}\t{2}\t{3:X8}\t{4}", r.EntryType, r.Path, r.GetSize(), r.CheckSum, user);
                        }
                        break;
                    case "describe":
                        Console.WriteLine(Utilities.CreatePackageDescriptionXml(args[1]));
                        break;
                    case "add":
                    case "remove":
                        PackageHandler h = new PackageHandler();
                        h.LoadPackageFile(args[1]);
                        // For "remove", the third argument is a zero-based index into the
                        // handler's items in enumeration order. Text that is not a number, or an
                        // index out of range, throws and ends in exit code 1.
                        if (cmd == "add")
                        {
                            if (!System.IO.File.Exists(args[2]))
                                throw new FileNotFoundException("File not found: " + args[2]);
                            // The file is stored under the handler's TargetPath followed by its
                            // own file name.
                            h.AddResource(args[2], h.TargetPath + Path.GetFileName(args[2]), enumEntryType.FILE_ENT);
                        }
                        else
                            h.RemoveResource(h.Cast<PackageItemWrapper>().ElementAt(int.Parse(args[2])));
                        // The changed package is written back to the path it was loaded from.
                        h.BuildNewPackage(args[1], true);
                        break;
                    default:
                        Console.Error.WriteLine("unknown command: " + cmd);
                        return 2;
                }
            }
            catch (Exception ex)
            {
                // the library's reason, one line (an index error's message goes on with the parameter name)
                Console.Error.WriteLine("{0}: {1}", cmd, ex.Message.Split('\n')[0].Trim());
                return 1;
            }
            return 0;
        }
    }
}
