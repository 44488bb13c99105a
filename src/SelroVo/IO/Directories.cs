/*
 * Resolves the application's folders from local-machine registry values, with fallbacks, and wraps
 * the file-system operations used by setup and installation. The registry-backed getters read
 * their value on every call, so nothing is cached between calls. Several helpers report failure as
 * a bool instead of throwing. CreateDirectory and DeleteDirectory stay silent on failure, while
 * MoveDirectory and CopyDirectory also show a message box. Cache clearing runs on a background
 * task and keeps the installed release folder, the shared runtime components and two bookkeeping
 * entries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Windows.Forms;
using Zennelia;
using SelroVo.Admin;
using SelroVo.Helper;
using SelroVo.Installation;
using SelroVo.Logging;
using SelroVo.Registry;
using Microsoft.Win32;
using Task = System.Threading.Tasks.Task;

namespace SelroVo.IO
{
  public static class Directories
  {
    /// <summary>
    /// Subfolder under the cache root that holds downloaded installation files. Both installation
    /// cache getters build on it, so changing it moves where downloads land.
    /// </summary>
    private const string DefaultDownloadFolder = "Install_Download_NEU";

    #region TempPath
    public static string GetTempPath()
    {
      return System.IO.Path.GetTempPath();
    }
    #endregion

    #region ZenneliaCache

    /// <summary>
    /// A non-empty registry value wins, and an empty or missing one falls back to the library's
    /// program-data cache directory. Every cache helper below goes through here, so the override
    /// redirects all of them.
    /// </summary>
    public static string GetZenneliaCachePath()
    {
      var regvalue = Functions.GetRegValueLM(@"Software\Valsatec + Beldevan GmbH\Globals\Directories", "ZenneliaCache");
      if (!string.IsNullOrEmpty(regvalue))
        return regvalue;
      return Zennelia.Environment.GetProgrammDataCacheDirectory();
    }
    #endregion

    #region Install Path

    /// <summary>
    /// Returns empty rather than null when either the release name or the registered install root
    /// is empty. Example: root C:\Inst and release R1 give C:\Inst\R1.
    /// </summary>
    public static string GetInstallationFolder(string releaseName)
    {
      if (String.IsNullOrEmpty(releaseName))
        return string.Empty;
      var installationPath = GetInstallationPath();
      return String.IsNullOrEmpty(installationPath) ? string.Empty : Path.Combine(installationPath, releaseName);
    }

    public static string GetInstallationPath()
    {
      // The null-coalescing turns a missing registry value into an empty string, which
      // GetInstallationFolder relies on.
      return Functions.GetRegValue(@"Software\Valsatec + Beldevan GmbH\Globals\Directories", "InstallPath", RegistryHive.LocalMachine) ?? string.Empty;
    }
    #endregion

    #region FileSystemOperations

    /// <summary>
    /// The work and layout folders are created first, and false is returned if either fails; only
    /// then are the per-user folders derived and stored. User and temp default to
    /// workFolder\User\&lt;user&gt; and workFolder\Tmp\&lt;user&gt; unless non-empty overrides are
    /// given. Their creation results, and those of Projekte and FBData, are ignored, so true only
    /// means the first two folders exist. The same lcid goes into all three language settings.
    /// </summary>
    public static bool SetUserDefaults(
      string workFolder,
      string layoutFolder,
      int lcid,
      string separateTempFolder = "",
      string separateUserDir = "")
    {
      if (!CreateDirectory(workFolder))
        return false;
      if (!CreateDirectory(layoutFolder))
        return false;
      var userPath = System.IO.Path.Combine(workFolder, "User", Common.GetUserName());
      var tempPath = System.IO.Path.Combine(workFolder, "Tmp", Common.GetUserName());
      if (!string.IsNullOrEmpty(separateUserDir))
        userPath = separateUserDir;
      if (!string.IsNullOrEmpty(separateTempFolder))
        tempPath = separateTempFolder;
      CreateDirectory(userPath);
      CreateDirectory(tempPath);
      CreateDirectory(System.IO.Path.Combine(workFolder, "Projekte"));
      CreateDirectory(System.IO.Path.Combine(workFolder, "FBData"));
      Functions.SetZenneliaCuSettings("LanguageShell", lcid);
      Functions.SetZenneliaCuSettings("LanguageOut", lcid);
      Functions.SetZenneliaCuSettings("LanguageAdmin", lcid);
      Functions.SetZenneliaCuDirectories("BasePath", layoutFolder);
      Functions.SetZenneliaCuDirectories("UserPath", userPath);
      Functions.SetZenneliaCuDirectories("TmpPath", tempPath);
      return true;
    }

    public static void CreateLocalApplicationFolder()
    {
      // Idempotent: the folder under local application data is created only when it is missing.
      var path = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "Zennelia");
      if (!System.IO.Directory.Exists(path))
        System.IO.Directory.CreateDirectory(path);
    }

    /// <summary>
    /// Any exception, such as an invalid path or missing rights, becomes false with no message. An
    /// existing directory counts as success.
    /// </summary>
    public static bool CreateDirectory(string dirName)
    {
      try
      {
        if (!System.IO.Directory.Exists(dirName))
          System.IO.Directory.CreateDirectory(dirName);
        return true;
      }
      catch (Exception ex)
      {
        return false;
      }
    }

    /// <summary>
    /// Unlike CreateDirectory, a failure is shown in a message box, plus a second box for an inner
    /// exception, before false is returned. DeleteDestinationFolder in MoveFolder turns that false
    /// into a retry prompt.
    /// </summary>
    public static bool MoveDirectory(string source, string dest)
    {
      try
      {
        Directory.Move(source, dest);
        return true;
      }
      catch (Exception ex)
      {
        MessageBox.Show(ex.Message);
        if (ex.InnerException != null)
          MessageBox.Show(ex.InnerException.Message);
        return false;
      }
    }

    /// <summary>
    /// Read-only attributes are cleared first because a recursive Directory.Delete fails on
    /// read-only files. Any failure, including a missing folder, returns false silently.
    /// </summary>
    public static bool DeleteDirectory(string dirName)
    {
      try
      {
        RemoveReadOnlyFlags(dirName);
        Directory.Delete(dirName, true);
        return true;
      }
      catch (Exception ex)
      {
        return false;
      }
    }
    #endregion

    #region TempDirectories
    
    /// <summary>
    /// Returns false without deleting anything while the process check reports that not all are
    /// closed. Otherwise the temp folder's content is emptied, and true is returned even if single
    /// deletions failed.
    /// </summary>
    public static bool ClearZenneliaTempFolder(Control form)
    {
      if (!CheckProcess.CheckAllClosed(form))
        return false;
      DeleteFilesAndDirectoryInDirectory(Zennelia.Environment.TmpPath);

      return true;
    }

    /// <summary>
    /// Depth-first: each subfolder is emptied recursively before its own non-recursive Delete,
    /// which needs an empty folder. The first exception ends that level and is only logged, so the
    /// remaining items stay. The root folder itself is kept.
    /// </summary>
    private static void DeleteFilesAndDirectoryInDirectory(string dirName)
    {
      try
      {
        var directoryInfo = new System.IO.DirectoryInfo(dirName);
        foreach (var file in directoryInfo.GetFiles())
          file.Delete();
        foreach (var subDirectory in directoryInfo.GetDirectories())
        {
          DeleteFilesAndDirectoryInDirectory(subDirectory.FullName);
          subDirectory.Delete();
        }
      }
      catch (Exception e)
      {
        Logging.Default.Warning(e.ToString());
      }
    }
    #endregion

    #region Attributes

    /// <summary>
    /// Recurses into subfolders before handling files and sets every file's attributes to Normal;
    /// folder attributes are left as they are. Exceptions, for example from a missing folder,
    /// propagate to the caller.
    /// </summary>
    public static void RemoveReadOnlyFlags(string folder)
    {
      foreach (var dir in Directory.GetDirectories(folder))
        RemoveReadOnlyFlags(dir);
      foreach (var file in Directory.GetFiles(folder))
        File.SetAttributes(file, FileAttributes.Normal);
    }

    #endregion

    /// <summary>
    /// Subfolders are copied before files. A failed subfolder or file copy returns false, a file
    /// copy exception after a message box.
    /// </summary>
    public static bool CopyDirectory(string source, string dest)
    {
      // A missing source returns false before any target folder is created.
      if (!Directory.Exists(source))
        return false;
      if (!Directory.Exists(dest))
        Directory.CreateDirectory(dest);
      // Wenn es Unterverzeichnisse gibt, rekursiv die Funktion aufrufen
      foreach (var directory in Directory.GetDirectories(source))
      {
        // The text after the last backslash becomes the subfolder name, so source subfolder
        // C:\Src\Bin is copied to dest\Bin.
        var destDirectory = System.IO.Path.Combine(dest, directory.Substring(directory.LastIndexOf(@"\", StringComparison.InvariantCulture) + 1));
        if (!CopyDirectory(directory, destDirectory))
          return false;
      }

      // Dateien in das Ziel kopieren
      foreach (var file in Directory.GetFiles(source))
      {
        try
        {
          var destFile = System.IO.Path.Combine(dest, System.IO.Path.GetFileName(file));
          // Files.CopyFile overwrites existing targets and reports failure through its return
          // value.
          if (!Files.CopyFile(file, destFile))
            return false;
        }
        catch (Exception ex)
        {
          MessageBox.Show(ex.Message);
          return false;
        }
      }
      return true;
    }

    /// <summary>
    /// Deletion runs in a background task, so the cache is not yet cleared when this method
    /// returns; the returned task ends when it is.
    /// </summary>
    public static Task ClearZenneliaCacheFolder()
    {
      Logging.Default.Error("ClearZenneliaCacheFolder");
      string cachePath = GetZenneliaCachePath();
      var releaseName = Release.GetInstalledReleaseName(null);
      
      // Do not remove current installed release and shared files.
      var runtimeComponents = new RuntimeComponents(releaseName, GetInstalledReleaseFolder());
      // Each component's install object name joins the whitelist, so matching entries in the cache
      // root survive.
      var sharedFiles = runtimeComponents.GetComponentList().Select(c => c.InstallObject).ToList();
      // Names are compared at the top level of the cache only. For release R1, a folder R1
      // anywhere directly under the cache survives, and every unlisted top-level entry is removed
      // with all its content.
      var whiteList = new List<string> { ".crcs", ".logs", releaseName };
      whiteList.AddRange(sharedFiles);
      return DeleteDirectoryContent(cachePath, whiteList);
    }

    /// <summary>
    /// Runs inside Task.Factory.StartNew: unlisted top-level files are deleted first, then unlisted
    /// subfolders recursively. Each failure is logged and skipped, so one locked item does not stop
    /// the rest. List.Contains compares ordinally, so matching is case-sensitive.
    /// </summary>
    private static Task DeleteDirectoryContent(string dir, List<string> whitelist)
    {
      return Task.Factory.StartNew(() =>
      {
        foreach (var file in Directory
            .GetFiles(dir, "*.*", SearchOption.TopDirectoryOnly)
            .Where(c => !whitelist.Contains(Path.GetFileName(c))))
        {
          try
          {
            File.Delete(file);
            Logging.Default.Info("Deleted file: " + file);
          }
          catch (Exception ex)
          {
            Logging.Default.Info("Deleting file '" + file + "' failed: " + ex.Message);
          }
        }

        var di = new DirectoryInfo(dir);
        foreach (var directory in di.GetDirectories())
        {
          if (whitelist.Contains(directory.Name))
            continue;
          try
          {
            Directory.Delete(directory.FullName, true);
            Logging.Default.Info("Deleted folder: " + directory.Name);
          }
          catch (Exception ex)
          {
            Logging.Default.Info("Deleting folder '" + directory.Name + "' failed: " + ex.Message);
          }
        }
      });
    }

    public static void SetAccessRightsToFolderAndFiles(string path)
    {
      // Rights are applied to the folder, its direct subfolders and its direct files only; deeper
      // levels are not visited by this loop.
      AccessRights.Apply(null, path, true);
      foreach (var directory in Directory.GetDirectories(path))
        AccessRights.Apply(null, directory, true);
      foreach (var file in Directory.GetFiles(path))
        AccessRights.Apply(file, null, true);
    }

    public static string GetInstallationCacheFolder(string releaseName)
    {
      var destination = GetZenneliaCachePath();
      // An empty release name yields the shared download folder; otherwise the path is
      // cacheRoot\Install_Download_NEU\<release>. Directory.CreateDirectory also creates missing
      // parents and does nothing if the folder exists, so the returned path exists afterwards.
      destination = string.IsNullOrEmpty(releaseName) ? GetInstallationCacheDownloadFolder() : Path.Combine(destination, DefaultDownloadFolder, releaseName);
      Directory.CreateDirectory(destination);
      return destination;
    }

    public static string GetInstallationCacheDownloadFolder()
    {
      var destination = Path.Combine(GetZenneliaCachePath(), DefaultDownloadFolder);
      if (!Directory.Exists(destination))
        Directory.CreateDirectory(destination);
      return destination;
    }

    /// <summary>
    /// Sums file lengths across all subfolders and divides by 1024 three times, so 1,610,612,736
    /// bytes give 1.5. Unreadable files are skipped, and a failing enumeration, such as a missing
    /// folder, returns 0.
    /// </summary>
    public static float GetDirectorySizeInGB(string directory)
    {
      try
      {
        long size = 0;
        var files = Directory.GetFiles(directory, "*.*", SearchOption.AllDirectories);
        foreach (var file in files)
        {
          try
          {
            // Ermittlung der Dateigroesse
            var fi = new FileInfo(file);
            size += fi.Length;
          }
          // Lesefehler wird ignoriert
          catch { }
        }

        // Rückgabe der Gesamtgroesse in GB
        return size / 1024f / 1024f / 1024f;
      }
      catch { }

      return 0;
    }

    public static string GetInstalledReleaseFolder()
    {
      // There is no empty-string fallback here, unlike GetInstallationPath, so callers get
      // whatever the registry read returns.
      return Functions.GetRegValue(@"Software\Valsatec + Beldevan GmbH\Globals\Directories", "current", RegistryHive.LocalMachine);
    }

    /// <summary>
    /// UNC paths such as \\server\share are rejected first. After that the path must pass
    /// Common.CheckFixedDrive and must fail Common.IsRootFolder.
    /// </summary>
    public static bool IsValidWorkingDir(string dir)
    {
      if (dir.StartsWith(@"\\"))
        return false;

      bool isValid = Common.CheckFixedDrive(dir);

      if (isValid)
        isValid = !Common.IsRootFolder(dir);
      return isValid;
    }
  }
}
