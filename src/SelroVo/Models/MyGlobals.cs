namespace SelroVo.Models
{
    /// <summary>
    /// Merker für laufende Hintergrundprüfungen; das Programm endet erst, wenn alle zurückgesetzt sind.
    /// </summary>
    public static class MyGlobals
    {
        public static bool PatchCheckRunning;
        public static bool DbAvailableCheckRunning;
        public static bool TaskDbCheckRunning;
        public static bool ReleaseCheckRunning;
        public static bool FSNCheckRunning;
        public static bool LicenseCheckRunning;
    }
}
