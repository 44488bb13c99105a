namespace Zennelia.Licensing.Common
{
    /// <summary>
    /// Programme, die die Lizenzprüfung gesondert behandelt.
    /// </summary>
    internal enum Programs
    {
        Fcc = ProgramKey.FCC
    }
}
