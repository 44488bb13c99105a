/*
 * Lookup contract that returns one extension's application path or the whole
 * extension-to-application dictionary.
 */
using System.Collections.Generic;

namespace Zennelia.Common
{
    public interface IDCExtensionServices
    {
        string GetDCApplicationPath(string ext);

        Dictionary<string, string> GetDCExtensionsToApplicationMapping();
    }
}
