using System.Xml;

namespace Zennelia.Xml
{
    /// <summary>
    /// Lesen der Werte von Kindknoten.
    /// </summary>
    public static class XmlNodeExtensions
    {
        /// <summary>
        /// Der Text des Kindknotens als Zahl, oder preset, wenn Knoten oder Kind fehlen oder der
        /// Text keine Zahl ist.
        /// </summary>
        public static int GetChildNodeValue(this XmlNode node, string childName, int preset)
        {
            var text = node.GetChildNodeValue(childName, null);
            return int.TryParse(text, out var value) ? value : preset;
        }

        /// <summary>
        /// Der Text des Kindknotens, oder preset, wenn Knoten oder Kind fehlen.
        /// </summary>
        public static string GetChildNodeValue(this XmlNode node, string childName, string preset)
        {
            var child = node?.SelectSingleNode(childName);
            return child == null ? preset : child.InnerText;
        }
    }
}
