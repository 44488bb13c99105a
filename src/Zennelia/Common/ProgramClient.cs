namespace Zennelia.Common
{
    /// <summary>
    /// Wir koennen fuer multi contact Lizenzen unterschiedliche IDs angeben, je nachdem
    /// wer es nutzt.
    /// </summary>
    public enum ProgramClient
    {
        /// <summary>
        /// The values are explicit and have gaps, so they are identifiers and not positions. Keep
        /// the existing numbers when adding members.
        /// </summary>
        Unknown  = 0,
        Manager  = 1,
        FCC      = 6,
        VcMaster = 9
    }
}
