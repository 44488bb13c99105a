namespace Zennelia.Interfaces
{
    using System;

    /// <summary>
    /// Callback-Schnittstelle fuer Fortschrittsbalken.
    /// </summary>
    public interface IRangeCallback
    {
        #region Instance methods

		#region Events

		/// <summary>
		/// Initialisiert das Range-Element und startet den Fortschritt.
		/// </summary>
		/// <param name="minimum">Minimalwert der Steuerelementes.</param>
		/// <param name="maximum">Maximalwert der Steuerelementes.</param>
		void Begin(int minimum, int maximum);

		/// <summary>
		/// Teil-Fortschrittsbalken zuruecksetzen
		/// </summary>
		void SetPartRange(int minimum, int maximum);

		/// <summary>
		/// Gesamt-Fortschrittsbalken  setzen
		/// </summary>
		void SetRange(int minimum, int maximum);

		/// <summary>
		/// Teil-Fortschrittsbalken fortschreiben
		/// </summary>
		void PartStepTo(int val, string message);

		/// <summary>
		/// Gesamt-Fortschrittsbalken fortschreiben
		/// </summary>
		void StepTo(int val, string message);

		/// <summary>
		/// Teil-Fortschrittsbalken weiterzaehlen
		/// </summary>
		void PartIncrement(int val, string message);

		/// <summary>
		/// Gesamt-Fortschrittsbalken weiterzaehlen
		/// </summary>
		void Increment(int val, string message);

		#endregion

		/// <summary>
		/// True when a part bar is shown in addition to the total bar.
		/// </summary>
		bool DualProgress { get; }

        #endregion
    }
}
