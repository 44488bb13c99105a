/*
 * Directory copy contract with a write-only Info text and a separate UndoCopy operation.
 */
namespace Zennelia.Interfaces
{
    public interface ICopyFiles
    {
        string Info { set; }

        bool CopyDirectory(string sourcePath, string destPath);

        void UndoCopy();

    }
}
