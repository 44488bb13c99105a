using System.Xml;

namespace Zennelia.Common
{
    /// <summary>
    /// Abschnitt einer XML-Datei: ein Element, dessen Kinder über ihren Namen angesprochen werden.
    /// </summary>
    public class XmlSection
    {
        public XmlSection(XmlDocument document)
        {
            XmlNode = document;
        }

        public XmlSection(XmlNode node)
        {
            XmlNode = node;
        }

        public XmlNode XmlNode { get; }

        private XmlDocument Document => XmlNode as XmlDocument ?? XmlNode.OwnerDocument;

        /// <summary>
        /// Liefert das erste Kind mit diesem Namen und legt es an, wenn es fehlt.
        /// </summary>
        public XmlSection AssureChild(string name)
        {
            return new XmlSection(FindChild(name) ?? XmlNode.AppendChild(Document.CreateElement(name)));
        }

        /// <summary>
        /// Wie AssureChild(name); der Text des Kindes wird auf value gesetzt.
        /// </summary>
        public XmlSection AssureChild(string name, string value)
        {
            var child = AssureChild(name);
            child.XmlNode.InnerText = value ?? string.Empty;
            return child;
        }

        /// <summary>
        /// Der Text des Kindes, oder preset, wenn es kein Kind mit diesem Namen gibt.
        /// </summary>
        public string GetChild(string name, string preset)
        {
            var child = FindChild(name);
            return child == null ? preset : child.InnerText;
        }

        /// <summary>
        /// Hängt immer ein neues Kind an, auch wenn es schon eines mit diesem Namen gibt.
        /// </summary>
        public void AppendChild(string name, string value)
        {
            var child = Document.CreateElement(name);
            child.InnerText = value ?? string.Empty;
            XmlNode.AppendChild(child);
        }

        /// <summary>
        /// Folgt dem Pfad ("Forms/Main/Control") und liefert dessen letztes Element, dessen Attribut
        /// attrName den Wert attrValue hat. Fehlende Elemente werden angelegt.
        /// </summary>
        public XmlNode Select(string xpath, string attrName, string attrValue)
        {
            var parts = xpath.Split(new[] { '/' }, System.StringSplitOptions.RemoveEmptyEntries);
            var section = this;
            for (int i = 0; i < parts.Length - 1; i++)
            {
                section = section.AssureChild(parts[i]);
            }

            var name = parts[parts.Length - 1];
            foreach (XmlNode child in section.XmlNode.ChildNodes)
            {
                if (child.NodeType == XmlNodeType.Element && child.Name == name
                    && child.Attributes?[attrName]?.Value == attrValue)
                {
                    return child;
                }
            }

            var element = Document.CreateElement(name);
            element.SetAttribute(attrName, attrValue ?? string.Empty);
            return section.XmlNode.AppendChild(element);
        }

        private XmlNode FindChild(string name)
        {
            foreach (XmlNode child in XmlNode.ChildNodes)
            {
                if (child.NodeType == XmlNodeType.Element && child.Name == name)
                {
                    return child;
                }
            }

            return null;
        }
    }
}
