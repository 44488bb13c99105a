using System;
using System.IO;
using System.Security;
using System.Xml;
using System.Xml.Schema;
using System.Xml.XPath;

namespace Zennelia.Common
{
    /// <summary>
    /// Fasst Ausnahmearten zusammen, die gleich behandelt werden.
    /// </summary>
    public static class ExceptionMerge
    {
        /// <summary>
        /// Fehler beim Zugriff auf Dateien und Verzeichnisse.
        /// </summary>
        public static bool IsIoException(Exception ex)
        {
            return ex is IOException
                   || ex is UnauthorizedAccessException
                   || ex is SecurityException
                   || ex is NotSupportedException;
        }

        /// <summary>
        /// Fehler beim Lesen oder Schreiben von XML.
        /// </summary>
        public static bool IsXmlException(Exception ex)
        {
            return ex is XmlException
                   || ex is XPathException
                   || ex is XmlSchemaException;
        }
    }
}
