/*
 * File-level helpers that turn copy and delete exceptions into bool results. CopyFile overwrites
 * an existing target, and DeleteFile resets attributes first so that read-only files can be
 * removed. DeleteWithRetry escalates in three stages: a plain delete, then the admin program
 * started with -deletefile, then Explorer opened on the folder while the user deletes the file by
 * hand.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using SelroVo.Admin;
using SelroVo.Properties;

namespace SelroVo.IO
{
  public class Files
  {
    public static bool CopyFile(string source, string dest)
    {
      try
      {
         System.IO.File.Copy(source, dest, true);
         return true;
      }
      catch (Exception ex)
      {
        return false;
      }
    }

    // Deletes file and returns true if file does not exist (anymore).
    public static bool DeleteFile(string filename)
    {
      // A missing file counts as success, so repeated calls are harmless.
      if (!System.IO.File.Exists(filename))
        return true;
      try
      {
        System.IO.File.SetAttributes(filename, FileAttributes.Normal);
        System.IO.File.Delete(filename);
        return true;
      }
      catch (Exception ex)
      {
        return false;
      }
    }

    public static bool DeleteWithRetry(string filename)
    {
      // DeleteFile's result is ignored; the existence check that follows decides.
      DeleteFile(filename);
      if (!System.IO.File.Exists(filename))
        return true;
      MessageBox.Show(string.Format(Resources.DeleteFileFailed1, filename) + Environment.NewLine + Resources.DeleteFileAsAdmin + Environment.NewLine + Resources.DeleteFileFailedUACCommit);
      var adminProgram = Commands.GetAdminProgram();
      var args = "-deletefile \"" + filename + "\"";
      var proc = new Process {StartInfo = {FileName = adminProgram, Arguments = args}};
      try
      {
        proc.Start();
        proc.WaitForExit();
        // Success needs exit code 0 and the file gone. A failed start is swallowed and falls
        // through to the manual stage.
        if (proc.ExitCode == 0 && !System.IO.File.Exists(filename))
          return true;
      }
      catch
      {
      }
      finally
      {
        proc.Dispose();
      }

      MessageBox.Show(string.Format(Resources.DeleteFileFailed1, filename) + Environment.NewLine + Resources.DeleteFileFailed2 + Environment.NewLine + Resources.DeleteFileFailed3);
      var folder = Path.GetDirectoryName(filename);
      proc = new Process
      {
        StartInfo =
        {
          FileName = "Explorer.exe",
          Arguments = "/root,\"" + folder + "\""
        }
      };
      proc.Start();
      proc.Dispose();
      // The modal box blocks until the user dismisses it, which leaves time to delete the file in
      // Explorer. The result is then simply whether the file is gone.
      MessageBox.Show(Resources.WaitingForFileDelete);
      return !System.IO.File.Exists(filename);
    }
  }
}
