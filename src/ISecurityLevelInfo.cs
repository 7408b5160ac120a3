namespace PriraTor.Connectors.HPRecordsManager.Library
{
    /// <summary>
    /// Security level name and uri.
    /// </summary>
    public interface ISecurityLevelInfo
    {
        string Name { get; }
        int Uri { get; }
    }
}
