namespace PriraTor.Connectors.HPRecordsManager.Library
{
    /// <summary>
    /// Data format of a user field.
    /// </summary>
    public enum UserFieldTypes
    {
        String,
        Number,
        Boolean,
        Date,
        DateTime,
        Decimal,
        Text,
        Currency,
        Object
    }
}
