// Stand-in for Utilizr.Util.SwitchesBase (the maker's base of a program's command-line switches).
using System;
using System.Linq;

namespace Utilizr.Util
{
    public abstract class SwitchesBase
    {
        /// <summary>
        /// The name of the application-domain data that holds the command line of a program hosted in a domain of its own
        /// (AppDomain.ExecuteAssembly hands its arguments to Main only).
        /// </summary>
        public const string DomainArgsKey = "CommandLineArgs";

        /// <summary>
        /// The program's command line without the program itself: its domain's, when it was given one, else the process's.
        /// </summary>
        protected static string[] GetArgs() => AppDomain.CurrentDomain.GetData(DomainArgsKey) as string[] ?? Environment.GetCommandLineArgs().Skip(1).ToArray();

        /// <summary>
        /// The value of the first "name=value" argument, or null when there is none.
        /// </summary>
        protected string ExtractValueFromArg(string name, string[] args)
        {
            return args.FirstOrDefault(a => a.StartsWith(name + "=", StringComparison.Ordinal))?.Substring(name.Length + 1);
        }

        /// <summary>
        /// The items of a comma-separated value, without empty ones; null when there is no value.
        /// </summary>
        protected static string[] SplitCommanSeparatedArgValue(string value)
        {
            return value?.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(v => v.Trim()).Where(v => v.Length > 0).ToArray();
        }
    }
}
