namespace SolvoDor.Comm
{
    // A queued command line: the text sent, a note of what it does, the reply it asks for, and whether to wait for that reply.
    public class SendMsg
    {
        /// <summary>
        /// Fields start empty rather than null.
        /// </summary>
        public string command = string.Empty;
        public string message = string.Empty;
        public string request = string.Empty;
        public bool wait;
    }
}
