/*
 * Resolves dotted property paths against records, locations and workflows, and runs the upload,
 * revision, check-out, TR5 reference and workflow-attachment steps of the records manager client.
 * A path such as ALTCONTAINER.AUTHORLOC[1].EMAILADDRESS is read one segment at a time:
 * GetRecordPropertyValue and GetLocationPropertyValue handle a fixed set of names themselves and
 * pass every other name to GetObjectPropertyValue, which looks up a built-in property or a user
 * field and, when the value is itself a record, location or workflow, calls the matching reader
 * again with the rest of the path. UploadDocument and UploadRevision each call the same set of
 * field, container, finalise, save and workflow helpers, in an order that keeps titles and dates
 * as the caller set them. Each public operation reports failure through a bool and an error
 * message rather than by throwing, using the shared _database connection and _debugLog logger.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Interop;
using Interop.TRIMSDK;

namespace PriraTor.Connectors.HPRecordsManager.Library
{
    public partial class RecordsManagerClient : IRecordsManagerClient, IDisposable
    {
        #region PropertyReaders

        /// <summary>
        /// Reads one segment of a dotted path and recurses where a segment leads to another object.
        /// Names are matched without regard to case. For ALTCONTAINER.AUTHORLOC[1].EMAILADDRESS,
        /// the ALTCONTAINER case calls itself on the alternative container with
        /// AUTHORLOC[1].EMAILADDRESS. That call takes index 1 and the name AUTHORLOC, then reads
        /// EMAILADDRESS from the second author contact.
        /// </summary>
        private string GetRecordPropertyValue(Record record, string property_path)
        {
            // An empty or null path falls back to the record number. This is also what a path
            // ending at a record property, such as a bare ALTCONTAINER, resolves to.
            if (string.IsNullOrEmpty(property_path)) property_path = "NUMBER";

            // Only the first segment is handled here. Depending on the case, the remaining
            // segments are rejoined and passed on, or only the next one is passed on.
            string [] paths = property_path.Split('.');
            string property_name = paths.First();
            int? index = null;
            
            // check for an index suffix. Eg. RECLOCATIONS[1] whilst also stripping it from the term.
            // this is used when attempting to get a collection item
            if(property_name.Contains('[') && property_name.Contains(']'))
            {
                // Worked example for RECLOCATIONS[12]: '[' is at position 12, so indexStart is 13.
                // ']' is at 15, so the length is 2. The index parses from "12", and the name
                // becomes the first 12 characters, RECLOCATIONS. int.Parse throws if the brackets
                // hold anything that is not a number.
                int indexStart = property_name.IndexOf('[') + 1;
                int indexLength = property_name.IndexOf(']') - indexStart;
                index = int.Parse(property_name.Substring(indexStart, indexLength));
                property_name = property_name.Substring(0, indexStart - 1);
            }

            _debugLog.LogInfoNormalMessage("Getting record property or field: " + property_name);

            // These cases are answered directly from the record object. For an empty string or
            // null result, any name not matched here drops through to the WORKFLOW check and then
            // to the generic property and user-field lookup.
            switch(property_name.ToUpperInvariant())
            {
                case "LONGNUMBER":
                    return record.LongNumber;
                case "NUMBER":
                    return record.Number;
                case "RECORDTYPE":
                    return record.RecordType.Name;
                case "ISCHECKEDOUT":
                    // Boolean properties are returned as the letters Y and N, not as True and
                    // False.
                    return record.IsCheckedOut ? "Y" : "N";
                case "ISELECTRONIC":
                    return record.IsElectronic ? "Y" : "N";
                case "CONTAINEREX":
                case "ALTCONTAINER":
                    // The alternative container is itself a record, so the rest of the path is
                    // read from it. An empty remainder makes that call return the container's
                    // number.
                    property_path = string.Join(".", paths.Skip(1));
                    return GetRecordPropertyValue(record.AltContainer, property_path);
                case "AUTHORLOC":
                    // Each contact case passes only the single segment after the contact name as
                    // the location property. A bracketed index picks which contact of that type is
                    // used, and no index means the first one.
                    return GetRecordContactPropertyValue(record, ctContactType.ctAuthor, index, paths.ElementAtOrDefault(1));
                case "ADDRESSEELOC":
                    return GetRecordContactPropertyValue(record, ctContactType.ctAddressee, index, paths.ElementAtOrDefault(1));
                case "CLIENTLOC":
                    return GetRecordContactPropertyValue(record, ctContactType.ctClient, index, paths.ElementAtOrDefault(1));
                case "OTHERLOC":
                   return GetRecordContactPropertyValue(record, ctContactType.ctOther, index, paths.ElementAtOrDefault(1));
                case "REPRESENTATIVELOC":
                    return GetRecordContactPropertyValue(record, ctContactType.ctRepresentative, index, paths.ElementAtOrDefault(1));
                case "CUSTOM1LOC":
                    return GetRecordContactPropertyValue(record, ctContactType.ctCustom1, index, paths.ElementAtOrDefault(1));
                case "CUSTOM2LOC":
                    return GetRecordContactPropertyValue(record, ctContactType.ctCustom2, index, paths.ElementAtOrDefault(1));
                case "CUSTOM3LOC":
                    return GetRecordContactPropertyValue(record, ctContactType.ctCustom3, index, paths.ElementAtOrDefault(1));
                case "CUSTOM4LOC":
                    return GetRecordContactPropertyValue(record, ctContactType.ctCustom4, index, paths.ElementAtOrDefault(1));
                case "CUSTOM5LOC":
                    return GetRecordContactPropertyValue(record, ctContactType.ctCustom5, index, paths.ElementAtOrDefault(1));
                case "CUSTOM6LOC":
                    return GetRecordContactPropertyValue(record, ctContactType.ctCustom6, index, paths.ElementAtOrDefault(1));
                case "CUSTOM7LOC":
                    return GetRecordContactPropertyValue(record, ctContactType.ctCustom7, index, paths.ElementAtOrDefault(1));
                case "CUSTOM8LOC":
                    return GetRecordContactPropertyValue(record, ctContactType.ctCustom8, index, paths.ElementAtOrDefault(1));
                case "CUSTOM9LOC":
                    return GetRecordContactPropertyValue(record, ctContactType.ctCustom9, index, paths.ElementAtOrDefault(1));
                case "CUSTOM10LOC":
                    return GetRecordContactPropertyValue(record, ctContactType.ctCustom10, index, paths.ElementAtOrDefault(1));
                case "URI":
                    return record.Uri.ToString();  // uri is not an object so cant be traversed
            }

            // convert a 'WORKFLOW' property to the updated workflow property path name
            // this is to maintain backwards compatibility after switching to full property traversing
            if(property_name.ToUpperInvariant() == "WORKFLOW")
            {
                // After the WORKFLOW segment is removed, the remaining path is read across the
                // record's workflows. Only the first value is returned, and the result is null
                // when no values come back.
                property_path = string.Join(".", paths.Skip(1));  // remove the WORKFLOW name from the property path
                var values = GetRecordWorkflowValues(record, property_path);
                return values?.FirstOrDefault();
            }

            // The full original path is handed to the generic resolver, which splits it again at
            // the first dot.
            return GetObjectPropertyValue((IBaseObject)record, property_path);
        }

        /// <summary>
        /// Gathers, in collection order, the locations attached to the record as contacts of the
        /// requested subtype, then reads one property from the chosen contact. For example, with
        /// two author contacts and index 1, the second author's location is read. With index 2, the
        /// debug log records the miss and an empty string is returned.
        /// </summary>
        public string GetRecordContactPropertyValue(Record record, ctContactType contact_type, int? contact_index, string property_name)
        {
            var contacts = new List<Location>();
            // RecLocations is walked by position through Item(i), so the contact order follows the
            // record's collection order.
            for (int i = 0; i < record.RecLocations.Count; i++)
            {
                RecLocation rec_location = record.RecLocations.Item(i);
                if (rec_location.RecLocType == rlRecordLocationType.rlContact &&
                    rec_location.SubType == contact_type)
                {
                    contacts.Add(rec_location.Location);
                }
            }

            // A null index becomes 0, which selects the first matching contact.
            int item_index = contact_index.GetValueOrDefault();
            // When no contact of this type exists, the result is an empty string rather than null.
            if (item_index >= contacts.Count)
            {
                _debugLog.LogInfoNormalMessage($"Could not resolve record contact: ContactType={contact_type} ItemIndex={contact_index}");
                return "";
            }

            return GetLocationPropertyValue(contacts[item_index], property_name);
        }

        /// <summary>
        /// Loads a location by its URI and reads one property from it. Both a missing location and
        /// any exception give null, and the exception is written to the debug log, so callers
        /// cannot tell those two cases apart from the return value.
        /// </summary>
        public string GetLocationFieldValue(int location_uri, string field_name)
        {
            try 
            { 
                var location = _database.GetLocation(location_uri);
                if(location == null) 
                {
                    _debugLog.LogWarnNormalMessage("Location not found: " + location_uri.ToString());
                    return null;
                }
                return GetLocationPropertyValue(location, field_name);
            }
            catch (Exception ex)
            {
                _debugLog.LogException(ex);
                return null;
            }
        }

        /// <summary>
        /// Reads one property of a location. A few names are answered directly, and every other
        /// name goes to the generic resolver, which also accepts a dotted remainder.
        /// </summary>
        public string GetLocationPropertyValue(Location location, string property_name)
        {
            // An empty property name yields the formatted location identifier. This is also the
            // result when a path ends at a location-typed property.
            if (string.IsNullOrEmpty(property_name)) property_name = "FORMATTEDID";

            _debugLog.LogInfoNormalMessage("Getting location property or field: " + property_name);

            switch (property_name.ToUpperInvariant())
            {
                case "FORMATTEDID":
                    // The formatted identifier is built from a LocationInfo wrapper rather than
                    // from a single location field.
                    return CommonFunctions.GetLocationString(LocationInfo.FromLocation(location));
                case "IDNUMBER":
                    return location.IdNumber;
                case "EMAILADDRESS":
                    return location.EmailAddress;
                case "URI":
                    return location.Uri.ToString(); // uri is not an object so cant be traversed
            }

            return GetObjectPropertyValue((IBaseObject)location, property_name);
        }

        /// <summary>
        /// Splits the path at its first dot. The first part is looked up as a built-in property of
        /// the object's type and, failing that, as a user field in the database. For example,
        /// "Owner.Name" looks up "Owner" and keeps "Name" as the remainder. The result is an empty
        /// string when the property or field exists but has no value, and null when neither exists,
        /// so callers can tell an unset value from an unknown name.
        /// </summary>
        private string GetObjectPropertyValue(IBaseObject base_object, string property_path)
        {
            int separator_index = property_path.IndexOf('.');
            string property_name = separator_index > -1 ? property_path.Substring(0, separator_index) : property_path;
            // With no dot, the remainder is empty, so any object-typed value falls back to the
            // target reader's default property.
            string property_path_remainder = separator_index > -1 ? property_path.Substring(separator_index + 1) : "";

            object property_value = null;
            btyBaseObjectTypes? object_type = null;

            // Built-in property definitions take precedence. A user field with the same name as a
            // built-in property is never reached here.
            var prop_def = GetPropertyDefinition(property_name, base_object.Type);
            if (prop_def != null)
            {
                _debugLog.LogInfoNormalMessage("Found property: " + property_name);
                // The property is read by its definition Id. The definition's ObjectType decides
                // below whether the value is followed as a reference.
                property_value = base_object.GetProperty(prop_def.Id);
                object_type = prop_def.ObjectType;

                if (property_value == null)
                {
                    _debugLog.LogInfoNormalMessage("Property '" + property_name + "' has no value");
                    return "";
                }
            }
            else // not a built-in property
            {
                var field_def = _database.GetFieldDefinition(property_name);
                if (field_def != null)
                {
                    _debugLog.LogInfoNormalMessage("Found user field: " + property_name);
                    // A user field is read through its field definition, and its ObjectType
                    // decides the same way whether the value is followed.
                    property_value = base_object.GetUserField(field_def);
                    object_type = field_def.ObjectType;

                    if (property_value == null)
                    {
                        _debugLog.LogInfoNormalMessage("Field '" + property_name + "' has no value");
                        return "";
                    }
                }
                else
                {
                    _debugLog.LogWarnNormalMessage("Property or Field '" + property_name + "' does not exist");
                    return null;
                }
            }

            // at this point we have a property value
            if(object_type == btyBaseObjectTypes.btyLocation)
            {
                _debugLog.LogInfoNormalMessage($"Resolving location '{property_value}'");
                var location = _database.GetLocation(property_value);
                return GetLocationPropertyValue(location, property_path_remainder);
            }
            else if(object_type == btyBaseObjectTypes.btyRecord)
            {
                _debugLog.LogInfoNormalMessage($"Resolving record '{property_value}'");
                // A record reference goes back to GetRecordPropertyValue, so the record-only names
                // such as AUTHORLOC and ALTCONTAINER also work after a hop, for example
                // Container.AUTHORLOC.
                var record = _database.GetRecord(property_value);
                return GetRecordPropertyValue(record, property_path_remainder);
            }
            else if(object_type == btyBaseObjectTypes.btyWorkflow)
            {
                _debugLog.LogInfoNormalMessage($"Resolving workflow '{property_value}'");
                var workflow = _database.GetWorkflow(property_value);
                return GetWorkflowPropertyValue(workflow, property_path_remainder);
            }

            // if the property value is a date try to convert it to a standard string format
            if(property_value is DateTime)
                return ((DateTime)property_value).ToString("yyyy-MM-dd HH:mm:ss");

            // Any other value is returned as its ToString form, and a path remainder after a
            // non-object value is ignored.
            return property_value.ToString();
        }

        #endregion

        /// <summary>
        /// Reports false rather than throwing when no database has been opened.
        /// </summary>
        public bool IsConnected => _database != null ? _database.IsConnected : false;

        /// <summary>
        /// Gives an empty string when no database has been opened.
        /// </summary>
        public string CurrentDatabaseID => _database != null ? _database.Id : "";
       
        /// <summary>
        /// Formats the database's current user as a user string. The result is empty when no
        /// LocationInfo can be built from that user.
        /// </summary>
        public string CurrentUserID 
        {
            get
            {
                ILocationInfo location_info = LocationInfo.FromLocation(_database.CurrentUser);
                if (location_info == null) return "";

                return CommonFunctions.GetUserString(location_info);
            }
        }

        public string ImpersonatedLoginName => _impersonatedLoginName;

        /// <summary>
        /// Adds a new revision to an existing record, or replaces its current one, and applies the
        /// upload fields. The steps run in order: title, standard and custom fields, container,
        /// document attachment, pre-save fields, document or version, finalise, save, post-save
        /// fields, workflows, and then the TR5 reference. The method returns false on the first
        /// failed step, with error_message set. Any exception is caught and returned as a message
        /// prefixed with UploadRevision Exception.
        /// </summary>
        public bool UploadRevision(string document_path, IUploadFieldDictionary upload_fields,  
                                   int record_uri, bool replace_version, string container_record_type, bool create_missing_containers,
                                   bool attach_document_to_record, bool latest_file_part_when_closed,
                                   out string error_message, out IRecordInfo record_info)
        {
            error_message = "";
            record_info = null;

            try
            {
                var input_document = new InputDocument();
                
                Record record = _database.GetRecord(record_uri);
                if (record == null)
                {
                    error_message = "Unable to locate specified record";
                    return false;
                }

                // IMPORTANT: call before attaching the document or applying standard fields as these change the title text
                record.Title = GetRecordTitle(upload_fields, document_path, null, record, true);

                // Standard and custom fields are applied before the container is resolved and
                // before the document is attached.
                if (!SetRecordStandardFields(upload_fields, record, ref error_message)) return false;

                if (!SetRecordCustomFields(upload_fields, record, ref error_message)) return false;

                // get or create container
                Record container = null;
                _debugLog.LogInfoNormalMessage("Checking Container requirements");
                // The container is resolved from the upload fields and, when allowed, created. A
                // failure here stops the revision, unlike a failure to assign it below.
                if (!GetOrCreateUploadContainer(upload_fields, container_record_type, create_missing_containers, out container, out error_message)) return false;
                
                // apply container
                if (!AssignRecordToContainer(upload_fields, container, record, latest_file_part_when_closed, ref error_message))
                {
                    error_message = $"Apply container failed - {error_message}";
                    // Don't fail here, just leave the record in the normal location.
                }

                // set record document
                if (attach_document_to_record)
                {
                    _debugLog.LogInfoNormalMessage("Setting input document file");
                    // The input document is only prepared here. It is attached to the record
                    // further down by SetRecordDocument, after the pre-save standard fields have
                    // been applied.
                    input_document.SetAsFile(document_path);
                    if (record.ErrorCode != 0)
                    {
                        error_message = "Set as file failed - " + record.ErrorMessage;
                        return false;
                    }
                }

                if (!SetRecordStandardFieldsBeforeSave(upload_fields, record, ref error_message)) return false;
                
                // set record document revision
                if (attach_document_to_record)
                {
                    // With replace_version, the current revision's document is overwritten.
                    // Otherwise, SetRecordDocument is asked to make a new revision.
                    if (replace_version)
                    {
                        _debugLog.LogInfoNormalMessage("Replacing record version");
                        if (!SetRecordDocument(record, input_document, false))
                        {
                            error_message = "Replace record failed - " + record.ErrorMessage;
                            return false;
                        }
                    }
                    else
                    {
                        // Whether the record already holds an electronic document only changes the
                        // log text. The same SetRecordDocument call runs in both branches.
                        if (record.IsElectronic)
                            _debugLog.LogInfoNormalMessage("Creating new record version");
                        else
                            _debugLog.LogInfoNormalMessage("Creating initial record version");


                        if (!SetRecordDocument(record, input_document, true))
                        {
                            error_message = "Create revision failed - " + record.ErrorMessage;
                            return false;
                        }
                    }
                }                
                else if(!replace_version) // no document and create new revision
                {
                    // Without a document, a new revision is still created as a new version. The
                    // record variable is reassigned to the returned object, so every later save
                    // and workflow step acts on that version.
                    record = record.CreateNewVersion("", "");
                }

                // The Finalise Record field picks one of three behaviours. DontFinalise turns off
                // finalising on save, Finalise marks the record final before saving, and any other
                // option leaves the record's own setting unchanged.
                FinaliseOptions finalise_option = GetFinaliseOptionsFromFieldValue(upload_fields["Finalise Record"].Value);
                
                // set to not finalise on save
                if (finalise_option == FinaliseOptions.DontFinalise)
                {
                    _debugLog.LogInfoNormalMessage("Setting FinalizeOnSave = false");
                    record.FinalizeOnSave = false;
                }
                
                // mark record as final
                if(finalise_option == FinaliseOptions.Finalise)
                {
                    if (!MarkRecordAsFinal(record, ref error_message))
                    {
                        ShowUserError("Mark as final failed - " + error_message);
                        return false;
                    }
                }

                // save
                _debugLog.LogInfoNormalMessage("Saving record");
                // Save reports failure through ErrorCode rather than by throwing, so the code
                // checks ErrorCode after the call.
                record.Save();
                if (record.ErrorCode == 0)
                {
                    _debugLog.LogInfoDetailMessage("Parsing record info");
                    record_info = RecordInfo.FromRecord(record);
                }
                else
                {
                    ShowUserError("Save record failed - " + record.ErrorMessage);
                    return false;
                }

                bool itemsUpdated = false;
                // Some standard fields can only be applied once the record exists. The helper sets
                // itemsUpdated when it changed anything, and a second save is then needed.
                if (!SetRecordStandardFieldsAfterSave(upload_fields, record, ref itemsUpdated, ref error_message))
                    return false;

                if(itemsUpdated)
                {
                    _debugLog.LogInfoNormalMessage("Items were updated, saving changes");
                    record.Save();
                    if (record.ErrorCode != 0)
                    {
                        error_message = $"Update record failed - {record.ErrorMessage}";
                        return false;
                    }
                }

                // A workflow failure after the save undoes only this revision, by deleting the
                // current version, and never the record itself. When an existing version was
                // replaced, nothing is deleted. A failed delete is logged and does not change the
                // false result.
                if (!string.IsNullOrWhiteSpace(upload_fields["Attach To Workflow"].Value))
                {
                    if(!AttachToWorkflow(record, upload_fields["Attach To Workflow"].Value, out error_message))
                    {
                        // we are creating a new record so it should be deleted if an error occurs
                        if (!replace_version)
                        {
                            try
                            {
                                _debugLog.LogInfoNormalMessage("Attach to workflow failed, attempting to delete current record version " + record.CurrentVersion.Number);
                                record.CurrentVersion.Delete();
                            }
                            catch (Exception e)
                            {
                                _debugLog.LogInfoDetailMessage("Delete failed - " + e.Message);
                                _debugLog.LogWarnNormalMessage("Unable to delete current record version");
                            }
                        }

                        return false;
                    }
                }

                // Workflow templates run only after any workflow attachment has succeeded, with
                // the same rollback of the current version on failure.
                if (!string.IsNullOrWhiteSpace(upload_fields["Workflow Template"].Value))
                {
                    if (!RunWorkflows(record, upload_fields["Workflow Template"].Value, out error_message))
                    {
                        // we are creating a new record so it should be deleted if an error occurs
                        if (!replace_version)
                        {
                            try
                            {
                                _debugLog.LogInfoNormalMessage("Run workflow failed, attempting to delete current record version " + record.CurrentVersion.Number);
                                record.CurrentVersion.Delete();
                            }
                            catch(Exception e)
                            {
                                _debugLog.LogInfoDetailMessage("Delete failed - " + e.Message);
                                _debugLog.LogWarnNormalMessage("Unable to delete current record version");
                            }
                        }

                        return false;
                    }
                }

                // An empty TR5 output path makes CreateTr5File succeed without writing anything,
                // so this step passes when no reference file was requested.
                if (!CreateTr5File(upload_fields["TR5 Output Path"].Value, upload_fields["TR5 File Name"].Value, record))
                    return false;

                return true;
            }
            catch (Exception ex)
            {
                error_message = "UploadRevision Exception: " + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Attaches the document and, on SDK version 92 or later, puts back the record's creation
        /// date when attaching changed it. The date is only put back when it held a real value
        /// before, meaning later than the COM empty-date base. Putting it back needs the
        /// RecordAdminRestricted permission; without it, the changed date stays and a warning is
        /// logged. The SetDocument result is returned either way.
        /// </summary>
        private bool SetRecordDocument(Record record, Interop.TRIMSDK.InputDocument document, bool make_new_revision)
        {
            // The creation date is captured before SetDocument, because SetDocument is the call
            // that can change it.
            DateTime initial_record_date_created = record.DateCreated;

            bool result = record.SetDocument(document, make_new_revision);

            if (_database.SdkVersion >= 92
                && initial_record_date_created > new DateTime(1899, 12, 30)
                && record.DateCreated != initial_record_date_created)
            {
                if (_database.CurrentUser.HasPermission(Interop.TRIMSDK.prmUserPermissions.prmRecordAdminRestricted))
                {
                    _debugLog.LogInfoNormalMessage($"Restoring DateCreated value '{initial_record_date_created}'");
                    record.DateCreated = initial_record_date_created;
                }
                else
                {
                    _debugLog.LogWarnNormalMessage("Unable to maintain record Created Date, the user requires RecordAdminRestricted permission to perform this task");
                }
            }

            return result;
        }

        /// <summary>
        /// Copies the record's document to the %TEMP% location by calling GetDocument with true,
        /// and returns the resulting path in checkout_path. Each check runs only while success is
        /// still true, so the first failure sets error_message and skips the rest. Containers and
        /// records that already have a checked-out path are refused. An empty path from GetDocument
        /// counts as a failure.
        /// </summary>
        public bool CheckOutDocument(int record_uri, ref string checkout_path, ref string error_message)
        {
            bool result = false;
            try
            {
                bool success = true;

                Record record = _database.GetRecord(record_uri);
                if (success && record == null)
                {
                    error_message = "Unable to locate specified record";
                    success = false;
                }

                if (success && record.IsContainer)
                {
                    error_message = "Record must not be a container";
                    success = false;
                }

                if (success && !string.IsNullOrEmpty(record.CheckedOutPath))
                {                    
                    error_message = "Record is currently checked out.";
                    success = false;      
                }

                if (success)
                {
                    checkout_path = record.GetDocument("%TEMP%", true);
                    if (string.IsNullOrEmpty(checkout_path))
                    {
                        error_message = "Get document failed - " + record.ErrorMessage;
                        success = false;
                    }
                }

                result = success;
            }
            catch (Exception ex)
            {
                error_message = "CheckOutDocument Exception: " + ex.Message;
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Creates a new record from the upload fields and can attach a document file to it. Each
        /// step runs only while success holds, so the first failure leaves its own error_message
        /// and skips the rest. A failure to assign the container fails the whole upload here,
        /// unlike in UploadRevision. A workflow failure after saving deletes the entire new record.
        /// Exceptions are logged and returned as the bare exception message.
        /// </summary>
        public bool UploadDocument(string document_path, IUploadFieldDictionary upload_fields, 
                                   string container_record_type, bool create_missing_containers,
                                   bool attach_document_to_record, bool latest_file_part_when_closed,
                                   out string error_message, out IRecordInfo record_info)
        {
            bool success = true;
            record_info = null;
            error_message = "";
            try
            {
                Record container = null;
                Record record = null;

                // get or create container
                success = GetOrCreateUploadContainer(upload_fields, container_record_type, create_missing_containers, out container, out error_message);

                // create record
                if (success) success = CreateRecord(upload_fields, ref record, ref error_message);

                if (success) record.Title = GetRecordTitle(upload_fields, document_path, container, record, false);

                if (success) success = SetRecordStandardFields(upload_fields, record, ref error_message);

                if (success) success = SetRecordCustomFields(upload_fields, record, ref error_message);

                // set record document
                if (success && attach_document_to_record)
                {
                    // The TypedTitle is reset when attaching a file,
                    // if its been changed we must restore it to its new value afterwards
                    string typed_title = record.TypedTitle;

                    InputDocument input_document = new InputDocument();
                    input_document.SetAsFile(document_path);

                    // Check any user properties for message ID, which we will apply to the input document if the database supports it.
                    for (var i = 0; i < upload_fields.Count; i++)
                    {
                        var field = upload_fields[i];
                        if (!field.isIgnored && !string.IsNullOrEmpty(field.Value) && field.FieldName == "Mail Message ID")
                        {
                            if (_database.SdkVersion >= 81)
                            {
                                _debugLog.LogInfoNormalMessage("Setting input document MessageId = '" + field.Value + "'");
                                ((Interop.TRIMSDK82.InputDocument)input_document).MessageId = field.Value;
                            }
                            else
                            {
                                _debugLog.LogInfoNormalMessage($"Unable to set Mail Message ID, SDK version {_database.SdkVersion} does not support this feature");
                            }
                        }
                    }

                    // An error left on the record by any earlier step stops the document from
                    // being attached, and the upload fails with that record error.
                    if (record.ErrorCode == 0)
                    {
                        // The return value of SetDocument is not checked here, and no new revision
                        // is requested because the record is new.
                        record.SetDocument(input_document, false);

                        // The comparison uses the current culture, and the old typed title is
                        // restored only when the text actually differs.
                        if (!string.Equals(record.TypedTitle, typed_title, StringComparison.CurrentCulture))
                        {
                            _debugLog.LogInfoNormalMessage("Record typed title was changed to '" + record.TypedTitle + "' when attaching the file, restoring old value '" + typed_title + "'");
                            record.TypedTitle = typed_title;
                        }
                    }
                    else
                    {
                        error_message = $"Set document file failed - {record.ErrorMessage}";
                        success = false;
                    }
                }

                // set document date created and accessed then save title to typed title first (these must be done prior to container assignment)
                if (success) success = SetRecordStandardFieldsBeforeSave(upload_fields, record, ref error_message);

                // apply container
                if (success && !AssignRecordToContainer(upload_fields, container, record, latest_file_part_when_closed, ref error_message)) 
                {
                    error_message = $"Apply container failed - {error_message}";
                    success = false;
                }

                // mark as final
                if(success)
                {
                    // Same three-way choice as in UploadRevision. A failure to mark the record
                    // final leaves success false and stops before the save.
                    FinaliseOptions finaliseOption = GetFinaliseOptionsFromFieldValue(upload_fields["Finalise Record"].Value);
                    if (finaliseOption == FinaliseOptions.DontFinalise)
                    {
                        // set to not finalise on save
                        _debugLog.LogInfoNormalMessage("Setting FinalizeOnSave = false");
                        record.FinalizeOnSave = false;
                    }
                    else if (finaliseOption == FinaliseOptions.Finalise)
                    {
                        success = MarkRecordAsFinal(record, ref error_message);
                    }
                }

                // save record
                if (success)
                {
                    _debugLog.LogInfoNormalMessage("Saving record");
                    record.Save();
                    if (record.ErrorCode != 0)
                    {
                        error_message = $"Save record failed - {record.ErrorMessage}";
                        success = false;
                    }
                }

                // update fields after saving
                if (success)
                {
                    bool itemsUpdated = false;
                    // Post-save fields can change the record again. itemsUpdated triggers a second
                    // save, whose failure fails the upload.
                    success = SetRecordStandardFieldsAfterSave(upload_fields, record, ref itemsUpdated, ref error_message);

                    if (success && itemsUpdated)
                    {
                        _debugLog.LogInfoNormalMessage("Items were updated, saving changes");
                        record.Save();
                        if (record.ErrorCode != 0)
                        {
                            error_message = $"Update record failed - {record.ErrorMessage}";
                            success = false;
                        }
                    }
                }

                if (success)
                {
                    _debugLog.LogInfoNormalMessage($"Record saved - (Record Number = {record.Number})");

                    // get new record info
                    record_info = RecordInfo.FromRecord(record);
                }

                if (success)
                {
                    if (!string.IsNullOrWhiteSpace(upload_fields["Attach To Workflow"].Value))
                    {
                        // Attaching the new record to a workflow happens after it is saved. On
                        // failure, the whole record is deleted on a best-effort basis, and any
                        // delete error is only logged.
                        success = AttachToWorkflow(record, upload_fields["Attach To Workflow"].Value, out error_message);
                        if (!success)
                        {
                            // This is a new record, so remove it if we can.
                            try
                            {
                                _debugLog.LogInfoNormalMessage("Attach to workflow failed, attempting to delete record " + record.Number);
                                record.Delete();
                            }
                            catch (Exception e)
                            {
                                _debugLog.LogInfoDetailMessage("Delete failed - " + e.Message);
                                _debugLog.LogWarnNormalMessage("Unable to delete record");
                            }
                        }
                    }
                }

                if (success)
                {
                    if (!string.IsNullOrWhiteSpace(upload_fields["Workflow Template"].Value))
                    {
                        // Workflow templates run only if attachment succeeded or was not
                        // requested. A failure deletes the record in the same way.
                        success = RunWorkflows(record, upload_fields["Workflow Template"].Value, out error_message);
                        if(!success)
                        {
                            // This is a new record, so remove it if we can.
                            try
                            {
                                _debugLog.LogInfoNormalMessage("Run workflow failed, attempting to delete record " + record.Number);
                                record.Delete();
                            }
                            catch (Exception e)
                            {
                                _debugLog.LogInfoDetailMessage("Delete failed - " + e.Message);
                                _debugLog.LogWarnNormalMessage("Unable to delete record");
                            }
                        }
                    }
                }

                if (success)
                    success = CreateTr5File(upload_fields["TR5 Output Path"].Value, upload_fields["TR5 File Name"].Value, record);
            }
            catch(Exception ex)
            {
                _debugLog.LogException(ex);
                error_message = ex.Message;
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Writes a TR5 reference file for the record when an output folder is given, creating the
        /// folder if it is missing. An empty folder path returns true without writing anything. The
        /// file name falls back to a random name, and its extension is always forced to tr5.
        /// Success means MakeReference returned a non-empty string. IO and path exceptions are not
        /// caught here and reach the caller's catch block.
        /// </summary>
        private bool CreateTr5File(string tr5_output_path, string tr5_filename, Record record)
        {
            bool success = true;
            _debugLog.LogInfoDetailMessage($"TR5 Path: '{tr5_output_path}' TR5 Name: {tr5_filename}");

            if (!string.IsNullOrWhiteSpace(tr5_output_path))
            {
                if (!Directory.Exists(tr5_output_path))
                {
                    Directory.CreateDirectory(tr5_output_path);
                }

                // Worked example: "report.doc" becomes "report.tr5" and "report" becomes
                // "report.tr5". A random name from GetRandomFileName has its random extension
                // replaced with tr5 in the same way.
                tr5_filename = !string.IsNullOrWhiteSpace(tr5_filename) ? tr5_filename : Path.GetRandomFileName();

                tr5_output_path = Path.Combine(tr5_output_path, Path.ChangeExtension(tr5_filename, "tr5")); // error will be thrown if invalid chars in filename

                _debugLog.LogInfoNormalMessage($"Outputting TR5 file to '{tr5_output_path}'");
                success = !string.IsNullOrEmpty(record.MakeReference(tr5_output_path));
            }
            return success;
        }

        /// <summary>
        /// Finds the workflow by its id, adds the record to its document references, and saves the
        /// workflow. A missing workflow and any exception both return false with error_message set,
        /// and exceptions are also logged.
        /// </summary>
        private bool AttachToWorkflow(Record record, string workflow_id, out string error_message)
        {
            try
            {
                _debugLog.LogInfoNormalMessage($"Getting workflow with id '{workflow_id}'");
                var workflow = _database.GetWorkflow(workflow_id);
                if(workflow == null)
                {
                    error_message = $"Unable to attach document to workflow. Workflow {workflow_id} does not exist";
                    _debugLog.LogWarnNormalMessage(error_message);
                    return false;
                }

                _debugLog.LogInfoNormalMessage($"Attaching record '{record.Number}' to workflow references");
                // The reference only exists in the database once the workflow is saved on the next
                // line.
                workflow.WkfDocuments.NewReference(record);

                _debugLog.LogInfoNormalMessage($"Saving workflow");
                workflow.Save();

                error_message = "";
                return true;
            }
            catch(Exception ex)
            {
                _debugLog.LogException(ex);
                error_message = ex.Message;
                return false;
            }
        }
    }
}
