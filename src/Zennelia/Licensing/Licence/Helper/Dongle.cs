/*
 * Hosts a hidden, borderless window whose message loop feeds a DriveDetector, and offers static
 * helpers that list drive letters, look up a USB device's hash identifier by drive letter and
 * format byte counts. The window hides itself whenever it is activated, so it serves only to
 * receive window messages, which go to the detector after normal form processing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

using Zennelia.Licensing.Licence.Data;

namespace Zennelia.Licensing.Licence.Helper
{
    public class Dongle : Form
    {
        internal Dongle(DriveDetector driveDetector) : base()
        {
            _detector = driveDetector;

            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            ShowIcon = false;
            FormBorderStyle = FormBorderStyle.None;

            // Hiding on every activation keeps the window off screen while its handle still
            // receives messages.
            this.Activated += new EventHandler(Form_Activated);
        }
        private readonly DriveDetector _detector;
        private void Form_Activated(object sender, EventArgs e)
        {
            this.Visible = false;
        }

        protected override void WndProc(ref Message m)
        {
            // Base processing runs first, then the detector sees the same message; a null detector
            // is skipped.
            base.WndProc(ref m);
            _detector?.WndProc(ref m);
        }

        #region Dongle
        /// <summary>
        /// Collects the first character of each drive root whose directory exists, whatever the
        /// drive type; a drive that throws while being probed is skipped and the scan goes on.
        /// </summary>
        internal static List<char> GetUSBDrives()
        {
            List<char> drives = new List<char>();
            DriveInfo[] drivesInfo = DriveInfo.GetDrives();
            foreach (DriveInfo driveInfo in drivesInfo)
            {
                try
                {
                    if (Directory.Exists(driveInfo.Name))
                    {

                        drives.Add(driveInfo.Name[0]);
                    }
                }
                catch (Exception)
                {
                }
            }
            return drives;
        }

        /// <summary>
        /// Appends a colon to form a drive name such as "E:" and returns that device's hash
        /// identifier, or an empty string when no device matches.
        /// </summary>
        internal static string GetHashIdentifierFromUsbDriveLetter(char letter)
        {
            string hashIdentifier = "";
            USB.USBDevice usbDevice = USB.FindDriveLetter(letter + ":");
            if (usbDevice != null)
            {
                hashIdentifier = usbDevice.HashIdentifier;
            }
            return hashIdentifier;
        }

        #endregion

        internal static string DebugSerial = null;

        /// <summary>
        /// Divides by 1024 until below it, counting steps to pick the suffix: 1536 gives
        /// 1536/1024.0 = 1.5 after one step, so "1.5KB"; exactly 1024 is not above the threshold
        /// and stays "1024B".
        /// </summary>
        internal static string FormatBytes(long bytes)
        {
            string[] suffix = { "B", "KB", "MB", "GB", "TB" };
            int i = 0;
            double dblBytes = bytes;

            if (bytes > 1024)
                for (i = 0; (bytes / 1024) > 0; i++, bytes /= 1024)
                    dblBytes = bytes / 1024.0;

            return string.Format("{0:0.##}{1}", dblBytes, suffix[i]);
        }
    }

    internal class DriveDetectorEventArgs : EventArgs
    {
        internal bool Cancel;
        internal string Drive;
        internal bool HookQueryRemove;



        internal DriveDetectorEventArgs() : base()
        {
            Cancel = false;
            Drive = "";
            HookQueryRemove = false;
        }
    }
}
