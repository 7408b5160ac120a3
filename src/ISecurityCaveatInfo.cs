namespace PriraTor.Connectors.HPRecordsManager.Library
{
    /// <summary>
    /// Security caveat name and uri.
    /// </summary>
    public interface ISecurityCaveatInfo
    {
        string Name { get; }
        int Uri { get; }
    }
}
