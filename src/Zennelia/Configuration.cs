/*
 * Static helpers that set and query printers through the Windows spooler and
 * System.Drawing.Printing, start registered programs or the management program as new processes,
 * and verify that the base, release and per-user directories exist and are writable. A program to
 * start is resolved either from ProgramList.Instance by key or from a registry entry, and is then
 * handed to Process.Start. Failures of any kind are turned into OperationFailedException carrying
 * a resource message, and the Try variants catch that exception and return false instead.
 * CheckUserEnvironment validates each registry path before writing it back, so the first invalid
 * path stops the run.
 */
using Zennelia.Common;
using Zennelia.Properties;
using NLog;
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Drawing.Printing;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Zennelia
{
    public class Configuration
    {
        /// <summary>
        /// Labels shown in CheckUserPath's not-defined message for the base, user and temp
        /// directories; they are display names, not paths.
        /// </summary>
        public const string NameZenneliaBase = "Basis";
        public const string NameZenneliaUser = "User";
        public const string NameZenneliaTemp = "Tmp";

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// P/Invoke into the Windows spooler; the result is the native success flag, and
        /// SetLastError lets a caller read the Win32 error code after a false result.
        /// </summary>
        [SuppressMessage("ReSharper", "SA1307")]
        [DllImport("winspool.drv", EntryPoint = "SetDefaultPrinter", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool SetDefaultPrinterApi(string name);
        /// <summary>
        /// Builds a display version from the file version resource: the build part padded to two
        /// digits, a slash, then the minor part, plus a letter when the private part is between 2
        /// and 25. Example: build 5, minor 3 and private 2 give "05/3" followed by char 65, so
        /// "05/3A"; a private part of 1 or 26 adds nothing.
        /// </summary>
        public static string GetZenneliaVersion(Assembly assembly)
        {
            var versionInfo = FileVersionInfo.GetVersionInfo(assembly.Location);
            var buildVersion = $@"{versionInfo.FileBuildPart:00}/{versionInfo.FileMinorPart}";
            if (versionInfo.FilePrivatePart > 1 && versionInfo.FilePrivatePart < 26)
            {
                // Adding 63 maps private parts 2 to 25 onto the letters 'A' to 'X'.
                buildVersion += Convert.ToChar(versionInfo.FilePrivatePart + 63);
            }

            return buildVersion;
        }

        /// <summary>
        /// Returns false both when the spooler call fails and when the native call itself throws,
        /// for example because the entry point cannot be loaded; the exception is only logged at
        /// debug level.
        /// </summary>
        public static bool SetDefaultPrinter(string name)
        {
            try
            {
                return SetDefaultPrinterApi(name);
            }
            catch (Exception ex)
            {
                Logger.Debug(ex.ToString);
                return false;
            }
        }

        public static string GetDefaultPrinterName()
        {
            // A new PrintDocument starts out pointing at the system default printer, so its name
            // is the current default.
            var document = new PrintDocument();
            return document.PrinterSettings.PrinterName;
        }

        /// <summary>
        /// Assigning a name that no installed printer has does not throw; IsValid reports false
        /// instead, and any exception that does occur also yields false.
        /// </summary>
        public static bool CheckPrinterIsValid(string printerName)
        {
            try
            {
                var doc = new PrintDocument();
                doc.PrinterSettings.PrinterName = printerName;
                return doc.PrinterSettings.IsValid;
            }
            catch (Exception ex)
            {
                Logger.Debug(ex.ToString);
                return false;
            }
        }

        /// <summary>
        ///     Starts the control center of the current version
        /// </summary>
        /// <param name="arguments">passed arguments to the control center</param>
        public static void StartZenneliaControlCenter(string arguments = null)
        {
            try
            {
                StartZenneliaApplication(ProgramKey.FCC, arguments);
            }
            catch (OperationFailedException ex)
            {
                // Only OperationFailedException is rewrapped with the control-center message;
                // other exceptions from the launch pass through unchanged.
                throw new OperationFailedException(Resources.MSG_CannotStartControlCenter, ex);
            }
        }

        /// <summary>
        ///     Start the program with the specified key
        /// </summary>
        /// <param name="programKey">the key of the program to be started</param>
        /// <param name="arguments">parsed arguments to the program</param>
        /// <exception cref="OperationFailedException">thrown if the program could not be started</exception>
        public static void StartZenneliaApplication(int programKey, string arguments)
        {
            var program = ProgramList.Instance[programKey];
            // A key missing from the program list gives null here, which is turned into an
            // internal-error message naming the key.
            if (program == null)
            {
                throw new OperationFailedException(Resources.MSG_InternalError + string.Format(Resources.MSG_ProgramKeyNotFound, programKey));
            }

            program.Execute(arguments, false);
        }

        public static bool TryStartTeamViewer()
        {
            var success = true;
            try
            {
                // Passes the /teamviewer switch to the management program resolved from the
                // registry, without waiting for it to exit.
                StartZenneliaManagement("/teamviewer", false);
            }
            catch (OperationFailedException e)
            {
                Logger.Debug(e.ToString);
                success = false;
            }

            return success;
        }

        public static void StartTeamViewer()
        {
            try
            {
                StartZenneliaManagement("/teamviewer", false);
            }
            catch (OperationFailedException ex)
            {
                throw new OperationFailedException(Resources.MSG_CannotStartTeamViewer, ex);
            }
        }

        /// <summary>
        /// Non-throwing form of StartZenneliaManagement; by default it returns as soon as the
        /// process has been started.
        /// </summary>
        public static bool TryStartZenneliaManagement(string arguments, bool isWaitForExit = false)
        {
            var success = true;
            try
            {
                StartZenneliaManagement(arguments, isWaitForExit);
            }
            catch (OperationFailedException e)
            {
                Logger.Debug(e.ToString);
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Throws OperationFailedException if the registry entry is empty, the executable is
        /// missing or the process cannot be started.
        /// </summary>
        public static void StartZenneliaManagement(string arguments, bool isWaitForExit)
        {
            string managementProgram = GetManagementProgram();
            StartApplication(managementProgram, arguments, isWaitForExit);
        }

        public static bool TryStartZenneliaApplication(int programKey, string arguments)
        {
            var success = true;
            try
            {
                StartZenneliaApplication(programKey, arguments);
            }
            catch (OperationFailedException)
            {
                // Unlike the other Try methods, the failure is swallowed without logging.
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Checks that the calling code was loaded from the program's own directory. An unknown key
        /// throws ArgumentException before the skip test, so that check applies even when path
        /// checking is turned off.
        /// </summary>
        public static void CheckExecutablePath(int programKey)
        {
            var program = ProgramList.Instance[programKey];
            if (program == null)
            {
                throw new ArgumentException(@"ProgramKey not found");
            }

            if (!IsCheckExecutablePath())
            {
                return;
            }

            // GetCallingAssembly gives the assembly whose code called this method, so the caller's
            // location is checked, not this library's.
            string path = Assembly.GetCallingAssembly().Location;
            // Case-insensitive prefix test: with Directory C:\Apps\Prog a caller at
            // c:\apps\prog\bin\x.exe passes, while a caller elsewhere gets the link-not-valid
            // message naming the program description.
            if (!path.StartsWith(program.Directory, StringComparison.InvariantCultureIgnoreCase))
            {
                string message = string.Format(Zennelia.Properties.Resources.MSG_LinkNotValid, program.Description);
                throw new OperationFailedException(message);
            }
        }

        private static bool IsCheckExecutablePath()
        {
            // Checking is skipped only when the master key is present, the environment is internal
            // and the registry setting turns the check off; any one false condition keeps it on.
            return !Environment.HasZenneliaMasterKey || !Environment.IsZenneliaInternal || Registry.IsCheckExecutablePath();
        }

        /// <summary>
        ///     Check if the instance is properly set with environment variables such that
        ///     programs can be started from within Zennelia
        /// </summary>
        public static void CheckEnvironment()
        {
            Logger.Trace(() => "Begin");

            // The base path is tested first, so when both directories are missing only the
            // base-path message is reported.
            if (!Directory.Exists(Environment.BasePath))
            {
                throw new OperationFailedException(Zennelia.Properties.Resources.MSG_CheckBasePathMissing);
            }

            if (!Directory.Exists(Environment.ReleasePath))
            {
                throw new OperationFailedException(Zennelia.Properties.Resources.MSG_CheckExePathMissing);
            }
            
            Logger.Trace(() => "End");
        }

        /// <summary>
        /// Validates the temp, user and base paths stored for the current user, in that order, and
        /// writes each one back after it passes. The first failing path throws, which leaves the
        /// later paths unchecked and unwritten. Missing language settings are then filled in with
        /// the default language.
        /// </summary>
        public static void CheckUserEnvironment()
        {
            Logger.Trace(() => "Begin");

            string tmpPath = Registry.TmpPathCU;
            string userPath = Registry.UserPathCU;
            string basePath = Registry.BasePathCU;

            CheckUserPath(tmpPath, NameZenneliaTemp);
            // Writes back the value that was just read, and only after it has passed every check
            // in CheckUserPath.
            Registry.TmpPathCU = tmpPath;

            CheckUserPath(userPath, NameZenneliaUser);
            Registry.UserPathCU = userPath;

            CheckUserPath(basePath, NameZenneliaBase);
            Registry.BasePathCU = basePath;

            AssureSetting("LanguageShell", Environment.DefaultLanguage);
            AssureSetting("LanguageOut", Environment.DefaultLanguage);

            Logger.Trace(() => "End");
        }

        private static string GetManagementProgram()
        {
            const string keyName = "FSN";
            // A null or empty registry value throws, with a message naming Registry.KeyDormebex.
            string programPath = Registry.GetDormebexGroup(keyName);

            if (string.IsNullOrEmpty(programPath))
            {
                string message = string.Format(Resources.MSG_KeyDormebexMissing, Registry.KeyDormebex);
                throw new OperationFailedException(message);
            }

            return programPath;
        }

        /// <summary>
        /// A missing setting reads back as the -1 default, so a missing value and an explicitly
        /// stored -1 are both replaced by the preset.
        /// </summary>
        private static void AssureSetting(string keyName, int preset)
        {
            int current = Registry.GetSettings(keyName, -1);
            if (current == -1)
            {
                Registry.SetSettings(keyName, preset);
            }
        }

        /// <summary>
        /// Checks in order that the path is defined, that the directory exists and that it is
        /// writable, and throws OperationFailedException with a distinct message for each. The
        /// first message uses zenneliaName because there is no path to show.
        /// </summary>
        private static void CheckUserPath(string checkPath, string zenneliaName)
        {
            if (string.IsNullOrEmpty(checkPath))
            {
                string message = string.Format(Zennelia.Properties.Resources.MSG_CheckPathNotDefined, zenneliaName);
                throw new OperationFailedException(message);
            }

            if (!Directory.Exists(checkPath))
            {
                string message = string.Format(Zennelia.Properties.Resources.MSG_CheckPathNotExist, checkPath);
                throw new OperationFailedException(message);
            }
            
            CheckWriteAccess(checkPath);
        }

        private static void CheckWriteAccess(string path)
        {
            Exception exception = null;

            try
            {
                // A random file name avoids clashing with existing files or with other checks
                // running in the same directory.
                string tempFile = Path.Combine(path, Path.GetRandomFileName() + ".tmp");

                // DeleteOnClose makes the operating system remove the file when the stream closes,
                // so a successful check leaves nothing behind.
                FileStream fileStream = File.Create(tempFile, 100, FileOptions.DeleteOnClose);
                fileStream.WriteByte(12);     // muss 1 Byte hinzugefügt werden wird die Datei geschlossen -> löschen!
                fileStream.Flush();

                fileStream.Close();
            }
            catch (UnauthorizedAccessException e)
            {
                exception = e;
            }
            catch (IOException e)
            {
                exception = e;
            }

            // Only access and I/O errors are converted, and the converted exception does not carry
            // the original as its inner exception; other exceptions propagate unchanged.
            if (exception != null)
            {
                string message = string.Format(Resources.MSG_DirectoryWriteDeny, path);
                throw new OperationFailedException(message);
            }
        }

        private static void StartApplication(string applicationPath, string arguments, bool isWaitForExit)
        {
            // A missing executable throws with its full path. A Win32Exception from Process.Start
            // becomes an OperationFailedException that names only the file name.
            if (File.Exists(applicationPath))
            {
                var startInfo = new ProcessStartInfo(applicationPath);

                if (!string.IsNullOrEmpty(arguments))
                {
                    // A ProcessStartInfo built from a path has empty Arguments, so += simply
                    // assigns the caller's argument string.
                    startInfo.Arguments += arguments;
                }

                Process process;

                try
                {
                   process = Process.Start(startInfo);
                }
                catch (System.ComponentModel.Win32Exception e)
                {
                    var filename = Path.GetFileName(applicationPath);
                    throw new OperationFailedException(string.Format(Resources.MSG_StartZenneliaAppError, filename), e);
                }

                var currentCursor = System.Windows.Forms.Cursor.Current;
                // The current cursor is saved, switched to the wait cursor while the optional wait
                // runs, and then restored.
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

                // Process.Start can return null when no new process is started, and the wait is
                // skipped in that case; without isWaitForExit the method returns right after the
                // launch.
                if (isWaitForExit && process != null && process.Handle != IntPtr.Zero)
                {
                    process.WaitForExit();
                }

                System.Windows.Forms.Cursor.Current = currentCursor;
            }
            else
            {
                throw new OperationFailedException(string.Format(Resources.MSG_FileNotExist, applicationPath));
            }
        }
    }
}
