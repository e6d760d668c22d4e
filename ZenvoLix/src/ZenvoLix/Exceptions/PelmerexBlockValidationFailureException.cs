/*
 * Signals a block validation failure; a plain Exception subclass offering empty, message and
 * message-plus-inner constructors, with no fields of its own.
 */
namespace ZenvoLix.Exceptions
{
    internal class PelmerexBlockValidationFailureException : Exception
    {
        public PelmerexBlockValidationFailureException() { }

        public PelmerexBlockValidationFailureException(string message) : base(message) { }

        public PelmerexBlockValidationFailureException(string message, Exception inner)
            : base(message, inner) { }
    }
}
