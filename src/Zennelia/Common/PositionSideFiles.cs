/*
 * Bit flags to combine with |: each named file takes its own bit, and All is the union of the
 * four, value 15.
 */
using System;

namespace Zennelia.Common
{
    /// <summary>
    /// Common Datendateien
    /// </summary>
    [Flags]
    public enum PositionSideFiles
    {
        None       = 0,
        LoadComp   = 1 << 0,
        OutCtrl    = 1 << 1,
        UserMat    = 1 << 2,
        Remarks    = 1 << 3,
        All        = LoadComp | OutCtrl | UserMat | Remarks
    }
}
