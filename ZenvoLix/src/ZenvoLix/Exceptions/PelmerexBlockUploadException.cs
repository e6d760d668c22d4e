/*
 * Signals a failed block upload; a plain Exception subclass with the three standard constructors
 * and no added state.
 */
namespace ZenvoLix.Exceptions
{
    internal class PelmerexBlockUploadException : Exception
    {
        public PelmerexBlockUploadException() { }

        public PelmerexBlockUploadException(string message) : base(message) { }

        public PelmerexBlockUploadException(string message, Exception inner)
            : base(message, inner) { }
    }
}
