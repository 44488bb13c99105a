/*
 * Starts external programs through the operating system shell: it opens, edits or prints documents
 * by shell verb and can start arbitrary processes. DoFile is the common path. It checks that the
 * file exists and builds a ProcessStartInfo with the quoted file name and the verb. On Unix it
 * rewrites that into an xdg-open or lp call. It then starts the process and either waits for it or
 * returns its id. Whether a verb is available for an extension is answered by an
 * IFileExtensionHelper, which is created on demand unless one is set with SetFileExtensionHelper.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing.Printing;
using System.IO;
using System.Security.Permissions;
using System.Threading;
using System.Timers;
using Zennelia.FileSystem;
using Zennelia.Interfaces;
using Zennelia.Properties;
using NLog;

namespace Zennelia.Common
{
    /// <summary>
    /// Provides methods for program execution
    /// </summary>
    public static class ShellExecute
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private static IFileExtensionHelper _fileExtensionHelper;
        /// <summary>
        /// Created on first use. Passing null to SetFileExtensionHelper makes the next use create a
        /// new default helper.
        /// </summary>
        private static IFileExtensionHelper FileExtensionHelper =>
            _fileExtensionHelper ?? (_fileExtensionHelper = new FileExtensionHelper());

        public static void SetFileExtensionHelper(IFileExtensionHelper fileExtensionHelper)
        {
            _fileExtensionHelper = fileExtensionHelper;
        }

        /// <summary>
        /// Shell verb names passed to ProcessStartInfo.Verb and to the helper's CanCommand.
        /// </summary>
        public const string DoOpen = "open";
        public const string DoEdit = "edit";
        public const string DoExplore = "explore";
        public const string DoFind = "find";
        public const string DoPrint = "print";
        public const string DoPrintTo = "printto";
        public const string DoNew = "new";

        /// <summary>
        /// Returns the started process id when not waiting. It returns 0 when waiting, or when the
        /// shell started no new process.
        /// </summary>
        public static int OpenFile(string fileName, string workingFolder, bool waitFor)
        {
            return DoFile(DoOpen, fileName, null, workingFolder, false, waitFor);
        }

        public static void EditFile(string fileName, string workingFolder, bool waitFor)
        {
            DoFile(DoEdit, fileName, null, workingFolder, false, waitFor);
        }

        public static void PrintFile(string fileName, string printerName, bool waitFor)
        {
            //SetDefaultPrinter als temporäre Überschreibung
            string defPrinter = null;
            // The print verb uses the system default printer. The current default is captured here
            // so the finally block can restore it even if DoFile throws; the print program is then
            // waited for, so that it prints before the default is restored.
            if (printerName != null)
            {
                // A new PrinterSettings reports the current default printer, which the finally
                // block restores.
                PrinterSettings ps = new PrinterSettings();
                defPrinter = ps.PrinterName;
            }
            try
            {
                // A failed switch of the default printer aborts before printing. The finally block
                // still restores the captured default.
                if (printerName != null && !Configuration.SetDefaultPrinter(printerName))
                {
                    throw new OperationFailedException(Resources.MSG_DoFileFailed);
                }
                // Printing is always hidden. Waiting is forced whenever a printer was given.
                DoFile(DoPrint, fileName, null, null, true, waitFor || printerName != null);
            }
            finally
            {
                if (defPrinter != null)
                {
                    Configuration.SetDefaultPrinter(defPrinter);
                }
            }
        }

        public static void PrintFileTo(string fileName, string printerName, bool waitFor)
        {
            // The printer name travels as the quoted argument. On Unix it becomes lp's -d option.
            DoFile(DoPrintTo, fileName, printerName, null, true, waitFor);
        }

        public static int DoFile(string verb, string fileName, string arguments, string workingFolder, bool hidden, bool waitFor)
        {
            if (Logger.IsInfoEnabled)
            {
                Logger.Info("Verb = {0} FileName =<{1}> Hidden = {2} WaitFor = {3}", verb, fileName, hidden, waitFor);
            }
            int retval = 0;
            // A missing file starts nothing and is reported as an OperationFailedException with an
            // ArgumentException naming the file as the inner exception.
            if (System.IO.File.Exists(fileName))
            {
                ProcessStartInfo info = new ProcessStartInfo
                {
                    UseShellExecute = true,
                    FileName = "\"" + fileName + "\""
                };
                if (arguments != null)
                {
                    info.Arguments = "\"" + arguments + "\"";
                }
                info.Verb = verb;
                if (workingFolder != null)
                {
                    info.WorkingDirectory = workingFolder;
                }
                if (hidden)
                {
                    info.CreateNoWindow = true;
                    info.WindowStyle = ProcessWindowStyle.Hidden;
                }
                else
                {
                    info.WindowStyle = ProcessWindowStyle.Normal;
                }
                if (System.Environment.OSVersion.Platform == PlatformID.Unix)
                {
                    // Mono's shell execute never hands a document to the desktop opener, so off
                    // Windows xdg-open gets the file directly (it knows no verbs); print and printto
                    // go to the print spooler's lp (the printer of printto as -d).
                    if (verb == DoPrint || verb == DoPrintTo)
                    {
                        // For example, printto of "a b.pdf" on printer "Office" becomes lp -d
                        // "Office" "a b.pdf", and plain print becomes lp "a b.pdf".
                        info.Arguments = (arguments != null ? "-d " + info.Arguments + " " : "") + info.FileName;
                        info.FileName = "lp";
                    }
                    else
                    {
                        // The quoted file comes first, followed by any quoted arguments, since
                        // xdg-open receives no verb.
                        info.Arguments = info.FileName + (arguments != null ? " " + info.Arguments : "");
                        info.FileName = "xdg-open";
                    }
                }
                Process process;
                try
                {
                    // With UseShellExecute, Start can return null when no new process was started.
                    // The code below therefore checks for null before using the process.
                    process = Process.Start(info);
                }
                catch (InvalidOperationException ex)
                {
                    Logger.Error(ex.ToString());
                    throw new OperationFailedException(Resources.MSG_DoFileFailed, ex);
                }
                catch (Win32Exception ex)
                {
                    Logger.Error(ex.ToString());
                    throw new OperationFailedException(Resources.MSG_DoFileFailed, ex);
                }

                if (waitFor)
                {
                    // Pauses one second before looking at the process handle, then blocks until
                    // the program exits. The return value stays 0 in this branch.
                    Thread.Sleep(1000);
                    if (process != null && process.Handle != IntPtr.Zero)
                    {
                        process.WaitForExit();
                    }
                }
                else if (process != null)
                {
                    // The id is returned only when not waiting, because after WaitForExit it would
                    // refer to an ended process.
                    retval = process.Id;
                }
                process?.Dispose();
            }
            else
            {
                Logger.Error("Datei <{0}> existiert nicht.", fileName);
                throw new OperationFailedException(Resources.MSG_DoFileFailed, new ArgumentException(string.Format(Resources.MSG_FileNotExist, fileName)));
            }
            return retval;
        }

        public static bool CanOpen(string fileName)
        {
            string ext = System.IO.Path.GetExtension(fileName);
            return CanCommand(DoOpen, ext);
        }

        public static bool CanPrint(string fileName)
        {
            string ext = System.IO.Path.GetExtension(fileName);
            return CanCommand(DoPrint, ext) || CanCommand(DoPrintTo, ext);
        }

        public static bool CanCommand(string command, string extension)
        {
            return FileExtensionHelper.CanCommand(command, extension);
        }

        public static bool CanPrintPdfTo()
        {
            return CanCommand(DoPrintTo, ".pdf");
        }

        public static string GetApplicationName(string extension)
        {
            FileExtensionHelper.TryGetFriendlyDocNameForExtension(extension, out var retVal);
            return retVal;
        }

        /// <summary>
        /// Starts the program hidden through the shell. It returns -1 when the start fails with a
        /// Win32Exception, and in that case never waits. Otherwise it returns the exit code when
        /// waiting, or 0 when not.
        /// </summary>
        public static int StartProcess(string fileName, string arguments, bool isWaitFor)
        {
            Logger.Trace("Begin");
            int retval = 0;
            Process process = new Process
            {
                StartInfo =
                {
                    WindowStyle = ProcessWindowStyle.Hidden,
                    FileName = fileName,
                    UseShellExecute = true,
                    Arguments = arguments
                }
            };
            try
            {
                process.Start();
            }
            catch (Win32Exception ex)
            {
                Logger.Error(ex.ToString);
                retval = -1;
                // Waiting is turned off so that WaitForExit is never called on a process that did
                // not start.
                isWaitFor = false;
            }
            if (isWaitFor)
            {
                process.WaitForExit();
                // ExitCode can be read only after the process has exited, so it is read right
                // after WaitForExit.
                retval = process.ExitCode;
            }
            Logger.Trace("End -> retval = {0}", retval);
            return retval;
        }
    }
}
