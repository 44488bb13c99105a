namespace Zennelia.Printing
{
    public enum PaperSizeFL
    {
        /// <summary>
        /// A0
        /// </summary>
        A0 = 0,
        /// <summary>
        /// A1
        /// </summary>
        A1 = 1,
        /// <summary>
        /// A2
        /// </summary>
        A2 = 2,
        /// <summary>
        /// A3
        /// </summary>
        A3 = 3,
        /// <summary>
        /// A4
        /// </summary>
        A4 = 4,
        /// <summary>
        /// A5
        /// </summary>
        A5 = 5,

        Letter = 6,
        Legal = 7,

        /// <summary>
        /// Kept well apart from the standard sizes at 100, while Invalid is the only negative
        /// value.
        /// </summary>
        User = 100,

        Invalid = -1,
    }
}
