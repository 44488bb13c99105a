using System;
using System.Diagnostics;
using System.IO;

namespace Zennelia.Licensing.Helper
{
    /// <summary>
    /// Programmnamen und laufende Instanzen zu Programmschlüsseln.
    /// </summary>
    internal static class Tools
    {
        internal static string GetProgramNameByProgramKey(int prgKey)
        {
            return Zennelia.Licensing.Common.Tools.GetProgramByProgramKey(prgKey, out var program) ? program.Name : prgKey.ToString();
        }

        internal static bool HasMultipleRunningInstances(int prgKey)
        {
            return CountRunningInstances(prgKey) > 1;
        }

        internal static bool HasRunningInstance(int prgKey)
        {
            return CountRunningInstances(prgKey) > 0;
        }

        /// <summary>
        /// Prozesse, die den Namen der Programmdatei tragen; ein unbekannter Schlüssel zählt keine.
        /// </summary>
        private static int CountRunningInstances(int prgKey)
        {
            try
            {
                if (Zennelia.Licensing.Common.Tools.GetProgramByProgramKey(prgKey, out var program))
                {
                    return Process.GetProcessesByName(Path.GetFileNameWithoutExtension(program.FilePath)).Length;
                }
            }
            catch (Exception e)
            {
                Zennelia.Licensing.Common.Logging.Log(Zennelia.Licensing.Common.LogType.Warn, e.Message);
            }

            return 0;
        }
    }
}
