/*
 * Exception type for the application's own failures; both constructors pass their arguments
 * straight to Exception.
 */
using System;
namespace LogovertDesktop.Exceptions
{
    public class LogovertException : Exception
    {
        public LogovertException(string message) : base(message)
        {
        }

        /// <summary>
        /// The wrapped exception stays reachable as InnerException, so its stack trace survives.
        /// </summary>
        public LogovertException(string message, Exception innerException) : base(message, innerException) { }
    }
}
