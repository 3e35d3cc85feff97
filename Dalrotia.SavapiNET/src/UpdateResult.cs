namespace Dalrotia.SavapiNET
{
    /// <summary>
    /// Negative means failure; NothingToUpdate is a non-error outcome distinct from Success.
    /// </summary>
    public enum UpdateResult
    {
        Error = -1,
        Success = 0,
        NothingToUpdate = 1,
        BackAgentUploadRequestFailed = -2,
        /// <summary>
        /// The updater's success code, under the name Updater reads it by.
        /// </summary>
        UpdatedProductsSuccessfully = Success
    }
}
