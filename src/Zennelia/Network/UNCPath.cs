/*
 * Converts a path on a mapped network drive to its UNC form through WNetGetUniversalName in
 * mpr.dll. A first call with a struct-sized buffer can only report the size it needs. The path is
 * then queried again into unmanaged memory of that size, and the structure is read back from it.
 * Paths that are not network connections come back unchanged, and any other failure gives an empty
 * string.
 */
using System;
using System.Runtime.InteropServices;

namespace Zennelia.Network
{
    public sealed class UNCPath
    {
        [DllImport("mpr.dll", CharSet = CharSet.Auto)]
        private static extern int WNetGetUniversalName(string lpLocalPath, int dwInfoLevel,
            ref UNIVERSAL_NAME_INFO lpBuffer, ref int lpBufferSize);

        [DllImport("mpr", CharSet = CharSet.Auto)]
        private static extern int WNetGetUniversalName(string lpLocalPath, int dwInfoLevel, IntPtr lpBuffer,
            ref int lpBufferSize);

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct UNIVERSAL_NAME_INFO
        {
            [MarshalAs(UnmanagedType.LPTStr)] public readonly string lpUniversalName;
        }

        public static string GetFromPath(string mappedDrive)
        {
            UNIVERSAL_NAME_INFO universalNameInfo = new UNIVERSAL_NAME_INFO();
            // The struct holds only the string pointer and leaves no room for the name text, which
            // is why the retry with a larger buffer follows.
            int size = Marshal.SizeOf(universalNameInfo);

            //Check the validity of path
            var errNo = WNetGetUniversalName(mappedDrive, 1, ref universalNameInfo, ref size);

            //Do if buffer is insufficient
            if (234 == errNo)
            {
                var pBuff = Marshal.AllocHGlobal(size);
                try
                {
                    errNo = WNetGetUniversalName(mappedDrive, 1, pBuff, ref size);
                    if (errNo == 0)
                    {
                        // The string is copied into managed memory here, before the finally block
                        // frees the buffer it points into.
                        universalNameInfo = (UNIVERSAL_NAME_INFO)Marshal.PtrToStructure(pBuff,
                            typeof(UNIVERSAL_NAME_INFO));
                    }
                }
                finally
                {
                    Marshal.FreeHGlobal(pBuff);
                }
            }

            switch (errNo)
            {
                case 0:
                    return universalNameInfo.lpUniversalName;
                case 2250:
                    //Drive is not a valid connection, so that return the original path
                    return mappedDrive;
                default:
                    return string.Empty;
            }
        }
    }
}
