namespace PriraTor.Connectors.HPRecordsManager.Library
{
    /// <summary>
    /// Upload fields by name or position.
    /// </summary>
    public interface IUploadFieldDictionary
    {
        void Add(UploadFieldInfo upload_field);
        UploadFieldInfo this[string field_name] { get; }
        UploadFieldInfo this[int index] { get; set; }
        int Count { get; }
    }
}
