namespace C1.C1Zip
{
    using System;
    using System.Text;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Arguments passed in zip progress events.
    /// </summary>
    [ComVisible(true)]
    public class ZipProgressEventArgs : EventArgs
    {
        /// <summary>
        /// CopyStream in C1ZipFile advances this by each block it copies, and reuses the same
        /// instance for every event of one copy.
        /// </summary>
        internal long _position;
        private long _length;
        private string _fileName;
        private bool _cancel;
        /// <summary>
        /// Initializes a new instance of the <see cref="ZipProgressEventArgs"/> class.
        /// </summary>
        /// <param name="pFileName">Name of the file being processed.</param>
        /// <param name="pLength">Length of the file being processed.</param>
        internal ZipProgressEventArgs(string pFileName, long pLength)
        {
            _fileName = pFileName;
            _length = pLength;
        }
        /// <summary>
        /// Gets the file name.
        /// </summary>
        public string FileName
        {
            get { return _fileName; }
        }
        /// <summary>
        /// Gets the total length, in bytes, of the file being compressed or decompressed.
        /// </summary>
        public int FileLength
        {
            get 
            {
                // Lengths above Int32.MaxValue throw here rather than being truncated.
                // FileLengthLong gives the full value.
                if (_length > int.MaxValue)
                    throw new ZipFileException(C1Localizer.GetString(C1ZipFile.errLength), FileName);
                return (int)_length;
            }
        }
        /// <summary>
        /// Gets the total length, in bytes, of the file being compressed or decompressed.
        /// </summary>
        public long FileLengthLong
        {
            get { return _length; }
        }

        /// <summary>
        /// Indicates whether the processing should be cancelled.
        /// </summary>
        public bool Cancel
        {
            get { return _cancel; }
            set { _cancel = value; }
        }

        /// <summary>
        /// Gets the number of processed bytes.
        /// </summary>
        public int Position
        {
            get 
            {
                // Throws once more than Int32.MaxValue bytes have been processed. PositionLong
                // covers large entries.
                if (_position > int.MaxValue)
                    throw new ZipFileException(C1Localizer.GetString(C1ZipFile.errPosition), FileName);
                return (int)_position; 
            }
        }
        /// <summary>
        /// Gets the number of processed bytes.
        /// </summary>
        public long PositionLong
        {
            get { return _position; }
        }
    }
}
