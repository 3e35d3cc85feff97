/*
 * Declares three overloads for debug output: text, none, integer.
 */
namespace DebugHelper
{
    public interface IDebugHelper
    {
        void DebugMessage(string msg);
        void DebugMessage();
        void DebugMessage(int value);
    }
}
