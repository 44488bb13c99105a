namespace Zennelia.Common
{
    /// <summary>
    /// Signatur einer Funktion zum Umwandeln eines Integer-Zahl in einen String (Bsp: Programmschluessel).
    /// </summary>
    public delegate string GetStrFromInt(int value);
}
