namespace Zennelia.Licensing.Common
{
	/// <summary>
	/// Loglevels.
	/// </summary>
	public enum LogType
	{
		/// <summary>
		/// Information.
		/// </summary>
		Info,
		/// <summary>
		/// Debug infomaion.
		/// </summary>
		Debug,
		/// <summary>
		/// Warnings.
		/// </summary>
		Warn,
		/// <summary>
		/// Error infomation.
		/// </summary>
		Error
	}
}
