/*
 * Event argument that carries one exception to handlers, used by the FatalError event.
 */
using System;

namespace PasswordExtension
{
    public class ExceptionEventArgs : EventArgs
    {
        public Exception Exception { get; }

        public ExceptionEventArgs(Exception exception)
        {
            this.Exception = exception;
        }
    }
}
