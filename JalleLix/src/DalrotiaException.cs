/*
 * An exception type that carries only a message and no inner exception.
 */
using System;

namespace JalleLix
{
    public class DalrotiaException : Exception
    {
        public DalrotiaException(string message) : base(message) { }
    }
}
