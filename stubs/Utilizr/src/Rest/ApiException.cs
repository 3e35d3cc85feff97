// Stand-in for Utilizr.Rest.ApiException (the maker's REST library): a reply with a status outside 2xx.
using System;

namespace Utilizr.Rest
{
    public class ApiException : Exception
    {
        public int StatusCode { get; }

        public string FullResponse { get; }

        public ApiException(int statusCode, string fullResponse, Exception inner)
            : base($"The server answered {statusCode}: {fullResponse}", inner)
        {
            StatusCode = statusCode;
            FullResponse = fullResponse;
        }
    }
}
