namespace PriraTor.Connectors.HPRecordsManager.Library
{
    /// <summary>
    /// Retention schedule name and uri.
    /// </summary>
    public interface IScheduleInfo
    {
        string Name { get; }
        int Uri { get; }
    }
}
