namespace Velviza.FRS.Logger
{
    using System;

    /// <summary>
    /// Used to create more explicit exceptions in the Logger.
    /// </summary>
    public class LoggerException : Exception
    {
        /// <summary>
        /// The name of the exception.
        /// </summary>
        public string ExceptionName { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="LoggerException"/> class.
        /// </summary>
        /// <param name="message">The message in the exception.</param>
        public LoggerException(string message)
            : base(message)
        {
            ExceptionName = "LoggerException";
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LoggerException"/> class.
        /// </summary>
        /// <param name="message">The message in the exception.</param>
        /// <param name="innerException">The inner exception object passed.</param>
        public LoggerException(string message, Exception innerException) :
            base(message, innerException)
        {
            ExceptionName = "LoggerException";
        }
    }

    /// <summary>
    /// A file type exception which is thrown when logging with an unknown file type.
    /// </summary>
    public sealed class BadFileTypeException : LoggerException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BadFileTypeException"/> class.
        /// </summary>
        /// <param name="message">The exception message.</param>
        public BadFileTypeException(string message)
            : base(message)
        {
            ExceptionName = "BadFileTypeException";
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BadFileTypeException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="innerException">The inner exception.</param>
        public BadFileTypeException(string message, Exception innerException)
            : base(message, innerException)
        {
            ExceptionName = "BadFileTypeException";
        }
    }
}
