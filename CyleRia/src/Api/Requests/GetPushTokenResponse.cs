namespace CyleRia.Api.Requests
{
    public class GetPushTokenResponse
    {
        /// <summary>
        /// The only field read from a push-token reply.
        /// </summary>
        public string authToken { get; set; }
    }
}
