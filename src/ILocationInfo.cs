/*
 * Read-only view of a location's Uri, names, email address and number.
 */
namespace PriraTor.Connectors.HPRecordsManager.Library
{
    public interface ILocationInfo
    {
        int Uri { get; }
        string SortName { get; }
        string FullFormattedName { get; }
        string EmailAddress { get; }
        string IdNumber { get; }
    }
}
