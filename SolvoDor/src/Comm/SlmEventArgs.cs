using System;

namespace SolvoDor.Comm
{
    // A link's event: State (SpControl: 1 open, 0 closed, -1 failed), Msg (a received line or what happened), No (the sender's index).
    public class SlmEventArgs : EventArgs
    {
        public int State { get; set; }
        /// <summary>
        /// Msg is empty, not null, unless a caller sets null.
        /// </summary>
        public string Msg { get; set; } = string.Empty;
        /// <summary>
        /// SpControl never sets No, so its events carry 0.
        /// </summary>
        public int No { get; set; }
    }
}
