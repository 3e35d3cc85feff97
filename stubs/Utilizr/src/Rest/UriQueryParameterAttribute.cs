// Stand-in for Utilizr.Rest.UriQueryParameterAttribute (the maker's REST library): marks a property sent in the query string.
using System;

namespace Utilizr.Rest
{
    [AttributeUsage(AttributeTargets.Property)]
    public class UriQueryParameterAttribute : Attribute
    {
        public string ParameterName { get; set; }
    }
}
