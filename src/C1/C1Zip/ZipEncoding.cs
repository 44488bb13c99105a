using System.Text;
using System.Runtime.InteropServices;

namespace C1.C1Zip
{
    /// <summary>
    /// Static methods to control zip file encoding.
    /// </summary>
    [ComVisible(true)]
    public class ZipEncoding
    {
        static Encoding _enc;
        private ZipEncoding() { }

        /// <summary>
        /// Gets or sets value describing encoding to be used to save comments and entry names.
        /// It is used to handle symbols from different codepages and languages.
        /// </summary>
        public static Encoding Encoding
        {
            get 
            {
                // When the encoding is null it defaults to UTF-8 on first read. Setting null
                // brings the default back.
                if (_enc == null) _enc = System.Text.Encoding.UTF8;
                return _enc;
            }
            set { _enc = value; }
        }
    }
}
