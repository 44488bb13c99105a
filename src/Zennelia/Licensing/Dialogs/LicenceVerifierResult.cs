namespace Zennelia.Licensing.Dialogs
{
    /// <summary>
    /// This is a separate type from Zennelia.Licensing.LicenceVerifierResult with the same names
    /// and values. Code moving between the two must convert explicitly, and both must be kept in
    /// step.
    /// </summary>
    public enum LicenceVerifierResult
    {
        /// <summary>
        /// Lizenz ist vorhanden und verifiziert.
        /// </summary>
        Available,

        /// <summary>
        /// Lizenz ist nicht vorhanden bzw. wird nicht akzeptiert.
        /// </summary>
        NotAvailable,

        /// <summary>
        /// Lizenz ist temporaer vorhanden und verifiziert.
        /// </summary>
        AvailableTemporarily,

        /// <summary>
        /// Computer oder Benutzer ist nicht in der Berechtigungsliste enthalten
        /// oder ist explizit in der Blacklist eingetragen.
        /// </summary>
        Blocked,

        /// <summary>
        /// Es ist keine Basislizenz für das Produkt vorhanden.
        /// </summary>
        NoBaseLicenceLeft      = 10,

        /// <summary>
        /// Dongle wurde vom PC entfernt.
        /// </summary>
        DongleRemoved          = 100,

        /// <summary>
        /// Dongle wurde nach der Entfernung erneut an den PC angeschloßen.
        /// </summary>
        DongleInserted         = 101,

        /// <summary>
        /// PC steht nicht per LAN oder Intranet zur Verfügung.
        /// </summary>
        ServerNotReachable     = 200,

        /// <summary>
        /// Zu schnelle Aktualisierung
        /// </summary>
        WorkplaceCountExceeded = 1000,

        /// <summary>
        /// Erweiterte Lizenzprüfung eingeschaltet (Lizenzmethode gesetzt); gewährt nichts.
        /// </summary>
        Valid                  = 300,

        /// <summary>
        /// Erweiterte Lizenzprüfung ausgeschaltet (keine Lizenzmethode); gewährt nichts.
        /// </summary>
        Invalid                = 301
    }
}
