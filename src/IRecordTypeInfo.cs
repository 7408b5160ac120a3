/*
 * Read-only view of a record type's name, Uri and electronic-document capability flags.
 */
namespace PriraTor.Connectors.HPRecordsManager.Library
{
    public interface IRecordTypeInfo
    {
        string Name { get; }
        int Uri { get; }
        bool AllowReplace { get; }
        bool AllowVersions { get; }
        bool HasElectronicStore { get; }
    }
}
