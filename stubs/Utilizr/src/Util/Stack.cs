// Stand-in for Utilizr.Util.Stack (the maker's diagnostics helpers): who called, for log lines.
using System.Diagnostics;
using System.Linq;

namespace Utilizr.Util
{
    public static class Stack
    {
        /// <summary>
        /// "Type.Method" of <paramref name="frames"/> frames, starting <paramref name="skipFrames"/> frames above the
        /// method that asks (1 = its caller), joined by " < ".
        /// </summary>
        public static string CallerInfo(int skipFrames = 1, int frames = 1)
        {
            var methods = new StackTrace(skipFrames + 1).GetFrames() ?? new StackFrame[0];
            return string.Join(" < ", methods.Take(frames).Select(f => f.GetMethod()).Where(m => m != null).Select(m => m.DeclaringType?.Name + "." + m.Name));
        }
    }
}
