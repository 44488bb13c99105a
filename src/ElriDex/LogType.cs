namespace ElriDex
{
    /// <summary>
    /// Art einer Zeile im Installationsprotokoll: [INFO], [WARN], [ERROR].
    /// </summary>
    internal enum LogType
    {
        INFO,
        WARNING,
        ERROR
    }
}
