namespace PriraTor.Connectors.HPRecordsManager.Library
{
    /// <summary>
    /// Relationship of a new record to its parent record.
    /// </summary>
    public enum RelationshipType
    {
        None,
        RedactionOf,
        RelatedTo
    }
}
