namespace Zennelia.Common
{
    /// <summary>
    /// The delegate prototype
    /// </summary>
    public delegate bool IsTrue();
}
