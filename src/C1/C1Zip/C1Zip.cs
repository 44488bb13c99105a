/*
 * Reads and writes the per-entry records of a zip archive and the zip password encryption of entry
 * data. C1ZipEntry fills itself first from a central directory record and then from its local
 * header. Wherever a 32-bit field holds 0xFFFFFFFF, it takes the 64-bit value from the extra
 * block, and it writes both records back using the same marker scheme. C1ZipEntryCollection is the
 * entry list of a C1ZipFile: its Add, Remove and Extract overloads resolve names to indices
 * ignoring case and hand the work to the parent archive. C1ZipReaderFileStream wraps the archive
 * stream, encrypting on write and decrypting on read with three rolling keys seeded from the
 * archive password, so bytes must pass through it strictly in order.
 */
namespace C1.C1Zip
{
    using C1.C1Zip.ZLib;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Security.Cryptography;

    [ComVisible(true)]
    public class C1ZipEntry
    {
        /// <summary>
        /// Fixed part of a local header in bytes; the name and the extra block follow it, and
        /// WriteLocalFileHeader adds their lengths to this.
        /// </summary>
        internal const int LH_SIZE = 30;
        internal const ushort ZIP64VERSIONMAJOR = 1;
        /// <summary>
        /// Version-needed values: ZIP64VERSION (0x2d, that is 45) when an extra block with 64-bit
        /// values is written, ZIP20VERSION otherwise.
        /// </summary>
        internal const ushort ZIP20VERSION = 20;
        internal const ushort ZIP64VERSION = 0x2d;
        /// <summary>
        /// Signatures compared with the first four bytes of a central directory record and of a
        /// local header.
        /// </summary>
        internal static byte[] CentralDirectoryEntryHeader = new byte[] { 80, 75, 1, 2 };
        internal static byte[] LocalFileHeader = new byte[] { 80, 75, 3, 4 };
        internal C1ZipFile _parent;
        /// <summary>
        /// General-purpose flags: bit 0 marks encryption, bit 3 a data descriptor, bit 11 (0x800)
        /// UTF-8 names, and bits 1 and 2 the deflate level chosen in SetGeneralFlag.
        /// </summary>
        internal short _gflag;
        internal short _fileTime;
        internal short _fileDate;
        internal int _crc;
        internal short _storageMethod;
        /// <summary>
        /// Sizes and offset are held as long; a 32-bit header field of 0xFFFFFFFF means the real
        /// value sits in the id-1 extra block.
        /// </summary>
        internal long _sizeCompressed;
        internal long _sizeUncompressed;
        internal short _internalAttributes;
        internal int _fileAttributes;
        /// <summary>
        /// Position of the local header counted from the start of the zip data; the parent's
        /// _prefixSize is added to get a stream position.
        /// </summary>
        internal long _offset;
        internal string _name;
        internal string _comment;

        internal C1ZipEntry(C1ZipFile parent)
        {
            this._parent = parent;
        }

        /// <summary>
        /// Unpacks the DOS fields: seconds in 2-second units in bits 0-4, minutes in bits 5-10 and
        /// hours in bits 11-15; day in bits 0-4, month in bits 5-8 and years added to 0x7bc in bits
        /// 9-15. Time 0x6DAF gives 13:45:30. A zero month or day, or a value DateTime rejects such
        /// as hour 25 or 62 seconds, gives DateTime.MinValue instead of throwing.
        /// </summary>
        private static DateTime CalculateDateTime(int dateValue, int timeValue)
        {
            // The casts to ushort keep a set top bit of the stored shorts from sign-extending into
            // the shifts below.
            ushort time = (ushort) timeValue;
            ushort date = (ushort) dateValue;
            int second = (time & 0x1f) << 1;
            int minute = (time >> 5) & 0x3f;
            int hour = (time >> 11) & 0x1f;
            int day = date & 0x1f;
            int month = (date >> 5) & 15;
            int year = ((date >> 9) & 0x7f) + 0x7bc;
            DateTime dateTime = DateTime.MinValue;
            if ((month > 0) && (day > 0))
            {
                try
                {
                    dateTime = new DateTime(year, month, day, hour, minute, second);
                }
                catch
                {
                }
            }
            return dateTime;
        }

