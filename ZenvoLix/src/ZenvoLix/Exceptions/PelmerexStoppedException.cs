/*
 * Signals that Pelmerex work was stopped; a plain Exception subclass with the standard
 * constructors and no state.
 */
namespace ZenvoLix.Exceptions
{
    internal class PelmerexStoppedException : Exception
    {
        public PelmerexStoppedException() { }

        public PelmerexStoppedException(string message) : base(message) { }

        public PelmerexStoppedException(string message, Exception inner)
            : base(message, inner) { }
    }
}
