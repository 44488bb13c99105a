/*
 * Turns WM_DEVICECHANGE window messages into per-drive arrival and removal events. The constructor
 * creates a Dongle window that is given this detector and forces its handle into existence.
 * Messages passed to WndProc are filtered to volume arrivals and completed removals. One event is
 * raised for each drive letter set in the unit mask. Dispose releases the window.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Zennelia.Licensing.Licence.Helper
{
    /// <summary>
    /// Meldet angeschlossene und entfernte Laufwerke aus den Fensternachrichten WM_DEVICECHANGE, die das verborgene
    /// Fenster <see cref="Dongle"/> weiterreicht. Unter X11 kommen solche Nachrichten nicht an.
    /// </summary>
    internal class DriveDetector : IDisposable
    {
        private const int WM_DEVICECHANGE = 0x0219;
        private const int DBT_DEVICEARRIVAL = 0x8000;
        private const int DBT_DEVICEREMOVECOMPLETE = 0x8004;
        private const int DBT_DEVTYP_VOLUME = 0x0002;

        private Dongle _form;

        internal event DriveDetectorEventHandler DeviceArrived;
        internal event DriveDetectorEventHandler DeviceRemoved;

        internal DriveDetector()
        {
            _form = new Dongle(this);
            // Reading Handle makes WinForms create the window now; without a handle the window
            // cannot receive device messages.
            _ = _form.Handle;
        }

        internal void WndProc(ref Message m)
        {
            if (m.Msg != WM_DEVICECHANGE || m.LParam == IntPtr.Zero)
            {
                return;
            }

            int eventType = m.WParam.ToInt32();
            // Offset 4 is dbcv_devicetype in the broadcast header; non-volume devices are skipped.
            if ((eventType != DBT_DEVICEARRIVAL && eventType != DBT_DEVICEREMOVECOMPLETE) || Marshal.ReadInt32(m.LParam, 4) != DBT_DEVTYP_VOLUME)
            {
                return;
            }

            // DEV_BROADCAST_VOLUME: dbcv_size, dbcv_devicetype, dbcv_reserved, dbcv_unitmask
            int unitMask = Marshal.ReadInt32(m.LParam, 12);
            // Bit i of the unit mask stands for drive 'A'+i, e.g. mask 0x10 (bit 4) yields "E:\\".
            // Each set bit fires its own event.
            for (int i = 0; i < 26; i++)
            {
                if ((unitMask & (1 << i)) == 0)
                {
                    continue;
                }

                var args = new DriveDetectorEventArgs { Drive = (char)('A' + i) + ":\\" };
                (eventType == DBT_DEVICEARRIVAL ? DeviceArrived : DeviceRemoved)?.Invoke(this, args);
            }
        }

        public void Dispose()
        {
            _form?.Dispose();
            // Nulling the field makes a second Dispose call do nothing.
            _form = null;
        }
    }
}
