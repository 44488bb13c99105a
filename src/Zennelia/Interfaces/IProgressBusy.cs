namespace Zennelia.Interfaces
{
    /// <summary>
    /// Busy display with a cancel request. CancelWork only raises the request.
    /// </summary>
    public interface IProgressBusy
    {
        /// <summary>
        /// Ueberschrift der Anzeige
        /// </summary>
        string Title { get; set; }

        /// <summary>
        /// Beschreibungstext fuer den Fortschrittsbalken
        /// </summary>
        string ActionText { get; set; }

        /// <summary>
        /// Zusatztext
        /// </summary>
        string InfoText { get; set; }

        /// <summary>
        /// Wurde ein Abbruch angefordert bzw. unterdrueckt
        /// </summary>
        bool IsCancelRequest { get; }
        
        /// <summary>
        /// Anfordern des Abbruchs
        /// </summary>
        void CancelWork();
    }
}
