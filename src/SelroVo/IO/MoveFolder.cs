/*
 * Moves an unpacked release from the installation cache into the release folder, or merges
 * help-file folders into an existing destination. DoCopy picks the route. A non-admin caller
 * either finishes at once (auto action) or relaunches the admin program with -copy -autoexec;
 * admin and help-file calls work in process. With a Completed handler the in-process move runs on
 * a background task, otherwise it runs synchronously. In process, Completed is raised on success
 * as well as on abort, after the final progress message.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using SelroVo.Admin;
using SelroVo.Helper;
using SelroVo.Installation;
using SelroVo.Logging;
using SelroVo.Properties;
using Microsoft.Win32;
using Task = System.Threading.Tasks.Task;

namespace SelroVo.IO
{
  public class MoveFolder
  {
    /// <summary>
    /// When Completed is null, DoCopyActions moves synchronously on the caller's thread.
    /// </summary>
    private readonly MoveFolderCompletedHandler Completed;
    private readonly MoveFolderProgressHandler Progress;
    /// <summary>
    /// When set, a non-admin DoCopy only signals completion instead of relaunching elevated.
    /// </summary>
    private readonly bool AutoAction;
    private readonly string ReleaseFolder;
    private readonly string ReleaseName;
    /// <summary>
    /// Help-file mode merges subfolders instead of replacing the destination, and it skips the
    /// admin relaunch and the Label.ID check.
    /// </summary>
    private readonly bool _helpfiles;

    /// <summary>
    /// Without callbacks every move is synchronous and no completion is signalled.
    /// </summary>
    public MoveFolder(string releaseName, string releaseFolder)
      : this(releaseName, releaseFolder, null, null, false)
    {
    }

    public MoveFolder(string releaseName,
      string releaseFolder,
      MoveFolderProgressHandler progress,
      MoveFolderCompletedHandler completed,
      bool autoAction,
      bool helpFiles = false)
    {
      ReleaseFolder = releaseFolder;
      ReleaseName = releaseName;
      Completed = completed;
      Progress = progress;
      AutoAction = autoAction;
      _helpfiles = helpFiles;
    }

    /// <summary>
    /// For non-admins, AutoAction is checked before help-file mode, so with both set nothing is
    /// copied. givenSource only takes effect on the in-process path.
    /// </summary>
    public void DoCopy(bool isAdmin, string givenSource = null)
    {
      if (!isAdmin && AutoAction)
      {
        Completed?.Invoke();
        return;
      }
      if (!isAdmin && !_helpfiles)
      {
        DoCopyAsAdmin();
      }
      else
      {
        DoCopyActions(givenSource);
      }
    }

    private void DoCopyAsAdmin()
    {
      // The admin program is left to do the work; Completed is not raised from here.
      Commands.Execute(ReleaseName, ReleaseFolder, parameters: "-copy -autoexec", useShell: false);
    }

    private void DoCopyActions(string givenSource)
    {
      Progress?.Invoke(this, new MoveFolderProgressEventArgs(Resources.UnpackedReleaseIsMovedToInstallation));
      var source = givenSource;
      if (string.IsNullOrEmpty(source))
      {
        // Standard Quelle
        source = Directories.GetInstallationCacheFolder(ReleaseName);
      }

      // Only top-level files are inspected. An empty source means nothing to install and completes
      // without touching the destination.
      string[] files = Directory.GetFiles(source);
      if (files.Length == 0 && !_helpfiles)
      {
        Completed?.Invoke();
        return;
      }

      // Contains matches anywhere in the full path, so any file path containing Label.ID counts as
      // the marker. Without it the install is aborted but still signalled as completed.
      if (!files.Any(f => f.Contains("Label.ID")) && !_helpfiles)
      {
        Logging.Default.Error("NO LABEL.ID found! ABORT INSTALLATION");
        Completed?.Invoke();
        return;
      }

      // Quelle und Ziel sind jetzt identisch
      var dest = ReleaseFolder;

      if(Completed == null)
      {
        Move(source, dest);
      }
      else
      {
        Task.Factory.StartNew(() =>
        {
          Move(source, dest);
        });
      }
    }

    /// <summary>
    /// Help-file mode returns right after MoveHelpFiles. Otherwise the old destination must be
    /// cleared before the content move, and if the user cancels that step nothing moves. On failure
    /// the exception, if any, is shown and Completed raised; on success MoveFolderContent has
    /// already signalled.
    /// </summary>
    private void Move(string source, string dest)
    {
      bool res = false;
      Exception ex = null;
      try
      {
        Progress?.Invoke(this, new MoveFolderProgressEventArgs(Resources.FolderMovingStarted));

        // Move Help files in local programms data cache in Help folder
        if (MoveHelpFiles(source, dest))
        {
          return;
        }

        if (DeleteDestinationFolder(dest))
        {
          res = MoveFolderContent(source, dest);
        }
      }
      catch (Exception innerEx)
      {
        ex = innerEx;
        res = false;
      }
      // Exception?
      if (res)
        return;

      if (ex != null)
        MessageBox.Show(ex.Message);
      Completed?.Invoke();
    }

    private bool MoveFolderContent(string source, string dest)
    {
      // A failed attempt waits 0.5 s; after 121 failures (about a minute) the user is asked. Retry
      // starts a new round that allows 21 more failures, about 10 s.
      int retry = 0;
      int maxTries = 120;
      var done = false;
      // Keine andere Möglichkeit, deshalb generische Ausnahmebehandlung
      while (true)
      {
        try
        {
          var sourceRoot = Path.GetPathRoot(source);
          var destRoot = Path.GetPathRoot(dest);

          // Directory.Move cannot cross volumes, so different roots fall back to copy plus delete.
          // A source that survives the delete is reported and opened in Explorer, but the move
          // still counts as done.
          if (sourceRoot != destRoot)
          {
            Progress?.Invoke(this, new MoveFolderProgressEventArgs(Resources.FolderIsMoving));
            if (!Directories.CopyDirectory(source, dest))
              throw new IOException(string.Format(Resources.FolderMoveError2, dest));

            // Versuch zu löschen
            Directories.DeleteDirectory(source);

            // schei... Virenscanner ist drauf!!!
            if (Directory.Exists(source))
            {
              MessageBox.Show(Resources.ErrorDeletingUnpackedRelease);
              Helper.Common.StartExplorer(Path.GetDirectoryName(source));
            }
          }
          else
          {
            Directory.Move(source, dest);
          }

          // Unbedingt VOR dem Abschlussereignis
          Progress?.Invoke(this, new MoveFolderProgressEventArgs(Resources.FolderMoveFinished));

          Completed?.Invoke();
          done = true;
          break;
        }
        catch (Exception innerEx)
        {
          // Verschieben klappt nicht, ist Virensucher aktiv??
          Thread.Sleep(500);       // 0,5 Sekunde warten...
          Progress?.Invoke(this, new MoveFolderProgressEventArgs(string.Format("Verzeichnis wird verschoben ({0})", retry)));
          retry += 1;
          // Das Warten anpassen, da wir scheinbar doch länger brauchen
          if (retry > maxTries)
          {
            var msg = new StringBuilder(string.Format("Das Verzeichnis {0} konnte nicht ", source));
            msg.AppendLine(string.Format("in der Verzeichnis {0} verschoben werden", dest));
            msg.AppendLine(innerEx.Message);
            if (MessageBox.Show(msg.ToString(), Resources.Acknowledge, MessageBoxButtons.RetryCancel) == DialogResult.Retry)
            {
              retry = 0;
              maxTries = 20;
              continue;
            }
            // Abbruch
            break;
          }
        }
      }
      
      return done;
    }

    private static bool DeleteDestinationFolder(string dest)
    {
      // Verwaistes Zielverzeichnis eines alten Updates entfernen
      var success = false;
      do
      {
        // es gibt ein Zielverzeichnis
        if (Directory.Exists(dest))
        {
          // Renaming to a tick-stamped name frees the destination path at once, so the new release
          // can take it even if deleting the renamed copy fails; that delete result is ignored.
          string destTemp = dest + "." + DateTime.Now.Ticks;
          // Erst umbennen, damit man direkt anschließend neue Installation erstellen kann
          if (Directories.MoveDirectory(dest, destTemp))
          {
            // Auch mit einem eventuell vorhandenen Virenscanner klappen
            Directories.DeleteDirectory(destTemp);
            success = true;
            break;
          }
          var sb = new StringBuilder(Resources.FolderMoveError1);
          sb.AppendLine(string.Format(Resources.FolderMoveError2, dest));
          sb.AppendLine(Resources.FolderMoveError3);
          sb.AppendLine(Resources.FolderMoveError4);
          // Loops until the rename succeeds or the user cancels. Cancel returns false, and Move
          // then skips the content move.
          if (MessageBox.Show(sb.ToString(), Resources.Acknowledge, MessageBoxButtons.OKCancel) == DialogResult.Cancel)
          {
            // Das kommt sonst aus der Dauerschleife nicht mehr raus
            break;
          }
        }
        else
        {
          success = true;
          break;
        }
      } while (true);

      return success;
    }

    private bool MoveHelpFiles(string source, string dest)
    {
      if (_helpfiles)
      {
        string[] dirs = Directory.GetDirectories(source);
        foreach (var dir in dirs)
        {
          var directoryInfo = new DirectoryInfo(dir);
          // Each top-level subfolder is merged into dest with overwrite, and other destination
          // content is left in place. Top-level files in source are not copied.
          Microsoft.VisualBasic.FileIO.FileSystem.CopyDirectory(dir, Path.Combine(dest, directoryInfo.Name), overwrite:true); 
        }

        // Unbedingt VOR dem Abschlussereignis
        Progress?.Invoke(this, new MoveFolderProgressEventArgs(Resources.FolderMoveFinished));
        
        Completed?.Invoke();
        return true;
      }

      return false;
    }
  }

}
