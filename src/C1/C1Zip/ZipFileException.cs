using System;
using System.IO;
using System.Runtime.InteropServices;

namespace C1.C1Zip
{
    /// <summary>
    /// Exception thrown when a Zip file cannot be read or written.
    /// </summary>
    [ComVisible(true)]
    public class ZipFileException : IOException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ZipFileException"/> class.
        /// </summary>
        /// <param name="msg">The error message.</param>
        public ZipFileException(string msg)
            : base(msg)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="ZipFileException"/> class.
        /// </summary>
        /// <param name="msg">The error message.</param>
        /// <param name="filename">The name of the file involved.</param>
        public ZipFileException(string msg, string filename)
            : base(msg)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="ZipFileException"/> class.
        /// </summary>
        /// <param name="msg">The error message.</param>
        /// <param name="filename">The name of the file involved.</param>
        /// <param name="innerException">The exception that caused this one.</param>
        public ZipFileException(string msg, string filename, Exception innerException)
            : base(msg, innerException)
        { }
    }
}
