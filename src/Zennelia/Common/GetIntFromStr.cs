namespace Zennelia.Common
{
    /// <summary>
    /// Signatur einer Funktion zum Umwandeln eines Strings in eine Integer-Zahl (Bsp: Programmschluessel).
    /// </summary>
    public delegate int GetIntFromStr(string value);
}
