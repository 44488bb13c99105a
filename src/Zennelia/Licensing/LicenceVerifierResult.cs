namespace Zennelia.Licensing
{
    /// <summary>
    /// The values have gaps (10, 100, 200, 1000), so they act as codes and must keep their numbers.
    /// The first four are implicitly 0 to 3.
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
        NoBaseLicenceLeft = 10,

        /// <summary>
        /// Dongle wurde vom PC entfernt.
        /// </summary>
        DongleRemoved = 100,

        /// <summary>
        /// Dongle wurde nach der Entfernung erneut an den PC angeschloßen.
        /// </summary>
        DongleInserted = 101,

        /// <summary>
        /// PC steht nicht per LAN oder Intranet zur Verfügung.
        /// </summary>
        ServerNotReachable = 200,

        /// <summary>
        /// Zu schnelle Aktualisierung
        /// </summary>
        WorkplaceCountExceeded = 1000,

        /// <summary>
        /// Erweiterte Lizenzprüfung eingeschaltet (Lizenzmethode gesetzt); gewährt nichts.
        /// </summary>
        Valid = 300,

        /// <summary>
        /// Erweiterte Lizenzprüfung ausgeschaltet (keine Lizenzmethode); gewährt nichts.
        /// </summary>
        Invalid = 301
    }
}
