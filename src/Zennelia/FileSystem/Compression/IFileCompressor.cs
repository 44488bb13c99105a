namespace Zennelia.FileSystem.Compression
{
    /// <summary>
    /// Simple interface that defines the responsibility of creating a file archive.
    /// </summary>
    public interface IFileCompressor
    {
        /// <summary>
        /// The source is packed into an archive at the destination path. Overwrite and error
        /// behaviour belong to the implementation.
        /// </summary>
        void CreateArchive(string sourcePath, string destinationPath);
    }
}
