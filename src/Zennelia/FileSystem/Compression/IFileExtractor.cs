namespace Zennelia.FileSystem.Compression
{
    /// <summary>
    /// Simple interface that defines the responsibility of extracting a file archive.
    /// </summary>
    public interface IFileExtractor
    {
        /// <summary>
        /// Unpacks the archive at sourcePath into destinationPath. Existing-file handling belongs
        /// to the implementation.
        /// </summary>
        void ExtractArchive(string sourcePath, string destinationPath);
    }
}
