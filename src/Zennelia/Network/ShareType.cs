/*
 * Share kinds as a flags enum; Special occupies only the sign bit.
 */
using System;

namespace Zennelia.Network
{
    [Flags]
    public enum ShareType
    {
        Disk = 0,
        Printer = 1,
        Device = 2,
        IPC = 3,
        Special = int.MinValue
    }
}
