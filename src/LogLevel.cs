namespace PriraTor.Connectors.HPRecordsManager.Library
{
    /// <summary>
    /// Level of a queued log message.
    /// </summary>
    public enum LogLevel
    {
        InfoDetail,
        InfoNormal,
        TodoItem,
        WarnNormal,
        WarnSevere,
        ErrorSevere
    }
}
