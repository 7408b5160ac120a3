/*
 * Finds or creates the container record that an upload should go into, based on the "Container
 * New" upload field. It can also set a retention schedule on a container and file a record into a
 * container. GetUploadContainerByContainerNewField splits the field into a chain of container
 * specs. Each spec becomes the parent of the next, so the container it returns is the deepest one
 * in the chain. Each spec is matched by title, by record number or by field values, and is created
 * when missing if the caller allows it. AssignRecordToContainer then files the record, accepting a
 * few known SetContainer errors as success. All methods report through the shared _debugLog, and
 * retention schedules are looked up through _database.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

using PriraTor.Connectors.Sdk.Common;
using System.Windows.Forms;

namespace PriraTor.Connectors.HPRecordsManager.Library
{
    public partial class RecordsManagerClient : IRecordsManagerClient, IDisposable
    {
        /// <summary>
        /// Returns true when every spec in the chain resolved to a container. The container out
        /// parameter then holds the last one resolved. created_container holds the result of the
        /// most recent CreateNewContainer call. It stays false only if no level had to be created,
        /// so a created parent followed by an existing child still reports true. On failure,
        /// error_message says which lookup or creation failed.
        /// </summary>
        private bool GetUploadContainerByContainerNewField(IUploadFieldDictionary upload_fields, string default_container_record_type, bool create_missing_containers, out Boolean created_container, out Interop.TRIMSDK.Record container, out string error_message)
        {
            // b_result is both the return value and the loop guard, so processing stops at the
            // first spec that fails.
            bool b_result = true;
            error_message = "";
            container = null;
            created_container = false;

            _debugLog.LogInfoDetailMessage("Started GetUploadContainerByContainerNewField");

            // Any exception thrown here, including an index error from a malformed spec, is caught
            // below and turned into a false result with a message.
            try
            {
                // Split upload fields argument into a list of containers

                string[] containers_list = Regex.Split(upload_fields["Container New"].Value, @"(?<!\|)\|\|\|(?!\|)");

                // The regex splits only on exactly three pipes that have no pipe on either side,
                // so the inner "||" separators are left alone. For example,
                // "Folder||Projects|||Folder||Reports" gives two specs, "Folder||Projects" and
                // "Folder||Reports", where the second is nested under the first.
                for (int containers_index = 0; containers_index < ArrayUtil.Length(containers_list) && b_result == true; containers_index++)
                {
                    string doctype = "";
                    string parent_container_number = "";
                    string container_title = "";

                    // Empty entries are kept, so the number of fields is what selects the format
                    // handled below, from 2 to 6 fields.
                    string[] container_fields = containers_list[containers_index].Split(new string[] { "||" }, StringSplitOptions.None);

                    if (container_fields.Length >= 1)
                    {
                        doctype = container_fields[0];
                    }

                    if (container_fields.Length >= 2)
                    {
                        // The second field may be "parent\title" or just "title". For example,
                        // "ABC\Minutes" gives parent number "ABC" and title "Minutes", while
                        // "Minutes" gives title "Minutes" with no parent. Empty parts are dropped,
                        // so an empty field gives zero parts, the else branch indexes past the
                        // end, and the catch reports failure. Parts after the second are ignored.
                        string[] parent_fields = container_fields[1].Split(new string[] { @"\" }, StringSplitOptions.RemoveEmptyEntries);
                        if (parent_fields.Length == 1)
                        {
                            parent_container_number = null;
                            container_title = parent_fields[0];
                        }
                        else
                        {
                            parent_container_number = parent_fields[0];
                            container_title = parent_fields[1];
                        }
                    }

                    // From the second spec on, the chain overrides any parent taken from the
                    // backslash form. The loop only gets here after the previous spec succeeded.
                    if (containers_index > 0)
                    {
                        // connect this container to the parent found in the previous iteration
                        parent_container_number = container.LongNumber;
                        // Clears the previous level's container so that the lookup and create
                        // calls below start from null instead of the parent.
                        container = null;
                    }

                    // Two fields: doctype and title. The title is searched within the doctype and
                    // parent, and the container is created with no record number if it is missing.
                    if (container_fields.Length == 2)
                    {
                        // Format "<doctype>||<container_title>" find exact container
                        _debugLog.LogInfoNormalMessage("Preforming GetExistingContainerByTitle (1)");
                        if (GetExistingContainerByTitle(container_title, doctype, parent_container_number, ref container) == false)
                        {
                            if (create_missing_containers)
                            {
                                created_container = CreateNewContainer(upload_fields, doctype, parent_container_number, container_title, null, ref container, ref error_message);
                                if (created_container == false)
                                {
                                    error_message = "Create new container failed - " + error_message;
                                    _debugLog.LogWarnSevereMessage(error_message);
                                    b_result = false;
                                }
                            }
                            else
                            {
                                error_message = string.Format("Search by container title '{0}' found 0 results", container_title);
                                _debugLog.LogWarnSevereMessage(error_message);
                                b_result = false;
                            }
                        }
                    }
                    else if (container_fields.Length == 3)
                    {
                        // Three fields: the third is either an "SBRN(...)" record-number lookup or
                        // a record number that is used only if the container has to be created.
                        string record_number = container_fields[2];
                        bool done = false;
                        
                        // The prefix test is case-sensitive, even though the Replace below ignores
                        // case. For example, "SBRN(12345)" becomes "(12345)" and then "12345"
                        // after the parentheses are trimmed from both ends.
                        if (container_fields[2].StartsWith("SBRN("))
                        {
                            record_number = Regex.Replace(record_number, "^SBRN", "", RegexOptions.IgnoreCase);
                            record_number = record_number.Trim(new char[] { '(', ')' });
                            // Format "<doctype>||<container_title>||SBRN<record_number>" return existing container
                            _debugLog.LogInfoNormalMessage("Preforming GetExistingContainerByRecordNumber");
                            // Set before the lookup, so a failed record-number search never falls
                            // back to the title search below.
                            done = true;
                            if (GetExistingContainerByRecordNumber(record_number, ref container) == false)
                            {
                                if (create_missing_containers)
                                {
                                    // A missing container is created under the requested title
                                    // with the record number taken from the SBRN value.
                                    created_container = CreateNewContainer(upload_fields, doctype, parent_container_number, container_title, record_number, ref container, ref error_message);
                                    if (created_container == false)
                                    {
                                        error_message = "Create new container failed - " + error_message;
                                        _debugLog.LogWarnSevereMessage(error_message);
                                        b_result = false;
                                    }
                                }
                                else
                                {
                                    error_message = string.Format("Search by record number found no existing container with record number = {0}", record_number);
                                    _debugLog.LogWarnSevereMessage(error_message);
                                    b_result = false;
                                }
                            }
                        }
                        
                        // Plain third field: the lookup is by title, and record_number is used
                        // only as the number for a newly created container.
                        if (!done)
                        {
                            // Format "<doctype>||<container_title>||<record_number>" find container by title, or create it with the given record number
                            _debugLog.LogInfoNormalMessage("Preforming GetExistingContainerByTitle (2)");
                            // Same title search as the two-field case, scoped by doctype and by
                            // the parent from the backslash form or from the previous level.
                            if (GetExistingContainerByTitle(container_title, doctype, parent_container_number, ref container) == false)
                            {
                                if (create_missing_containers)
                                {
                                    created_container = CreateNewContainer(upload_fields, doctype, parent_container_number, container_title, record_number, ref container, ref error_message);
                                    if (created_container == false)
                                    {
                                        error_message = "Create new container failed - " + error_message;
                                        _debugLog.LogWarnSevereMessage(error_message);
                                        b_result = false;
                                    }
                                }
                                else
                                {
                                    error_message = string.Format("Search by container title '{0}' found 0 results", container_title);
                                    _debugLog.LogWarnSevereMessage(error_message);
                                    b_result = false;
                                }
                            }
                        }
                    }
                    else if (container_fields.Length == 4)
                    {
                        // Format "<doctype>||<container_title>||<container_new_field_name>||<new_container_value>" find container with given new container field value

                        string[] container_new_field_names = new string[] { container_fields[2] };
                        // Four fields: one field name and value pair. The pair identifies the
                        // container, and the title is used only if it must be created.
                        string[] new_container_values = new string[] { container_fields[3] };

                        // The names and values are passed as parallel arrays, where index i of the
                        // names matches index i of the values.
                        if (GetExistingContainerByField(container_new_field_names, new_container_values, doctype, parent_container_number, ref container) == false)
                        {
                            if (create_missing_containers)
                            {
                                created_container = CreateNewContainer(upload_fields, doctype, parent_container_number, container_title, null, ref container, ref error_message);
                                if (created_container == false)
                                {
                                    error_message = "Create new container failed - " + error_message;
                                    _debugLog.LogWarnSevereMessage(error_message);
                                    b_result = false;
                                }
                            }
                            else
                            {
                                error_message = "Search by container field found 0 results";
                                _debugLog.LogWarnSevereMessage(error_message);
                                b_result = false;
                            }
                        }
                    }
                    else if (container_fields.Length == 5)
                    {
                        // Format "<doctype>||<container_title>||<record_number>||<container_new_field_name>||<new_container_value>" find container with given new container field value
                        //        **** record number is only used when creating the container ****

                        string record_number = container_fields[2];
                        // Five fields: the same single-pair search, with the third field kept as
                        // the record number for creation only.
                        string[] container_new_field_names = new string[] { container_fields[3] };
                        string[] new_container_values = new string[] { container_fields[4] };

                        if (GetExistingContainerByField(container_new_field_names, new_container_values, doctype, parent_container_number, ref container) == false)
                        {
                            if (create_missing_containers)
                            {
                                // Unlike the four-field case, creation gets a record number here.
                                created_container = CreateNewContainer(upload_fields, doctype, parent_container_number, container_title, record_number, ref container, ref error_message);
                                if (created_container == false)
                                {
                                    error_message = "Create new container failed - " + error_message;
                                    _debugLog.LogWarnSevereMessage(error_message);
                                    b_result = false;
                                }
                            }
                            else
                            {
                                error_message = "Search By Container Field found 0 results";
                                _debugLog.LogWarnSevereMessage(error_message);
                                b_result = false;
                            }
                        }
                    }
                    else if (container_fields.Length == 6)
                    {
                        // Format "<doctype>||<container_title>||<container_new_field_name1>||<new_container_value1>||<container_new_field_name2>||<new_container_value2>" find container with given new container field values

                        string[] container_new_field_names = new string[] {
                            container_fields[2],
                            container_fields[4]
                        };
                        // Six fields: two name and value pairs in the same parallel order, fields
                        // 2 and 4 as names and fields 3 and 5 as values.
                        string[] new_container_values = new string[] {
                            container_fields[3],
                            container_fields[5]
                        };

                        if (GetExistingContainerByField(container_new_field_names, new_container_values, doctype, parent_container_number, ref container) == false)
                        {
                            if (create_missing_containers)
                            {
                                // A new container gets only the title and no record number, just
                                // as in the four-field case.
                                created_container = CreateNewContainer(upload_fields, doctype, parent_container_number, container_title, null, ref container, ref error_message);
                                if (created_container == false)
                                {
                                    error_message = "Create new container failed - " + error_message;
                                    _debugLog.LogWarnSevereMessage(error_message);
                                    b_result = false;
                                }
                            }
                            else
                            {
                                error_message = "Search by container field found 0 results";
                                _debugLog.LogWarnSevereMessage(error_message);
                                b_result = false;
                            }
                        }
                    }
                    else
                    {
                        // Reached for a single field (a bare doctype) or for seven or more fields.
                        // Split never returns an empty array, so zero fields cannot occur.
                        error_message = "Invalid 'Container New' argument value - requires value based on Doctype||Container Title";
                        _debugLog.LogWarnSevereMessage(error_message);
                        b_result = false;
                    }
                }
            }
            catch (Exception ex)
            {
                _debugLog.LogException(ex);
                error_message = "Get upload container by container new field failed - " + ex.Message;
                b_result = false;
            }

            _debugLog.LogInfoDetailMessage("Started GetUploadContainerByContainerNewField");
            
            return b_result;
        }


        /// <summary>
        /// Sets a retention schedule on a container only if it has none, so an existing schedule is
        /// never replaced. If the name is unknown, only a warning is logged. Exceptions are also
        /// logged as warnings and not rethrown, so callers get no signal that the schedule was not
        /// applied.
        /// </summary>
        private void ApplyRetentionToContainer(Interop.TRIMSDK.Record container, string retention_schedule_name)
        {
            try
            {
                if (container.RetSchedule == null)
                {
                    _debugLog.LogInfoNormalMessage("Getting retention schedule - " + retention_schedule_name);
                    // The schedule is looked up by name, and a null result means no schedule with
                    // that name exists.
                    Interop.TRIMSDK.Schedule existing_retention = _database.GetSchedule(retention_schedule_name);

                    if (existing_retention != null)
                    {
                        _debugLog.LogInfoNormalMessage("Attempting to set Container Retention Schedule = " + retention_schedule_name);
                        container.RetSchedule = existing_retention;

                        // Save is needed to persist the new schedule, because assigning
                        // RetSchedule alone only changes the in-memory record.
                        container.Save();
                    }
                    else
                    {
                        _debugLog.LogWarnNormalMessage("Invalid Container Retention Schedule = " + retention_schedule_name);
                    }
                }
                else
                {
                    _debugLog.LogInfoNormalMessage("Ignoring request to set Existing Containers Retention Schedule, one alreay exists");
                }
            }
            catch (Exception ex)
            {
                _debugLog.LogWarnNormalMessage("Failed to set container retention schedule - " + ex.Message);
            }
        }

        /// <summary>
        /// Places the record in the container and returns false only for SetContainer errors not
        /// listed below, or for an exception. A null container is a no-op that returns true.
        /// </summary>
        private bool AssignRecordToContainer(IUploadFieldDictionary upload_fields, Interop.TRIMSDK.Record container, Interop.TRIMSDK.Record record, bool latest_file_part_when_closed, ref string error_message)
        {
            bool b_result = true;
            try
            {
                if (container != null)
                {
                    // Records are enclosed by default, and a non-empty "Enclosed" upload field
                    // overrides this.
                    bool enclosed = true;

                    if (string.IsNullOrEmpty(upload_fields["Enclosed"].Value) == false)
                    {
                        enclosed = ConvertBooleanString(upload_fields["Enclosed"].Value);

                        _debugLog.LogInfoNormalMessage("Enclose record in container = " + enclosed);
                    }

                    // When asked, a closed container part is swapped for its last part. Only the
                    // local variable changes, so the SetContainer call and every log message below
                    // use the last part.
                    if (latest_file_part_when_closed && container.IsPart && ContainerIsClosed(container))
                    {
                        _debugLog.LogInfoNormalMessage("Container part is closed, using latest part instead");
                        _debugLog.LogInfoNormalMessage("Latest part = " + container.LastPartRecord.Number);
                        container = container.LastPartRecord;
                    }

                    record.SetContainer(container, enclosed);
                    // SetContainer reports problems through ErrorCode and ErrorMessage instead of
                    // throwing, so each known error is matched by its message text.
                    if (record.ErrorCode == 0)
                    {
                        _debugLog.LogInfoNormalMessage("SetContainer URI = " + container.Uri.ToString());
                    }
                    else if (record.ErrorMessage.Contains("Container Record is missing") && container.CurrentLocationStatus == Interop.TRIMSDK.lsRecLocSubTypes.lsUnknown)
                    {
                        // BUG Container.SetContainer returns error 'Container Record is missing' when a record associated with the container does not exist at this location
                        //     this appears to be a bug, specifically that this record does not have the container 'current location' property, all containers record SHOULD be current

                        _debugLog.LogInfoNormalMessage("Missing Container error ignored, SetContainer URI = " + container.Uri.ToString());

                        // A "Container Record is missing" error is accepted only when the
                        // container's location status is unknown. The same message with a known
                        // location status falls through to the later checks.
                        b_result = true;
                    }
                    else if (record.ErrorMessage.Contains("The selected Container is a copy of another Record"))
                    {
                        // hack round to allow this error, there are annother 2 checks that will prevent the record being uploaded to a copied container
                        // both fail first report a warning and exit the workflow, thus this shouldn't be triggered when the exceptions aren't unexpected
                        _debugLog.LogInfoNormalMessage("Copy of Container error ignored, SetContainer URI = " + container.Uri.ToString());
                        // A copied-container error is always accepted here, whatever the
                        // container's state.
                        b_result = true;
                    }
                    else if (ContainerIsClosed(container))
                    {
                        // ignore this error as we still want to audit in a closed container (backup and storage use cases)
                        _debugLog.LogInfoNormalMessage("Container closed error ignored, SetContainer URI = " + container.Uri.ToString());
                        // Checked last, so a closed container turns any remaining SetContainer
                        // error into success. This check runs against the container actually used,
                        // which may be the last part.
                        b_result = true;
                    }
                    else
                    {
                        // The message uses the container's Number and the record's own error text.
                        error_message = string.Format("Unable to set Container to {0}, {1}", container.Number, record.ErrorMessage);
                        _debugLog.LogWarnSevereMessage(error_message);
                        b_result = false;
                    }
                }

                _debugLog.LogInfoDetailMessage("Finished ApplyContainer");
            }
            catch (Exception ex)
            {
                // The exception is logged in full, while error_message keeps only its Message
                // text.
                _debugLog.LogException(ex);
                error_message = "Apply Container failed - " + ex.Message;
                b_result = false;
            }
            return b_result;
        }

    }
}
