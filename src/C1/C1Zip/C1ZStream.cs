using System;
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;
using C1.C1Zip.ZLib;

namespace C1.C1Zip
{
    /// <summary>
    /// Compression levels for new entries (zlib values).
    /// </summary>
    [ComVisible(true)]
    public enum CompressionLevelEnum
    {
        /// <summary>Default compromise between speed and size.</summary>
        DefaultCompression = -1,
        /// <summary>Data is stored in deflate blocks without compression.</summary>
        NoCompression = 0,
        /// <summary>Fastest compression.</summary>
        BestSpeed = 1,
        /// <summary>Smallest output.</summary>
        BestCompression = 9
    }

    /// <summary>
    /// Handles the <see cref="C1ZipFile.Progress"/> event.
    /// </summary>
    public delegate void ZipProgressEventHandler(object sender, ZipProgressEventArgs e);

    #region C1ZStreamWriter

    /// <summary>
    /// Compresses the data written to it into a seekable base stream (raw deflate, zip method 8)
    /// and keeps the CRC-32 and the sizes of the data.
    /// </summary>
    [ComVisible(true)]
    public class C1ZStreamWriter : Stream
    {
        Stream _baseStream;
        DeflateStream _deflate;
        Crc32 _crc32;
        long _crc;
        long _sizeUncompressed;
        long _sizeCompressed;
        long _startPosition;
        bool _ownsBaseStream = true;
        bool _finished;

        /// <summary>
        /// Used by derived classes, which call InitC1ZStreamWriter.
        /// </summary>
        protected C1ZStreamWriter() { }

        /// <summary>
        /// Sets up the writer. Only zip data (raw deflate, no zlib header) is written: zlibHeader
        /// and zip are kept for the callers' signature.
        /// </summary>
        protected void InitC1ZStreamWriter(Stream baseStream, CompressionLevelEnum level, bool zlibHeader, bool zip)
        {
            if (baseStream == null || !baseStream.CanWrite)
                throw new ArgumentException(C1Localizer.GetString("baseStream must be writable stream."));
            _baseStream = baseStream;
            _startPosition = baseStream.Position;
            CompressionLevel cl = CompressionLevel.Optimal;
            if (level == CompressionLevelEnum.NoCompression) cl = CompressionLevel.NoCompression;
            else if (level == CompressionLevelEnum.BestSpeed) cl = CompressionLevel.Fastest;
            _deflate = new DeflateStream(baseStream, cl, true);
            _crc32 = new Crc32();
        }

        /// <summary>Gets or sets whether closing the writer closes the base stream.</summary>
        public bool OwnsBaseStream
        {
            get { return _ownsBaseStream; }
            set { _ownsBaseStream = value; }
        }

        /// <summary>Gets the stream that receives the compressed data.</summary>
        public Stream BaseStream
        {
            get { return _baseStream; }
        }

        /// <summary>Gets the number of bytes written to the writer.</summary>
        public long SizeUncompressedLong
        {
            get { return _sizeUncompressed; }
        }

        /// <summary>Gets the number of compressed bytes written to the base stream (known after Close).</summary>
        public long SizeCompressedLong
        {
            get { return _sizeCompressed; }
        }

        /// <summary>Gets the CRC-32 of the data written to the writer.</summary>
        public int Checksum
        {
            get { return (int)_crc; }
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            if (_finished)
                throw new InvalidOperationException(C1Localizer.GetString("Can't write data after call to Finish()."));
            _crc = _crc32.Update(_crc, buffer, offset, count);
            _sizeUncompressed += count;
            _deflate.Write(buffer, offset, count);
        }

        /// <summary>
        /// Flushes the base stream (the deflater keeps its data until Close).
        /// </summary>
        public override void Flush()
        {
            if (!_finished) _baseStream.Flush();
        }

