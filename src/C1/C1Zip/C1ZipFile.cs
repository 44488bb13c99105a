namespace C1.C1Zip
{
	using System;
	using System.IO;
	using System.Text;
	using System.Collections.Generic;
	using System.Runtime.InteropServices;

	/// <summary>
	/// Provides Zip file manipulation methods.
	/// </summary>
	[ComVisible(true)]
	public class C1ZipFile : IDisposable
	{
		#region fields

		// constants
		internal const int BUFFER_SIZE = 256 * 1024;
		internal const int EOCD_FIXED_SIZE = 22;
		internal const char SEPARATOR_CHAR = '/';
		internal static byte[] EOCD_SIGNATURE = new byte[] { 0x50, 0x4b, 0x05, 0x06 };
		internal static byte[] ZIP64_EOCD_SIGNATURE = new byte[] { 0x50, 0x4b, 0x06, 0x06 };
		internal static byte[] ZIP64_LOCATOR_SIGNATURE = new byte[] { 0x50, 0x4b, 0x06, 0x07 };
		internal const string errSizeUncompressed = "Size is too large to be represented as an Int32, use SizeUncompressedLong instead.";
        internal const string errSizeCompressed = "Size is too large to be represented as an Int32, use SizeCompressedLong instead.";
        internal const string errLength = "Length is too large to be represented as an Int32, use LengthLong instead.";
        internal const string errPosition = "Position is too large to be represented as an Int32, use PositionLong instead.";

		// central directory
		internal uint _cdirSizeBytes;
		internal long _cdirOffsetBytes;
		internal uint _prefixSize;

		// fields
		internal string _fileName;
		internal string _comment;
		internal string _password;
		internal bool _overwriteReadOnly;
		internal bool _overwriteHidden;
		internal bool _overwriteSystem;

		internal CompressionLevelEnum _compressionLevel;
		internal C1ZipEntryCollection _entries;

		internal Stream _stream;

		internal int _memThreshold;
		internal string _tempFile;

		private ZipProgressEventHandler _progressHandlers;

	    private bool _utf8Encoding;

        // temp data buffer
        internal byte[] _dataBuffer = new byte[BUFFER_SIZE];

        #endregion

        #region events

        /// <summary>Fires before and after reading or writing operations.</summary>
        public event ZipProgressEventHandler Progress
        {
            add
            {
                // Lock-free add and remove: the new delegate is stored only if the field hasn't
                // changed since it was read. Otherwise the loop retries with the current value.
                ZipProgressEventHandler handlers = _progressHandlers;
                ZipProgressEventHandler oldValue;
                do
                {
                    oldValue = handlers;
                    ZipProgressEventHandler newValue = (ZipProgressEventHandler)Delegate.Combine(oldValue, value);
                    handlers = System.Threading.Interlocked.CompareExchange<ZipProgressEventHandler>(ref _progressHandlers, newValue, oldValue);
                }
                while ((object)handlers != (object)oldValue);
            }
            remove
            {
                ZipProgressEventHandler handlers = _progressHandlers;
                ZipProgressEventHandler oldValue;
                do
                {
                    oldValue = handlers;
                    ZipProgressEventHandler newValue = (ZipProgressEventHandler)Delegate.Remove(oldValue, value);
                    handlers = System.Threading.Interlocked.CompareExchange<ZipProgressEventHandler>(ref _progressHandlers, newValue, oldValue);
                }
                while ((object)handlers != (object)oldValue);
            }
        }

		#endregion

		#region ** constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="C1ZipFile"/>.
		/// </summary>
		public C1ZipFile()
		{
			_compressionLevel = CompressionLevelEnum.DefaultCompression;
			_fileName = string.Empty;
			_comment = string.Empty;
			_password = string.Empty;

			_entries = new C1ZipEntryCollection(this);
            _memThreshold = 1024 * 512;
            _tempFile = null;
			_stream = null;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="C1ZipFile"/> class with the specified file.
		/// </summary>
		/// <param name="fileName">The name of the existing or new Zip file.</param>
		/// <param name="create">Indicates whether a new Zip file should be created.</param>
		public C1ZipFile(string fileName, bool create)
			: this()
		{
			if (create)
			{
				Create(fileName);
			}
			else
			{
				Open(fileName);
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="C1ZipFile"/> class with the specified file.
		/// </summary>
		/// <param name="fileName">The name of the Zip file.</param>
		public C1ZipFile(string fileName)
			: this(fileName, false)
		{ }

		/// <summary>
		/// Initializes a new instance of the <see cref="C1ZipFile"/> class with the specified stream.
		/// </summary>
		/// <param name="stream">The existing or new stream containing Zip file data.</param>
		/// <param name="create">Indicates whether a new Zip file should be created on the stream.</param>
		public C1ZipFile(Stream stream, bool create)
			: this()
		{
			if (create)
			{
				Create(stream);
			}
			else
			{
				Open(stream);
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="C1ZipFile"/> class with the specified stream.
		/// </summary>
		/// <param name="stream">The stream containing Zip file data.</param>
		public C1ZipFile(Stream stream)
			: this(stream, false)
		{ }

		#endregion

		#region ** IDisposable

		void IDisposable.Dispose()
		{
			CloseBatch();
		}
		#endregion

		#region Object Model

		/// <summary>
		/// Opens an existing Zip file, or creates a new file if the
		/// specified file is not found on the disk.
		/// </summary>
		/// <param name="fileName">The name of the Zip file.</param>
		public void Open(string fileName)
		{
			// create new file if doesn't exist
			if (!File.Exists(fileName))
			{
				Create(fileName);
				return;
			}

			// open existing file
            Stream stream = null;
            try
            {
                // Only the central directory is loaded; the file is closed right afterwards unless
                // batch mode holds a stream.
                stream = FileStreamForReading(fileName, true, true);
            }
            finally
            {
                // Closes the file unless batch mode holds it open.
                CloseStream(stream);
            }
		}

		/// <summary>
		/// Creates a new Zip file on the stream.
		/// </summary>
		/// <param name="fileName">The name of the Zip file.</param>
		public void Create(string fileName)
		{
			// close old file
			Close();

			// create new file
			using (FileStream stream = new FileStream(fileName, FileMode.Create))
                WriteCentralDirectory(stream);
			_fileName = fileName;
		}

		/// <summary>
		/// Opens an existing Zip file from a stream.
		/// </summary>
		/// <param name="stream">The stream containing Zip file data.</param>
		public void Open(Stream stream)
		{
			// reset state
			Close();
			// Any earlier batch stream is closed before this stream takes its place. The caller
			// owns the new stream, and CloseBatch will later close it.
			CloseBatch();

			// read Zip file data
            ReadZipFile(stream, true);
			_stream = stream;
		}

		/// <summary>
		/// Creates a new Zip file in a stream.
		/// </summary>
		/// <param name="stream">The stream containing Zip file data.</param>
		public void Create(Stream stream)
		{
			// reset state
			Close();
			CloseBatch();

			// create new stream
			WriteCentralDirectory(stream);
			_stream = stream;
		}

		/// <summary>
		/// Closes this instance of <see cref="C1ZipFile"/> and resets the state of the object.
		/// </summary>
		public void Close()
		{
			// reset fields
			_cdirSizeBytes = 0;
			_cdirOffsetBytes = 0;
            _prefixSize = 0;
			_fileName = string.Empty;
			_comment = string.Empty;
			_password = string.Empty;
			_entries.Clear();
		}

		/// <summary>
		/// Refreshes this instance of <see cref="C1ZipFile"/>.
		/// This method can be used to scan the Zip file for modified, new or removed entries.
		/// </summary>
		public void Refresh()
		{
			Open(_fileName);
		}

		/// <summary>
		/// Gets the name of the Zip file associated with this instance of <see cref="C1ZipFile"/>.
		/// </summary>
		public string FileName
		{
			get { return _fileName; }
		}

		/// <summary>
		/// Sets or gets the password used to open encrypted Zip entries.
		/// If the file was created entirely by code, it is NOT encrypted 
		/// and does NOT need a password.
		/// </summary>
		public string Password
		{
			get { return _password; }
			set { _password = value != null ? value : string.Empty; }
		}

		/// <summary>
		/// Sets or gets a string comment associated with the Zip file.
		/// </summary>
		public string Comment
		{
			// Setting the comment rewrites the central directory in place. It first truncates the
			// old directory and end record so the new ones are written where they were.
			get { return _comment; }
			set
			{
				Stream stream = null;
                try
                {
                    stream = FileStreamForReading(FileName);
                    // The value is cut before being stored, so the new comment goes into the
                    // freshly written end record.
                    stream.SetLength(_prefixSize + _cdirOffsetBytes);
                    if (value == null) value = string.Empty;
                    _comment = value;
                    WriteCentralDirectory(stream);
                }
                finally
                {
                    CloseStream(stream);
                }
			}
		}

		/// <summary>
		/// Sets or gets the default <see cref="CompressionLevelEnum"/> to be used for newly
		/// added Zip file entries.
		/// </summary>
		public CompressionLevelEnum CompressionLevel
		{
			get { return _compressionLevel; }
			set { _compressionLevel = value; }
		}

		/// <summary>
		/// Gets the collection of <see cref="C1ZipEntry"/> objects contained in this Zip file.
		/// </summary>
		public C1ZipEntryCollection Entries
		{
			get { return _entries; }
		}

		/// <summary>
		/// Determines whether a specified disk file can be opened as a Zip archive.
		/// </summary>
		/// <param name="fileName">The name of the file to be checked.</param>
		/// <returns><c>true</c> if the specified file can be opened as a Zip file, <c>false</c> otherwise.</returns>
		public static bool IsZipFile(string fileName)
		{
			// must exist
			if (!File.Exists(fileName))
				return false;

			// open the zip file
			try
			{
				C1ZipFile zip = new C1ZipFile();
				zip.Open(fileName);
				return true;
			}
			catch
			{ // can't open the file
				return false;
			}
		}

		/// <summary>
		/// Determines whether a specified stream is a Zip file. If we can open this stream using the C1ZipFile constructor then method returns true.
		/// </summary>
		/// <param name="stream">The stream to be checked.</param>
		/// <returns><c>true</c> if the specified stream is a Zip file, <c>false</c> otherwise.</returns>
		public static bool IsZipFile(Stream stream)
		{
			// stream must exists
			if (stream == null || stream.Length < EOCD_FIXED_SIZE || !stream.CanSeek) 
				return false;

			// Open moves the stream while parsing. The caller's position is restored whatever the
			// result.
			long position = stream.Position;

			// open the zip file
			try
			{
				C1ZipFile zip = new C1ZipFile();
				// Open keeps this stream as the batch stream of a throw-away instance, and that
				// instance is never disposed, so the caller's stream stays open.
				zip.Open(stream);
				return true;
			}
			catch
			{ // can't open the file
				return false;
			}
			finally
			{
				stream.Position = position;
			}
		}

		/// <summary>
		/// Gets or sets value indicating whether read-only existing files should be overwritten on
        /// extraction without asking.
		/// </summary>
		public bool OverwriteReadOnly
		{
			get { return _overwriteReadOnly; }
			set { _overwriteReadOnly = value; }
		}

        /// <summary>
		/// Gets or sets value indicating whether hidden existing files should be overwritten on
        /// extraction without asking.
        /// </summary>
		public bool OverwriteHidden
		{
			get { return _overwriteHidden; }
			set { _overwriteHidden = value; }
		}
		/// <summary>
        /// Gets or sets value indicating whether system attribute existing files should be overwritten on
        /// extraction without asking.
        /// </summary>
        public bool OverwriteSystem
		{
			get { return _overwriteSystem; }
			set { _overwriteSystem = value; }
		}
        /// <summary>
        /// C1ZipFile will use UTF-8 encoding to decode comments and names of newly-added entries.
		/// </summary>
        public bool UseUtf8Encoding
        {
            get { return _utf8Encoding; }
            set { _utf8Encoding = value; }
        }
        internal Encoding Encoding
        {
            get 
            {
                // The global ZipEncoding is used unless UTF-8 is requested for this instance.
                if (!UseUtf8Encoding) return ZipEncoding.Encoding;
                return Encoding.UTF8;
            }
        }
		/// <summary>
		/// Opens batch mode to improve performance for multiple consequent additions.
		/// </summary>
		public void OpenBatch()
		{
			// Batch mode keeps one stream open across many changes, so each change doesn't reopen
			// and reparse the file.
			CloseBatch();
            _stream = FileStreamForReading(FileName);
        }
        /// <summary>
		/// Close batch mode to write compressed data and release locks.
		/// </summary>
        public void CloseBatch()
		{
			if (_stream != null)
			{
				_stream.Close();
				_stream = null;
			}
		}

		/// <summary>
		/// Gets or sets the size of the files above which the data is written to disk as data is being added to the archive .
		/// </summary>
        public int MemoryThreshold
        {
            get { return _memThreshold; }
            set { _memThreshold = value; }
        }
		/// <summary>
		/// Get or set name of the temp file used when data of added files is big enough.
		/// </summary>
        public string TempFileName
        {
            get { return _tempFile; }
            set { _tempFile = value; }
        }

		#endregion

		#region ** static members

		internal static bool CheckZipFileSignature(string fileName)
		{
			if (!File.Exists(fileName))
				throw new FileNotFoundException("File not found.", fileName);
			using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				if (fs.Length < ZIP_FILE_SIGNATURE_LENGTH) return false;
				byte[] sig = new byte[ZIP_FILE_SIGNATURE_LENGTH];
				int count = sig.Length;
				for (int i = 0; count > 0; )
				{
					int read = fs.Read(sig, i, count);
					count -= read;
					i += read;
				}
				// BitConverter.ToString renders the bytes as dash-separated hex pairs, which is
				// the form ZIP_FILE_SIGNATURE uses.
				string s = BitConverter.ToString(sig);
				return s == ZIP_FILE_SIGNATURE;
			}
		}

		internal void AddFile(string fileName, string entryName, DateTime date)
		{
			if (File.Exists(fileName))
			{
				using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
				{
					AddStream(fs, entryName, date);
				}
			}
			else if (Directory.Exists(fileName))
			{
				FileStreamForWriting(fileName, entryName, date, true).Close();
			}
			else
			{
				throw new FileNotFoundException(string.Format(C1Localizer.GetString("File not found: '{0}'."), fileName));
			}
		}

		internal void AddStream(Stream stream, string entryName, DateTime date)
		{
			// check Zip file
			if ((FileName == null || FileName.Length == 0)
				&& _stream == null)
				throw new ArgumentException(C1Localizer.GetString("Zip file is not open."));

			// try to determine source file name
			string fileName = null;
			FileStream fs = stream as FileStream;
			if (fs != null)
			{
				try
				{ // may not be an actual file (IsolatedStorageFileStream)
					fileName = fs.Name;
				}
				catch
				{
				}
			}

			// decide whether we should use memory
			bool useMemory = stream.Length < _memThreshold;

			// open stream in the Zip file
			using (Stream dst = this.FileStreamForWriting(fileName, entryName, date, useMemory))
			{
				// add content
				if (!CopyStream(dst, stream, long.MaxValue, entryName))
				{ // cancelled?
					((CStream)dst).Cancel();
				}
			}
		}

		internal void RemoveEntry(C1ZipEntry entry)
		{
			RemoveEntry(_entries.IndexOf(entry));
		}

		internal void RemoveEntry(int index)
		{
			// check Zip file
			if ((FileName == null || FileName.Length == 0)
				&& _stream == null)
				throw new ArgumentException(C1Localizer.GetString("Zip file is not open."));

			// check index
			if (index < 0 || index >= Entries.Count)
				throw new IndexOutOfRangeException(C1Localizer.GetString("Invalid index or entry name."));

			// open Zip file
			Stream stream = null;
            try
            {
                stream = FileStreamForReading(FileName);
                // The old central directory is cut off first, so entry data becomes the tail of
                // the stream for DeleteEntryFromStream.
                stream.SetLength(_prefixSize + _cdirOffsetBytes);

                // remove entry from stream
                long removedBytes = DeleteEntryFromStream(stream, index);

                // remove entry from entries
                _entries.RemoveAt(index);

                // adjust offsets of data in remaining entries
                C1ZipEntryCollection entries = Entries;
                // Only entries after the removed one move down. Earlier offsets don't change.
                for (int i = index; i < entries.Count; i++)
                {
                    entries[i]._offset -= removedBytes;
                }

                // update central directory
                WriteCentralDirectory(stream);
            }
            finally
            {
                CloseStream(stream);
            }
		}

		internal void RemoveEntries(int[] indexes)
		{
			// sort indices
			int[] indices = (int[])indexes.Clone();
			// Entries are removed from the highest index to the lowest, so removing one never
			// shifts the index of another that is still waiting. Sorting a copy leaves the
			// caller's array untouched.
			Array.Sort(indices);
 
			// open Zip file
			Stream stream = null;
            try
            {
                stream = FileStreamForReading(FileName);
                stream.SetLength(_prefixSize + _cdirOffsetBytes);

                // loop removing entries: not efficient, but easy to implement
                int prevIndex = -1;
                C1ZipEntryCollection entries = Entries;
                for (int i = indices.Length - 1; i >= 0; i--)
                {
                    // remove entry from stream
                    int index = indices[i];
                    // Out-of-range indices are skipped. After sorting, duplicates sit next to each
                    // other, so comparing with the previous index is enough to skip them.
                    if (index >= 0 && index < entries.Count
                       && index != prevIndex)
                    {
                        prevIndex = index;
                        long removedBytes = DeleteEntryFromStream(stream, index);

                        // remove entry from entries
                        _entries.RemoveAt(index);

                        // adjust offsets of data in remaining entries
                        for (int e = index; e < entries.Count; e++)
                        {
                            entries[e]._offset -= removedBytes;
                        }
                    }
                }

                // update central directory
                WriteCentralDirectory(stream);
            }
            finally
            {
                CloseStream(stream);
            }
		}

		internal void ExtractEntry(int index, string fileName)
		{
			ExtractEntry(Entries[index], fileName);
		}

		internal void ExtractEntry(C1ZipEntry entry, string fileName)
		{
			// figure out destination
			string path = Path.GetDirectoryName(fileName);
			if (path.Length > 0 && !Directory.Exists(path))
				throw new DirectoryNotFoundException(C1Localizer.GetString("Invalid destination folder: ") + path);

			// handle 'extract to folder' case
			if (0 == Path.GetFileName(fileName).Length)
			{
				fileName = Path.Combine(path, Path.GetFileName(entry.FileName));
			}

			// deal with existing conflicting files
			if (File.Exists(fileName))
			{
                // check attributes
 				FileInfo fi = new FileInfo(fileName);
				FileAttributes attributes = fi.Attributes;
				bool isReadOnly = (0 != (attributes & FileAttributes.ReadOnly));
				bool isHidden = (0 != (attributes & FileAttributes.Hidden));
				bool isSystem = (0 != (attributes & FileAttributes.System));

                // check whether read-only/hidden files can be overwritten
				if (isReadOnly && !OverwriteReadOnly)
				{
					throw new UnauthorizedAccessException(C1Localizer.GetString("Cannot overwrite read-only file."));
				}
				if (isHidden && !OverwriteHidden)
				{
					throw new UnauthorizedAccessException(C1Localizer.GetString("Cannot overwrite hidden file."));
				}
                if (isSystem && !OverwriteSystem)
                {
                    throw new UnauthorizedAccessException(C1Localizer.GetString("Cannot overwrite system file."));
                }
				// allow overwriting
				if (isReadOnly)
				{
					// The read-only, hidden and system flags are cleared so the FileStream can be
					// opened for overwriting. The entry's own attributes are set back after
					// extraction.
					attributes &= ~FileAttributes.ReadOnly;
				}
				if (isHidden)
				{
					attributes &= ~FileAttributes.Hidden;
				}
				if (isSystem)
                {
					attributes &= ~FileAttributes.System;
				}
				if (fi.Attributes != attributes)
				{
					try
					{
						fi.Attributes = attributes;
					}
					catch { } // some file systems don't allow changing attributes
				}
			}

			// extract file
			if ((entry._fileAttributes & 16) != 0)
			{
				if (!Directory.Exists(fileName))
				{
					Directory.CreateDirectory(fileName);
				}
			}
			else
			{
				Stream dst = null, src = null;
				try
				{
					// open extracted file
					dst = new FileStream(fileName, FileMode.Create, FileAccess.Write);

					// open entry for reading
					src = this.FileStreamForReading(entry);

					// copy stream
					if (!CopyStream(dst, src, entry.SizeUncompressedLong, fileName))
					{ // cancelled?
                        dst.Close();
						File.Delete(fileName);
					}
				}
				catch (Exception x)
				{ // cleanup
					if (dst != null)
					{
						dst.Close();
						File.Delete(fileName);
					}
					// Rethrowing with throw x resets the stack trace to this point.
					throw x;
				}
				finally
				{
					if (src != null) src.Close();
					if (dst != null) dst.Close();
				}
			}

			// set date and attributes info
			if (File.Exists(fileName))
			{
				FileInfo fi = new FileInfo(fileName);
				if (entry.Date != DateTime.MinValue)
				{ // set original file time
					try { fi.LastWriteTime = entry.Date; }
					catch { }
				}
				if (fi.Attributes != entry.Attributes)
				{ // set original attributes
					try { fi.Attributes = entry.Attributes; }
					catch { }
				}
			}
		}

		internal void SetEntryComment(string entryName, string comment)
		{
			if (comment == null) comment = string.Empty;
			Stream stream = null;
            try
            {
                // read central directory, modify comments
                stream = FileStreamForReading(FileName);
                C1ZipEntry entry = Entries[entryName];
                if (entry == null)
                    throw new IndexOutOfRangeException(string.Format(C1Localizer.GetString("Cannot find entry '{0}'."), entryName));
                entry._comment = comment;

                // re-write central directory
                stream.SetLength(_prefixSize + _cdirOffsetBytes);
                WriteCentralDirectory(stream);
            }
            finally
            {
                CloseStream(stream);
            }
		}

        internal Stream FileStreamForWriting(string entryName, DateTime date, bool useMemory)
        {
            return FileStreamForWriting(null, entryName, date, useMemory);
        }

		internal Stream FileStreamForWriting(string srcName, string entryName, DateTime date, bool useMemory)
		{
			return new CStream(this, entryName, srcName, date, useMemory);
		}

        internal static bool CompareSignatures(byte[] buffer, byte[] signature, int offset)
        {
            for (int i = 0; i < signature.Length; i++)
            {
                if (buffer[offset + i] != signature[i])
                    return false;
            }
            return true;
        }

		internal Stream FileStreamForReading(string fileName)
		{
			return FileStreamForReading(fileName, false, true);
		}

        /// <summary>
        /// When a batch stream is open it is returned as is. In that case the file is neither
        /// reopened nor reread, and fileName is ignored.
        /// </summary>
        internal Stream FileStreamForReading(string fileName, bool delayedOpen, bool readCentral)
        {
            // if the stream is already open, do nothing
            if (_stream != null) return _stream;

            // open file stream, falling back to shared read access if the file is locked
            Stream stream = null;
            // A delayed open skips the exclusive read-write attempt and goes straight to read-only
            // access. Otherwise it tries exclusive access first, then shared read, then read with
            // write-sharing, so a file locked by someone else can still be read.
            if (!delayedOpen)
            {
                try
                {
                    stream = new FileStream(fileName, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
                }
                catch
                {
                }
            }
            if (stream == null)
            {
                try
                {
                    stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
                }
                catch
                {
                    stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                }
            }
            // init and return
            try
            {
                ReadZipFile(stream, readCentral);
            }
            catch
            {
                stream.Close();
                throw;
            }
            // _fileName is set only after the archive has been parsed, so a file that fails to
            // parse never becomes the current file.
            _fileName = fileName;
            return stream;
        }

        internal Stream ReadZipFile(Stream stream, bool readCentral)
        {
            // look for signature (allow for stubs and/or comments)
            long eocdOffset = FindEndOfCentralDirSignature(stream);

            // read end of central directory record
            stream.Position = eocdOffset;
            BinaryReader br = new BinaryReader(stream);

            byte[] signature = br.ReadBytes(EOCD_SIGNATURE.Length);
            if (signature.Length != EOCD_SIGNATURE.Length || !CompareSignatures(signature, EOCD_SIGNATURE, 0))
                throw new ZipFileException(C1Localizer.GetString("This is not a Zip file (wrong signature)."), FileName);
            UInt16 disk = br.ReadUInt16();
            UInt16 startDisk = br.ReadUInt16();
            UInt16 entriesOnDisk = br.ReadUInt16();
            UInt16 totalEntries = br.ReadUInt16();
            _cdirSizeBytes = br.ReadUInt32();
            _cdirOffsetBytes = br.ReadUInt32();
            _comment = string.Empty;
            ushort commentSize = br.ReadUInt16();
            if (commentSize > 0)
            {
                // get the comments (always read them, they're small)
                byte[] commentBytes = br.ReadBytes(commentSize);
                if (commentBytes.Length != commentSize)
                    throw new ZipFileException(C1Localizer.GetString("Zip file is corrupted (wrong comment size)."), FileName);
                _comment = Encoding.GetString(commentBytes, 0, commentBytes.Length);
            }

            // sanity check
            if (disk != 0 || startDisk != 0 || entriesOnDisk != totalEntries)
                throw new NotSupportedException(C1Localizer.GetString("Disk spanning not supported."));

            // Each central directory header is at least 46 bytes, so a size below count × 46
            // cannot hold all the entries. The check is skipped at 65535, where the real count
            // lives in the Zip64 record.
            if (totalEntries != ushort.MaxValue && _cdirSizeBytes < totalEntries * CDIR_HEADER_FIXED_SIZE)
                throw new ZipFileException(C1Localizer.GetString("Zip file is corrupted (wrong header size)."), FileName);

            // Always 0 here, so all offsets are treated as starting at the beginning of the
            // stream.
            _prefixSize = 0;
            // An offset of 0xFFFFFFFF in the classic record means the real 64-bit offset is stored
            // in the Zip64 end record. That record is found through the 20-byte locator placed
            // just before the classic one.
            if (_cdirOffsetBytes == uint.MaxValue)
            {
                // found a ZIP64 file
                // go back to the locator that precedes the end of central directory record
                stream.Position = eocdOffset - ZIP64_EOCD_LOCATOR_SIZE;
                signature = br.ReadBytes(ZIP64_LOCATOR_SIGNATURE.Length);
                if (signature.Length != ZIP64_LOCATOR_SIGNATURE.Length || !CompareSignatures(signature, ZIP64_LOCATOR_SIGNATURE, 0))
                {
                    throw new ZipFileException(C1Localizer.GetString("Central dir 64 not found."));
                }
                br.ReadInt32(); // disk with the zip64 end of central directory

                long zip64EocdOffset = br.ReadInt64();

                stream.Position = zip64EocdOffset;
                signature = br.ReadBytes(ZIP64_EOCD_SIGNATURE.Length);
                if (signature.Length != ZIP64_EOCD_SIGNATURE.Length || !CompareSignatures(signature, ZIP64_EOCD_SIGNATURE, 0))
                {
                    throw new ZipFileException(C1Localizer.GetString("Central dir 64 not found."));
                }

                // Skips the 44 bytes between the signature and the central directory offset: the
                // record size, two versions, two disk numbers, two entry counts and the directory
                // size.
                stream.Position += 8 + 2 + 2 + 4 + 4 + 8 + 8 + 8; // skip to offset of central directory

                _cdirOffsetBytes = br.ReadInt64();
            }

            // read central directory
            if (readCentral)
                ReadCentralDirectory(stream);
            return stream;
        }

        /// <summary>
        /// Streams are closed only outside batch mode. The batch stream stays open until
        /// CloseBatch.
        /// </summary>
        internal void CloseStream(Stream stream)
		{
			if (_stream == null && stream != null)
				stream.Close();
		}

		internal void WriteCentralDirectory(Stream stream)
		{
			// write entry list
			WriteEntries(stream);
            if (IsZip64Required())
                WriteZip64EndOfCentralDir(stream);
			WriteEndOfCentralDir(stream);
		}

		// figure out if zip64 records are needed
		internal bool IsZip64Required()
		{
			// The threshold is the Int32 limit rather than the UInt32 one, so Zip64 records are
			// written earlier than the classic format strictly needs.
			if (_cdirOffsetBytes >= 0x7fffffff) return true;

			foreach (C1ZipEntry entry in Entries)
			{ // will any entry need Zip64?
				if (entry.IsNeedZip64ExtraBlock())
					return true;
			}
			// have more than 65535 entries (ignore zip64 entries)
			if (Entries.Count >= 0xffff)
				return true;

			return false;
		}

        /// <summary>
        /// Copies at most count bytes, firing Progress before the copy and after each block. It
        /// returns false as soon as a handler sets Cancel, leaving dst partly written. When count
        /// is long.MaxValue, the progress length is taken as the bytes left in src.
        /// </summary>
        internal bool CopyStream(Stream dst, Stream src, long count, string fileName)
        {
            ZipProgressEventArgs e = null;
            if (fileName != null && _progressHandlers != null)
            {
                long length = count;
                if (count == long.MaxValue)
                {
                    length = src.Length - src.Position;
                }
                e = new ZipProgressEventArgs(fileName, length);
                _progressHandlers(this, e);
                if (e.Cancel) return false;
            }

            while (count > 0)
            {
                int len = (int)Math.Min(_dataBuffer.Length, count);
                int read = src.Read(_dataBuffer, 0, len);
                if (read == 0) break;
                dst.Write(_dataBuffer, 0, read);
                count -= read;
                // notify
                if (e != null)
                {
                    e._position += read;
                    _progressHandlers(this, e);
                    if (e.Cancel) return false;
                }
            }
            dst.Flush();

            // check that we really did copied _all_ bytes neened, 
            // if not, probably we just reached end end of decompression stream
            // without more data and password problem
            if (count != 0 && !string.IsNullOrEmpty(_password) && src is C1ZStreamReader)
            {
                throw new ZipFileException(C1Localizer.GetString("Invalid password: can't decrypt data."));
            }
            return true;
        }

        internal static void CopyStream(Stream dst, Stream src, long count)
        {
            byte[] buffer = new byte[BUFFER_SIZE];
            while (count > 0)
            {
                int toRead = (int)System.Math.Min(buffer.Length, count);
                int read = src.Read(buffer, 0, toRead);
                if (read == 0)
                    break;
                dst.Write(buffer, 0, read);
                count -= read;
            }
            dst.Flush();
        }

        internal Stream FileStreamForReading(C1ZipEntry entry)
		{
			C1ZStreamReader reader = null;
            Stream stream = null;
			try
			{
                // open stream
                stream = FileStreamForReading(_fileName, true, false);
                // ensure correct dataOffset is calculated
                entry.PrepareStreamForReading(stream);

                // wrap stream 
				if (entry.IsEncrypted)
				{
					if (_password == null || _password.Length == 0)
					{
						throw new ZipFileException(C1Localizer.GetString("Password not set: can't decrypt data."));
					}
					C1ZipReaderFileStream crypto = new C1ZipReaderFileStream(entry, stream);
					if (!crypto.CheckPassword())
					{
						throw new ZipFileException(C1Localizer.GetString("Invalid password: can't decrypt data."));
					}
					// The 12 bytes skipped here are the encryption header that comes before the
					// compressed data of an encrypted entry.
					long count = entry.SizeCompressedLong - 12;
					reader = new C1ZStreamReader(crypto, true, count, entry._storageMethod);
				}
				else
				{
					reader = new C1ZStreamReader(stream, true, entry.SizeCompressedLong, entry._storageMethod);
				}
			}
			catch (Exception x)
			{
                CloseStream(stream);
				if (reader != null) reader.Close();
				throw new ZipFileException(C1Localizer.GetString("Error extracting entry from Zip file."), entry.FileName, x);
			}
            // Outside batch mode, the reader becomes the only owner of the file stream, so closing
            // the reader also releases the file.
            if (reader != null && _stream == null)
            {
                reader.OwnsBaseStream = true;
            }
			return reader;
		}

		internal bool CheckPassword(C1ZipEntry entry)
		{
			// not encrypted--no password needed
			if (!entry.IsEncrypted)
				return true;

			// encrypted--check password
			bool pass = true;
			Stream src = null;
			try
			{
				src = FileStreamForReading(FileName, true, false);
				entry.PrepareStreamForReading(src);
				C1ZipReaderFileStream crypto = new C1ZipReaderFileStream(entry, src);
				pass = crypto.CheckPassword();
			}
			finally
			{
                CloseStream(src);
			}
			return pass;
		}

		#endregion

		#region ** reading

        const int EOCD_MAX_BUFFER_SIZE = ushort.MaxValue + EOCD_FIXED_SIZE;
        const int ZIP64_EOCD_LOCATOR_SIZE = 20;
        internal const int CDIR_HEADER_FIXED_SIZE = 46; // central directory file header fixed part size

        private void ReadCentralDirectory(Stream stream)
		{
            // read central directory entries
            _entries.Clear();
            // Entries are read one after another from the directory start. The loop ends at the
            // first record that CheckCentralDirectoryEntryHeader rejects, which is normally the end record.
            stream.Position = _cdirOffsetBytes;

            while (true)
            {
                C1ZipEntry entry = new C1ZipEntry(this);
                if (!entry.CheckCentralDirectoryEntryHeader(stream))
                    break;
                _entries.Add(entry);
            }
		}

		#endregion

		#region ** writing

		private void WriteEntries(Stream stream)
		{
			C1ZipEntryCollection entries = Entries;
			// The central directory is written at the stream's current position. Callers first
			// truncate to _prefixSize + _cdirOffsetBytes so the new directory replaces the old one
			// instead of being added after it.
			_cdirOffsetBytes = stream.Position - _prefixSize;
			_cdirSizeBytes = 0;
			for (int i = 0; i < entries.Count; i++)
			{
				_cdirSizeBytes += entries[i].WriteCentralDirectoryEntry(stream);
			}
		}

        private void WriteZip64EndOfCentralDir(Stream stream)
        {
            /*
             Zip64 end of central directory record
                0  4 bytes  zip64 end of central dir signature  (0x06064b50)
                4  8 bytes  size of zip64 end of central directory record
                12  2 bytes  version made by
                14  2 bytes  version needed to extract
                16  4 bytes  number of this disk
                20  4 bytes  number of the disk with the
                start of the central directory
                24  8 bytes  total number of entries in the
                central directory on this disk
                32  8 bytes  total number of entries in
                the central directory
                40  8 bytes  size of the central directory
                48  8 bytes  offset of start of central
                directory with respect to
                the starting disk number
                **/

            long cOffset64;
            BinaryWriter bw = new BinaryWriter(stream);
            {
                cOffset64 = stream.Position;
                bw.Write(ZIP64_EOCD_SIGNATURE);
                // The stored size leaves out the 12 bytes of signature and size field: 56 − 12 =
                // 44.
                bw.Write((long)ZIP64_EOCD_SIZE - 12);
                bw.Write((UInt16)VERSION_MADE);
                bw.Write((UInt16)VERSION_TO_EXTRACT);
                bw.Write((UInt32)0); //numberOfThisDisk
                bw.Write((UInt32)0); //numberOfTheDiskWithTheStartOfTheCentralDirectory
                bw.Write((UInt64)Entries.Count);
                bw.Write((UInt64)Entries.Count);
                bw.Write((UInt64)_cdirSizeBytes);
                bw.Write((UInt64)_cdirOffsetBytes);
            }

            // write locator
            {
                bw.Write(ZIP64_LOCATOR_SIGNATURE);
                bw.Write((UInt32)0); //numberOfTheDiskWithTheStartOfTheCentralDirectory
                // The locator points back to the Zip64 end record just written. Readers reach that
                // record through this absolute offset.
                bw.Write(cOffset64);
                bw.Write((UInt32)1); //totalNumberOfDisks
            }
        }

		private void WriteEndOfCentralDir(Stream stream)
		{
			// end of central directory
			Int32 entriesCount = Math.Min(_entries.Count, 65535);
			Int64 cdirOffsetBytes = Math.Min(this._cdirOffsetBytes, 0xffffffff);

            // write eocd
            byte[] comments = Encoding.GetBytes(this._comment);
            BinaryWriter bw = new BinaryWriter(stream);
            bw.Write(EOCD_SIGNATURE);
            bw.Write((ushort)0);  // number of this disk
            bw.Write((ushort)0); // disk where central directory starts
            bw.Write((UInt16)entriesCount); // number of central directory entries on this disk
            bw.Write((UInt16)entriesCount); // total number of central directory entries
            bw.Write(this._cdirSizeBytes);
            bw.Write((UInt32)cdirOffsetBytes);
            bw.Write((UInt16)comments.Length); // length of comment
            bw.Write(comments); // variable-length comment
		}

		#endregion

        #region ** util
        /// <summary>
        /// Shifts every byte after the entry at index down over it, then truncates the stream. It
        /// returns the number of bytes removed so callers can move later entries' offsets down. The
        /// caller must already have cut the central directory off the stream, so only entry data
        /// gets moved.
        /// </summary>
        private long DeleteEntryFromStream(Stream stream, int index)
        {
            // move everything down after removed entry
            C1ZipEntryCollection entries = Entries;
            // For the last entry there is nothing after it to move, so the stream is cut at its
            // start. It returns 0 because no other entry needs its offset changed.
            if (index == entries.Count - 1)
            {
                long newLength = entries[index]._offset + _prefixSize;
                stream.SetLength(newLength);
                return 0;
            }

            // start and end of segment we want to delete
            long copyPosition = entries[index]._offset + _prefixSize;
            long copyToPosition = entries[index + 1]._offset + _prefixSize;

            // figure out how many bytes to move
            long copyCount = stream.Length - copyToPosition;
            long bytesCopied = copyCount;

            // move data block by block
            long moveOffset = 0;
            int count;
            byte[] data = this._dataBuffer;
            int len = data.Length;
            // Copies at most one buffer's worth per pass. The loop stops on the first short read,
            // which marks the end of the data.
            if (copyCount > len) copyCount = len;
            do
            {
                stream.Position = copyToPosition + moveOffset;
                count = stream.Read(data, 0, (int)copyCount);
                if (count > 0)
                {
                    stream.Position = copyPosition + moveOffset;
                    stream.Write(data, 0, count);
                }
                moveOffset += count;
            } while (count == copyCount);

            // check that we really did write everything
            if (bytesCopied != moveOffset)
                throw new IOException(C1Localizer.GetString("Error writing data to Zip file (file may be corrupted)."));

            // remove last bytes
            long removed = copyToPosition - copyPosition;
            stream.SetLength(stream.Length - removed);
            return removed;
        }
        /// <summary>
        /// Scans backwards from the end of the stream, because the end-of-central-directory record
        /// may be followed by a comment of up to 65535 bytes. The search window is capped at 65535
        /// + 22 bytes, or at the stream length if that is smaller. The returned value is the
        /// absolute offset of the signature's first byte.
        /// </summary>
        private static long FindEndOfCentralDirSignature(Stream stream)
        {
            // search the last part of the stream for the central directory header
            long cdirRecordSize = EOCD_MAX_BUFFER_SIZE;
            long length = stream.Length;
            if (cdirRecordSize > length)
                cdirRecordSize = length;
            long readTotal = 0, lastReadTotal = 0;

            byte[] buffer = new byte[BUFFER_SIZE];
            while (readTotal < cdirRecordSize)
            {
                // readTotal counts bytes from the end of the stream. For example, with a 1000-byte
                // stream the first pass seeks to offset 0 and reads all 1000 bytes.
                readTotal = lastReadTotal + BUFFER_SIZE;
                if (readTotal > cdirRecordSize)
                    readTotal = cdirRecordSize;

                int count = (int)(readTotal - lastReadTotal);
                stream.Seek(-readTotal, SeekOrigin.End);
                if (stream.Read(buffer, 0, count) != count)
                    throw new IOException(C1Localizer.GetString("Error reading data from Zip file (file may be corrupted)."));

                // Walks each block from its end toward its start, so the match nearest the end of
                // the stream is taken first.
                for (int i = count - EOCD_SIGNATURE.Length; i >= 0; i--)
                {
                    if (CompareSignatures(buffer, EOCD_SIGNATURE, i))
                        return length - (readTotal - i);
                }

                // possible overlapping at end of the previous block: need 4 bytes
                lastReadTotal += count - 3;
            }

            // not found
            throw new ZipFileException(C1Localizer.GetString("Central dir not found."));
        }
        #endregion

		#region fields
		// zip file signature: 'PK\x0003\x0004' - 0x50, 0x4b
		private const string ZIP_FILE_SIGNATURE = "50-4B-03-04";

		/// <summary>Length of signature, in bytes.</summary>
		private const int ZIP_FILE_SIGNATURE_LENGTH = 4;
		#endregion fields

		#region data map eof
		const int VERSION_MADE = 45; // 4.5 (needed for Zip64)
		const int VERSION_TO_EXTRACT = 45; // 4.5 (needed for Zip64)

		const int ZIP64_EOCD_SIZE = 56;
		#endregion

    }
}
