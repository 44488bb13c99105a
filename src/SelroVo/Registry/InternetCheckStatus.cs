namespace SelroVo.Registry
{
    /// <summary>
    /// Umfang der Internetprüfung (HKCU "InternetCheckStatus"), die Werte der Konstanten InternetCheck*.
    /// </summary>
    public enum InternetCheckStatus
    {
        InternetCheckOff = Constants.InternetCheckSuspended,
        InternetCheckReduced = Constants.InternetCheckPatches,
        InternetCheckFull = Constants.InternetCheckFull
    }
}
