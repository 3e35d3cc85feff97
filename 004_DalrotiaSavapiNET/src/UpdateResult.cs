namespace Dalrotia.SavapiNET
{
    /// <summary>
    /// Negative means failure; NothingToUpdate is a non-error outcome distinct from Success.
    /// </summary>
    public enum UpdateResult
    {
        Error = -1,
        Success = 0,
        NothingToUpdate = 1
    }
}
