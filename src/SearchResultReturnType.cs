namespace PriraTor.Connectors.HPRecordsManager.Library
{
    /// <summary>
    /// Which matches an object value search returns.
    /// </summary>
    public enum SearchResultReturnType
    {
        First,
        Definitive,
        All
    }
}
