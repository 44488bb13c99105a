using System;

namespace Zennelia.Events
{
    /// <summary>
    /// Represents an object event.
    /// </summary>
    public class ObjectEventArgs<T> : EventArgs
    {
        /// <summary>
        /// Holds the payload as given; reference types are not copied.
        /// </summary>
        public T Value;

        public ObjectEventArgs(T value)
        {
            Value = value;
        }
    }
}
