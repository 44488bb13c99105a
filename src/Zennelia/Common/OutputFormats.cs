/*
 * Output format choices; None is zero, so default(OutputFormats) means no format.
 */
namespace Zennelia.Common
{
    public enum OutputFormats
    {
        None,
        Tagged,
        Nexus,
        Rtf,
        Xml,
        ASCII      
    }
}
