using System;

namespace Zennelia.Events
{
    /// <summary>
    /// Zu prüfender Wert; der Empfänger setzt IsValid.
    /// </summary>
    public class ValidateEventArgs<T> : EventArgs
    {
        public T Value;
        public bool IsValid = true;

        public ValidateEventArgs(T value)
        {
            Value = value;
        }
    }
}
