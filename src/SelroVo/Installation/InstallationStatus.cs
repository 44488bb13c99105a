namespace SelroVo.Installation
{
    /// <summary>
    /// Status einer Installation (FSO, DC); der Zahlenwert wird gespeichert, 2 = Update erforderlich.
    /// </summary>
    public enum InstallationStatus
    {
        Ok = 0,
        InstallationRequired = 1,
        UpdateRequired = 2,
        UpdateRejected = 3,
        MsiNotFound = 4,
        ErrorMessage = 5
    }

    /// <summary>
    /// Ergebnis von Patch-Prüfung und -Installation. Fehler werden negiert als "PatchesResult" gespeichert,
    /// der Status als "PatchStatus" (3 = Patches zur Installation bereit).
    /// </summary>
    public enum PatchCheckResult
    {
        Okay = 0,
        NoErr = Okay,
        ZenneliaInstallationNotFound = 1,
        ActiveReleaseDoesNotMatchCurrentRelease = 2,
        PatchesPreparedForInstallation = 3,
        PatchCheckNotDone = 4,
        DestinationFolderLocked = 5,
        DestinationFolderWriteAccessDenied = 6,
        PatchCopyFailed = 7,
        PatchesInCompleteFilesMissing = 8
    }

    public enum PatchInstallStatus
    {
        NothingToDo = 0,
        InstallPatchesByUser = 1
    }
}
