// Stand-in for Utilizr.Async.Action (the maker's parameterless work delegate).
namespace Utilizr.Async
{
    public delegate void Action();
}
