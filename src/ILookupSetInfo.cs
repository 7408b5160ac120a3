/*
 * Read-only view of a lookup set's name and integer Uri.
 */
namespace PriraTor.Connectors.HPRecordsManager.Library
{
    public interface ILookupSetInfo
    {
        string Name { get; }
        int Uri { get; }
    }
}
