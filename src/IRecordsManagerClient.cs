/*
 * Declares the calls of the records-manager client, so code such as the example program can hold
 * the client by this interface and, since it extends IDisposable, release it with a using block.
 * Failures come back in several shapes. Several calls return a bool with an out error_message.
 * CheckOutDocument, SetRecordCustomFields, GetOrCreateUploadContainer, ReplaceRecord,
 * AttachRendition, AttachVersion and CreateRecord take error_message by ref, so the caller must
 * assign it before calling. CreateRecord returns a TrimActionResult that keeps Cancel apart from
 * Error, while SearchForClassifications and BrowseContainerRecordUI wrap their result in
 * ClientResult. The Browse calls and the record actions with a parent handle take an IntPtr window
 * handle, for which the example passes IntPtr.Zero.
 */
using System;
using System.Collections.Generic;
using Interop.TRIMSDK;
using PriraTor.Connectors.HPRecordsManager.Library.Models;

namespace PriraTor.Connectors.HPRecordsManager.Library
{
    /// <summary>
    /// The public calls of RecordsManagerClient, so a caller can hold the client by its interface.
    /// </summary>
    public interface IRecordsManagerClient : IDisposable
    {
        string GetRecordContactPropertyValue(Record record, ctContactType contact_type, int? contact_index, string property_name);
        string GetLocationFieldValue(int location_uri, string field_name);
        string GetLocationPropertyValue(Location location, string property_name);
        /// <summary>
        /// IsConnected, CurrentDatabaseID and CurrentUserID are what the example reads after
        /// Connect succeeds and, for IsConnected, again after Disconnect.
        /// </summary>
        bool IsConnected { get; }
        string CurrentDatabaseID { get; }
        string CurrentUserID { get; }
        string ImpersonatedLoginName { get; }
        bool UploadRevision(string document_path, IUploadFieldDictionary upload_fields, int record_uri, bool replace_version, string container_record_type, bool create_missing_containers, bool attach_document_to_record, bool latest_file_part_when_closed, out string error_message, out IRecordInfo record_info);
        /// <summary>
        /// checkout_path is ref, so it goes in with a value and may come back changed; both ref
        /// arguments must be assigned before the call.
        /// </summary>
        bool CheckOutDocument(int record_uri, ref string checkout_path, ref string error_message);
        /// <summary>
        /// Takes the same upload_fields, container record type and create_missing_containers flag
        /// as GetOrCreateUploadContainer; UploadRevision adds a record_uri and replace_version to
        /// this set.
        /// </summary>
        bool UploadDocument(string document_path, IUploadFieldDictionary upload_fields, string container_record_type, bool create_missing_containers, bool attach_document_to_record, bool latest_file_part_when_closed, out string error_message, out IRecordInfo record_info);
        IEnumerable<FieldDefinitionInfo> GetRecordTypeUserFields(string record_type_name);
        bool AddRelationship(string record_number, string related_record_number);
        IActionInfo GetActionInfo(string name);
        bool ImportRecord(int record_uri, out string document_path, out string error_message);
        bool SetRecordCustomFields(CustomField[] fields, string record_number, ref string error_message);
        bool GetOrCreateUploadContainer(IUploadFieldDictionary upload_fields, string default_container_record_type, bool create_missing_containers, ref string error_message);
        /// <summary>
        /// Gives its answer as the bool and the number of the match through record_number; no error
        /// text comes back.
        /// </summary>
        bool RecordExists(string title, string record_type, string parent_container, CustomField[] fields, out string record_number);
        bool GetChildRecords(string record_number, out List<IRecordInfo> children, out string error_message);
        bool GetFavouriteRecords(out List<IRecordInfo> favourites, out string error_message);
        /// <summary>
        /// With only the first three arguments given, return_type is First and max_results is 200;
        /// the result is a plain list of strings with no error channel.
        /// </summary>
        List<string> SearchForObjectValue(string object_type, List<SearchFilter> search_filters, string result_format, SearchResultReturnType return_type = SearchResultReturnType.First, int max_results = 200);
        ClientResult<List<ClassificationInfo>> SearchForClassifications(string search_query, int max_results);
        bool SearchForLocations(List<SearchFilter> search_filters, int max_results, out List<ILocationInfo> search_results, out string error_message);
        bool SearchForRecords(IEnumerable<string> record_type_filters, List<SearchFilter> search_filters, int max_results, out List<IRecordInfo> search_results, out string error_message);
        MessageInfo[] GetQueuedLogMessages();
        IClassificationInfo BrowseClassifications(IntPtr parent_handle, string record_type_name);
        IRecordInfo BrowseContainers(IntPtr parent_handle);
        IRecordInfo BrowseContainersByClassification(IntPtr parent_handle);
        IRecordInfo BrowseContainersByQuery(string saved_search_name, IntPtr parent_handle);
        IRecordInfo BrowseRecordsByQuery(string saved_search_name, IntPtr parent_handle);
        IActionInfo BrowseActions(IntPtr parent_handle);
        ILocationInfo BrowseLocations(LocationDialogOptions dialog_options, IntPtr parent_handle);
        ILocationInfo BrowseResponsibleLocations(LocationDialogOptions dialog_options, IntPtr parent_handle);
        ILookupSetInfo BrowseLookupSets(IntPtr parent_handle);
        IRecordTypeInfo BrowseRecordTypes(RecordTypeFilters filter, IntPtr parent_handle);
        IScheduleInfo BrowseRetentionSchedules(IntPtr parent_handle);
        ISecurityCaveatInfo[] BrowseSecurityCaveats(IntPtr parent_handle);
        ISecurityLevelInfo BrowseSecurityLevels(IntPtr parent_handle);
        IWorkflowTemplateInfo BrowseWorkflowTemplates(IntPtr parent_handle);
        IWorkflowTemplateInfo GetWorkflowTemplate(string template_name);
        ILocationInfo GetLocation(string location_name);
        ILocationInfo GetLocationByUri(int location_uri);
        /// <summary>
        /// BrowseRecords, BrowseContainerRecordUI and ReplaceRecord hand back the concrete
        /// RecordInfo, where most other record calls use IRecordInfo.
        /// </summary>
        RecordInfo BrowseRecords(string filter_file_types, IntPtr parent_handle);
        ClientResult<RecordInfo> BrowseContainerRecordUI(IntPtr parent_handle);
        string BrowseLookupSetItems(string lookup_set_name, IntPtr parent_handle);
        IRecordSearchInfo BrowseRecordSearches(IntPtr parent_handle);
        DisplayRecordPropertiesForEditResult DisplayRecordPropertiesForEdit(RecordHandle record_handle, IntPtr parent_window_handle);
        bool GetDatabases(out string[] names, out string[] ids, out string error_message);
        /// <summary>
        /// database_id is one of the ids from GetDatabases; the example passes ids[0].
        /// </summary>
        bool Connect(string database_id, string impersonate_login, out string error_message);
        void Disconnect();
        bool IsDatabaseConnected(string database_id);
        bool ReplaceRecord(string document_path, int record_uri, ref string error_message, out RecordInfo record_info);
        bool AttachRendition(IntPtr parent_handle, string document_path, int record_uri, ApplyRecordNotesOptions notes_options, string rendition_description, ref string error_message, out IRecordInfo record_info);
        bool AttachVersion(IntPtr parent_handle, string document_path, int record_uri, ApplyRecordNotesOptions notes_options, bool replace_existing, ref string error_message, out IRecordInfo record_info);
        /// <summary>
        /// The example calls it with IntPtr.Zero and show_ui false, and treats any result other
        /// than Success as failure.
        /// </summary>
        TrimActionResult CreateRecord(IntPtr parent_handle, string document_path, CreateRecordOptions options, bool show_ui, ref string error_message, out IRecordInfo record_info);
        IRecordInfo GetRecordInfoByUri(int record_uri);
        IRecordInfo GetRecordInfoByNumber(string record_number);
        string GetRecordFieldValue(string record_number, string field_name);
        IntPtr HostWindowHandle { get; }
    }
}
