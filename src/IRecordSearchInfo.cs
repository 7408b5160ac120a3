/*
 * Read-only view of a saved record search's name and Uri.
 */
namespace PriraTor.Connectors.HPRecordsManager.Library
{
    public interface IRecordSearchInfo
    {
        string Name { get; }
        int Uri { get; }
    }
}
