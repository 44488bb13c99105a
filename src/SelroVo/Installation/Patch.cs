/*
 * Unpacks a patch archive into a folder and describes each extracted file as a PatchFile, which
 * maps it to a source path in the local cache and to target paths in the installed release or a
 * side installation. Callers build a Patch and call Unzip before Filelist, because Filelist reads
 * the destination folder from disk. Each resulting PatchFile can then compare its source and
 * target by MD5.
 */
namespace SelroVo.Installation
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    using SelroVo.Helper;
    using SelroVo.IO;

    public class Patch
    {
        readonly ZipFile _zipFileObject;
        readonly string _destinationFolder;
        /// <summary>
        /// Archive name without extension, e.g. Patch12 for Patch12.zip; PatchFile uses it as the
        /// subfolder under the cache release folder.
        /// </summary>
        readonly string _patchFolder;
        readonly string _fileName;

        public Patch(string filename, string destinationFolder)
        {
            _zipFileObject = new ZipFile(filename, false);
            _destinationFolder = destinationFolder;
            _patchFolder = Path.GetFileNameWithoutExtension(filename);
            _fileName = filename;
        }

        public void Unzip()
        {
            _zipFileObject.Unzip(_destinationFolder);
        }

        /// <summary>
        /// Parses the number from the archive name: Patch12.zip gives Patch12, then 12. Returns -1
        /// when the name is empty and -2 when what remains after removing Patch is not an integer,
        /// e.g. PatchA.
        /// </summary>
        public int PatchIndex()
        {
            var idx = Path.GetFileNameWithoutExtension(_fileName);
            if (string.IsNullOrEmpty(idx))
            {
                return -1;
            }
            idx = idx.Replace("Patch", "");
            try
            {
                return Convert.ToInt32(idx);
            }
            catch (Exception)
            {
                return -2;
            }
        }

        public string PatchZipFileName => _fileName;

        /// <summary>
        /// Lists every file currently under the destination folder, recursively, so the result
        /// reflects whatever that folder holds, not only what the archive contained.
        /// </summary>
        public List<PatchFile> Filelist()
        {
            var files = Directory.GetFiles(_destinationFolder, "*.*", SearchOption.AllDirectories);
            var list = new List<PatchFile>();
            foreach (var fileFullNm in files)
            {
                // Files whose name begins with an underscore (e.g. _info.txt) are skipped.
                if (Path.GetFileName(fileFullNm).StartsWith("_")) continue;
                // Removes the folder prefix and then the leading separator: C:\p\bin\a.dll under
                // C:\p gives bin\a.dll.
                var relativePath = fileFullNm.Replace(_destinationFolder, null).Substring(1);
                list.Add(new PatchFile(relativePath, _patchFolder));
            }
            return list;
        }
    }

    public class PatchFile
    {
        public string Patchfile;
        public string PatchFolder;

        public PatchFile(string patchfile, string patchfolder)
        {
            Patchfile = patchfile;
            PatchFolder = patchfolder;
        }

        public string GetDirAndFileName()
        {
            return Path.Combine(PatchFolder, Patchfile);
        }

        public string GetFullSourceFilePath()
        {
            return Path.Combine(Directories.GetZenneliaCachePath(), Release.GetInstalledReleaseName(), GetDirAndFileName());
        }

        public string GetFullTargetFilePath()
        {
            return Path.Combine(Directories.GetInstalledReleaseFolder(), Patchfile);
        }

        public string GetFullSideReleaseTargetFilePath()
        {
            // When side installations exist for the installed release, the first one is used and
            // any x86\ segment is dropped from the relative path; otherwise the result equals
            // GetFullTargetFilePath.
            var result = Zennelia.SideInstallation.GetSideInstallationsForReleaseName(Release.GetInstalledReleaseName(), out var dirs);
            if (result)
            {
                return Path.Combine(Zennelia.Environment.InstallPath, System.Linq.Enumerable.First(dirs), Patchfile.Replace(@"x86\", ""));
            }
            else
            {
                return Path.Combine(Directories.GetInstalledReleaseFolder(), Patchfile);
            }
        }

        /// <summary>
        /// Compares the cached source with the installed target, or with the side-release target
        /// when sideRelease is true, by their MD5 strings.
        /// </summary>
        public bool SourceAndTargetFileMatching(bool sideRelease)
        {
            var sourceFileMd5 = HashCheck.GetMd5FromFile(GetFullSourceFilePath());
            string targetFile = GetFullTargetFilePath();
            if (sideRelease)
                targetFile = GetFullSideReleaseTargetFilePath();
            var targetFileMd5 = HashCheck.GetMd5FromFile(targetFile);
            return (sourceFileMd5 == targetFileMd5);
        }
    }
}
