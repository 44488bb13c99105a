namespace Zennelia.Events
{
    /// <summary>
    /// Event Handler
    /// </summary>
    public delegate void ObjectEvent<T>(object sender, ObjectEventArgs<T> e);
}
