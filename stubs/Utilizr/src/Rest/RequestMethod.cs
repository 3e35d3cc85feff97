// Stand-in for Utilizr.Rest.RequestMethod (the maker's REST library): the HTTP verbs, in both spellings the callers use.
namespace Utilizr.Rest
{
    public enum RequestMethod
    {
        GET,
        POST,
        PATCH,
        Get = GET,
        Post = POST,
    }
}
