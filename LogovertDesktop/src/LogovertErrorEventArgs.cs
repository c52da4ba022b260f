/*
 * Carries the input file name and the exception when a conversion fails.
 */
using System;

namespace LogovertDesktop
{
    public class LogovertErrorEventArgs : EventArgs
    {

        public string InFileName { get; set; }

        public Exception ExceptionData { get; set; }
    }
}
