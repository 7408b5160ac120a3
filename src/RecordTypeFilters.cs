namespace PriraTor.Connectors.HPRecordsManager.Library
{
    /// <summary>
    /// Which record types a record type browse offers.
    /// </summary>
    public enum RecordTypeFilters
    {
        ContainerTypes,
        DocumentTypes
    }
}
