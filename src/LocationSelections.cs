namespace PriraTor.Connectors.HPRecordsManager.Library
{
    /// <summary>
    /// Which locations a location browse offers.
    /// </summary>
    public enum LocationSelections
    {
        SelectAll,
        SelectFavourites
    }
}
