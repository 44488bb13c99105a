namespace SelroVo.Enums
{
    /// <summary>
    /// Ergebnis der Prüfung auf die nächste Release; der Zahlenwert wird als "ReleaseStatus" gespeichert
    /// (2 = neue Release verfügbar).
    /// </summary>
    public enum ReleaseCheckStatus
    {
        Ok = 0,
        Error = 1,
        UpdateAvailable = 2
    }
}
