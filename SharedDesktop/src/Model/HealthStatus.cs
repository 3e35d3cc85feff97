/*
 * Health result levels, declared from no results up to severe.
 */
namespace SharedDesktop.Model
{
    public enum HealthStatus
    {
        NoResults,
        Info,
        Warning,
        Severe
    }
}
