namespace Zennelia.Events
{
    /// <summary>
    /// Event Handler
    /// </summary>
    public delegate void ValidateEvent<T>(object sender, ValidateEventArgs<T> e);
}
