namespace Zennelia.Common
{
    /// <summary>
    /// Namen der Dateien eines Releases.
    /// </summary>
    public static class FileNames
    {
        public const string FlKeysXml = "FLKeys.xml";
    }
}
