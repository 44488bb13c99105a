using System;

namespace Zennelia.Licensing
{
	///<summary>
	/// Besitzt alle Lizenzformen.
	///</summary>
	public enum LicenceType
	{
        /// <summary>
        /// Noch keine Lizenzmethode geprüft.
        /// </summary>
        Unknown = -1,

        /// <summary>
        /// Non-initialized enum value.
        /// </summary>
        None = 0,

		/// <summary>
        /// Single hardware registration licence.
        /// </summary>        
        Registration = 1,

        /// <summary>
        /// Single licence. (It keeps an internal privacy which is reported anonymously).
        /// </summary>
        SingleLicence = 2,

		/// <summary>
        /// Dongle.
        /// </summary>
        Dongle = 3,

		/// <summary>
		/// Lizenz, die aus dem Web geholt wird (Floating bzw. Workplace Lizenzen).
		/// </summary>
		WebMultiLicence = 4,

        /// <summary>
        /// Locally independend server for windows users.
        /// </summary>
        LocalNetwork = 5,

        /// <summary>
        /// Start a temporarily demo licence for current user (via ZenneliaStart) .
        /// </summary>
        Unlock = 100,

        /// <summary>
        /// Licencing via activation code instead of using activation server);
        /// </summary>
        Activation = 101,

        /// <summary>
        /// No licence available;
        /// </summary>
        Local = 1000
	}
}
