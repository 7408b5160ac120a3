/*
 * Read-only view of a classification's number, name, title and Uri.
 */
namespace PriraTor.Connectors.HPRecordsManager.Library
{
    public interface IClassificationInfo
    {
        string IdNumber { get; }
        string Name { get; }
        string Title { get; }
        int Uri { get; }
    }
}
