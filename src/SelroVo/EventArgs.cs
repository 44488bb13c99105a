/*
 * Declares the delegates and event-argument types used for registration, folder moves, unpacking,
 * component checks and release activation. It also declares the user32 imports used to send data
 * between processes with WM_COPYDATA. Most argument types are immutable: their values are set in
 * the constructor and read through get-only properties.
 */
using System;
using System.Runtime.InteropServices;
using SelroVo.Installation;

namespace SelroVo
{
    public delegate void RegisterCompletedEventHandler();

    public delegate void RegisterProgressEventHandler(object sender, RegisterProgressEventargs e);

    public delegate void PreRegisterHandler(PreRegisterEventargs e);

    public delegate void PostRegisterHandler(PostRegisterEventargs e);

    public delegate void MoveFolderCompletedHandler();

    public delegate void MoveFolderProgressHandler(object sender, MoveFolderProgressEventArgs e);

    /// <summary>
    /// Result of an unpack run. It carries the outcome, a message, the target folder and the
    /// archive, all fixed at construction.
    /// </summary>
    public class UnpackCompletedEventargs : EventArgs
    {
        public UnpackCompletedEventargs(bool successful, string message, string folder, string zipFile)
        {
            Successful = successful;
            Message = message;
            Folder = folder;
            ZipFile = zipFile;
        }

        public bool Successful { get; }

        public string Message { get; }

        public string Folder { get; }

        public string ZipFile { get; }
    }

    /// <summary>
    /// Progress of an unpack run, with a percentage and the file being handled.
    /// </summary>
    public class UnpackProgressEventargs : EventArgs
    {
        public UnpackProgressEventargs(int percent, string fileName)
        {
            Percent = percent;
            FileName = fileName;
        }

        public int Percent { get; }

        public string FileName { get; }
    }

    /// <summary>
    /// Unlike the other argument types, its two statuses are settable and can be filled in after
    /// construction.
    /// </summary>
    public class DCCheckCompletedEventArgs : EventArgs
    {
        public InstallationStatus FoundationInstallationStatus { get; set; }

        public InstallationStatus SoilInstallationStatus { get; set; }
    }

    public class ReleaseActivatedEventArgs : EventArgs
    {
        public ReleaseActivatedEventArgs(bool checkForUpdates)
        {
            CheckForUpdates = checkForUpdates;
        }

        public bool CheckForUpdates { get; }
    }

    /// <summary>
    /// Fensternachrichten zwischen den Prozessen der Verwaltung und des Update-Notifiers (user32).
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// The standard Windows message number for passing a block of data to another window.
        /// </summary>
        public const int WM_COPYDATA = 0x4A;

        /// <summary>
        /// Sequential layout matches the native COPYDATASTRUCT field order: a pointer-sized value,
        /// a byte count and a data pointer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct COPYDATASTRUCT
        {
            public nint dwData;
            /// <summary>
            /// Byte count of the block at lpData, which the receiver uses to know how much to read.
            /// </summary>
            public int cbData;
            public IntPtr lpData;
        }

        /// <summary>
        /// CharSet.Auto binds to the Unicode variants of these user32 functions on current Windows.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);
    }
}
