namespace PriraTor.Connectors.HPRecordsManager.Library
{
    /// <summary>
    /// How a search filter joins the filters before it.
    /// </summary>
    public enum LogicalOperators
    {
        And,
        Or
    }
}