        /// <summary>
        /// Finishes the compressed data; closes the base stream if the writer owns it.
        /// </summary>
        public override void Close()
        {
            if (!_finished)
            {
                _finished = true;
                _deflate.Close();
                _sizeCompressed = _baseStream.Position - _startPosition;
                // an empty input still needs one (empty, final) deflate block
                if (_sizeCompressed == 0)
                {
                    _baseStream.Write(new byte[] { 3, 0 }, 0, 2);
                    _sizeCompressed = 2;
                }
                _baseStream.Flush();
                if (_ownsBaseStream)
                    _baseStream.Close();
            }
            base.Close();
        }

        public override bool CanRead { get { return false; } }
        public override bool CanSeek { get { return false; } }
        public override bool CanWrite { get { return !_finished; } }
        public override long Length { get { return _sizeUncompressed; } }
        public override long Position
        {
            get { return _sizeUncompressed; }
            set { throw new NotSupportedException(C1Localizer.GetString("Seek not supported. ")); }
        }
        public override int Read(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException(C1Localizer.GetString("Read not supported."));
        }
        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException(C1Localizer.GetString("Seek not supported. "));
        }
        public override void SetLength(long value)
        {
            throw new NotSupportedException(C1Localizer.GetString("SetLength not supported."));
        }
    }
    #endregion

    #region C1ZStreamReader

    /// <summary>
    /// Reads the data of a zip entry from a base stream: stored (method 0) or deflated (method 8).
    /// </summary>
    [ComVisible(true)]
    public class C1ZStreamReader : Stream
    {
        Stream _baseStream;
        Stream _inflate;
        long _remaining;
        bool _ownsBaseStream;

        /// <summary>
        /// Initializes a new instance of the <see cref="C1ZStreamReader"/> class.
        /// </summary>
        /// <param name="baseStream">Readable stream positioned at the entry data.</param>
        /// <param name="zip">Zip data (no zlib header); the only kind read.</param>
        /// <param name="sizeCompressed">Number of bytes of entry data in the base stream.</param>
        /// <param name="method">Zip compression method (0 stored, 8 deflated).</param>
        public C1ZStreamReader(Stream baseStream, bool zip, long sizeCompressed, int method)
        {
            if (baseStream == null || !baseStream.CanRead)
                throw new ArgumentException(C1Localizer.GetString("C1ZStreamReader needs a readable stream."));
            if (method != 0 && method != 8)
                throw new ZipFileException(C1Localizer.GetString("Compression method not supported by C1Zip."));
            _baseStream = baseStream;
            _remaining = sizeCompressed;
            if (method == 8)
                _inflate = new DeflateStream(baseStream, CompressionMode.Decompress, true);
        }

        /// <summary>Gets or sets whether closing the reader closes the base stream.</summary>
        public bool OwnsBaseStream
        {
            get { return _ownsBaseStream; }
            set { _ownsBaseStream = value; }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            if (_inflate != null)
                return _inflate.Read(buffer, offset, count);
            if (count > _remaining) count = (int)_remaining;
            if (count <= 0) return 0;
            int read = _baseStream.Read(buffer, offset, count);
            _remaining -= read;
            return read;
        }

        public override void Close()
        {
            if (_inflate != null)
            {
                _inflate.Close();
                _inflate = null;
            }
            if (_ownsBaseStream && _baseStream != null)
                _baseStream.Close();
            _baseStream = null;
            base.Close();
        }

        public override void Flush() { }
        public override bool CanRead { get { return _baseStream != null; } }
        public override bool CanSeek { get { return false; } }
        public override bool CanWrite { get { return false; } }
        public override long Length { get { throw new NotSupportedException(C1Localizer.GetString("Seek not supported. ")); } }
        public override long Position
        {
            get { throw new NotSupportedException(C1Localizer.GetString("Seek not supported. ")); }
            set { throw new NotSupportedException(C1Localizer.GetString("Seek not supported. ")); }
        }
        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException(C1Localizer.GetString("Write not supported."));
        }
        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException(C1Localizer.GetString("Seek not supported. "));
        }
        public override void SetLength(long value)
        {
            throw new NotSupportedException(C1Localizer.GetString("SetLength not supported."));
        }
    }
    #endregion
}
