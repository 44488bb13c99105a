namespace Zennelia.Interfaces
{
    using System;

    /// <summary>
    /// Callback-Schnittstelle fuer Standard-Rangeprogress.
    /// </summary>
    public interface IProgressCallback : IRangeCallback, IBusyCallback, IDisposable
    {
        #region Instance methods

        /// <summary>
        /// Fuegt eine Meldung zum Protokoll hinzu.
        /// </summary>
        /// <param name="message"></param>
        void AddMessage(string message);

        #endregion
    }
}
