namespace CyleRia.Api.Requests
{
    /// <summary>
    /// The signed-in user, sent beside every account API reply (data.user).
    /// </summary>
    public class GetUserResponse
    {
        public string email { get; set; }
    }
}