        /// <summary>
        /// Reads the central directory record at the current position into this entry and leaves
        /// the stream just after it, at the next record. It returns false after consuming the four
        /// signature bytes when they don't match. A name or comment shorter than its stated length
        /// throws ZipFileException.
        /// </summary>
        internal bool CheckCentralDirectoryEntryHeader(Stream stream)
        {
            BinaryReader reader = new BinaryReader(stream);
            byte[] buffer = reader.ReadBytes(CentralDirectoryEntryHeader.Length);
            if ((buffer.Length != CentralDirectoryEntryHeader.Length) || !C1ZipFile.CompareSignatures(buffer, CentralDirectoryEntryHeader, 0))
            {
                return false;
            }
            // Skips the version-made-by and version-needed fields.
            reader.ReadInt16();
            reader.ReadInt16();
            this._gflag = reader.ReadInt16();
            this._storageMethod = reader.ReadInt16();
            this._fileTime = reader.ReadInt16();
            this._fileDate = reader.ReadInt16();
            this._crc = reader.ReadInt32();
            // Sizes and offset are read unsigned, so a stored 0xFFFFFFFF stays positive and can be
            // matched as the zip64 marker.
            this._sizeCompressed = reader.ReadUInt32();
            this._sizeUncompressed = reader.ReadUInt32();
            short nameLength = reader.ReadInt16();
            short extraLength = reader.ReadInt16();
            ushort commentLength = reader.ReadUInt16();
            // Skips the disk-number field.
            reader.ReadInt16();
            this._internalAttributes = reader.ReadInt16();
            this._fileAttributes = reader.ReadInt32();
            this._offset = reader.ReadUInt32();
            byte[] textBytes = reader.ReadBytes(nameLength);
            if (textBytes.Length != nameLength)
            {
                throw new ZipFileException(C1Localizer.GetString("Zip file is corrupted (wrong entry name size)."), this.FileName);
            }
            this._name = this.Encoding.GetString(textBytes, 0, textBytes.Length);
            // The extra field is parsed only after sizes and offset are set, because
            // ExtractFromZip64ExtraBlock replaces just the fields that still hold 0xFFFFFFFF.
            if (extraLength > 0)
            {
                byte[] extraBuffer = reader.ReadBytes(extraLength);
                this.ExtractFromZip64ExtraBlock(extraBuffer);
            }
            this._comment = string.Empty;
            if (commentLength > 0)
            {
                textBytes = reader.ReadBytes(commentLength);
                if (textBytes.Length != commentLength)
                {
                    throw new ZipFileException(C1Localizer.GetString("Zip file is corrupted (wrong entry comment size)."), this.FileName);
                }
                this._comment = this.Encoding.GetString(textBytes, 0, textBytes.Length);
            }
            return true;
        }

        /// <summary>
        /// Seeks to this entry's local header. When the signature matches, it returns with the
        /// stream at the first byte of entry data, which is where PrepareStreamForReading relies on
        /// finding it.
        /// </summary>
        internal bool CheckLocalFileHeader(Stream stream)
        {
            stream.Position = this._parent._prefixSize + this._offset;
            BinaryReader reader = new BinaryReader(stream);
            byte[] buffer = reader.ReadBytes(LocalFileHeader.Length);
            if ((buffer.Length != LocalFileHeader.Length) || !C1ZipFile.CompareSignatures(buffer, LocalFileHeader, 0))
            {
                return false;
            }
            // Skips version-needed. The flags read next overwrite those from the central
            // directory, so HasDataDescriptor below reflects the local header.
            reader.ReadInt16();
            this._gflag = reader.ReadInt16();
            this._storageMethod = reader.ReadInt16();
            this._fileTime = reader.ReadInt16();
            this._fileDate = reader.ReadInt16();
            int crc = reader.ReadInt32();
            uint sizeCompressed = reader.ReadUInt32();
            uint sizeUncompressed = reader.ReadUInt32();
            short count = reader.ReadInt16();
            short extraLength = reader.ReadInt16();
            // With a data descriptor, the local CRC and sizes are not taken, and the central
            // directory values stay. Otherwise a zero CRC and 0xFFFFFFFF sizes are also passed
            // over, and the extra block below then fills only fields still holding the marker.
            if (!this.HasDataDescriptor)
            {
                if (crc != 0)
                {
                    this._crc = crc;
                }
                if (sizeCompressed != uint.MaxValue)
                {
                    this._sizeCompressed = sizeCompressed;
                }
                if (sizeUncompressed != uint.MaxValue)
                {
                    this._sizeUncompressed = sizeUncompressed;
                }
            }
            // Skips the file name; the name read from the central directory is kept.
            reader.ReadBytes(count);
            if (extraLength > 0)
            {
                byte[] extraBuffer = reader.ReadBytes(extraLength);
                this.ExtractFromZip64ExtraBlock(extraBuffer);
            }
            return true;
        }

        /// <summary>
        /// Same as CheckLocalFileHeader, but a wrong signature throws instead of returning false.
        /// </summary>
        internal void PrepareStreamForReading(Stream stream)
        {
            if (!this.CheckLocalFileHeader(stream))
            {
                throw new ZipFileException(C1Localizer.GetString("Zip file is corrupted (wrong entry headers)."), this.FileName);
            }
        }

        public bool CheckPassword()
        {
            return this._parent.CheckPassword(this);
        }

        /// <summary>
        /// Reads the entry through OpenReader in 256 KiB (0x40000) chunks and runs CRC-32 over up
        /// to _sizeUncompressed bytes, then compares the low 32 bits with the stored CRC. A stream
        /// that ends early stops the loop, and the partial CRC decides the result. For an empty
        /// entry nothing is read, so the stored CRC must be 0. The reader is closed even when
        /// reading throws.
        /// </summary>
        public bool CheckCRC32()
        {
            Stream stream = null;
            long crc = 0L;
            try
            {
                stream = this.OpenReader();
                Crc32 checksum = new Crc32();
                long remaining = this._sizeUncompressed;
                byte[] buffer = new byte[0x40000];
                while (remaining > 0L)
                {
                    int count = (int) Math.Min(buffer.Length, remaining);
                    int read = stream.Read(buffer, 0, count);
                    if (read == 0)
                    {
                        break;
                    }
                    remaining -= read;
                    crc = checksum.Update(crc, buffer, 0, read);
                }
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                }
            }
            return (((int) crc) == this._crc);
        }

