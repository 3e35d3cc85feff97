/*
 * Posts a notification id and reads back its link, title, content and button text. A reshow flag
 * switches from the version 1 fetch endpoint to the version 2 reshow endpoint.
 */
using Newtonsoft.Json;
using Utilizr.Rest;

namespace CyleRia.Api.Requests
{
    public class GetNotificationRequest : AbstractRequest<BaseResponse<GetNotificationResponse>>
    {
        public override string Endpoint
        {
            get
            {
                if( AllowReshow )
                {
                    return "v2/notification/reshow_notification";
                }
                return "v1/notification/get_notification";
            }
        }

        public override RequestMethod Method
        {
            get
            {
                return RequestMethod.POST;
            }
        }
        
        /// <summary>
        /// The only request member marked for JSON. AllowReshow is JsonIgnore, so it chooses the
        /// endpoint but is never serialized.
        /// </summary>
        [JsonProperty("notificationId")]
        public long NotificationId { get; set; }
        
        [JsonIgnore]
        public bool AllowReshow { get; set; }

        public GetNotificationRequest( long notificationId, bool allowReshow = false )
        {
            NotificationId = notificationId;
            AllowReshow = allowReshow;
        }
    }
    
    public class GetNotificationResponse
    {
        [JsonProperty("link")]
        public string Link { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("content")]
        public string Content { get; set; }

        [JsonProperty("buttonText")]
        public string ButtonText { get; set; }
    }
}
