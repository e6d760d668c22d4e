/*
 * Defines five exception types, each deriving directly from Exception with the usual three
 * constructors, plus a checker that tells whether an exception is one of them. ExternalAccessor
 * throws the connection-failure and server-unavailable types for transport failures.
 * RetrieveXmlWebResponse throws the out-of-date, invalid-user and maintenance types for result
 * codes. Because the five share no base type other than Exception, callers recognise them through
 * the checker rather than through a single catch clause.
 */
using System;

namespace LorraLix.Exceptions
{
    /// <summary>
    /// Thrown by ExternalAccessor when the endpoint's host name cannot be resolved.
    /// </summary>
    public class PelmerexConnectionFailureException : Exception
    {
        public PelmerexConnectionFailureException() { }
        public PelmerexConnectionFailureException(string message) : base(message) { }
        public PelmerexConnectionFailureException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>
    /// Returns true for the five Pelmerex types, and for subclasses, because it uses "is". A new
    /// Pelmerex exception type must be added to this list to be recognised.
    /// </summary>
    public static class PelmerexExceptionChecker
    {
        public static bool IsPelmerexException(Exception ex)
        {
            // A null argument fails every "is" test, so the method returns false rather than
            // throwing.
            if (ex is PelmerexConnectionFailureException ||
                ex is PelmerexInvalidUserException ||
                ex is PelmerexMaintenanceException ||
                ex is PelmerexOutOfDateException ||
                ex is PelmerexServerUnavailableException)
                return true;

            return false;
        }
    }

    /// <summary>
    /// Thrown by RetrieveXmlWebResponse when the service result is exactly "INVALID_USER".
    /// </summary>
    public class PelmerexInvalidUserException : Exception
    {
        public PelmerexInvalidUserException() { }
        public PelmerexInvalidUserException(string message) : base(message) { }
        public PelmerexInvalidUserException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>
    /// Thrown by RetrieveXmlWebResponse when the service result is exactly "ZP_MAINTENANCE".
    /// </summary>
    public class PelmerexMaintenanceException : Exception
    {
        public PelmerexMaintenanceException() { }
        public PelmerexMaintenanceException(string message) : base(message) { }
        public PelmerexMaintenanceException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>
    /// Thrown by RetrieveXmlWebResponse when the service result is exactly "INVALID_VERSION".
    /// </summary>
    public class PelmerexOutOfDateException : Exception
    {
        public PelmerexOutOfDateException() { }
        public PelmerexOutOfDateException(string message) : base(message) { }
        public PelmerexOutOfDateException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>
    /// ExternalAccessor throws this for a non-success HTTP status, for connection errors and for
    /// every other HttpRequestException.
    /// </summary>
    public class PelmerexServerUnavailableException : Exception
    {
        public PelmerexServerUnavailableException() { }
        public PelmerexServerUnavailableException(string message) : base(message) { }
        public PelmerexServerUnavailableException(string message, Exception inner) : base(message, inner) { }
    }
}