        /// <summary>
        /// Walks the extra field as records, each made of a 16-bit id, a 16-bit data size and the
        /// data. Only id 1 is read: uncompressed size, compressed size and offset, in that order,
        /// are each taken from the next 8 bytes, but only if their 32-bit field held 0xFFFFFFFF.
        /// With both sizes marked and data size 16, two longs are read and nothing is skipped. A
        /// buffer of 4 bytes or less is ignored.
        /// </summary>
        private void ExtractFromZip64ExtraBlock(byte[] extraBuffer)
        {
            if ((extraBuffer == null) || (extraBuffer.Length <= 4))
            {
                return;
            }
            using (MemoryStream stream = new MemoryStream(extraBuffer))
            {
                using (BinaryReader reader = new BinaryReader(stream))
                {
                    while (reader.PeekChar() > -1)
                    {
                        ushort headerId = reader.ReadUInt16();
                        ushort dataSize = reader.ReadUInt16();
                        if (headerId == 1)
                        {
                            // Three 8-byte values plus a 4-byte disk number make at most 28 (0x1c)
                            // bytes; a larger id-1 record throws.
                            if (dataSize > 0x1c)
                            {
                                throw new ZipFileException(C1Localizer.GetString("Inconsistent datasize for ZIP64 extra field."), this.FileName);
                            }
                            if (this._sizeUncompressed == 0xffffffffL)
                            {
                                // Each marked field needs at least 8 bytes left in the record, or
                                // EnsureZip64DataSize throws. dataSize counts down so the skip
                                // below lands on the next record.
                                this.EnsureZip64DataSize(dataSize);
                                this._sizeUncompressed = reader.ReadInt64();
                                dataSize = (ushort) (dataSize - 8);
                            }
                            if (this._sizeCompressed == 0xffffffffL)
                            {
                                this.EnsureZip64DataSize(dataSize);
                                this._sizeCompressed = reader.ReadInt64();
                                dataSize = (ushort) (dataSize - 8);
                            }
                            if (this._offset == 0xffffffffL)
                            {
                                this.EnsureZip64DataSize(dataSize);
                                this._offset = reader.ReadInt64();
                                dataSize = (ushort) (dataSize - 8);
                            }
                        }
                        // Skips what is left of an id-1 record, or all of a record with any other
                        // id.
                        stream.Position += dataSize;
                    }
                }
            }
        }

        private void EnsureZip64DataSize(int size)
        {
            if (size < 8)
            {
                throw new ZipFileException(C1Localizer.GetString("Missing data for ZIP64 extra field"), this.FileName);
            }
        }

