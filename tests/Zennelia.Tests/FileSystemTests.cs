/*
 * Tests the Zennelia.FileSystem File, FileLock and Path helpers on folders from
 * Isolation.NewFolder: copying with and without change checks, stream opening while a file is
 * locked, lock files with their holder text, and the path utilities.
 */
using System;
using System.IO;
using Zennelia.FileSystem;
using Xunit;
using ZFile = Zennelia.FileSystem.File;
using ZPath = Zennelia.FileSystem.Path;

namespace Zennelia.Tests
{
    public class FileSystemTests
    {
        [Fact]
        public void Copy_Helpers()
        {
            var source = Isolation.NewFolder("src");
            var target = Isolation.NewFolder("dst");
            System.IO.File.WriteAllText(System.IO.Path.Combine(source, "a.txt"), "eins");

            // A missing source counts as success for TryCopyIfExist, since there is nothing to
            // copy, but as failure for TryCopyTo.
            Assert.True(ZFile.TryCopyIfExist(source, target, "fehlt.txt"));
            Assert.False(ZFile.TryCopyTo(source, target, "fehlt.txt"));
            Assert.True(ZFile.TryCopyTo(source, target, "a.txt"));
            Assert.Equal("eins", System.IO.File.ReadAllText(System.IO.Path.Combine(target, "a.txt")));

            // same length and not older: not copied again
            System.IO.File.SetLastWriteTime(System.IO.Path.Combine(target, "a.txt"), DateTime.Now.AddHours(1));
            // The target now has the same length and a newer write time, so it is not copied
            // again.
            Assert.False(ZFile.CopyIfChanged(source, target, "a.txt"));
            // "zwei!" is 5 characters against 4 for "eins", so the changed length forces a copy
            // and both hashes then match.
            System.IO.File.WriteAllText(System.IO.Path.Combine(source, "a.txt"), "zwei!");
            Assert.True(ZFile.CopyIfChanged(source, target, "a.txt"));
            Assert.Equal(ZFile.ComputeHash(System.IO.Path.Combine(source, "a.txt")), ZFile.ComputeHash(System.IO.Path.Combine(target, "a.txt")));

            // a copy onto a file that is held open fails as an IO error
            using (new FileStream(System.IO.Path.Combine(target, "a.txt"), FileMode.Open, FileAccess.Read, FileShare.None))
            {
                // FileShare.None blocks every other open, so the copy fails and the method returns
                // false instead of throwing.
                Assert.False(ZFile.TryCopyIfExist(source, target, "a.txt"));
            }
        }

        [Fact]
        public void TryGetStream_GivesUpWhileTheFileIsLocked()
        {
            var file = System.IO.Path.Combine(Isolation.NewFolder("lock"), "daten.bin");
            using (new FileStream(file, FileMode.Create, FileAccess.ReadWrite, FileShare.None))
            {
                // While this stream holds the file with FileShare.None it counts as locked and
                // TryGetStream fails with a null stream.
                Assert.True(ZFile.IsFileLocked(file));
                Assert.False(ZFile.TryGetStream(file, FileMode.Open, FileAccess.Read, 2, out var none));
                Assert.Null(none);
            }

            // Once the stream is disposed the file is free again.
            Assert.False(ZFile.IsFileLocked(file));
            Assert.True(ZFile.TryGetStream(file, FileMode.Open, FileAccess.Read, FileShare.Read, out var stream));
            stream.Dispose();
            // A path below a file cannot be opened, which also gives false rather than an
            // exception.
            Assert.False(ZFile.TryGetStream(System.IO.Path.Combine(file, "x"), FileMode.Open, FileAccess.Read, 2, out _));
        }

        [Fact]
        public void FileLock_IsHeldWithItsHolderAndReleased()
        {
            var folder = Isolation.NewFolder("filelock");
            var fileLock = new FileLock();
            // No holder is known before Create.
            Assert.Null(fileLock.GetUserName());

            // Create writes the lock file and keeps it open, so it reads as locked on disk.
            fileLock.Create(folder, "projekt.lock");
            Assert.True(fileLock.IsLocked);
            Assert.True(ZFile.IsFileLocked(System.IO.Path.Combine(folder, "projekt.lock")));
            // The holder text is machine name, " - " and user name; TrimEnd strips any trailing
            // padding in the file.
            Assert.Equal(System.Environment.MachineName + " - " + System.Environment.UserName, fileLock.GetUserName().TrimEnd());

            // Release closes and deletes the lock file, so the folder is empty and the holder is
            // unknown again.
            fileLock.Release();
            Assert.False(fileLock.IsLocked);
            Assert.Empty(Directory.GetFiles(folder));
            Assert.Null(fileLock.GetUserName());

            // Creating a lock in a folder that does not exist throws ArgumentException.
            Assert.Throws<ArgumentException>(() => fileLock.Create(System.IO.Path.Combine(folder, "fehlt"), "x.lock"));
        }

        [Fact]
        public void Path_Helpers()
        {
            // Ensure sets the HKCU tmp path, which GetTempFilePathWithExtension uses below.
            Installation.Ensure();
            var regex = ZPath.GetRegexForUniqueName("Bericht");
            // An indexed name such as "Bericht (12)" matches and group 1 gives the index; a
            // five-digit index does not match.
            Assert.Matches(regex, ZPath.GetNameWithIndex("Bericht", 12));
            Assert.DoesNotMatch(regex, ZPath.GetNameWithIndex("Bericht", 12345));
            Assert.Equal("12", regex.Match("Bericht (12)").Groups[1].Value);
            // Dots, brackets and plus signs in the base name are escaped, so "." matches only
            // itself and "Plan (alt)xv1+2 (3)" fails.
            var plan = ZPath.GetRegexForUniqueName("Plan (alt).v1+2");
            Assert.Matches(plan, ZPath.GetNameWithIndex("Plan (alt).v1+2", 3));
            Assert.DoesNotMatch(plan, "Plan (alt)xv1+2 (3)");

            var temp = ZPath.GetTempFilePathWithExtension(".tmp");
            // The temp file sits directly in the tmp folder and keeps the given extension.
            Assert.Equal(Installation.TmpPath, System.IO.Path.GetDirectoryName(temp));
            Assert.EndsWith(".tmp", temp);

            Assert.True(ZPath.HasInvalidChars("a\0b"));
            Assert.False(ZPath.HasInvalidChars(""));
            // NormalizePath upper-cases, drops the trailing separator and makes a relative path
            // full through GetFullPath.
            Assert.Equal("/TMP/A", ZPath.NormalizePath("/tmp/a/"));
            Assert.Equal(System.IO.Path.GetFullPath("relativ/a").ToUpperInvariant(), ZPath.NormalizePath("relativ/a/"));
            Assert.False(ZPath.IsUnc(Isolation.Root));
            Assert.False(ZPath.IsUnc("relativ/a"));
        }
    }
}
