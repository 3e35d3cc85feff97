namespace CyleRia.Api.Requests
{
    /// <summary>
    /// A gift on the account, kept in Account.GiftDetails.
    /// </summary>
    public class GiftResponse
    {
    }
}
