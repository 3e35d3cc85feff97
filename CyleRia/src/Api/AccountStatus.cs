/*
 * Account states numbered from 1; the default value 0 names none.
 */
namespace CyleRia.Api
{
    public enum AccountStatus
    {
        active = 1,
        pendingSetup = 2,
        deleted = 3,
        disabled = 4
    }
}
