namespace Zennelia.Events
{
    /// <summary>
    /// Generic handler signature whose second argument is a ChangedEventArgs&lt;T&gt; of matching
    /// type.
    /// </summary>
    public delegate void ChangedEventHandler<T>(object sender, ChangedEventArgs<T> e); 
}
