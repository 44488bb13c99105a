/*
 * Settings store contract: string values addressed by section and key, where GetValue also takes a
 * preset argument, plus XElement entries by key name, section deletion and an explicit Save.
 */
using System.Xml.Linq;

namespace Zennelia.Interfaces
{
    public interface IProfile
    {
        string GetValue(string sectionName, string keyName, string preset);

        void SetValue(string sectionName, string keyName, string value);

        XElement GetXElement(string keyName);

        void SetXElement(XElement element);

        void DeleteSection(string sectionName);

        void Save();
    }
}
