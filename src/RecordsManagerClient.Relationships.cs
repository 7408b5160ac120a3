/*
 * Links records to other records, workflows and locations in a records management database through
 * the SDK's COM objects, and reports the user fields of a record type. Each operation parses a
 * delimited input string, looks items up in the shared _database by Uri, number or name, and logs
 * progress to _debugLog. RunWorkflows and ApplyRecordLink change the given record without saving
 * it and stop at the first failing entry, which leaves earlier entries applied. AddRelationship
 * saves the record once its one link is attached. FindLocationByField returns an existing location
 * or creates one from the same search string.
 */
using PriraTor.Connectors.Sdk.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.ServiceModel.Channels;
using System.Windows.Forms;
using Interop.TRIMSDK;
using System.Security.Cryptography;
using System.ServiceModel.Security;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;

namespace PriraTor.Connectors.HPRecordsManager.Library {
    public partial class RecordsManagerClient : IRecordsManagerClient, IDisposable {

        /// <summary>
        /// Runs each "|||"-separated entry in turn and returns false with error_message set at the
        /// first failure, so workflows created for earlier entries stay in place. For example, "Tpl
        /// || Review || 42 ||| Tpl2" gives two entries: template "Tpl", title "Review", assignee
        /// Uri 42, then template "Tpl2" with no title or assignee.
        /// </summary>
        private bool RunWorkflows(Record _record, string workflow_templates, out string error_message) {
            try {
                // Null is treated as an empty string, and splitting "" yields one empty entry, so
                // the loop still runs once. The pattern also absorbs one optional space on each
                // side of the delimiter.
                string[] workflow_fields = Regex.Split(workflow_templates ?? "", @" ?\|\|\| ?");

                error_message = "";
                foreach (var wf in workflow_fields) {
                    _debugLog.LogInfoDetailMessage("Workflow template field value = " + wf);
                    // The "|||" split must happen before this one, because splitting on "||" first
                    // would turn "a|||b" into "a" and "|b".
                    string[] fieldvalue_split = Regex.Split(wf, @" ?\|\| ?");
                    // ElementAtOrDefault gives null for positions that are not there, so an entry
                    // holding only a template has a null title and a null assignee.
                    string workflow_template = fieldvalue_split.ElementAtOrDefault(0);
                    string workflow_title = fieldvalue_split.ElementAtOrDefault(1);
                    string workflow_assignee_uri = fieldvalue_split.ElementAtOrDefault(2);
                    // ValidateWorkflowTemplate fills error_message by ref when it fails, and
                    // returning at once hands that message to the caller.
                    if (ValidateWorkflowTemplate(workflow_template, ref error_message)) {
                        _debugLog.LogInfoNormalMessage("Verified workflow template okay");
                    } else {
                        return false;
                    }
                    Location assignee = null;
                    // A missing or empty assignee leaves assignee null, and it is passed on that
                    // way to CreateWorkflowFromTemplate.
                    if (!String.IsNullOrEmpty(workflow_assignee_uri)) {
                        int assignee_uri = 0;
                        if (!int.TryParse(workflow_assignee_uri, out assignee_uri)) {
                            // A value such as "abc" throws here. The catch below turns it into a
                            // false result with this text as the error message.
                            throw new Exception("Workflow's next assignee Uri is not an integer: " + workflow_assignee_uri);
                           
                        }
                        _debugLog.LogInfoNormalMessage("Looking up location Uri: " + assignee_uri);

                        // A Uri that parses but matches no location fails the whole run here,
                        // before any workflow is created for this entry.
                        assignee = _database.GetLocation(assignee_uri);
                        if (assignee == null) {
                            error_message = String.Format("Workflow's next assignee could not be found using Uri: {0}", assignee_uri);
                            _debugLog.LogWarnNormalMessage(error_message);
                            return false;
                        }

                    }

                    if (CreateWorkflowFromTemplate(workflow_template, workflow_title, assignee, _record, ref error_message)) {
                        _debugLog.LogInfoNormalMessage("Created workflow from template");
                    } else {
                        return false;
                    }
                }
                return true;
            } catch (Exception ex) {
                _debugLog.LogException(ex);
                error_message = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Builds one FieldDefinitionInfo for each user field included from a record type found
        /// with the electronic-for-create filter. An empty or null name throws, and so does a name
        /// that matches no type.
        /// </summary>
        public IEnumerable<FieldDefinitionInfo> GetRecordTypeUserFields(string record_type_name) {

            if (String.IsNullOrEmpty(record_type_name)) {
                throw new ArgumentNullException("Record type name is required");
            }

            var record_type = GetRecordType(record_type_name, rfRecordTypeFilter.rfElectronicForCreate);
            if(record_type == null) {
                throw new Exception("Unable to find record type '" + record_type_name + "'");
            }

            // The count is read once, and the items are then fetched by zero-based index from 0 to
            // count - 1.
            var record_type_user_fields_count = record_type.UserFields().Count;
            var result_record_type_user_fields = new List<FieldDefinitionInfo>();

            for (var idx = 0; idx < record_type_user_fields_count; idx++) {
                var user_field = record_type.UserFields().Item(idx);
                // With SdkVersion 80 or above, every user field is included, and Enabled is never
                // read because of short-circuit evaluation. Below 80, only enabled fields are
                // included.
                if (_database.SdkVersion >= 80 || user_field.Enabled) // HPE change as result of HPRM 8.1 SDK user_field.Enabled was removed 
                {
                    UserFieldTypes type;
                    // Each known SDK format maps one-to-one to a UserFieldTypes value. Any other
                    // format is logged and treated as String, so one unknown field does not stop
                    // the list from being built.
                    switch (user_field.Format) {
                        case ufUserFieldFormats.ufString:
                            type = UserFieldTypes.String;
                            break;
                        case ufUserFieldFormats.ufNumber:
                            type = UserFieldTypes.Number;
                            break;
                        case ufUserFieldFormats.ufBoolean:
                            type = UserFieldTypes.Boolean;
                            break;
                        case ufUserFieldFormats.ufDate:
                            type = UserFieldTypes.Date;
                            break;
                        case ufUserFieldFormats.ufDatetime:
                            type = UserFieldTypes.DateTime;
                            break;
                        case ufUserFieldFormats.ufDecimal:
                            type = UserFieldTypes.Decimal;
                            break;
                        case ufUserFieldFormats.ufText:
                            type = UserFieldTypes.Text;
                            break;
                        case ufUserFieldFormats.ufCurrency:
                            type = UserFieldTypes.Currency;
                            break;
                        case ufUserFieldFormats.ufObject:
                            type = UserFieldTypes.Object;
                            break;
                        default:
                            _debugLog.LogWarnNormalMessage("Unknown field type = " + user_field.Format.ToString() + ", defaulting to String");
                            type = UserFieldTypes.String;
                            break;
                    }
                    var field_def = new FieldDefinitionInfo();
                    field_def.Name = user_field.Name;
                    field_def.Length = user_field.Length;
                    field_def.FieldType = type;
                    
                    // When the field has no lookup set, field_def.LookupSet keeps its default
                    // value.
                    if (user_field.LookupSet != null)
                    {
                        field_def.LookupSet = user_field.LookupSet.Name;
                    }

                    
                    result_record_type_user_fields.Add(field_def);
                }
            }

            return result_record_type_user_fields;
        }

        /// <summary>
        /// MessageBox.Show is modal, so the caller blocks until the user dismisses the box.
        /// </summary>
        private void ShowUserError(string message) {
             MessageBox.Show(message);
        }

        /// <summary>
        /// Links two records found by number using the rrCustom1 relationship, then saves the first
        /// record. Any exception, including one thrown while looking up either record, is logged
        /// and returns false.
        /// </summary>
        public bool AddRelationship(string record_number, string related_record_number) {
            try {
 
                var record = GetRecord(record_number);
                var related_record = GetRecord(related_record_number);

                record.AttachRelationship(related_record, rrRecordRelationship.rrCustom1);
                // A non-zero ErrorCode after the attach means it failed. Returning here skips
                // Save, so the record is left unsaved.
                if (record.ErrorCode != 0) {
                    _debugLog.LogErrorSevereMessage("Failed to attach relationship type, " + record.ErrorMessage);
                    return false;
                }
                record.Save();
                
                return true;
            } catch (Exception ex) {
                _debugLog.LogException(ex);
                return false;
            }
        }

        /// <summary>
        /// Attaches a link to _record for each "|||"-separated value in field_value, using
        /// relationship_type. The loop stops at the first failure, and links attached before it
        /// stay on the record. An empty field_value produces no pieces and returns true with an
        /// empty error_message. A null field_value throws, and the catch reports it as a failure.
        /// </summary>
        private bool ApplyRecordLink(string field_name, string field_value, Record _record, rrRecordRelationship relationship_type, ref string error_message) {
            var is_success = true;
            error_message = "";
            try {

                // This plain split does not trim, so spaces around "|||" stay part of each value.
                // RemoveEmptyEntries drops empty pieces, so "R1|||" yields only "R1".
                string[] linked_records = field_value.Split(new string[] { "|||" }, StringSplitOptions.RemoveEmptyEntries);
                for (var record_idx = 0; record_idx < linked_records.Length && is_success; record_idx++) {
                    string linked_record_value = linked_records[record_idx];
                    string link_record_number = "";
                    int link_record_uri = 0;

                    // Determine lookup search method based on field name
                    switch (field_name) {
                        // For these field names, the helper fills either a record number or a Uri
                        // from the value. The branch below prefers the Uri when it is positive.
                        case "Record Is Attached To":
                        case "Record Is Redaction Of":
                        case "Record Is Related To":
                            CommonFunctions.ExtractRecordIdentifierFromValue(linked_record_value, out link_record_number, out link_record_uri);
                            break;
                        // For barcode fields, the value must pass validation against the "R"
                        // prefix and the current database ID before a Uri is extracted. A value
                        // that fails ends the loop with an unresolved-link message.
                        case "Record Barcode Is Redaction Of":
                        case "Record Barcode Is Related To":
                            string barcode_check_message = "";
                            if (BarcodeUtil.Validate(linked_record_value, "R", CurrentDatabaseID, ref barcode_check_message)) {
                                _debugLog.LogInfoNormalMessage(String.Format("Extracting record uri from barcode field = {0}, value = {1}", field_name, linked_record_value));
                                link_record_uri = BarcodeUtil.ExtractUri(linked_record_value);
                            } else {
                                _debugLog.LogWarnSevereMessage("Record barcode validation failed - " + barcode_check_message);
                                error_message = String.Format("Unresolved {0} record link {1}", field_name, linked_record_value);
                                is_success = false;
                            }
                            break;
                        // An unsupported field name fails on the first piece, so nothing is
                        // attached at all.
                        default:
                            _debugLog.LogWarnSevereMessage("Field not supported - " + field_name);
                            error_message = "Field not supported  - " + field_name;
                            is_success = false;
                            break;
                    }


                    if (is_success) {
                        Record link_record = null;
                        // A positive Uri takes precedence. When the Uri is still 0, the lookup
                        // falls back to the record number.
                        if (link_record_uri > 0) {
                            _debugLog.LogInfoNormalMessage("Finding link record using URI " + link_record_uri);
                            link_record = _database.GetRecord(link_record_uri);
                        } else {
                            _debugLog.LogInfoNormalMessage("Finding link record using Number " + link_record_number);
                            link_record = _database.GetRecord(link_record_number);
                        }

                        // A lookup that returns null fails here, before any attach is tried for
                        // this piece.
                        if (link_record != null) {
                            _debugLog.LogInfoNormalMessage("Attaching relationship to record");
                            _record.AttachRelationship(link_record, relationship_type);
                            if (_record.ErrorCode != 0) {
                                error_message = "Failed to attach relationship type, " + _record.ErrorMessage;
                                is_success = false;
                            }
                        } else {
                            error_message = "A valid link record was not provided for " + field_name;
                            is_success = false;
                        }
                    }
                }
            } catch (Exception ex) {
                _debugLog.LogException(ex);
                error_message = ex.Message;
                is_success = false;
            }
            return is_success;
        }

        /// <summary>
        /// location_search holds alternating keys and values separated by "||", such as
        /// "SURNAME||Smith||GIVENNAMES||Jo||TYPE||Person". Keys are found by case-insensitive
        /// substring search, so the first element that contains the key text is taken. Each value
        /// is read from the element after its key. Returns true when a location is found or
        /// created; otherwise location may remain null and the method returns false, including when
        /// an exception is thrown.
        /// </summary>
        private bool FindLocationByField(string location_search, out Location location) {
            int idxid = -1;
            string strid = "";
            int idxsurname = -1;
            string strsurname = "";
            int idxgivennames = -1;
            string strgivennames = "";
            int idxtype = -1;
            string strtype = "";
            int idxforcenew = -1;
            string strforcenew = "";
            bool checkpassed = true;
            bool matched = false;
            bool isPerson = false;


            location = null;

            try {
                // StringSplitOptions.None keeps empty elements, so every key stays paired with the
                // value in the position after it.
                string[] fieldarray = location_search.Split(new string[] { "||" }, StringSplitOptions.None);

                Locations locations = _database.MakeLocations();

                // Search by ID number
                idxid = Array.FindIndex(fieldarray, t => t.IndexOf("IDNUMBER", StringComparison.InvariantCultureIgnoreCase) >= 0);
                // When IDNUMBER is present, only the ID is used to search and every other key is
                // ignored. If no location has that ID, a new location is created from the whole
                // search string.
                if (idxid > -1) {
                    strid = fieldarray[idxid + 1];
                    // The ID selection is made before Start, and Count is read after it.
                    locations.SelectAndIdNumber(strid);
                    locations.Start();
                    _debugLog.LogInfoNormalMessage(String.Format("Searching for location returned {0} results", locations.Count));
                    if (locations.Count> 0) {
                        // When several locations share the ID, the first item in the collection is
                        // chosen.
                        location = locations.Item(0);
                        _debugLog.LogInfoNormalMessage(String.Format("Selected first item. FormattedName={0} Uri={1}",
                                                    location.FormattedName,
                                                    location.Uri));

                        matched = true;
                    } else {
                        if(CreateNewLocation(location_search, out location)) {
                            _debugLog.LogInfoNormalMessage(String.Format("Saved new location. FormattedName={0} Uri={1}",
                                                    location.FormattedName,
                                                    location.Uri));
                            matched = true;
                        }
                    }
                } else {
                    // Check for mandatory fields 
                    idxsurname = Array.FindIndex(fieldarray, t => t.IndexOf("SURNAME", StringComparison.InvariantCultureIgnoreCase) >= 0);
                    // SURNAME and TYPE are both required. GIVENNAMES is required too unless the
                    // TYPE value is "COMPANY" in any letter case, so
                    // "SURNAME||Acme||TYPE||Company" passes without it.
                    checkpassed = (idxsurname > -1);
                    _debugLog.LogInfoDetailMessage(String.Format("{0} Check passed: {1}", "SURNAME", checkpassed));
                    if (checkpassed) {
                        idxtype = ArrayUtil.IndexOf(fieldarray, "TYPE");
                        checkpassed = (idxtype > -1);
                        _debugLog.LogInfoDetailMessage(String.Format("{0} Check passed: {1}", "TYPE", checkpassed));
                    }

                    if (checkpassed) {
                        idxgivennames = Array.FindIndex(fieldarray, t => t.IndexOf("GIVENNAMES", StringComparison.InvariantCultureIgnoreCase) >= 0);
                        checkpassed = ((idxgivennames > -1) || (fieldarray[idxtype + 1].ToUpper() == "COMPANY"));
                        _debugLog.LogInfoDetailMessage(String.Format("{0} Check passed: {1}", "GIVENNAMES", checkpassed));
                    }

                    if (checkpassed) {
                        idxforcenew = Array.FindIndex(fieldarray, t => t.IndexOf("FORCENEW", StringComparison.InvariantCultureIgnoreCase) >= 0);
                        // FORCENEW is optional, so this step always passes and only records
                        // whether the key was found.
                        checkpassed = true;
                        _debugLog.LogInfoDetailMessage(String.Format("{0} Check passed: {1}", "FORCENEW", checkpassed));
                    }


                    if (checkpassed) {
                        strsurname = fieldarray[idxsurname + 1];
                        // When GIVENNAMES or FORCENEW is absent the index is -1, so index + 1
                        // reads the first element of the array instead; an absent FORCENEW is
                        // not taken as force-new below.
                        strgivennames = fieldarray[idxgivennames + 1];
                        strtype = fieldarray[idxtype + 1];
                        strforcenew = fieldarray[idxforcenew + 1];

                    } else {
                        _debugLog.LogErrorSevereMessage("Invalid query string specified.");
                    }


                    if (checkpassed) {
                        isPerson = false;
                        // Only a TYPE value of "PERSON" (in any letter case) searches by surname
                        // and given names. Any other type, such as Company, searches for an
                        // organisation name using the SURNAME value.
                        isPerson = (strtype.ToUpper() == "PERSON");

                        //If forced new has been selected, creates a new location
                        if (idxforcenew < 0 || strforcenew.Substring(0, 1).ToUpper() != "T") {
                            bool ok = false;
                            if (isPerson) {
                                _debugLog.LogInfoNormalMessage(String.Format("Searching for Surname: {0}, Given Names: {1}", strsurname, strgivennames));
                                // The person search passes the surname and given names as the
                                // third and fourth arguments. The two dates are fixed values
                                // passed on every call.
                                locations.SelectNamesDetailed("", "", strsurname, strgivennames, "", "", "", new DateTime(1900, 1, 1), new DateTime(1900, 1, 1));
                                _debugLog.LogInfoNormalMessage(String.Format("Matching Locations found: {0}", locations.Count));
                                ok = (locations.Count > 0);
                            } else {
                                _debugLog.LogInfoNormalMessage(String.Format("Searching for Organisation Name: {0}", strsurname));
                                // The organisation search passes the SURNAME value as the first
                                // argument and leaves the name fields blank.
                                locations.SelectNamesDetailed(strsurname, "", "", "", "", "", "", new DateTime(1900, 1, 1), new DateTime(1900, 1, 1));
                                _debugLog.LogInfoNormalMessage(String.Format("Matching Locations found: {0}", locations.Count));
                                ok = (locations.Count > 0);
                            }

                            if (ok) {
                                // When several locations have the same name, a warning is logged
                                // and only the first one is returned.
                                if (locations.Count > 1) {
                                    _debugLog.LogWarnNormalMessage(String.Format("Multiple locations found with the same name. Updating first matched record only."
                                        ));
                                }
                                location = locations.Item(0);
                                _debugLog.LogInfoNormalMessage(String.Format("Found matching location: FormattedName={0} Uri={1}",
                                                    location.FormattedName,
                                                    location.Uri));

                                matched = true;
                            } else {
                                // When no location matches, a new one is built from the full
                                // search string, the same way as the forced path below.
                                _debugLog.LogInfoNormalMessage("Specified location does not exist in the collection: Adding new location");
                                if(CreateNewLocation(location_search, out location)) {
                                    _debugLog.LogInfoNormalMessage(String.Format("Saved new location. FormattedName={0} Uri={1}",
                                                    location.FormattedName,
                                                    location.Uri));
                                    matched = true;
                                }
                            }
                        } else {
                            _debugLog.LogInfoNormalMessage("User specified Force New Location: Adding new location");
                            if (CreateNewLocation(location_search, out location)) {
                                _debugLog.LogInfoNormalMessage(String.Format("Saved new location. FormattedName={0} Uri={1}",
                                                    location.FormattedName,
                                                    location.Uri));
                                matched = true;
                            }

                        }
                    } else {
                        _debugLog.LogWarnSevereMessage("Search string is missing 1 or more mandatory field search values");
                        matched = false;
                    }
                }
                // The location collection's COM reference is released after the search. The chosen
                // location was already copied into the out parameter.
                Marshal.ReleaseComObject(locations);
                locations = null;
            } catch (Exception ex) {

                _debugLog.LogException(ex);

            }
            // This stays false when the mandatory-field checks fail, when CreateNewLocation fails,
            // or when an exception is caught.
            return matched;


        }
    }
}
