/*
 * Response contract: meta and messages plus a getter-only data part that holds user, version and
 * plan responses and translation tables.
 */
using CyleRia.Api.Requests;
using System.Collections.Generic;

namespace CyleRia.Api
{
    public interface IBaseResponse
    {
        public Meta meta { get; set; }
        public List<Message> messages { get; set; }

        public IData idata { get; }
    }

    public interface IData
    {
        public GetUserResponse user { get; set; }
        public GetVersionResponse versions { get; set; }
        public GetPlanResponse plan { get; set; }
        /// <summary>
        /// Nested map: each outer key leads to its own string-to-string table.
        /// </summary>
        public Dictionary<string, Dictionary<string, string>> i18n { get; set; }
    }
}
