// Stand-in for GetText.LArgsInfo (the format arguments of a translatable text).
namespace GetText
{
    public class LArgsInfo
    {
        public LArgsInfo(params object[] args) { Args = args; }

        public object[] Args { get; }
    }
}
