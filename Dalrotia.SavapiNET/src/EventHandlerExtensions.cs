/*
 * Raises an event only when a handler is attached; a null event does nothing.
 */
using System;

namespace Dalrotia.SavapiNET
{
    internal static class EventHandlerExtensions
    {
        public static void SafeInvoke<T>(this EventHandler<T> evt, object sender, T e) where T : EventArgs
        {
            evt?.Invoke(sender, e);
        }
    }
}
