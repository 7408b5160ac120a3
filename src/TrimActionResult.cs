namespace PriraTor.Connectors.HPRecordsManager.Library
{
    /// <summary>
    /// Outcome of an action that may be cancelled by the user.
    /// </summary>
    public enum TrimActionResult
    {
        Success,
        Error,
        Cancel
    }
}