        /// <summary>
        /// Builds the id-1 extra block, or returns null when sizes and offset all stay below
        /// 0xFFFFFFFF. Both sizes go in whenever any value needs 64 bits; the offset goes in only
        /// for central directory records (needHeaderOffset true). An entry at offset 0x100000000
        /// with small sizes gets a 28-byte block in the central directory (4 header bytes plus 24)
        /// and a 20-byte block in its local header.
        /// </summary>
        internal byte[] GetZip64ExtraBlock(bool needHeaderOffset, out bool needSizes, out bool needOffset)
        {
            // Testing with >= sends a value of exactly 0xFFFFFFFF to the block as well, so a real
            // value is never read back as the marker.
            needOffset = this._offset >= 0xffffffffL;
            // needSizes includes needOffset, and FixZip64Value then marks both size fields too, so
            // the reader finds both sizes in the block ahead of the offset.
            needSizes = needOffset || (this.SizeUncompressedLong >= 0xffffffffL) || (this.SizeCompressedLong >= 0xffffffffL);
            if (!(needSizes | needOffset))
            {
                return null;
            }
            using (MemoryStream stream = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    writer.Write((ushort) 1);
                    int val = 0;
                    if (needSizes)
                    {
                        val += 0x10;
                    }
                    if (needOffset && needHeaderOffset)
                    {
                        val += 8;
                    }
                    // Data size is 16 for the two sizes plus 8 for the offset. The write order
                    // below must match the read order in ExtractFromZip64ExtraBlock.
                    writer.Write((short) val);
                    if (needSizes)
                    {
                        writer.Write(this._sizeUncompressed);
                        writer.Write(this._sizeCompressed);
                    }
                    if (needOffset && needHeaderOffset)
                    {
                        writer.Write(this._offset);
                    }
                    writer.Flush();
                    return stream.ToArray();
                }
            }
        }

        /// <summary>
        /// Same test as the null check in GetZip64ExtraBlock, without building the block.
        /// </summary>
        internal bool IsNeedZip64ExtraBlock()
        {
            if ((this.SizeUncompressedLong >= 0xffffffffL) || (this.SizeCompressedLong >= 0xffffffffL))
            {
                return true;
            }
            if (this._offset >= 0xffffffffL)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Byte length in the archive's Encoding, or 0 for null or empty, which matches the writers
        /// skipping empty strings; the count is cast to short.
        /// </summary>
        private short GetStringByteCount(string str)
        {
            if (!string.IsNullOrEmpty(str))
            {
                return (short) this.Encoding.GetByteCount(str);
            }
            return 0;
        }

        /// <summary>
        /// Writes this entry's central directory record at the stream position and returns its
        /// length, so callers can add up the directory size. The layout mirrors
        /// CheckCentralDirectoryEntryHeader: fixed fields, then name, extra block and comment.
        /// </summary>
        internal uint WriteCentralDirectoryEntry(Stream stream)
        {
            bool needSizes;
            bool needOffset;
            byte[] zip64ExtraBlock = this.GetZip64ExtraBlock(true, out needSizes, out needOffset);
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write(CentralDirectoryEntryHeader);
            // Version-made-by is always ZIP64VERSION; version-needed drops to ZIP20VERSION when no
            // extra block is written.
            writer.Write(ZIP64VERSION);
            writer.Write(zip64ExtraBlock != null ? ZIP64VERSION : ZIP20VERSION);
            writer.Write(this._gflag);
            writer.Write(this._storageMethod);
            writer.Write(this._fileTime);
            writer.Write(this._fileDate);
            writer.Write(this._crc);
            // FixZip64Value puts 0xFFFFFFFF here when the real value is in the extra block.
            writer.Write(FixZip64Value(this._sizeCompressed, needSizes));
            writer.Write(FixZip64Value(this._sizeUncompressed, needSizes));
            writer.Write(this.GetStringByteCount(this.FileName));
            writer.Write((short) (zip64ExtraBlock != null ? zip64ExtraBlock.Length : 0));
            writer.Write(this.GetStringByteCount(this.Comment));
            // Disk number start is always 0.
            writer.Write((short) 0);
            writer.Write(this._internalAttributes);
            writer.Write(this._fileAttributes);
            writer.Write(FixZip64Value(this._offset, needOffset));
            if (!string.IsNullOrEmpty(this.FileName))
            {
                writer.Write(this.Encoding.GetBytes(this.FileName));
            }
            if (zip64ExtraBlock != null)
            {
                writer.Write(zip64ExtraBlock);
            }
            if (!string.IsNullOrEmpty(this.Comment))
            {
                writer.Write(this.Encoding.GetBytes(this.Comment));
            }
            // For a 7-byte name, no comment and no block, this is CDIR_HEADER_FIXED_SIZE + 7.
            int size = C1ZipFile.CDIR_HEADER_FIXED_SIZE + this.GetStringByteCount(this.FileName) + this.GetStringByteCount(this.Comment);
            if (zip64ExtraBlock != null)
            {
                size += zip64ExtraBlock.Length;
            }
            return (uint) size;
        }

        /// <summary>
        /// Writes the local header at the stream position and returns its length, LH_SIZE plus name
        /// and block: 37 bytes for a 7-byte name with no block. Once a size or the offset reaches
        /// 0xFFFFFFFF, a 20-byte block is added. A header rewritten in place, as CStream.AddEntry
        /// does, therefore keeps its length only while those values stay on the same side of that
        /// limit.
        /// </summary>
        internal int WriteLocalFileHeader(Stream stream)
        {
            bool needSizes = false;
            bool needOffset = false;
            // Local headers never carry the offset, so needHeaderOffset is false. The sizes still
            // move to the block when only the offset is large.
            byte[] zip64ExtraBlock = this.GetZip64ExtraBlock(false, out needSizes, out needOffset);
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write(LocalFileHeader);
            writer.Write(zip64ExtraBlock != null ? ZIP64VERSION : ZIP20VERSION);
            writer.Write(this._gflag);
            writer.Write(this._storageMethod);
            writer.Write(this._fileTime);
            writer.Write(this._fileDate);
            writer.Write(this._crc);
            writer.Write(FixZip64Value(this._sizeCompressed, needSizes));
            writer.Write(FixZip64Value(this._sizeUncompressed, needSizes));
            writer.Write(this.GetStringByteCount(this.FileName));
            writer.Write((short) (zip64ExtraBlock != null ? zip64ExtraBlock.Length : 0));
            if (!string.IsNullOrEmpty(this.FileName))
            {
                writer.Write(this.Encoding.GetBytes(this.FileName));
            }
            if (zip64ExtraBlock != null)
            {
                writer.Write(zip64ExtraBlock);
            }
            int size = LH_SIZE + this.GetStringByteCount(this.FileName);
            if (zip64ExtraBlock != null)
            {
                size += zip64ExtraBlock.Length;
            }
            return size;
        }

        /// <summary>
        /// Returns the 0xFFFFFFFF marker when the value lives in the extra block. Otherwise it
        /// returns the value cast to 32 bits, which the callers' tests have kept below 0xFFFFFFFF.
        /// </summary>
        private static uint FixZip64Value(long val, bool isNeed)
        {
            if (!isNeed)
            {
                return (uint) val;
            }
            return uint.MaxValue;
        }

        /// <summary>
        /// Sets up a new entry: name with '/' separators, deflate (method 8), flags, and the DOS
        /// stamp of newEntryDate. Attributes default to 0x20 (FileAttributes.Archive) and are
        /// copied from fileName when that file or folder exists. CRC, sizes and offset are left to
        /// the caller.
        /// </summary>
        internal void InitEntryEditMode(string fileName, string entryName, DateTime newEntryDate)
        {
            entryName = FixEntryPath(entryName);
            this._name = entryName;
            this._comment = string.Empty;
            this._storageMethod = 8;
            // SetGeneralFlag reads the parent's current CompressionLevel, Password and Encoding,
            // so these must be set before the entry is created.
            this.SetGeneralFlag();
            this.SetAndCalculateDateTime(newEntryDate);
            this._fileAttributes = 0x20;
            if (fileName != null)
            {
                if (File.Exists(fileName) || Directory.Exists(fileName))
                {
                    FileInfo info = new FileInfo(fileName);
                    this._fileAttributes = (int) info.Attributes;
                }
            }
        }

        public void Remove()
        {
            this._parent.RemoveEntry(this);
        }

        public void Extract(string destFileName)
        {
            this._parent.ExtractEntry(this, destFileName);
        }

        /// <summary>
        /// Opens the entry data through the parent archive; CheckCRC32 shows the caller closing the
        /// stream.
        /// </summary>
        public Stream OpenReader()
        {
            return this._parent.FileStreamForReading(this);
        }

        /// <summary>
        /// Bit 3: CRC and sizes also follow the data in a descriptor. SetGeneralFlag sets it
        /// together with encryption.
        /// </summary>
        internal bool HasDataDescriptor
        {
            get
            {
                return ((this._gflag & 8) != 0);
            }
        }

        public string FileName
        {
            get
            {
                return this._name;
            }
        }

        /// <summary>
        /// Throws ZipFileException above int.MaxValue; SizeUncompressedLong has no such limit.
        /// </summary>
        public int SizeUncompressed
        {
            get
            {
                if (this._sizeUncompressed > 0x7fffffffL)
                {
                    throw new ZipFileException(C1Localizer.GetString(C1ZipFile.errSizeUncompressed), this.FileName);
                }
                return (int) this._sizeUncompressed;
            }
        }

        public int SizeCompressed
        {
            get
            {
                if (this._sizeCompressed > 0x7fffffffL)
                {
                    throw new ZipFileException(C1Localizer.GetString(C1ZipFile.errSizeCompressed), this.FileName);
                }
                return (int) this._sizeCompressed;
            }
        }

        public long SizeUncompressedLong
        {
            get
            {
                return this._sizeUncompressed;
            }
        }

        public long SizeCompressedLong
        {
            get
            {
                return this._sizeCompressed;
            }
        }

        public int CRC32
        {
            get
            {
                return this._crc;
            }
        }

        private System.Text.Encoding Encoding
        {
            get
            {
                return this._parent.Encoding;
            }
        }

        public DateTime Date
        {
            get
            {
                return CalculateDateTime(this._fileDate, this._fileTime);
            }
        }

        public string Comment
        {
            get
            {
                return this._comment;
            }
            // Goes through the parent's SetEntryComment by file name; _comment is not changed
            // here.
            set
            {
                this._parent.SetEntryComment(this.FileName, value);
            }
        }

        public FileAttributes Attributes
        {
            get
            {
                return (FileAttributes) this._fileAttributes;
            }
        }

        public bool IsEncrypted
        {
            get
            {
                return ((this._gflag & 1) != 0);
            }
        }

        /// <summary>
        /// Share of space saved: 1000 bytes stored in 250 give 0.75. An entry that grows when
        /// compressed gives a negative value, and an empty entry gives 0.
        /// </summary>
        public double CompressionRatio
        {
            get
            {
                if (this._sizeUncompressed <= 0L)
                {
                    return 0.0;
                }
                return (1.0 - (((double) this._sizeCompressed) / ((double) this._sizeUncompressed)));
            }
        }

        /// <summary>
        /// Packs the date into DOS fields. Seconds are halved, so 13:45:31 is stored as 0x6DAF and
        /// reads back as 13:45:30. Years before 0x7bc clamp to a year field of 0.
        /// </summary>
        private void SetAndCalculateDateTime(DateTime date)
        {
            int dosYear = Math.Max(date.Year - 0x7bc, 0);
            this._fileDate = (short) ((date.Day + (date.Month << 5)) + (dosYear << 9));
            this._fileTime = (short) (((date.Second >> 1) + (date.Minute << 5)) + (date.Hour << 11));
        }

        /// <summary>
        /// BestSpeed sets bit 2, BestCompression bit 1 and NoCompression both; DefaultCompression
        /// leaves them clear. A non-empty password adds 9, encryption plus data descriptor, and
        /// ReadCryptHeader then checks the high byte of _fileTime instead of the CRC.
        /// </summary>
        private void SetGeneralFlag()
        {
            this._gflag = 0;
            switch (this._parent.CompressionLevel)
            {
                case CompressionLevelEnum.BestSpeed:
                    this._gflag = 4;
                    break;

                case CompressionLevelEnum.BestCompression:
                    this._gflag = 2;
                    break;

                case CompressionLevelEnum.NoCompression:
                    this._gflag = 6;
                    break;
            }
            if (this._parent.Password.Length > 0)
            {
                this._gflag = (short) (this._gflag | 9);
            }
            // Encoding has no == overload, so this compares references, and only the Encoding.UTF8
            // instance itself sets bit 11.
            if (this.Encoding == System.Text.Encoding.UTF8)
            {
                this._gflag = (short) (this._gflag | 0x800);
            }
        }

        /// <summary>
        /// On Windows a\b/c becomes a/b/c. Where both separators are '/', backslashes stay in the
        /// name.
        /// </summary>
        private static string FixEntryPath(string path)
        {
            path = path.Replace(Path.DirectorySeparatorChar, '/');
            return path.Replace(Path.AltDirectorySeparatorChar, '/');
        }
    }

    /// <summary>
    /// Entry list of one archive. The inherited List.Add(C1ZipEntry) only appends to the list, and
    /// CStream.AddEntry uses it after writing the data itself; the overloads below write through
    /// the parent.
    /// </summary>
    [ComVisible(true)]
    public class C1ZipEntryCollection : List<C1ZipEntry>
    {
        private C1ZipFile _parent;

        internal C1ZipEntryCollection(C1ZipFile parent)
        {
            this._parent = parent;
        }

        /// <summary>
        /// pathLevels 0 makes the entry name the bare file name.
        /// </summary>
        public void Add(string fileName)
        {
            this.Add(fileName, 0);
        }

        public void Add(string[] fileNames)
        {
            foreach (string fileName in fileNames)
            {
                this.Add(fileName, 0);
            }
        }

        public void Add(string fileName, int pathLevels)
        {
            string entryName = GetEntryPath(fileName, pathLevels);
            this.Add(fileName, entryName);
        }

        /// <summary>
        /// Stamps the entry with the source's last write time, or DateTime.Now when fileName is
        /// null or missing; the next overload then throws for a missing source.
        /// </summary>
        public void Add(string fileName, string entryName)
        {
            DateTime lastWriteTime = ((fileName != null) && (File.Exists(fileName) || Directory.Exists(fileName))) ? File.GetLastWriteTime(fileName) : DateTime.Now;
            this.Add(fileName, entryName, lastWriteTime);
        }

        public void Add(string fileName, string entryName, DateTime dateTime)
        {
            // The self-check compares path strings ignoring case, before the file system is asked.
            if (string.Equals(fileName, this._parent.FileName, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException(C1Localizer.GetString("Can't add a zip file to itself."));
            }
            bool isFile = File.Exists(fileName);
            bool isFolder = !isFile && Directory.Exists(fileName);
            if (!isFile && !isFolder)
            {
                throw new FileNotFoundException(string.Format(C1Localizer.GetString("File not found: '{0}'."), fileName));
            }
            this._parent.AddFile(fileName, entryName, dateTime);
        }

        /// <summary>
        /// A FileStream supplies its file's last write time; any failure reading it falls back to
        /// DateTime.Now.
        /// </summary>
        public void Add(Stream stream, string entryName)
        {
            DateTime now = DateTime.Now;
            if (stream is FileStream)
            {
                try
                {
                    string name = ((FileStream) stream).Name;
                    if ((name != null) && (File.Exists(name) || Directory.Exists(name)))
                    {
                        now = File.GetLastWriteTime(name);
                    }
                }
                catch
                {
                }
            }
            this.Add(stream, entryName, now);
        }

        public void Add(Stream stream, string entryName, DateTime dateTime)
        {
            this._parent.AddStream(stream, entryName, dateTime);
        }

        public void AddFolder(string path)
        {
            this.AddFolder(path, "*.*", true, 0);
        }

        public void AddFolder(string path, string searchPattern)
        {
            this.AddFolder(path, searchPattern, true, 0);
        }

        public void AddFolder(string path, string searchPattern, bool includeSubfolders)
        {
            this.AddFolder(path, searchPattern, includeSubfolders, 0);
        }

        /// <summary>
        /// level is the depth below the starting folder and the number of parent folder names each
        /// entry keeps. Say start folder R holds a/b.txt and an empty folder e. Then b.txt is added
        /// at level 1 as a, separator, b.txt, and e, being empty at level 1, is added itself at
        /// level 0 as e. The starting folder's own name never appears, and an empty starting folder
        /// adds nothing.
        /// </summary>
        private void AddFolder(string path, string searchPattern, bool includeSubfolders, int level)
        {
            // searchPattern filters only files, so every subfolder is visited. A subfolder with no
            // matching files and no subfolders is added as a folder entry.
            string[] files = Directory.GetFiles(path, searchPattern);
            string[] directories = Directory.GetDirectories(path);
            if (((files.Length == 0) && (directories.Length == 0)) && (level > 0))
            {
                this.Add(path, level - 1);
            }
            foreach (string fileName in files)
            {
                this.Add(fileName, level);
            }
            if (includeSubfolders)
            {
                foreach (string folder in directories)
                {
                    this.AddFolder(folder, searchPattern, true, level + 1);
                }
            }
        }

        /// <summary>
        /// Extracts every entry below path and recreates folders from the entry names. Each
        /// target's full path must start with the full destination plus separator, so a name like
        /// ../x throws ZipFileException, and entries extracted before it stay on disk. An empty
        /// path means the current folder.
        /// </summary>
        public void ExtractFolder(string path)
        {
            string root = System.IO.Path.GetFullPath(string.IsNullOrEmpty(path) ? "." : path);
            // The trailing separator keeps a sibling such as out2 from passing the check for out.
            if (!root.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
            {
                root = root + System.IO.Path.DirectorySeparatorChar;
            }
            foreach (C1ZipEntry entry in this)
            {
                string fileName = entry.FileName;
                string folder = System.IO.Path.Combine(path, System.IO.Path.GetDirectoryName(fileName));
                string entryName = System.IO.Path.GetFileName(fileName);
                string target = System.IO.Path.GetFullPath(System.IO.Path.Combine(folder, entryName));
                if (!target.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                {
                    throw new ZipFileException(C1Localizer.GetString("Invalid index or entry name."), fileName);
                }
                if (!System.IO.Directory.Exists(folder))
                {
                    System.IO.Directory.CreateDirectory(folder);
                }
                // Extraction goes by name, so with names equal apart from case, the first match is
                // extracted each time.
                this.Extract(entry.FileName, System.IO.Path.Combine(folder, entryName));
            }
        }

        public void Remove(int index)
        {
            this._parent.RemoveEntry(index);
        }

        public void Remove(string fileName)
        {
            this.Remove(this.IndexOf(fileName));
        }

        public void Remove(int[] indices)
        {
            this._parent.RemoveEntries(indices);
        }

        /// <summary>
        /// All names are looked up before anything is removed; an unknown name becomes -1 in the
        /// array.
        /// </summary>
        public void Remove(string[] entryNames)
        {
            int[] indices = new int[entryNames.Length];
            for (int i = 0; i < entryNames.Length; i++)
            {
                indices[i] = this.IndexOf(entryNames[i]);
            }
            this.Remove(indices);
        }

        /// <summary>
        /// Unknown names reach this as index -1 and throw IndexOutOfRangeException.
        /// </summary>
        public void Extract(int index, string destFileName)
        {
            if (string.Equals(destFileName, this._parent.FileName, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException(C1Localizer.GetString("Can't extract entry over parent zip file."), destFileName);
            }
            if ((index < 0) || (index >= this.Count))
            {
                throw new IndexOutOfRangeException(C1Localizer.GetString("Invalid index or entry name."));
            }
            this._parent.ExtractEntry(index, destFileName);
        }

        public void Extract(string entryName, string destFileName)
        {
            this.Extract(this.IndexOf(entryName), destFileName);
        }

        /// <summary>
        /// The destination is the archive's own folder plus the entry's bare file name: entry
        /// docs/r.txt of d/a.zip goes to d/r.txt. An archive path without a folder puts the file in
        /// the current folder, and an invalid index fails at Entries[index] first.
        /// </summary>
        public void Extract(int index)
        {
            string directoryName = (this._parent.FileName.Length > 0) ? System.IO.Path.GetDirectoryName(this._parent.FileName) : string.Empty;
            if (directoryName.Length > 0)
            {
                directoryName = directoryName + System.IO.Path.DirectorySeparatorChar;
            }
            directoryName = directoryName + System.IO.Path.GetFileName(this._parent.Entries[index].FileName);
            this.Extract(index, directoryName);
        }

        public void Extract(string entryName)
        {
            this.Extract(this.IndexOf(entryName));
        }

        public bool Contains(string name)
        {
            if (this.IndexOf(name) >= 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Linear search for the first entry whose name matches with ordinal comparison ignoring
        /// case; -1 when none does.
        /// </summary>
        public int IndexOf(string name)
        {
            for (int i = 0; i < this.Count; i++)
            {
                string fileName = base[i].FileName;
                if (string.Equals(name, fileName, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Stamps the entry with DateTime.Now at the time of the call.
        /// </summary>
        public Stream OpenWriter(string entryName, bool useMemory)
        {
            return this._parent.FileStreamForWriting(entryName, DateTime.Now, useMemory);
        }

        public Stream OpenWriter(string entryName, DateTime dateTime, bool useMemory)
        {
            return this._parent.FileStreamForWriting(entryName, dateTime, useMemory);
        }

        /// <summary>
        /// Returns null for an unknown name instead of throwing.
        /// </summary>
        public C1ZipEntry this[string name]
        {
            get
            {
                int index = this.IndexOf(name);
                if (index >= 0)
                {
                    return base[index];
                }
                return null;
            }
        }

        /// <summary>
        /// Puts level parent folder names in front of the file name, joined with the platform
        /// separator: for .../x/y/f.txt at level 2 the result is x, y and f.txt joined that way.
        /// level must not exceed the number of folders above fileName, since Parent is null at the
        /// root.
        /// </summary>
        internal static string GetEntryPath(string fileName, int level)
        {
            string entryName = Path.GetFileName(fileName);
            DirectoryInfo info = new DirectoryInfo(fileName);
            for (int i = 0; i < level; i++)
            {
                entryName = string.Format("{0}{1}{2}", info.Parent.Name, Path.DirectorySeparatorChar, entryName);
                info = info.Parent;
            }
            return entryName;
        }
    }

    /// <summary>
    /// Carries data between callers and the archive stream through the zip password cipher: Read
    /// decrypts after reading and Write encrypts before writing. The keys advance with every byte,
    /// so data must flow in order from where the keys were set. Seek and Position pass through
    /// without touching the keys.
    /// </summary>
    internal class C1ZipReaderFileStream : Stream
    {
        private Stream _underlyingStream;
        private C1ZipFile _zf;
        private C1ZipEntry _entry;
        /// <summary>
        /// Copied from the archive when the stream is made, so later changes to Password don't
        /// reach it.
        /// </summary>
        private string _defaultPassword;
        private uint[] _zipCryptKeys;
        private long _crc;
        private IChecksum _checksum;
        internal const int pwdByteCount = 12;

        internal C1ZipReaderFileStream(C1ZipEntry entry, Stream underlyingStream)
        {
            this._zipCryptKeys = new uint[3];
            this._underlyingStream = underlyingStream;
            this._entry = entry;
            this._zf = entry._parent;
            this._defaultPassword = this._zf.Password;
            this._checksum = new Crc32();
        }

        /// <summary>
        /// Closing this wrapper also closes the archive stream.
        /// </summary>
        public override void Close()
        {
            this._underlyingStream.Close();
        }

        public override void Flush()
        {
            this._underlyingStream.Flush();
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            return this._underlyingStream.Seek(offset, origin);
        }

        public override void SetLength(long value)
        {
            this._underlyingStream.SetLength(value);
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            count = this._underlyingStream.Read(buffer, offset, count);
            this.Decrypt(buffer, offset, count);
            return count;
        }

        /// <summary>
        /// Encrypts the caller's buffer in place, so after the call it holds the encrypted bytes.
        /// </summary>
        public override void Write(byte[] buffer, int offset, int count)
        {
            this.Encrypt(buffer, offset, count);
            this._crc = this._checksum.Update(this._crc, buffer, offset, count);
            this._underlyingStream.Write(buffer, offset, count);
        }

        public override bool CanRead
        {
            get
            {
                return this._underlyingStream.CanRead;
            }
        }

        public override bool CanWrite
        {
            get
            {
                return this._underlyingStream.CanWrite;
            }
        }

        public override bool CanSeek
        {
            get
            {
                return this._underlyingStream.CanSeek;
            }
        }

        public override long Length
        {
            get
            {
                return this._underlyingStream.Length;
            }
        }

        public override long Position
        {
            get
            {
                return this._underlyingStream.Position;
            }
            set
            {
                this._underlyingStream.Position = value;
            }
        }

        /// <summary>
        /// Resets the keys from the password and reads the 12-byte header from the current
        /// position, which must be the start of the entry data. On true, the keys are ready to
        /// decrypt the data that follows.
        /// </summary>
        internal bool CheckPassword()
        {
            this.InitCryptKeys();
            return this.ReadCryptHeader();
        }

        internal void Decrypt(byte[] buff, int offset, int count)
        {
            for (int i = 0; i < count; i++)
            {
                buff[offset + i] = this.DecryptByte(buff[offset + i]);
            }
        }

        /// <summary>
        /// Takes the next key byte first, then advances the keys with the plain byte. DecryptByte
        /// does the same with the byte it decrypts, so both directions stay in step.
        /// </summary>
        internal byte EncryptByte(byte value)
        {
            byte keyByte = this.DecryptByte();
            this.UpdateCryptKeys((char) value);
            return (byte) (value ^ keyByte);
        }

        internal void Encrypt(byte[] buffer, int offset, int count)
        {
            for (int i = 0; i < count; i++)
            {
                buffer[offset + i] = this.EncryptByte(buffer[offset + i]);
            }
        }

        /// <summary>
        /// Fills the 12-byte header with ten random bytes, then bits 16-23 and 24-31 of
        /// crcForCrypting, all encrypted with keys freshly set from the password. CStream passes
        /// the DOS time shifted left 16, so the last byte is the time's high byte, the byte
        /// ReadCryptHeader checks for entries with a data descriptor.
        /// </summary>
        internal void WriteCrypthead(long crcForCrypting, byte[] crypthead)
        {
            this.InitCryptKeys();
            using (RandomNumberGenerator random = RandomNumberGenerator.Create())
            {
                byte[] randomBytes = new byte[4];
                for (int i = 0; i < 10; i++)
                {
                    random.GetBytes(randomBytes);
                    int randomValue = BitConverter.ToInt32(randomBytes, 0) & int.MaxValue;
                    // Uses bits 6-13 of the random value and falls back to its low byte when those
                    // are zero.
                    byte headerByte = (byte) (randomValue >> 6);
                    if (headerByte == 0)
                    {
                        headerByte = (byte) randomValue;
                    }
                    crypthead[i] = this.EncryptByte(headerByte);
                }
            }
            byte checkByte = (byte) ((crcForCrypting >> 0x10) & 0xffL);
            crypthead[10] = this.EncryptByte(checkByte);
            checkByte = (byte) ((crcForCrypting >> 0x18) & 0xffL);
            crypthead[11] = this.EncryptByte(checkByte);
        }

        /// <summary>
        /// Starts the three keys from fixed values and feeds every password character through
        /// UpdateCryptKeys; an empty password leaves the start values.
        /// </summary>
        private void InitCryptKeys()
        {
            this._zipCryptKeys[0] = 0x12345678;
            this._zipCryptKeys[1] = 0x23456789;
            this._zipCryptKeys[2] = 0x34567890;
            for (int i = 0; i < this._defaultPassword.Length; i++)
            {
                this.UpdateCryptKeys(this._defaultPassword[i]);
            }
        }

        /// <summary>
        /// Key 0 takes a CRC step with the character. Key 1 adds key 0's low byte and is then
        /// multiplied by 0x8088405 plus 1, wrapping modulo 2^32 in the default unchecked context.
        /// Key 2 takes a CRC step with key 1's top byte.
        /// </summary>
        private void UpdateCryptKeys(char charValue)
        {
            this._zipCryptKeys[0] = UpdateCrc(this._zipCryptKeys[0], charValue);
            this._zipCryptKeys[1] = this._zipCryptKeys[1] + (this._zipCryptKeys[0] & 0xff);
            this._zipCryptKeys[1] = (this._zipCryptKeys[1] * 0x8088405) + 1;
            charValue = (char) (this._zipCryptKeys[1] >> 0x18);
            this._zipCryptKeys[2] = UpdateCrc(this._zipCryptKeys[2], charValue);
        }

        /// <summary>
        /// One table-driven CRC step: the low byte of crc XOR value picks the table entry, which is
        /// XORed with crc shifted right 8. A character above 0xFF counts only by its low byte.
        /// </summary>
        private static uint UpdateCrc(uint crc, char value)
        {
            return Crc32.CrcTable[((int) crc ^ value) & 0xff] ^ (crc >> 8);
        }

        /// <summary>
        /// Decrypts the 12 header bytes to advance the keys, then checks only the last one: against
        /// the high byte of _fileTime when the entry has a data descriptor, else against the top
        /// byte of the CRC.
        /// </summary>
        private bool ReadCryptHeader()
        {
            byte lastByte = 0;
            byte[] buffer = new byte[0x40000];
            this._underlyingStream.Read(buffer, 0, pwdByteCount);
            for (int i = 0; i < pwdByteCount; i++)
            {
                lastByte = this.DecryptByte(buffer[i]);
            }
            if (this._entry.HasDataDescriptor)
            {
                return (((byte) (this._entry._fileTime >> 8)) == lastByte);
            }
            return (((byte) (this._entry._crc >> 0x18)) == lastByte);
        }

        /// <summary>
        /// Next key-stream byte, from the low 16 bits of key 2 with bit 1 forced on; the keys
        /// themselves are not changed.
        /// </summary>
        private byte DecryptByte()
        {
            uint key = (this._zipCryptKeys[2] & 0xffff) | 2;
            return (byte) ((key * (key ^ 1)) >> 8);
        }

        /// <summary>
        /// Decrypts one byte and advances the keys with the plain result.
        /// </summary>
        private byte DecryptByte(byte abyte)
        {
            abyte = (byte) (abyte ^ this.DecryptByte());
            this.UpdateCryptKeys((char) abyte);
            return abyte;
        }
    }
}
