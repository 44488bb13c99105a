// Example for C1.C1Zip: packs a folder into a zip file, lists the entries and extracts them.
// Usage: C1ZipExample.exe <folder> <zipfile> <outfolder> [password]
using System;
using System.IO;
using C1.C1Zip;

static class Program
{
    static int Main(string[] args)
    {
        if (args.Length < 3)
        {
            Console.Error.WriteLine("usage: C1ZipExample.exe <folder> <zipfile> <outfolder> [password]");
            return 2;
        }
        C1ZipFile zip = new C1ZipFile(args[1], true);
        // Entries take the password set when they are added, so it is set before AddFolder.
        if (args.Length > 3) zip.Password = args[3];
        zip.Entries.AddFolder(args[0]);
        zip.Comment = "made by C1ZipExample";

        // Listing and extraction use a second C1ZipFile on the same file, so its password is set
        // again, because Password belongs to each object.
        zip = new C1ZipFile(args[1]);
        if (args.Length > 3) zip.Password = args[3];
        Console.WriteLine("{0}: {1} entries, comment \"{2}\"", zip.FileName, zip.Entries.Count, zip.Comment);
        foreach (C1ZipEntry entry in zip.Entries)
        {
            // CheckCRC32 reads each entry's data to compare checksums, so the listing reads the
            // whole archive.
            Console.WriteLine("{0,10} {1,10} {2:yyyy-MM-dd HH:mm} {3}{4} {5}", entry.SizeUncompressedLong, entry.SizeCompressedLong,
                entry.Date, entry.IsEncrypted ? "*" : " ", entry.CheckCRC32() ? "crc ok " : "crc BAD", entry.FileName);
        }
        Directory.CreateDirectory(args[2]);
        // Entry names that resolve outside args[2] make ExtractFolder throw.
        zip.Entries.ExtractFolder(args[2]);
        Console.WriteLine("extracted to {0}", args[2]);
        return 0;
    }
}
