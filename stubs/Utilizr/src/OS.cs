// Stand-in for Utilizr.OS (the maker's operating-system constants).
namespace Utilizr
{
    public static class OS
    {
        public static string NewLine => System.Environment.NewLine;
    }
}
