using System;

namespace Zennelia.Events
{
    /// <summary>
    /// Alter und neuer Wert einer Änderung.
    /// </summary>
    public class ChangedEventArgs<T> : EventArgs
    {
        public T OldValue;
        public T NewValue;

        public ChangedEventArgs(T oldValue, T newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }
    }
}
