/*
 * Carries a progress value, its maximum and a message as public fields that a handler can read or
 * change.
 */
using System;

namespace Zennelia.Events
{
    /// <summary>
    /// Fortschritt: Wert, Maximum und Meldung.
    /// </summary>
    public class ProgressEventArgs : EventArgs
    {
        public int Value;
        public int Maximum;
        public string Message;

        public ProgressEventArgs(int value, int maximum, string message)
        {
            Value = value;
            Maximum = maximum;
            Message = message;
        }
    }
}
