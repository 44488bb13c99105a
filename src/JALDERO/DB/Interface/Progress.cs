namespace JALDERO.DB.Interface
{
    /// <summary>
    /// Meldet den erreichten Schritt (z. B. die Anzahl der geschriebenen Zeilen).
    /// </summary>
    public delegate void Progress(int step);

    /// <summary>
    /// Meldet die Gesamtzahl der Schritte, bevor die Arbeit beginnt.
    /// </summary>
    public delegate void ProgressMax(int maxStep);
}
