/*
 * Exercises the C1.C1Zip library on archives in a private temp folder: creating, adding files,
 * streams and folders, writing through a stream, extracting, removing, comments, passwords, CRC
 * checks, progress with cancel, and telling zip data from other data. Most tests write through one
 * C1ZipFile and then open the archive with a new instance, so assertions see what actually reached
 * the file, and ForeignRead lets the framework's ZipArchive confirm another reader accepts it. The
 * error tests patch single bytes at fixed offsets of the zip format and compare exception
 * messages, taken from an inner exception when one is present.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using C1.C1Zip;
using Xunit;

// The jobs of C1.C1Zip (JOBS.md L1), then the error paths the library checks.
public class C1ZipTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance for every test, so each test gets its own folder.
    /// </summary>
    readonly string _dir = Path.Combine(Path.GetTempPath(), "c1zip-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// The numbers 0 to 19999 joined by newlines: 88890 digits plus 19999 newlines give 108889
    /// bytes of repetitive text that deflates well.
    /// </summary>
    readonly byte[] _text = Encoding.ASCII.GetBytes(string.Join("\n", Enumerable.Range(0, 20000)));

    public C1ZipTests() { Directory.CreateDirectory(_dir); }

    public void Dispose()
    {
        // Attributes are reset first because a read-only file would make the recursive Delete
        // fail.
        foreach (string f in Directory.GetFiles(_dir, "*", SearchOption.AllDirectories)) File.SetAttributes(f, FileAttributes.Normal);
        Directory.Delete(_dir, true);
    }

    string P(string name) { return Path.Combine(_dir, name); }

    string WriteFile(string name, byte[] data)
    {
        string path = P(name);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllBytes(path, data);
        return path;
    }

    static byte[] Read(C1ZipEntry entry)
    {
        // OpenReader yields the decompressed, and where needed decrypted, data, which is copied
        // into one array.
        using (Stream s = entry.OpenReader())
        using (MemoryStream m = new MemoryStream())
        {
            s.CopyTo(m);
            return m.ToArray();
        }
    }

    // what another zip reader (the framework's ZipArchive) finds in the archive
    static string[] ForeignRead(string zipPath, string name, out byte[] data)
    {
        // data stays null when the name is absent; the returned array lists every entry name the
        // framework sees.
        using (ZipArchive za = ZipFile.OpenRead(zipPath))
        {
            data = null;
            ZipArchiveEntry e = za.GetEntry(name);
            if (e != null)
                using (Stream s = e.Open())
                using (MemoryStream m = new MemoryStream())
                {
                    s.CopyTo(m);
                    data = m.ToArray();
                }
            return za.Entries.Select(x => x.FullName).ToArray();
        }
    }

    C1ZipFile MakeZip(string name, params string[] entries)
    {
        // Passing true creates a new archive; each entry below gets its own MemoryStream over
        // _text, so all entries hold the same bytes.
        C1ZipFile zip = new C1ZipFile(P(name), true);
        foreach (string e in entries)
            zip.Entries.Add(new MemoryStream(_text), e);
        return zip;
    }

    [Fact]
    public void Create_WritesAnEmptyArchive_InFileAndStream()
    {
        C1ZipFile zip = new C1ZipFile(P("new.zip"), true);
        // The file exists at once after creating: 22 bytes is the bare end-of-central-directory
        // record of an empty zip.
        Assert.Equal(22, new FileInfo(P("new.zip")).Length);
        Assert.Empty(new C1ZipFile(P("new.zip")).Entries);

        MemoryStream ms = new MemoryStream();
        zip = new C1ZipFile(ms, true);
        zip.Entries.Add(new MemoryStream(_text), "s.txt");
        // Reading from a copy of the stream's bytes shows the archive is complete without the
        // writing instance.
        Assert.Equal(_text, Read(new C1ZipFile(new MemoryStream(ms.ToArray())).Entries["s.txt"]));
    }

    [Fact]
    public void AddFile_StoresContentAndReplacesSameName_ThroughTempFile()
    {
        string src = WriteFile("src/a.txt", _text);
        C1ZipFile zip = new C1ZipFile(P("a.zip"), true);
        zip.MemoryThreshold = 1;                    // buffer in a temp file
        zip.TempFileName = P("buffer.tmp");
        zip.Entries.Add(src);
        zip.Entries.Add(src, "x/b.txt");
        WriteFile("src/a.txt", new byte[] { 1, 2, 3 });
        zip.Entries.Add(src);                       // same name: replaced

        // The buffer file given as TempFileName is gone once the adds return.
        Assert.False(File.Exists(P("buffer.tmp")));
        zip = new C1ZipFile(P("a.zip"));
        // The replaced a.txt moves to the end, so x/b.txt now comes first.
        Assert.Equal(new[] { "x/b.txt", "a.txt" }, zip.Entries.Select(e => e.FileName));
        Assert.Equal(new byte[] { 1, 2, 3 }, Read(zip.Entries["a.txt"]));
        Assert.True(zip.Entries["x/b.txt"].SizeCompressed < _text.Length);
        byte[] data;
        ForeignRead(P("a.zip"), "x/b.txt", out data);
        Assert.Equal(_text, data);
    }

    [Fact]
    public void AddStream_UsesEntryNameAndDate()
    {
        C1ZipFile zip = new C1ZipFile(P("s.zip"), true);
        // Ten seconds is even because the zip date format stores seconds in two-second steps, so
        // the date round-trips exactly.
        zip.Entries.Add(new MemoryStream(_text), "dir/s.txt", new DateTime(2020, 5, 6, 7, 8, 10));
        C1ZipEntry entry = new C1ZipFile(P("s.zip")).Entries["dir/s.txt"];
        Assert.Equal(new DateTime(2020, 5, 6, 7, 8, 10), entry.Date);
        Assert.Equal(_text.Length, entry.SizeUncompressed);
        Assert.Equal(_text, Read(entry));
    }

    [Fact]
    public void AddFolder_AddsRelativeNamesAndEmptyFolders()
    {
        WriteFile("tree/a.txt", _text);
        WriteFile("tree/sub/b.txt", new byte[0]);
        Directory.CreateDirectory(P("tree/empty"));
        C1ZipFile zip = new C1ZipFile(P("f.zip"), true);
        zip.Entries.AddFolder(P("tree"));

        zip = new C1ZipFile(P("f.zip"));
        // Sorted because only the names, not the order AddFolder adds them in, are checked.
        Assert.Equal(new[] { "a.txt", "empty", "sub/b.txt" }, zip.Entries.Select(e => e.FileName).OrderBy(n => n));
        Assert.True((zip.Entries["empty"].Attributes & FileAttributes.Directory) != 0);
        byte[] data;
        // Three entries for the other reader, the empty folder included; the zero-length file
        // reads back as no bytes.
        Assert.Equal(3, ForeignRead(P("f.zip"), "sub/b.txt", out data).Length);
        Assert.Empty(data);
    }

    [Fact]
    public void OpenWriterAndOpenReader_RoundTripEntryData()
    {
        C1ZipFile zip = new C1ZipFile(P("w.zip"), true);
        using (Stream w = zip.Entries.OpenWriter("w.txt", true))
        {
            // Writing in two pieces, 100 bytes then the rest, checks the writer joins separate
            // calls into one entry.
            w.Write(_text, 0, 100);
            w.Write(_text, 100, _text.Length - 100);
            w.Close();                               // Close, then Dispose: added once
        }
        Assert.Single(zip.Entries);
        Assert.Equal(_text, Read(new C1ZipFile(P("w.zip")).Entries[0]));
    }

    [Fact]
    public void Extract_WritesEntryAndFolderTree()
    {
        WriteFile("tree/a.txt", _text);
        WriteFile("tree/sub/b.txt", new byte[] { 7 });
        Directory.CreateDirectory(P("tree/empty"));
        C1ZipFile zip = new C1ZipFile(P("e.zip"), true);
        zip.Entries.AddFolder(P("tree"));

        // Extract by name writes one entry to any path; the entry's own Extract does the same.
        zip.Entries.Extract("sub/b.txt", P("one.bin"));
        Assert.Equal(new byte[] { 7 }, File.ReadAllBytes(P("one.bin")));
        zip.Entries["a.txt"].Extract(P("two.txt"));
        Assert.Equal(_text, File.ReadAllBytes(P("two.txt")));

        Directory.CreateDirectory(P("out"));
        // ExtractFolder recreates the tree below out, the empty folder included.
        zip.Entries.ExtractFolder(P("out"));
        Assert.Equal(_text, File.ReadAllBytes(P("out/a.txt")));
        Assert.Equal(new byte[] { 7 }, File.ReadAllBytes(P("out/sub/b.txt")));
        Assert.True(Directory.Exists(P("out/empty")));
    }

    [Fact]
    public void Remove_DropsEntriesAndKeepsTheOthersReadable()
    {
        C1ZipFile zip = MakeZip("r.zip", "1", "2", "3", "4", "5");
        // Three forms of removal: by name, by an array of names in any order, and through the
        // entry itself; only "4" is left.
        zip.Entries.Remove("2");
        zip.Entries.Remove(new[] { "5", "3" });
        zip.Entries["1"].Remove();

        zip = new C1ZipFile(P("r.zip"));
        Assert.Equal(new[] { "4" }, zip.Entries.Select(e => e.FileName));
        Assert.Equal(_text, Read(zip.Entries["4"]));
        byte[] data;
        // The other reader also finds just one entry, with its data intact.
        Assert.Single(ForeignRead(P("r.zip"), "4", out data));
        Assert.Equal(_text, data);
    }

    [Fact]
    public void Comments_OfArchiveAndEntry_AreStored()
    {
        C1ZipFile zip = MakeZip("c.zip", "a", "b");
        // Setting a comment writes it to the archive; the reopened file below shows it.
        zip.Comment = "Archiv-Kommentar";
        zip.Entries["b"].Comment = "Eintrag";

        zip = new C1ZipFile(P("c.zip"));
        Assert.Equal("Archiv-Kommentar", zip.Comment);
        Assert.Equal("Eintrag", zip.Entries["b"].Comment);
        // An entry without a comment reads as an empty string, not null.
        Assert.Equal("", zip.Entries["a"].Comment);
        Assert.Equal(_text, Read(zip.Entries["b"]));

        // 40000 is above the signed 16-bit limit of 32767 yet below 65535.
        string longComment = new string('k', 40000);  // comment lengths are unsigned 16-bit
        zip.Comment = longComment;
        zip.Entries["a"].Comment = longComment;
        zip = new C1ZipFile(P("c.zip"));
        Assert.Equal(longComment, zip.Comment);
        Assert.Equal(longComment, zip.Entries["a"].Comment);
        Assert.Equal(_text, Read(zip.Entries["a"]));
    }

    [Fact]
    public void Password_RightOneReads()
    {
        C1ZipFile zip = new C1ZipFile(P("p.zip"), true);
        // Set before adding, the password encrypts both entries, the empty one too.
        zip.Password = "geheim";
        zip.Entries.Add(new MemoryStream(_text), "p.txt");
        zip.Entries.Add(new MemoryStream(new byte[0]), "leer.txt");

        zip = new C1ZipFile(P("p.zip"));
        zip.Password = "geheim";
        C1ZipEntry entry = zip.Entries["p.txt"];
        Assert.True(entry.IsEncrypted);
        Assert.True(entry.CheckPassword());
        Assert.True(entry.CheckCRC32());
        Assert.Equal(_text, Read(entry));
        Assert.Empty(Read(zip.Entries["leer.txt"]));

        // a stored entry of another zip program (zip -0 -P geheim), read in pieces into one buffer
        WriteFile("stored.zip", Convert.FromBase64String(
            "UEsDBAoACQAAANqDjl3ZgQBXeQAAAG0AAAAFAAAAcy50eHQdWt4mO+hKcxpMjW60OK+hMGkU6tXHab6mAT1MrNCEgH/pA3CsBCzeyl7pDkKNrWEHWGYbQVa/" +
            "D6ANZVgcacWshsJb5PfI9T3muNxUAONaWcRsOMdWc9M6kqW/7QGNhx3KcCFL7uxGSTRINbvIUFidGkyd3B8Elu31UEsHCNmBAFd5AAAAbQAAAFBLAQIeAwoACQAA" +
            "ANqDjl3ZgQBXeQAAAG0AAAAFAAAAAAAAAAAAAACkgQAAAABzLnR4dFBLBQYAAAAAAQABADMAAACsAAAAAAA="));
        // Read at most 10 bytes per call until Read returns 0, so the reader must carry decryption
        // state across many short reads; the expected text is the numbers 0 to 39.
        zip = new C1ZipFile(P("stored.zip"));
        zip.Password = "geheim";
        byte[] data = new byte[zip.Entries["s.txt"].SizeUncompressed];
        int read = 0, n;
        using (Stream s = zip.Entries["s.txt"].OpenReader())
            while ((n = s.Read(data, read, Math.Min(10, data.Length - read))) > 0)
                read += n;
        Assert.Equal(string.Join("\n", Enumerable.Range(0, 40)), Encoding.ASCII.GetString(data));
    }

    [Fact]
    public void CheckCRC32_FindsDataThatDoesNotMatch()
    {
        MakeZip("k.zip", "k.txt");
        Assert.True(new C1ZipFile(P("k.zip")).Entries[0].CheckCRC32());
        byte[] bytes = File.ReadAllBytes(P("k.zip"));
        bytes[14] ^= 0xff;                            // CRC in the local header
        File.WriteAllBytes(P("k.zip"), bytes);
        // With the local CRC byte flipped, the data no longer matches the stored checksum.
        Assert.False(new C1ZipFile(P("k.zip")).Entries[0].CheckCRC32());
    }

    [Fact]
    public void Progress_ReportsAndCancelDropsTheWork()
    {
        // 614400 random bytes from a fixed seed, spanning more than two 256 KiB blocks of
        // progress.
        byte[] big = new byte[600 * 1024];
        new Random(1).NextBytes(big);
        C1ZipFile zip = new C1ZipFile(P("g.zip"), true);
        zip.Entries.Add(new MemoryStream(big), "big.bin");
        long last = 0;
        bool cancel = true;
        // The handler records each position and cancels only when cancel is set and the position
        // is past 0, so the first report at 0 passes.
        zip.Progress += (s, e) => { last = e.PositionLong; e.Cancel = cancel && e.PositionLong > 0; };

        zip.Entries.Add(new MemoryStream(big), "again.bin");
        Assert.Equal(256 * 1024, last);               // cancelled after the first block
        // The cancelled add leaves the archive as it was, holding only big.bin.
        Assert.Equal(new[] { "big.bin" }, zip.Entries.Select(e => e.FileName));

        zip.Entries.Extract("big.bin", P("big.bin"));
        Assert.False(File.Exists(P("big.bin")));     // the partly extracted file is deleted

        cancel = false;
        zip.Entries.Extract("big.bin", P("big.bin"));
        // Without cancel the last report equals the full 614400 bytes.
        Assert.Equal(big.Length, last);
        Assert.Equal(big, File.ReadAllBytes(P("big.bin")));
    }

    [Fact]
    public void IsZipFile_TellsZipFromOtherData()
    {
        MakeZip("z.zip", "a");
        // An archive written by the framework, to show detection and reading work on another
        // writer's output.
        using (ZipArchive za = ZipFile.Open(P("foreign.zip"), ZipArchiveMode.Create))
            using (Stream s = za.CreateEntry("f/x.txt").Open()) s.Write(_text, 0, _text.Length);
        WriteFile("no.zip", _text);

        Assert.True(C1ZipFile.IsZipFile(P("z.zip")));
        Assert.True(C1ZipFile.IsZipFile(P("foreign.zip")));
        Assert.False(C1ZipFile.IsZipFile(P("no.zip")));
        // A file that does not exist yields false rather than an exception.
        Assert.False(C1ZipFile.IsZipFile(P("missing.zip")));
        using (FileStream fs = File.OpenRead(P("z.zip"))) Assert.True(C1ZipFile.IsZipFile(fs));
        // The stream overload judges the bytes alone; plain text is not taken for a zip.
        Assert.False(C1ZipFile.IsZipFile(new MemoryStream(_text)));
        Assert.Equal(_text, Read(new C1ZipFile(P("foreign.zip")).Entries["f/x.txt"]));
    }

    // error paths

    static string InnerMessage(Exception x)
    {
        // Some errors arrive wrapped, so the inner message is compared when there is one.
        return x.InnerException != null ? x.InnerException.Message : x.Message;
    }

    [Fact]
    public void CorruptHeaders_AreRefused()
    {
        WriteFile("garbage.zip", _text);
        // Plain text with no zip structure is refused already when the archive is opened.
        Assert.Throws<ZipFileException>(() => new C1ZipFile(P("garbage.zip")));

        MakeZip("h.zip", "a");
        byte[] bytes = File.ReadAllBytes(P("h.zip"));
        bytes[0] = (byte)'X';                         // local header signature
        File.WriteAllBytes(P("h.zip"), bytes);
        C1ZipFile zip = new C1ZipFile(P("h.zip"));
        // Opening still works because the central directory is intact; the broken local header is
        // found only when the entry is read.
        ZipFileException x = Assert.Throws<ZipFileException>(() => zip.Entries[0].OpenReader());
        Assert.Equal("Zip file is corrupted (wrong entry headers).", InnerMessage(x));

        // The signature byte is restored so only the size field is wrong.
        bytes[0] = (byte)'P';
        // With no archive comment the end record is the last 22 bytes, and its directory size
        // field sits at offset 12, i.e. Length - 10; 0x10 is 16 bytes.
        bytes[bytes.Length - 10] = 0x10;              // central directory size below one entry
        File.WriteAllBytes(P("h.zip"), bytes);
        x = Assert.Throws<ZipFileException>(() => new C1ZipFile(P("h.zip")));
        Assert.Equal("Zip file is corrupted (wrong header size).", x.Message);
    }

    [Fact]
    public void UnsupportedMethod_IsRefused()
    {
        MakeZip("m.zip", "a");
        byte[] bytes = File.ReadAllBytes(P("m.zip"));
        bytes[8] = 12;                                 // bzip2 in the local header
        File.WriteAllBytes(P("m.zip"), bytes);
        C1ZipFile zip = new C1ZipFile(P("m.zip"));
        // Refused at Extract, and no target file is left behind.
        ZipFileException x = Assert.Throws<ZipFileException>(() => zip.Entries[0].Extract(P("a")));
        Assert.Equal("Compression method not supported by C1Zip.", InnerMessage(x));
        Assert.False(File.Exists(P("a")));
    }

    [Fact]
    public void WrongOrMissingPassword_IsRefused()
    {
        C1ZipFile zip = new C1ZipFile(P("p.zip"), true);
        zip.Password = "geheim";
        foreach (string name in new[] { "1", "2", "3" })
            zip.Entries.Add(new MemoryStream(_text), name);

        zip = new C1ZipFile(P("p.zip"));
        // A reopened archive has no password set, so reading an encrypted entry fails.
        ZipFileException x = Assert.Throws<ZipFileException>(() => zip.Entries[0].OpenReader());
        Assert.Equal("Password not set: can't decrypt data.", InnerMessage(x));

        zip.Password = "falsch";
        // the check byte matches a wrong password once in 256 tries: one of three entries refuses it
        C1ZipEntry refused = zip.Entries.First(e => !e.CheckPassword());
        x = Assert.Throws<ZipFileException>(() => refused.Extract(P("out.txt")));
        Assert.Equal("Invalid password: can't decrypt data.", InnerMessage(x));
        // The refused extraction leaves no output file.
        Assert.False(File.Exists(P("out.txt")));
    }
}
