/*
 * Signals an invalid file; a plain Exception subclass with the three standard constructors and no
 * added state.
 */
namespace ZenvoLix.Exceptions
{
    internal class PelmerexFileInvalidException : Exception
    {
        public PelmerexFileInvalidException() { }

        public PelmerexFileInvalidException(string message) : base(message) { }

        public PelmerexFileInvalidException(string message, Exception inner)
            : base(message, inner) { }
    }
}
