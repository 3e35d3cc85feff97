/*
 * Matches the JSON envelope of every API reply: a meta status block, a list of messages, and a
 * data block. The data block holds the request-specific response next to optional user, versions,
 * plan and i18n sections. Result and SafeCount are shortcuts into this structure.
 */
using System;
using System.Collections.Generic;
using CyleRia.Api.Requests;

namespace CyleRia.Api
{
    public class BaseResponse<TResponse> : IBaseResponse
    {
        public Meta meta { get; set; }
        public List<Message> messages { get; set; }
        public Data<TResponse> data { get; set; }
        /// <summary>
        /// Exposes the same data object through IData for code that does not know TResponse.
        /// </summary>
        public IData idata {
            get {
                return data;
            }
        }
        /// <summary>
        /// Throws NullReferenceException if the reply had no data block.
        /// </summary>
        public TResponse Result {
            get {
                return data.response;
            }
        }
    }

    public class Message
    {
        public String text { get; set; }
        public String type { get; set; }
    }

    public class Meta
    {
        public Int32 statusCode { get; set; }
        public String statusMessage { get; set; }
        public Int64? count { get; set; }
        /// <summary>
        /// Returns 0 when the reply carried no count.
        /// </summary>
        public Int64 SafeCount {
            get {
                return count.GetValueOrDefault();
            }
        }
    }

    public class Data<TResponse> : IData
    {
        /// <summary>
        /// The auth and account requests read user.email from here after they succeed.
        /// </summary>
        public GetUserResponse user { get; set; }
        public GetVersionResponse versions { get; set; }
        public GetPlanResponse plan { get; set; }
        public TResponse response { get; set; }
        public Dictionary<String, Dictionary<String, String>> i18n { get; set; }
    }
}
