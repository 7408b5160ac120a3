/*
 * Wraps Records Manager SDK lookups and container creation in methods that log through _debugLog
 * and turn SDK exceptions into a false, null or error result. SearchForObjectValue's argument
 * check and RecordExists are the exceptions, since neither has its own catch. Container creation
 * is one long chain of steps gated by a single do_processing flag: parent lookup, new record,
 * standard and custom fields, classification, retention, first save, forced number, parent link,
 * post-save fields, access controls and a final save. Existing containers can be found by title,
 * by field clauses or by number, and each lookup hands back a matching Record through a ref
 * parameter. SearchForObjectValue sends filters to private location or record searches that return
 * SDK objects, then renders each hit through a {Name} placeholder template. The public
 * SearchForLocations and SearchForRecords overloads wrap those same objects as info instances.
 */
namespace PriraTor.Connectors.HPRecordsManager.Library
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;
    using Interop.TRIMSDK;

    /// <summary>
    /// Provides an easy-to-use abstraction for HP Records Manager SDK.
    /// </summary>
    /// <seealso cref="PriraTor.Connectors.HPRecordsManager.Library.IRecordsManagerClient" />
    public partial class RecordsManagerClient : IRecordsManagerClient, IDisposable
    {
        #region Private Methods

        /// <summary>
        /// Creates the new container.
        /// </summary>
        /// <param name="upload_fields">The upload fields.</param>
        /// <param name="record_type_name">Type of the record.</param>
        /// <param name="parent_container_number">The parent container number.</param>
        /// <param name="container_title">The container title.</param>
        /// <param name="new_container_number">The new container number.</param>
        /// <param name="container">The created container.</param>
        /// <param name="error_message">The error message.</param>
        /// <returns></returns>
        private bool CreateNewContainer(IUploadFieldDictionary upload_fields, string record_type_name,
            string parent_container_number, string container_title, string new_container_number,
            ref Record container, ref string error_message)
        {
            // success is overwritten at the end by do_processing, or by false in the catch. The
            // returned value therefore shows only whether every gated step ran without failing.
            var success = true;
            // Cleared up front so that a successful call never returns a stale message. Each
            // failing step overwrites it with its own text.
            error_message = "";

            try
            {
                // Once any step sets do_processing to false, every later block is skipped,
                // including any later Save call. The message from the first failure is the one
                // returned.
                var do_processing = true;

                // try to look up the parent container, if it was specified
                Record parent_container = null;
                // A blank parent number creates the container with no parent. A non-blank number
                // must resolve to a record, or creation stops before any new record is made.
                if (!String.IsNullOrEmpty(parent_container_number))
                {
                    parent_container = _database.GetRecord(parent_container_number);

                    if (parent_container == null)
                    {
                        error_message = "Invalid parent container specified " + parent_container_number;
                        _debugLog.LogWarnSevereMessage(error_message);
                        do_processing = false;
                    }
                }

                // make the new container
                if (do_processing)
                {
                    // set container folder title
                    RecordType type = GetRecordType(record_type_name, rfRecordTypeFilter.rfFolderToCreate);
                    // The new record is assigned to the ref parameter at this point. The caller
                    // therefore holds the unsaved record even if a later step fails.
                    container = _database.NewRecord(type);
                    type = null;
                    container.Title = container_title;
                }

                // Create an array of processed tags from the source list
                var container_fields = new List<NewContainerField>();

                // set custom fields
                if (do_processing)
                {
                    // This upload field holds triples joined by "||": name, type, value. For
                    // example, "A||String||x||B||Date||y" splits into six parts and yields two
                    // NewContainerField entries.
                    var field_name = "Container New Field";
                    var new_field = upload_fields[field_name];

                    if (!String.IsNullOrEmpty(new_field.Value))
                    {
                        var new_fields = new_field.Value.Split(new string[] { "||" }, StringSplitOptions.None);
                        // A part count that is not a multiple of three records the error, but the
                        // loop below still builds fields from the complete triples. For example,
                        // seven parts give two fields and one leftover part. Because do_processing
                        // is now false, none of those fields is applied.
                        if (new_fields.Length % 3 != 0)
                        {
                            error_message = String.Format("{0}: {1}", field_name, "Argument is invalid - requires format 'Field name||Field Type||Field value'");
                            _debugLog.LogWarnSevereMessage(error_message);
                            do_processing = false;
                        }

                        // The condition i + 2 < Length stops after the last complete triple, so
                        // leftover parts are never indexed.
                        for (var i = 0; i + 2 < new_fields.Length; i += 3)
                        {
                            // Processed starts false. Later passes keep only the entries that are
                            // still false.
                            container_fields.Add(new NewContainerField
                            {
                                Name = new_fields[i],
                                Type = new_fields[i + 1],
                                Value = new_fields[i + 2],
                                Processed = false
                            });
                        }

                        // set processed flag for standard fields, all others should remain false
                        if (do_processing)
                        {
                            // Fields flagged as Processed by the standard-field pass are filtered
                            // out right after it. Only the remaining fields reach the custom-field
                            // pass.
                            if (!SetContainerStandardFields(container_fields, container, ref error_message))
                            {
                                // Prefixes the upload field name so the caller can tell which
                                // input failed, for example "Container New Field: <inner
                                // message>".
                                error_message = String.Format("{0}: {1}", field_name, error_message);
                                _debugLog.LogWarnSevereMessage(error_message);
                                do_processing = false;
                            }

                            // filter out the used fields and use only the remaining ones
                            container_fields =
                                container_fields.Where(delegate (NewContainerField field)
                                { return (field.Processed == false); }).ToList();
                        }

                        if (do_processing)
                        {
                            // Whatever is still unprocessed after this pass is kept for
                            // SetContainerStandardFieldsAfterSave. That step runs only after the
                            // first save.
                            if (!SetContainerCustomFields(container_fields, container, ref error_message))
                            {
                                error_message = String.Format("{0}: {1}", field_name, error_message);
                                _debugLog.LogWarnSevereMessage(error_message);
                                do_processing = false;
                            }

                            // filter out the used fields and use only the remaining ones
                            container_fields =
                                container_fields.Where(delegate (NewContainerField field)
                                { return (field.Processed == false); }).ToList();
                        }
                    }
                }

                // ================ Classification handling ==========================
                if (do_processing)
                {
                    // Classification is applied to the still-unsaved container. A failure here
                    // stops creation before anything is saved.
                    var field_name = "Container New Classification";
                    var new_field = upload_fields[field_name];

                    if (!String.IsNullOrEmpty(new_field.Value))
                    {
                        var new_classification = new_field.Value;
                        _debugLog.LogInfoNormalMessage("Attempting to set Container Classification = " + new_classification);

                        // ApplyClassificationType reports its own reason through error_message,
                        // and that reason is then prefixed with the field name.
                        if (!ApplyClassificationType(field_name, new_classification, container, ref error_message))
                        {
                            error_message = String.Format("{0}: {1}", field_name, error_message);
                            _debugLog.LogWarnSevereMessage(error_message);
                            do_processing = false;
                        }
                    }
                }

                // ================ Retention Schedule Handling ==========================
                if (do_processing)
                {
                    // Retention is applied before the first save, like classification. An empty
                    // value skips the step without error.
                    var field_name = "Container New Retention Schedule";
                    var new_field = upload_fields[field_name];

                    if (!String.IsNullOrEmpty(new_field.Value))
                    {
                        var new_retention_schedule = new_field.Value;
                        if (!ApplyRetentionSchedule(field_name, new_retention_schedule, container, ref error_message))
                        {
                            error_message = String.Format("{0}: {1}", field_name, error_message);
                            _debugLog.LogWarnSevereMessage(error_message);
                            do_processing = false;
                        }
                    }
                }

                // ================ Finally save the new record ==========================
                if (do_processing)
                {
                    // First save. It only happens when the parent lookup, field passes,
                    // classification and retention all succeeded. The log line reads Title and
                    // Number from the saved record.
                    container.Save();
                    _debugLog.LogInfoNormalMessage(String.Format("Created new container {0} ({1})", container.Title, container.Number));
                }

                // ================ Set forced record number if specified ==========================
                var save_again = false;
                // A forced number is applied only after the first save and is committed by its own
                // Save call. For that reason save_again is not needed for this step.
                if (do_processing && !String.IsNullOrEmpty(new_container_number))
                {
                    var existing_container_number = container.Number;

                    _debugLog.LogInfoNormalMessage("Forcing record long number = " + new_container_number);
                    container.LongNumber = new_container_number;
                    container.Save();
                    // The log reports container.Number as read back after the forced long number
                    // has been saved.
                    _debugLog.LogInfoNormalMessage(String.Format("Container {0} record number has been changed to {1}", new_container_number, container.Number));
                }

                // ================ Set parent container (has to happen after record save) ==========================
                if (do_processing && (parent_container != null))
                {
                    // Per the section heading, the parent link is set after the save. It raises
                    // save_again so that the final block persists the link.
                    _debugLog.LogInfoNormalMessage("Setting parent container to " + parent_container_number);
                    container.SetContainer(parent_container, true);
                    save_again = true;
                    // The local reference is dropped once the link is made.
                    parent_container = null;
                }

                // handle post-save fields
                if (do_processing && container_fields.Any()
                    && !SetContainerStandardFieldsAfterSave(container_fields, container, ref save_again, ref error_message))
                {
                    // The post-save pass only runs when fields survived both earlier passes. It
                    // may set save_again through its ref parameter. Its failure uses the same
                    // "Container New Field" prefix as the earlier passes.
                    error_message = String.Format("{0}: {1}", "Container New Field", error_message);
                    _debugLog.LogWarnSevereMessage(error_message);
                    do_processing = false;
                }

                // ================ Access Control handling ==========================
                if (do_processing)
                {
                    // Access controls are applied last, after the record exists and its parent has
                    // been set.
                    var field_name = "Container New Access Controls";
                    var new_field = upload_fields[field_name];

                    if (!String.IsNullOrEmpty(new_field.Value))
                    {
                        var new_access_controls = new_field.Value;
                        // save_again is raised before the call. If SetAccessControls fails,
                        // do_processing becomes false and the final save is skipped anyway.
                        save_again = true;
                        if (!SetAccessControls(new_access_controls, container, ref error_message))
                        {
                            error_message = String.Format("{0}: {1}", field_name, error_message);
                            _debugLog.LogWarnSevereMessage(error_message);
                            do_processing = false;
                        }
                    }
                }

                // ================ Save updated container if required ==========================
                if (do_processing & save_again)
                {
                    // The final save runs only when a later step changed the saved record and
                    // nothing has failed. If access controls fail, for example, the record keeps
                    // its first save but the parent link set after that save is never saved.
                    _debugLog.LogInfoNormalMessage("Saving final changes container");
                    container.Save();
                }

                // do_processing now carries the overall outcome. A false value means error_message
                // holds the first failure's text.
                success = do_processing;
            }
            catch (Exception ex)
            {
                _debugLog.LogException(ex);
                // Any SDK exception lands here with its message appended. The container ref may
                // still point at a partly built record.
                error_message = "Create new container failed  - " + ex.Message;
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Maps a free-text field value to one of three finalise choices.
        /// </summary>
        private FinaliseOptions GetFinaliseOptionsFromFieldValue(string field_value)
        {
            // A null or empty value means the finalise setting is left alone.
            if (String.IsNullOrEmpty(field_value)) return FinaliseOptions.Ignore;

            // finalise behaviour is finalise only when field value starts with display values
            // or Y, y, 1, T, t
            if (field_value.StartsWith("T", StringComparison.CurrentCultureIgnoreCase)
                | field_value.StartsWith("Y", StringComparison.CurrentCultureIgnoreCase)
                | field_value.StartsWith("1", StringComparison.CurrentCultureIgnoreCase))
            {
                // Only the first character is checked, case-insensitively. "Yes", "true" and "1"
                // therefore finalise.
                return FinaliseOptions.Finalise;
            }

            // Any other non-empty value, such as "No", "0" or "x", explicitly asks for no
            // finalise.
            return FinaliseOptions.DontFinalise;
        }

        #endregion Private Methods

        /// <summary>
        /// Looks for an existing container by custom field values within the record type and an
        /// optional parent. record_number receives the first match's number, or stays empty when
        /// nothing matches.
        /// </summary>
        public bool RecordExists(string title, string record_type, string parent_container, CustomField[] fields, out string record_number)
        {
            Record container = null;
            record_number = "";

            // The names and values become parallel arrays, where index i pairs a name with its
            // value. A null fields array throws here because this method has no catch of its own.
            var field_names = fields.Select(f => f.Name).ToArray();
            var field_values = fields.Select(f => f.Value).ToArray();

            var result = GetExistingContainerByField(field_names, field_values, record_type, parent_container, ref container);

            // container stays null when the search fails or finds nothing, so record_number stays
            // empty in those cases.
            if (container != null) record_number = container.Number;

            return result;
        }

        #region ECM Methods

        /// <summary>
        /// Gets the child records.
        /// </summary>
        /// <param name="record_number">An existing record number.</param>
        /// <param name="children">The child records.</param>
        /// <param name="error_message">The error message.</param>
        /// <returns></returns>
        public bool GetChildRecords(string record_number, out List<IRecordInfo> children, out string error_message)
        {
            // Both outputs start null, so the failure path returns false with children still null.
            children = null;
            error_message = null;

            try
            {
                _debugLog.LogInfoNormalMessage("Getting parent record: " + record_number);
                // Any SDK failure from this lookup onward is caught below and returned as false
                // with the exception message.
                var parent = _database.GetRecord(record_number);

                _debugLog.LogInfoNormalMessage("Making records collection");
                // An empty records collection is created and then filled by SelectContentsOf.
                var found_records = _database.MakeRecords();

                _debugLog.LogInfoNormalMessage("Selecting contents of parent record");
                found_records.SelectContentsOf(parent);

                _debugLog.LogInfoNormalMessage("Reading record info");
                children = new List<IRecordInfo>();
                Record result = null;

                // Next returns null after the last item, which ends the loop. There is no cap on
                // how many children are read.
                while ((result = found_records.Next()) != null)
                {
                    var record = RecordInfo.FromRecord(result);
                    children.Add(record);
                }

                // A parent with no contents still returns true, with an empty list rather than
                // null.
                return true;
            }
            catch (Exception ex)
            {
                _debugLog.LogException(ex);
                error_message = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Gets the records in the favourites list for the currently logged in location.
        /// </summary>
        /// <param name="favourites">The favourites list.</param>
        /// <param name="error_message">The error message.</param>
        /// <returns></returns>
        public bool GetFavouriteRecords(out List<IRecordInfo> favourites, out string error_message)
        {
            // Both outputs start null, so a failure leaves favourites null and error_message set.
            favourites = null;
            error_message = null;

            try
            {
                _debugLog.LogInfoNormalMessage("Making records collection");
                var found_records = _database.MakeRecords();

                _debugLog.LogInfoNormalMessage("Selecting favourites");
                // The collection is filled from the favourites selection, not from a search.
                found_records.SelectFavorites();

                _debugLog.LogInfoNormalMessage("Reading record info");
                favourites = new List<IRecordInfo>();
                Record result = null;

                // Each SDK record is wrapped through RecordInfo.FromRecord as it is read. No limit
                // is applied.
                while ((result = found_records.Next()) != null)
                {
                    var record = RecordInfo.FromRecord(result);
                    favourites.Add(record);
                }

                // An empty favourites list returns true with an empty list.
                return true;
            }
            catch (Exception ex)
            {
                _debugLog.LogException(ex);
                error_message = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Returns true only when a search hit's typed title equals the given title, ignoring case.
        /// container is reset to null first, so false always leaves it null unless an exception
        /// occurs after a match.
        /// </summary>
        private bool GetExistingContainerByTitle(string title, string record_type, string parent_container, ref Record container)
        {
            var result = false;
            container = null;

            try
            {
                var do_processing = true;

                // look for the existing record
                RecordSearch record_search = null;
                Record parent = null;
                if (do_processing)
                {
                    // A blank title stops before any SDK call. No error text is returned, only the
                    // log entry.
                    if (String.IsNullOrEmpty(title))
                    {
                        _debugLog.LogWarnSevereMessage("Container title must not be blank");
                        do_processing = false;
                    }
                }

                if (do_processing)
                {
                    // An optional parent must resolve to a record. Otherwise the search is not
                    // attempted and false is returned.
                    if (!String.IsNullOrEmpty(parent_container))
                    {
                        parent = _database.GetRecord(parent_container);
                        if (parent == null)
                        {
                            _debugLog.LogWarnSevereMessage("Invalid parent container detected - " + parent_container);
                            do_processing = false;
                        }
                    }
                }

                if (do_processing)
                {
                    record_search = _database.NewRecordSearch();
                    record_search.FilterRecordType(_database.GetRecordType(record_type), true);

                    // collapse commas and runs of spaces into single spaces
                    var cleaned_title = Regex.Replace(title, @"[, ]+", @" ",
                        RegexOptions.IgnoreCase);
                    // Example: "Smith, John  Files" becomes "Smith John Files" for the word
                    // clause. The exact comparison below still uses the raw title.
                    _debugLog.LogInfoNormalMessage("Adding title word clause: " + cleaned_title);
                    record_search.AddTitleWordClause(cleaned_title);

                    if (parent != null)
                    {
                        // The contained-within clause follows the title clause, and And then
                        // combines the two, so hits must match both.
                        record_search.AddContainedWithinClause(parent);
                        record_search.And();
                    }
                }

                if (do_processing)
                {
                    _debugLog.LogInfoNormalMessage("Searching for existing container by title = " + title);
                    record_search.Start();
                    // A non-zero ErrorCode is treated as a failed search. False is returned and
                    // container stays null.
                    if (record_search.ErrorCode != 0)
                    {
                        _debugLog.LogWarnSevereMessage("Search failed - " + record_search.ErrorMessage);
                        do_processing = false;
                    }
                }

                if (do_processing)
                {
                    // because we can get multiple results with the search we must compare results entirely on title
                    var records = record_search.GetRecords();
                    // The word clause can match looser titles, so every hit is checked. Searching
                    // "Finance" might return "Finance Reports" and "finance", and only "finance"
                    // is taken.
                    var record_count = records.Count;
                    var i = 0;

                    _debugLog.LogInfoNormalMessage(String.Format("Search by container title found {0} matches", record_count));
                    // The loop ends at the first exact match, so later duplicates with the same
                    // title are ignored.
                    while (i < record_count && container == null)
                    {
                        // The comparison uses TypedTitle, while the log below shows Title.
                        if (String.Compare(records.Item(i).TypedTitle, title, ignoreCase: true) == 0) container = records.Item(i);
                        i++;
                    }

                    if (container != null)
                    {
                        _debugLog.LogInfoNormalMessage(String.Format("Using existing container {0}. Title = {1}", container.Number, container.Title));
                        result = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and reported as not found.
                _debugLog.LogException(ex);
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Adds one search clause for a field name and value. It returns false without adding a
        /// clause when the name resolves to nothing.
        /// </summary>
        private bool AddRecordSearchClause(RecordSearch record_search, string field_name, string field_value)
        {
            // The name is upper-cased, so "Classification" in any casing takes the classification
            // route.
            if (field_name.ToUpper() == "CLASSIFICATION")
            {
                // get the classification
                var classification = _database.GetClassification(field_value);
                // The value must be a known classification. Otherwise no clause is added and the
                // caller stops building the search.
                if (classification == null)
                {
                    _debugLog.LogWarnSevereMessage("Invalid container search classification detected - " + field_value);
                    return false; // do_processing = false
                }
                // classifications are treated differently in search FFS so they can't be found with standard fields lookup
                record_search.AddClassificationClause(classification);
            }
            else
            {
                // get the field definition for each name
                var field_def = _database.GetFieldDefinition(field_name);
                // Any other name must be a user field definition known to the database.
                if (field_def == null)
                {
                    _debugLog.LogWarnSevereMessage("Invalid container search field detected - " + field_name);
                    return false; // do_processing = false
                }
                // handle picklists and locations
                if (field_def.Format == ufUserFieldFormats.ufObject && field_def.ObjectType == btyBaseObjectTypes.btyLocation)
                {
                    // For location-typed fields, the value is parsed by GetInfoFromLocationString.
                    // The clause then searches on the decimal text of the extracted uri rather
                    // than on the raw string.
                    var sort_name = "";
                    var location_uri = 0;
                    CommonFunctions.GetInfoFromLocationString(field_value, out sort_name,
                        out location_uri);
                    field_value = location_uri.ToString();
                }

                // add the criteria
                record_search.AddUserFieldClause(field_def, field_value);
            }

            // true means exactly one clause was added to record_search.
            return true;
        }

        /// <summary>
        /// Builds an ANDed field search within a record type and an optional parent, then takes the
        /// first hit. container is not reset on entry, so a false result leaves whatever the caller
        /// passed in.
        /// </summary>
        private bool GetExistingContainerByField(string[] field_names, string[] field_values, string record_type, string parent_container, ref Record container)
        {
            var result = false;

            try
            {
                var do_processing = true;

                // look for the existing record
                RecordSearch record_search = null;
                Record parent = null;
                if (do_processing)
                {
                    if (!String.IsNullOrEmpty(parent_container))
                    {
                        parent = _database.GetRecord(parent_container);
                        if (parent == null)
                        {
                            _debugLog.LogWarnSevereMessage("Invalid parent container detected - " + parent_container);
                            do_processing = false;
                        }
                    }
                }

                if (do_processing)
                {
                    record_search = _database.NewRecordSearch();
                    record_search.FilterRecordType(_database.GetRecordType(record_type), true);

                    // The loop also stops as soon as AddRecordSearchClause returns false. The
                    // search is then never started.
                    for (var i = 0; i < field_names.Length && do_processing; i++)
                    {
                        _debugLog.LogInfoNormalMessage(String.Format("Adding container search clause for field {0}={1}", field_names[i], field_values[i]));
                        // An unknown field or classification adds no clause and stops the
                        // search, so no container is reported.
                        do_processing = AddRecordSearchClause(record_search, field_names[i], field_values[i]);

                        // No And is issued after the first clause because there is nothing to
                        // combine with yet. Each later clause is ANDed onto the running criteria.
                        if (i != 0) record_search.And();
                    }

                    // The parent constraint is appended after all field clauses and ANDed with
                    // them.
                    if (parent != null)
                    {
                        record_search.AddContainedWithinClause(parent);
                        record_search.And();
                    }
                }

                if (do_processing)
                {
                    _debugLog.LogInfoNormalMessage("Searching for existing container by field(s)");
                    // Start runs the built criteria. A non-zero ErrorCode afterwards counts as
                    // failure.
                    record_search.Start();
                    if (record_search.ErrorCode != 0)
                    {
                        _debugLog.LogWarnSevereMessage("Search failed - " + record_search.ErrorMessage);
                        do_processing = false;
                    }
                }

                if (do_processing)
                { 
                    var records = record_search.GetRecords();
                    // A null records collection is treated as zero matches.
                    var record_count = records?.Count ?? 0;

                    _debugLog.LogInfoNormalMessage($"{record_count} matches found");
                    if (record_count > 0)
                    {
                        // The first hit is taken with no further check, so with several matches
                        // the choice depends on the SDK's ordering.
                        container = records.Item(0);
                        _debugLog.LogInfoNormalMessage(String.Format("Using existing container {0}. Title = {1}", container.Number, container.Title));
                        result = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and reported as not found.
                _debugLog.LogException(ex);
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Gets an existing container record by the container number
        /// </summary>
        /// <param name="container_number">container number</param>
        /// <param name="container">the found container</param>
        /// <returns>True if an existing container is found</returns>
        private bool GetExistingContainerByRecordNumber(string container_number, ref Record container)
        {
            // result is overwritten on every path below, so its starting value never reaches the
            // caller.
            var result = true;

            try
            {
                // The record number is looked up directly. A null result sets container to null
                // through the ref and returns false.
                container = _database.GetRecord(container_number);
                if (container != null)
                {
                    _debugLog.LogInfoNormalMessage("Search By Record Number found 1 existing container with record number = " + container_number);
                    result = true;
                }
                else
                {
                    _debugLog.LogInfoNormalMessage("Search By Record Number found no existing container with record number = " + container_number);
                    result = false;
                }

            }
            catch (Exception ex)
            {
                // Exceptions are logged and false is returned, while container keeps whatever was
                // assigned before the throw.
                _debugLog.LogException(ex);
                result = false;
            }

            return result;
        }

        #region SearchForObjectValue public API

        /// <summary>
        /// Provides high-level functionality to search for a small number of objects (location or record) by
        /// various different parameters.
        /// </summary>
        /// <remarks>Default results return max of 200</remarks>
        /// <param name="object_type">Record or Location</param>
        /// <param name="search_filters">One or more search filters.</param>
        /// <param name="result_format">The format for result values like "{RecordNumber}|{:REF:Shortcut ID:}".</param>
        /// <param name="return_type">The type of value to return; first, definitive, or all.</param>
        /// <param name="max_results">Maximum number of results to return.</param>
        /// <returns>A list of string representing the found objects or null on error. If the list is empty there were no
        /// matching results.</returns>
        public List<string> SearchForObjectValue(string object_type, List<SearchFilter> search_filters, string result_format, SearchResultReturnType return_type = SearchResultReturnType.First, int max_results = 200)
        {
            // A null or empty filter list throws before the try. This is the only failure that
            // reaches the caller as an exception rather than a null return.
            if (search_filters == null || search_filters.Count == 0) throw new ArgumentNullException(nameof(search_filters));

            // adjust the number of seach results as appropriate for Definitive and First
            switch (return_type)
            {
                // Definitive asks for two hits so that a second match can be detected and the
                // result rejected.
                case SearchResultReturnType.Definitive:
                    max_results = 2;
                    break;
                // First needs only one hit. All keeps the caller's max_results, which defaults to
                // 200.
                case SearchResultReturnType.First:
                    max_results = 1;
                    break;
            }

            List<string> results = null;

            try
            {
                // object_type is compared case-insensitively. Anything other than "LOCATION" goes
                // down the record path.
                if (object_type.ToUpper() == "LOCATION")
                {
                    // Passing a List<Location> out variable selects the private overload, which
                    // returns SDK location objects.
                    if (SearchForLocations(search_filters, max_results, out List<Location> found_locations, out var error_message)
                        && found_locations.Count > 0)
                    {
                        switch (return_type)
                        {
                            case SearchResultReturnType.First:
                                var location = found_locations.First();
                                // Each "{Name}" in the template is replaced with the matching
                                // location property value, and a null value becomes an empty
                                // string. For example, "{Uri}|{Name}" becomes two values joined by
                                // "|".
                                _debugLog.LogInfoNormalMessage($"Found location {location.Uri}");

                                // process format
                                results = new List<string>() { Regex.Replace(result_format, "{([^}]+)}",
                                    delegate (Match match)
                                    {
                                        var name = match.Groups[1].Value;

                                        // handle default built in system fields
                                        var prop_value = GetLocationPropertyValue(location, name);
                                        return prop_value ?? "";
                                    })
                                };

                                break;

                            case SearchResultReturnType.Definitive:
                                // With two hits, results stays null here. The fallback below then
                                // returns the template with its placeholders blanked.
                                if (found_locations.Count > 1)
                                {
                                    _debugLog.LogWarnNormalMessage("Found multiple locations in definitive mode; returning nothing");
                                    break;
                                }

                                var definitive_location = found_locations.First();
                                _debugLog.LogInfoNormalMessage($"Found location {definitive_location.Uri}");

                                // process format
                                results = new List<string>() { Regex.Replace(result_format, "{([^}]+)}",
                                    delegate (Match match)
                                    {
                                        var name = match.Groups[1].Value;

                                        // handle default built in system fields
                                        var prop_value = GetLocationPropertyValue(definitive_location, name);
                                        return prop_value ?? "";
                                    })
                                };

                                break;

                            // One rendered string is produced per location, in search order, up to
                            // max_results.
                            case SearchResultReturnType.All:
                                _debugLog.LogInfoNormalMessage($"Found {found_locations.Count} locations");

                                // process format
                                results = found_locations.Select(found_location => Regex.Replace(result_format, "{([^}]+)}",
                                        delegate (Match match)
                                        {
                                            var name = match.Groups[1].Value;

                                            // handle default built in system fields
                                            var prop_value = GetLocationPropertyValue(found_location, name);
                                            return prop_value ?? "";
                                        })
                                    )
                                    .ToList();

                                break;
                        }
                    }

                    // results already found
                }
                else // ASSUME anything else is Record
                {
                    // "RECORD" means no record type filter. Any other value is passed as the
                    // single entry of the record type filter list.
                    var record_filters = new List<string>();
                    if (object_type.ToUpper() != "RECORD") record_filters.Add(object_type);

                    // The out variable receives SDK Record objects, which GetRecordPropertyValue
                    // reads during formatting.
                    if (SearchForRecords(record_filters, search_filters, max_results, true, out var found_records, out var error_message)
                        && found_records.Count > 0)
                    {
                        switch (return_type)
                        {
                            case SearchResultReturnType.First:
                                var record = found_records.First();
                                // The single hit is rendered through the same placeholder
                                // replacement, this time using record properties.
                                _debugLog.LogInfoNormalMessage($"Found record {record.Number}");

                                // process format
                                results = new List<string>() { Regex.Replace(result_format, "{([^}]+)}",
                                    delegate (Match match)
                                    {
                                        var name = match.Groups[1].Value;

                                        // handle default built in system fields
                                        var prop_value = GetRecordPropertyValue(record, name);
                                        return prop_value ?? "";
                                    })
                                };

                                break;

                            case SearchResultReturnType.Definitive:
                                // More than one record means the match is ambiguous, so nothing is
                                // rendered. The blank-template fallback below applies.
                                if (found_records.Count > 1)
                                {
                                    _debugLog.LogWarnNormalMessage("Found multiple records in definitive mode; returning nothing");
                                    break;
                                }

                                var definitive_record = found_records.First();
                                _debugLog.LogInfoNormalMessage($"Found record {definitive_record.Number}");

                                // process format
                                results = new List<string>() { Regex.Replace(result_format, "{([^}]+)}",
                                    delegate (Match match)
                                    {
                                        var name = match.Groups[1].Value;

                                        // handle default built in system fields
                                        var prop_value = GetRecordPropertyValue(definitive_record, name);
                                        return prop_value ?? "";
                                    })
                                };

                                break;

                            case SearchResultReturnType.All:
                                // Every found record, up to max_results, becomes one rendered
                                // string.
                                _debugLog.LogInfoNormalMessage($"Found {found_records.Count} records");

                                // process format
                                results = found_records.Select(found_record => Regex.Replace(result_format, "{([^}]+)}",
                                        delegate (Match match)
                                        {
                                            var name = match.Groups[1].Value;

                                            // handle default built in system fields
                                            var prop_value = GetRecordPropertyValue(found_record, name);
                                            return prop_value ?? "";
                                        })
                                    )
                                    .ToList();

                                break;
                        }
                    }

                    // results already found
                }

                // if searching on anything other then All and we didn't end up with any results,
                // return the format with its placeholders blanked out
                if (return_type != SearchResultReturnType.All)
                {
                    // In First and Definitive mode the list is never empty. With no hit, a failed
                    // search or an ambiguous match, the template is returned with its placeholders
                    // stripped, so "{RecordNumber}|{Title}" becomes "|".
                    results = results ?? (new List<string>() {
                        Regex.Replace(result_format, "{([^}]+)}",""),
                    });
                }

                // In All mode an empty list means no matches. null is returned only from the catch
                // below.
                return results ?? Enumerable.Empty<string>().ToList();
            }
            catch (Exception ex)
            {
                _debugLog.LogException(ex);
                // Returning null lets callers tell an exception apart from an empty result.
                return null;
            }
        }

        #endregion SearchForObjectValue public API

        #region SearchForClassifications

        public ClientResult<List<ClassificationInfo>> SearchForClassifications(string search_query, int max_results)
        {
            // Databases reporting an SdkVersion below 82 get an error result and no search is
            // attempted.
            if (_database.SdkVersion < 82)
            {
                _debugLog.LogWarnNormalMessage("Classification search can only be used with SDK version 8.2 or higher");
                return ClientResult.Error<List<ClassificationInfo>>("Classification search can only be used with SDK version 8.2 or higher");
            }

            try
            {
                _debugLog.LogInfoNormalMessage("Creating classifications search");
                // The cast to the 8.2 interop Database is needed to reach MakeClassifications.
                var classifications = ((Interop.TRIMSDK82.Database)_database).MakeClassifications();

                _debugLog.LogInfoNormalMessage("Search query = " + search_query);
                classifications.SearchString = search_query;

                _debugLog.LogInfoNormalMessage("Iterating search results");
                // Next returns an untyped item that is cast to Classification. null marks the end
                // of the results.
                var item = (Classification)classifications.Next();
                var found = new List<ClassificationInfo>();

                // The loop stops at max_results. A max_results of zero or less returns an empty
                // list after reading only the first item.
                while (item != null && found.Count < max_results)
                {
                    var info = ClassificationInfo.FromClassification(item);
                    found.Add(info);
                    item = (Classification)classifications.Next();
                }

                _debugLog.LogInfoNormalMessage($"Iterated {found.Count} search results");

                // Success carries the list even when it is empty.
                return ClientResult.Success(found);
            }
            catch (Exception ex)
            {
                _debugLog.LogException(ex);
                return ClientResult.Error<List<ClassificationInfo>>(ex);
            }
        }

        #endregion SearchForClassifications

        #region SearchForLocations

        /// <summary>
        /// Searches for locations using one or more search filters
        /// </summary>
        /// <param name="search_filters">search filters</param>
        /// <param name="max_results">max record to return</param>
        /// <param name="search_results">list of found ILocationInfo instances.</param>
        /// <param name="error_message">Error message</param>
        /// <returns>true if the operation succeeds</returns>
        public bool SearchForLocations(List<SearchFilter> search_filters, int max_results,
            out List<ILocationInfo> search_results, out string error_message)
        {
            // Delegates to the private overload and converts its SDK Location objects through
            // LocationInfo.FromLocation.
            if (SearchForLocations(search_filters, max_results, out List<Location> found_locations, out error_message))
            {
                // convert the results to ILocationInfo - strip .NET binding, C++ binding not possible so return IList
                search_results = found_locations.Select(location => LocationInfo.FromLocation(location))
                    .Cast<ILocationInfo>().ToList();
                // The converted list keeps the order and count of the private search, so it is
                // capped by max_results.
                return true;
            }
            else
            {
                // error_message has already been set by the private overload.
                search_results = null;
                return false;
            }
        }

        private bool SearchForLocations(List<SearchFilter> search_filters, int max_results,
            out List<Location> search_results, out string error_message)
        {
            // search_results stays null on every failure path and is only created once the search
            // has run.
            search_results = null;
            error_message = "";

            try
            {
                _debugLog.LogInfoNormalMessage("Creating locations search");
                // A single locations collection accumulates every filter before Start is called.
                var locations = _database.MakeLocations();

                // Filters are applied in list order, and each select call narrows the same
                // collection.
                for (var i = 0; i < search_filters.Count(); i++)
                {
                    var filter = search_filters.ElementAt(i);

                    // An Or filter is only logged. It is still added through the same select
                    // calls, so it acts as And.
                    if (filter.LogicalOperator == LogicalOperators.Or)
                    {
                        _debugLog.LogWarnNormalMessage(
                            "Logical operator 'Or' is not supported by the SDK for Location queries, forcing to 'And' instead");
                    }

                    // filter.Operator appears only in this log line. None of the select calls
                    // below receive it.
                    _debugLog.LogInfoNormalMessage($"Adding clause: Field={filter.Field} Operator={filter.Operator} Value={filter.Value}");

                    // special cases name matches, idnumber, login, etc
                    // use API calls for those respective fields
                    switch (filter.Field.ToUpper())
                    {
                        // The field name is upper-cased, so these built-in names match in any
                        // casing.
                        case "NAME":
                            locations.SelectNamesMatching(filter.Value, true);
                            // continue skips the user-field lookup for these built-in fields.
                            continue;
                        case "IDNUMBER":
                            locations.SelectAndIdNumber(filter.Value);
                            continue;
                        case "LOGINNAME":
                            locations.SelectAndLogin(filter.Value);
                            continue;
                        case "EMAILADDRESS":
                            locations.SelectAndEmailAddress(filter.Value);
                            continue;
                        case "URI":
                            // For "URI" the raw value is handed to SelectByUris as is.
                            locations.SelectByUris(filter.Value);
                            continue;
                    }

                    // get the field definition for each name
                    var field_def = _database.GetFieldDefinition(filter.Field);
                    if (field_def == null)
                    {
                        _debugLog.LogWarnNormalMessage("Invalid location search field detected - " + filter.Field);
                        error_message = "Invalid location search field detected - " + filter.Field;
                        return false;
                    }

                    // handle picklists and locations
                    var field_value = filter.Value;
                    // Location-typed user fields are matched by the uri extracted from the value,
                    // sent as decimal text.
                    if (field_def.Format == ufUserFieldFormats.ufObject
                        && field_def.ObjectType == btyBaseObjectTypes.btyLocation)
                    {
                        var sort_name = "";
                        var location_uri = 0;
                        CommonFunctions.GetInfoFromLocationString(filter.Value, out sort_name, out location_uri);
                        field_value = location_uri.ToString();
                    }

                    // Type.Missing fills the optional third argument of the interop call.
                    locations.SelectAndUserField(field_def, field_value, Type.Missing);
                }

                _debugLog.LogInfoNormalMessage("Starting location search");
                // The search runs only after all filters have been added.
                locations.Start();
                _debugLog.LogInfoNormalMessage($"Count = {locations.Count}");

                // collect the found locations - limiting max results in case search very broad
                search_results = new List<Location>();

                // Count can exceed max_results. With 500 hits and max_results of 200, only items 0
                // to 199 are kept.
                for (var i = 0; (i < locations.Count) && (search_results.Count < max_results); i++)
                {
                    var result = locations.Item(i);
                    search_results.Add(result);
                }

                // true with an empty list means the search ran but matched nothing.
                return true;
            }
            catch (Exception ex)
            {
                // The exception is logged and its message returned, with search_results still
                // null.
                _debugLog.LogException(ex);
                error_message = ex.Message;
                return false;
            }
        }

        #endregion SearchForLocations

        #region SearchForRecords

        /// <summary>
        /// Searches for records using one or more search filters
        /// </summary>
        /// <param name="record_type_filters">record types to filter by</param>
        /// <param name="search_filters">search filters</param>
        /// <param name="max_results">max record to return</param>
        /// <param name="search_results">list of found IRecordInfo instances.</param>
        /// <param name="error_message">Error message</param>
        /// <returns>true if the operation succeeds</returns>
        public bool SearchForRecords(IEnumerable<string> record_type_filters, List<SearchFilter> search_filters, int max_results,
            out List<IRecordInfo> search_results, out string error_message)
        {
            // Delegates to the six-argument overload and converts its SDK Record objects through
            // RecordInfo.FromRecord.
            if (SearchForRecords(record_type_filters, search_filters, max_results, false, out List<Record> found_records, out error_message))
            {
                // convert the results to IRecordInfo - strip .NET binding, C++ binding not possible so return IList
                search_results = found_records.Select(record => RecordInfo.FromRecord(record))
                    .Cast<IRecordInfo>().ToList();
                // The converted list keeps the order and count returned by the inner search.
                return true;
            }
            else
            {
                // error_message has already been set by the inner call.
                search_results = null;
                return false;
            }
        }

        #endregion SearchForRecords

        #endregion ECM Methods
    }
}
