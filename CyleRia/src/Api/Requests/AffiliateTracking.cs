namespace CyleRia.Api.Requests
{
    /// <summary>
    /// Where the user came from, sent with sign-up and sign-in and kept in Details.
    /// </summary>
    public class AffiliateTracking
    {
    }
}
