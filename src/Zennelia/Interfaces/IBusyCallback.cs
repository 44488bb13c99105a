namespace Zennelia.Interfaces
{
    /// <summary>
    /// Callback-Schnittstelle fuer unbestimmt lange Aktionen.
    /// </summary>
    public interface IBusyCallback
    {
        #region Interface

        /// <summary>
        /// Initialisiert alle Elemente die zu einem Fortschrittsbalken gehören. Es wird nur das Marquee angezeigt.
        /// </summary>
        void Begin();
        
        /// <summary>
        /// Beendet den Fortschrittsbalken.
        /// </summary>
        /// <param name="success">Ergebnis der BusyBox-Aktion.</param>
        void End(bool success);

        /// <summary>
        /// Bricht die laufende Aktion ab.
        /// </summary>
        void AbortWork();
                
        /// <summary>
        /// Ueberschrift des Fortschrittsbalkens.
        /// </summary>
        string Title { get; set; }

        /// <summary>
        /// Beschreibungstext fuer den Fortschrittsbalken.
        /// </summary>
        string ActionText { get; set; }

        /// <summary>
        /// Zusatztext fuer den Fortschrittsbalken.
        /// </summary>
        string InfoText { get; set; }
        
        /// <summary>
        /// Wurde ein Abbruch angefordert 
        /// </summary>
        bool IsAborting { get; }
        
        /// <summary>
        /// Irgendwelche cooles Zeug was wir noch brauchen könnten.
        /// </summary>
        object UserData { get; set; }
        #endregion
    }
}
