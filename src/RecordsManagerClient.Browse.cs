/*
 * Runs record searches and opens the Records Manager SDK pick-list dialogs for this client.
 * SearchForRecords turns a list of field filters into SDK search clauses joined by And or Or, runs
 * the search, and then, when exact title matching is on, checks each result title again on the
 * client side. The Browse methods each build an SDK collection, narrow it with filters, show a
 * ChooseOneUI or ChooseManyUI dialog owned by the given window handle, and wrap the choice in an
 * info model. Each public method that calls the SDK logs any exception through _debugLog and
 * returns null, false or an error result instead of throwing, and GetQueuedLogMessages drains the
 * messages logged that way.
 */
using PriraTor.Connectors.HPRecordsManager.Library.Models;
using PriraTor.Connectors.Sdk.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Interop;

namespace PriraTor.Connectors.HPRecordsManager.Library
{
    /// <summary>
    /// Represents an instance of TRIM client that connects to a Records Manager database
    /// </summary>
    /// <remarks>
    /// Access via this interface ensures that DEBUG LOG messages are produced in a consistent manner
    /// Extension classes can then call Get_Log_Messages function to retrieve any messages produced by their operation and merge them with the debug log call stack
    /// </remarks>
    public partial class RecordsManagerClient : IRecordsManagerClient, IDisposable
    {
        /// <summary>
        /// Holds one client-side title check: the predicate is run against each result title, and
        /// its result is merged into the running match flag with the filter's own And or Or.
        /// </summary>
        struct TitleMatchFilter
        {
            public LogicalOperators LogicalOperator { get; set; }
            public Func<string, bool> Predicate { get; set; }
        }


        private class NewContainerField
        {
            public string Name { get; set; }
            public string Type { get; set; }
            public string Value { get; set; }
            public bool Processed { get; set; }
        }


        /// <summary>
        /// Returns true with search_results filled, or false with error_message set and
        /// search_results left null, or partly filled if the failure comes while reading results.
        /// At most max_results records are kept, and records rejected by the title checks do not
        /// count towards that limit. A null search_filters throws inside the try block, so the
        /// method returns false.
        /// </summary>
        private bool SearchForRecords(IEnumerable<string> record_type_filters, List<SearchFilter> search_filters, int max_results, bool exact_title_matching, out List<Interop.TRIMSDK.Record> search_results, out string error_message)
        {
            search_results = null;
            error_message = "";

            try
            {
                _debugLog.LogInfoNormalMessage("Creating record search");
                Interop.TRIMSDK.RecordSearch record_search = _database.NewRecordSearch();

                // The record type filter is cleared before any types are added, so only the types
                // listed in record_type_filters are switched on; with none listed, the cleared
                // filter is left as it is.
                record_search.FilterClear(Interop.TRIMSDK.sfSearchFilterTypes.sfRecordType);

                if (record_type_filters != null && record_type_filters.Any())
                {
                    foreach (var record_type_filter in record_type_filters)
                    {
                        _debugLog.LogInfoNormalMessage($"Setting record type filter = {record_type_filter}");
                        record_search.FilterRecordType(GetRecordType(record_type_filter, Interop.TRIMSDK.rfRecordTypeFilter.rfAll), true);
                    }
                }

                var title_clause_filters = new List<TitleMatchFilter>();

                // Each filter adds one clause. From the second filter on, it is followed by the
                // operator of that same filter, so the operator joins the new clause with the
                // query built so far.
                for (int filter_index = 0; filter_index < search_filters.Count(); filter_index++)
                {
                    var search_filter = search_filters.ElementAt(filter_index);

                    _debugLog.LogInfoNormalMessage("Adding clause: " + "Field=" + search_filter.Field
                                                                     + " Operator=" + search_filter.Operator
                                                                     + " Value=" + search_filter.Value);

                    switch ( search_filter.Field.ToUpper() )
                    {
                        // NUMBER and LONGNUMBER both go to the same record number clause.
                        case "NUMBER":
                            record_search.AddRecordNumberClause(search_filter.Value);
                            break;

                        case "LONGNUMBER":
                            record_search.AddRecordNumberClause(search_filter.Value);
                            break;

                        case "BARCODE":
                            record_search.AddBarcodeClause(search_filter.Value, false);
                            break;

                        case "INTERNALBARCODE":
                            record_search.AddBarcodeClause(search_filter.Value, true);
                            break;

                        case "EXTERNALID":
                            // The same value is passed as both arguments of the external ID
                            // clause.
                            record_search.AddExternalIDClause(search_filter.Value, search_filter.Value);
                            break;

                        case "URI":
                            record_search.AddUrisClause(search_filter.Value);
                            break;

                        case "CONTAINER":
                            // The container is looked up from the filter value first, and the
                            // clause is built on the returned record.
                            var container_record = GetRecord(search_filter.Value);
                            record_search.AddContainedWithinClause(container_record);
                            break;

                        case "CONTAINEREX":
                            var containerex_record = GetRecord(search_filter.Value);
                            record_search.AddContainedWithinAltClause(containerex_record, true);
                            break;

                        case "DATECREATED":
                            // The parsed date is used as both the start and the end of the range,
                            // so the clause covers that single value.
                            var created_date_lookup = ConvertDateString(search_filter.Value);
                            record_search.AddDateCreatedClause(created_date_lookup, created_date_lookup);
                            break;

                        case "DATECLOSED":
                            // The value BLANK, in any case and with surrounding spaces, is not
                            // parsed as a date; DateTime.MinValue is passed as both bounds
                            // instead.
                            if (search_filter.Value.Trim().ToUpperInvariant() == "BLANK")
                            {
                                record_search.AddDateClosedClause(DateTime.MinValue, DateTime.MinValue);
                            }
                            else
                            {
                                var closed_date_lookup = ConvertDateString(search_filter.Value);
                                record_search.AddDateClosedClause(closed_date_lookup, closed_date_lookup);
                            }
                            break;

                        case "TITLE":
                            // Prefixes each double quote, comma and backslash with a backslash
                            // before the value goes into the word clause, so a,b becomes a\,b. The
                            // title predicate below still compares against the unescaped value.
                            string search_filter_value = Regex.Replace(search_filter.Value, "([\",\\\\])", "\\$1");
                            record_search.AddTitleWordClause(search_filter_value);

                            // The word clause alone is used for ContainsWords. Other operators,
                            // when exact matching is requested, also get a predicate that rechecks
                            // the full title. The lambda captures search_filter, which is declared
                            // inside the loop, so each predicate keeps its own filter.
                            if (!search_filter.Operator.Equals("ContainsWords", StringComparison.CurrentCultureIgnoreCase) && exact_title_matching)
                            {
                                title_clause_filters.Add(new TitleMatchFilter
                                {
                                    LogicalOperator = search_filter.LogicalOperator,
                                    Predicate = (string title) => TextMatchFound(search_filter.Operator, title, search_filter.Value)
                                });
                            }
                            break;

                        default:
                            // Any other field name is looked up as a user-defined field. An
                            // unknown name stops the whole search with false and the field name in
                            // error_message, before any results are read.
                            var user_field = _database.GetFieldDefinition(search_filter.Field);

                            if (user_field == null)
                            {
                                _debugLog.LogWarnNormalMessage("Invalid record search field detected - " + search_filter.Field);
                                error_message = "Invalid record search field detected - " + search_filter.Field;
                                return false;
                            }

                            switch (user_field.Format)
                            {
                                case Interop.TRIMSDK.ufUserFieldFormats.ufNumber:
                                case Interop.TRIMSDK.ufUserFieldFormats.ufBoolean:
                                case Interop.TRIMSDK.ufUserFieldFormats.ufDecimal:
                                case Interop.TRIMSDK.ufUserFieldFormats.ufCurrency:
                                    // Numeric, boolean, decimal and currency fields pass the value
                                    // as both the from and to arguments.
                                    record_search.AddUserFieldClause(user_field, search_filter.Value, search_filter.Value);
                                    break;
                                case Interop.TRIMSDK.ufUserFieldFormats.ufObject:
                                    // For a location field, the location URI is taken out of the
                                    // filter string, and that number, as text, is searched instead
                                    // of the raw value.
                                    if (user_field.ObjectType == Interop.TRIMSDK.btyBaseObjectTypes.btyLocation)
                                    {
                                        string location_name;
                                        int location_uri;
                                        CommonFunctions.GetInfoFromLocationString(search_filter.Value, out location_name, out location_uri);
                                        record_search.AddUserFieldClause(user_field, location_uri.ToString(), Type.Missing);
                                    }
                                    else
                                    {
                                        record_search.AddUserFieldClause(user_field, search_filter.Value, Type.Missing);
                                    }
                                    break;
                                default:
                                    record_search.AddUserFieldClause(user_field, search_filter.Value, Type.Missing);
                                    break;
                            }

                            break;
                    }

                    if (filter_index > 0)
                    {
                        // Logical operators other than And and Or add no operator to the query.
                        switch (search_filter.LogicalOperator)
                        {
                            case LogicalOperators.And:
                                _debugLog.LogInfoNormalMessage("Adding 'And' operator");
                                record_search.And();
                                break;
                            case LogicalOperators.Or:
                                _debugLog.LogInfoNormalMessage("Adding 'Or' operator");
                                record_search.Or();
                                break;
                        } // switch logical operator
                    } // if
                } // for each filter

                _debugLog.LogInfoNormalMessage("Iterating search results");
                var current_record = record_search.GetNext();
                search_results = new List<Interop.TRIMSDK.Record>();

                var iteration_count = 0;
                var skipped_count = 0;
                // GetNext is called once before the loop and once at the end of each pass, so the
                // loop stops when the SDK returns null or when the kept count reaches max_results.
                // With max_results of zero or less, no record is kept.
                while (current_record != null && search_results.Count < max_results)
                {
                    // The flag starts true, and each title filter is merged with its own operator,
                    // in filter order. For example, with an And filter that fails and then an Or
                    // filter that passes, the flag goes true & false = false, then false | true =
                    // true, and the record is kept.
                    bool match_found = true;

                    iteration_count++;

                    if (exact_title_matching && title_clause_filters.Any())
                    {
                        foreach (var clause_filter in title_clause_filters)
                        {
                            switch (clause_filter.LogicalOperator)
                            {
                                case LogicalOperators.And:
                                    match_found &= clause_filter.Predicate(current_record.Title);
                                    break;
                                case LogicalOperators.Or:
                                    match_found |= clause_filter.Predicate(current_record.Title);
                                    break;
                            }
                        }
                    }

                    if (match_found)
                        search_results.Add(current_record);
                    else
                        skipped_count++;

                    current_record = record_search.GetNext();
                }

                // iteration_count counts every record read, kept or skipped.
                _debugLog.LogInfoNormalMessage($"Iterated {iteration_count} search results, {skipped_count} were skipped");

                return true;
            }
            catch (System.Exception ex)
            {
                _debugLog.LogException(ex);
                // Only the exception message reaches the caller; the full exception goes to the
                // debug log.
                error_message = ex.Message;
                return false;
            }
        }


        /// <summary>
        /// A match type of Contains, in any case, does a case-insensitive substring test through
        /// CommonFunctions.Contains; any other match type needs the whole text to equal the search
        /// string, ignoring case under the current culture.
        /// </summary>
        private bool TextMatchFound(string match_type, string search_text, string search_string)
        {
            if (match_type.Equals("Contains", StringComparison.CurrentCultureIgnoreCase))
            {
                return CommonFunctions.Contains(search_text, search_string, StringComparison.CurrentCultureIgnoreCase);
            }
            else
            { 
                return search_text.Equals(search_string, StringComparison.CurrentCultureIgnoreCase);
            }
        }


        #region IRecordsManagerClient Members

        /// <summary>
        /// Returns null when there is no debug log. Otherwise it takes the queued messages and then
        /// clears the queue, so each message is handed out by one call only.
        /// </summary>
        public MessageInfo[] GetQueuedLogMessages()
        {
            MessageInfo[] debug_log_messages = null;
            if (_debugLog != null)
            {
                debug_log_messages = _debugLog.GetLogMessages();
                _debugLog.ClearLogMessages();
            }
            return debug_log_messages;
        }


        /// <summary>
        /// The _isDisposed flag makes repeat calls do nothing; Disconnect runs only on the first
        /// call with disposing set to true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this._isDisposed)
            {
                if (disposing)
                {
                    this.Disconnect();
                }

                this._isDisposed = true;
            }
        }


        public void Dispose()
        {
            this.Dispose(true);
        }

        
        /// <summary>
        /// Classifications are limited to those meant for record creation. When a record type name
        /// is given, it is looked up among types allowed for creation and narrows the filter
        /// further; otherwise null is passed as the record type. Only the top levels are selected
        /// before the dialog opens.
        /// </summary>
        public IClassificationInfo BrowseClassifications(IntPtr parent_handle, string record_type_name)
        {
            try
            {
                var classifications = _database.MakeClassifications();

                Interop.TRIMSDK.RecordType record_type = null;
                if (!string.IsNullOrEmpty(record_type_name))
                {
                    _debugLog.LogInfoNormalMessage("Lookup up record type '" + record_type_name + "' to apply for purpose filter");
                    record_type = GetRecordType(record_type_name, Interop.TRIMSDK.rfRecordTypeFilter.rfAllForCreate);
                }

                classifications.SetPurposeFilter(Interop.TRIMSDK.cpClassificationPurpose.cpForRecordCreation, record_type);

                classifications.SelectTopLevels();

                // IntPtr.ToInt32 throws OverflowException for a handle beyond the Int32 range;
                // here, and in the other dialogs below, the catch turns that into a null result.
                return ClassificationInfo.FromClassification(classifications.ChooseOneUI(parent_handle.ToInt32()));
            }
            catch (System.Exception ex)
            {
                _debugLog.LogException(ex);
                return null;
            }
        }


        /// <summary>
        /// Lists records from the containers tray and returns the one picked in the dialog.
        /// </summary>
        public IRecordInfo BrowseContainers(IntPtr parent_handle)
        {
            try
            {
                Interop.TRIMSDK.RecordSearch record_search = _database.NewRecordSearch();
                record_search.AddTrayClause(Interop.TRIMSDK.ttTrayType.ttContainers);

                Interop.TRIMSDK.Records records = record_search.GetRecords();
                Interop.TRIMSDK.Record rec = records.ChooseOneUI(parent_handle.ToInt32());

                return RecordInfo.FromRecord(rec);
            }
            catch (System.Exception ex)
            {
                _debugLog.LogException(ex);
                return null;
            }
        }


        /// <summary>
        /// The classification the user picks is then loaded as a record using the classification's
        /// Uri cast to int. If the dialog returns no classification, reading Uri throws, and the
        /// method returns null through the catch.
        /// </summary>
        public IRecordInfo BrowseContainersByClassification(IntPtr parent_handle)
        {
            try
            {
                Interop.TRIMSDK.Classifications classifications = _database.MakeClassifications();

                classifications.SetPurposeFilter(Interop.TRIMSDK.cpClassificationPurpose.cpRecordSelection, null);
                classifications.SelectAll();

                Interop.TRIMSDK.Classification classification = classifications.ChooseOneUI(parent_handle.ToInt32());
                Interop.TRIMSDK.Record rec = _database.GetRecord((int)classification.Uri);

                return RecordInfo.FromRecord(rec);
            }
            catch (System.Exception ex)
            {
                _debugLog.LogException(ex);
                return null;
            }
        }


        /// <summary>
        /// With no saved search name, a new search over the containers tray is used; otherwise the
        /// named saved search is loaded. The query editor must return true before results are
        /// shown, and a false result falls through to the final null.
        /// </summary>
        public IRecordInfo BrowseContainersByQuery(string saved_search_name, IntPtr parent_handle)
        {
            try
            {
                Interop.TRIMSDK.RecordSearch record_search = null;

                if (string.IsNullOrEmpty(saved_search_name))
                {
                    record_search = _database.NewRecordSearch();
                    record_search.AddTrayClause(Interop.TRIMSDK.ttTrayType.ttContainers);
                }
                else
                {
                    record_search = _database.GetRecordSearch(saved_search_name);
                }

                if (record_search.EditQueryUI(parent_handle.ToInt32()))
                {
                    Interop.TRIMSDK.Records records = record_search.GetRecords();
                    Interop.TRIMSDK.Record rec = records.ChooseOneUI(parent_handle.ToInt32());

                    return RecordInfo.FromRecord(rec);
                }
            }
            catch (System.Exception ex)
            {
                _debugLog.LogException(ex);
            }

            return null;
        }


        /// <summary>
        /// Works like BrowseContainersByQuery, but a new search starts from the documents tray.
        /// </summary>
        public IRecordInfo BrowseRecordsByQuery(string saved_search_name, IntPtr parent_handle)
        {
            try
            {
                Interop.TRIMSDK.RecordSearch record_search = null;

                if (string.IsNullOrEmpty(saved_search_name))
                {
                    record_search = _database.NewRecordSearch();
                    record_search.AddTrayClause(Interop.TRIMSDK.ttTrayType.ttDocuments);
                }
                else
                {
                    record_search = _database.GetRecordSearch(saved_search_name);
                }

                if ( record_search.EditQueryUI(parent_handle.ToInt32()) )
                {
                    Interop.TRIMSDK.Records records = record_search.GetRecords();
                    Interop.TRIMSDK.Record rec = records.ChooseOneUI(parent_handle.ToInt32());

                    return RecordInfo.FromRecord(rec);
                }
            }
            catch (System.Exception ex)
            {
                _debugLog.LogException(ex);
            }

            return null;
        }


        /// <summary>
        /// Every action definition is selected and offered in a single-choice dialog.
        /// </summary>
        public IActionInfo BrowseActions(IntPtr parent_handle)
        {
            try
            {
                Interop.TRIMSDK.ActionDefs actions = _database.MakeActionDefs();

                actions.SelectAll();

                return ActionInfo.FromActionDef(actions.ChooseOneUI(parent_handle.ToInt32()));
            }
            catch (System.Exception ex)
            {
                _debugLog.LogException(ex);
                return null;
            }
        }


        public ILocationInfo BrowseLocations(LocationDialogOptions dialog_options, IntPtr parent_handle)
        {
            try
            {
                Interop.TRIMSDK.Locations locations = _database.MakeLocations();

                _debugLog.LogInfoDetailMessage($"Active={dialog_options.ShowActiveLocations}");
                _debugLog.LogInfoDetailMessage($"Inactive={dialog_options.ShowInactiveLocations}");
                _debugLog.LogInfoDetailMessage($"Internal={dialog_options.ShowInternalLocations}");
                _debugLog.LogInfoDetailMessage($"External={dialog_options.ShowExternalLocations}");

                // Only SelectAll and SelectFavourites fill the list before the dialog opens; any
                // other InitialSelection value leaves it unselected.
                switch (dialog_options.InitialSelection)
                {
                    case LocationSelections.SelectAll:
                        locations.SelectAll();
                        break;
                    case LocationSelections.SelectFavourites:
                        locations.SelectFavorites();
                        break;
                }

                // Both SDK version branches make the same SetStatusFilter call with the four
                // dialog options; only the logged version differs.
                if (_database.SdkVersion < 71)
                {
                    _debugLog.LogInfoNormalMessage("Setting Location status filter for SDK version " + _database.SdkVersion);
                    locations.SetStatusFilter(dialog_options.ShowActiveLocations, dialog_options.ShowInactiveLocations, dialog_options.ShowInternalLocations, dialog_options.ShowExternalLocations, true);
                }
                else
                {
                    _debugLog.LogInfoNormalMessage("Setting Location status filter for SDK version " + _database.SdkVersion);
                    locations.SetStatusFilter(dialog_options.ShowActiveLocations, dialog_options.ShowInactiveLocations, dialog_options.ShowInternalLocations, dialog_options.ShowExternalLocations, true);
                }

                Interop.TRIMSDK.Location location = locations.ChooseOneUI(parent_handle.ToInt32());

                return LocationInfo.FromLocation(location);
            }
            catch (System.Exception ex)
            {
                _debugLog.LogException(ex);
                return null;
            }
        }


        public ILocationInfo BrowseResponsibleLocations(LocationDialogOptions dialog_options, IntPtr parent_handle)
        {
            try
            {
                Interop.TRIMSDK.Locations locations = _database.MakeLocations();

                _debugLog.LogInfoNormalMessage("Setting Location purpose filter to WorkflowAssignee");
                // The workflow assignee purpose filter is set before the selection is made and
                // before the status filter is applied.
                locations.SetPurposeFilter(Interop.TRIMSDK.ptLocationPurpose.ptWorkflowAssignee, null);

                switch (dialog_options.InitialSelection)
                {
                    case LocationSelections.SelectAll:
                        locations.SelectAll();
                        break;
                    case LocationSelections.SelectFavourites:
                        locations.SelectFavorites();
                        break;
                }

                locations.SetStatusFilter(dialog_options.ShowActiveLocations, dialog_options.ShowInactiveLocations, dialog_options.ShowInternalLocations, dialog_options.ShowExternalLocations, true);

                Interop.TRIMSDK.Location location = locations.ChooseOneUI(parent_handle.ToInt32());

                return LocationInfo.FromLocation(location);
            }
            catch (System.Exception ex)
            {
                _debugLog.LogException(ex);
                return null;
            }
        }


        public ILookupSetInfo BrowseLookupSets(IntPtr parent_handle)
        {
            try
            {
                Interop.TRIMSDK.LookupSets lookup_sets = _database.MakeLookupSets();
                Interop.TRIMSDK.LookupSet lookup_set = lookup_sets.ChooseOneUI(parent_handle.ToInt32());

                return LookupSetInfo.FromLookupSet(lookup_set);
            }
            catch (System.Exception ex)
            {
                _debugLog.LogException(ex);
                return null;
            }
        }


        /// <summary>
        /// ContainerTypes chooses the filter for folder types that can create electronic records;
        /// every other filter value chooses electronic types for creation.
        /// </summary>
        public IRecordTypeInfo BrowseRecordTypes(RecordTypeFilters filter, IntPtr parent_handle)
        {
            try
            {
                Interop.TRIMSDK.RecordTypes record_types = _database.MakeRecordTypes();

                if (filter == RecordTypeFilters.ContainerTypes)
                {
                    record_types.SetFilter(Interop.TRIMSDK.rfRecordTypeFilter.rfFolderToCreateElectronic);
                }
                else
                {
                    record_types.SetFilter(Interop.TRIMSDK.rfRecordTypeFilter.rfElectronicForCreate);
                }

                record_types.SelectAll();

                return RecordTypeInfo.FromRecordType(record_types.ChooseOneUI(parent_handle.ToInt32()));
            }
            catch (System.Exception ex)
            {
                _debugLog.LogException(ex);
                return null;
            }
        }


        public IScheduleInfo BrowseRetentionSchedules(IntPtr parent_handle)
        {
            try
            {
              // Shows the retention schedule collection directly, with no filter or selection call
              // first.
              return ScheduleInfo.FromSchedule(_database.MakeSchedules().ChooseOneUI(parent_handle.ToInt32()));
            }
            catch (System.Exception ex)
            {
                _debugLog.LogException(ex);
                return null;
            }
        }


        /// <summary>
        /// An empty array is returned when the user picks nothing or the dialog returns null; null
        /// comes back only after an exception. Items are read by zero-based index from 0 to Count -
        /// 1.
        /// </summary>
        public ISecurityCaveatInfo[] BrowseSecurityCaveats(IntPtr parent_handle)
        {
            try
            {
                var security_caveats = _database.MakeSecurityCaveats();

                security_caveats.SelectAll();

                Interop.TRIMSDK.SecurityCaveats security_caveats_selected = security_caveats.ChooseManyUI(parent_handle.ToInt32());

                var results = new List<ISecurityCaveatInfo>();

                if (security_caveats_selected != null && security_caveats_selected.Count > 0)
                {
                    for (int item_index = 0; item_index < security_caveats_selected.Count; item_index++)
                    {
                        _debugLog.LogInfoDetailMessage("Parsing SecurityCaveat item");
                        results.Add(SecurityCaveatInfo.FromSecurityCaveat(security_caveats_selected.Item(item_index)));
                    }
                }

                return results.ToArray();
            }
            catch (System.Exception ex)
            {
                _debugLog.LogException(ex);
                return null;
            }
        }


        public ISecurityLevelInfo BrowseSecurityLevels(IntPtr parent_handle)
        {
            try
            {
               Interop.TRIMSDK.SecurityLevels sec_levels = _database.MakeSecurityLevels();
               
               sec_levels.SelectAll();

               return SecurityLevelInfo.FromSecurityLevel(sec_levels.ChooseOneUI(parent_handle.ToInt32()));
            }
            catch (System.Exception ex)
            {
                _debugLog.LogException(ex);
                return null;
            }
        }


        public IWorkflowTemplateInfo BrowseWorkflowTemplates(IntPtr parent_handle)
        {
            try
            {
                return WorkflowTemplateInfo.FromWorkflowTemplate(_database.MakeWorkflowTemplates().ChooseOneUI(parent_handle.ToInt32()));
            }
            catch (System.Exception ex)
            {
                _debugLog.LogException(ex);
                return null;
            }
        }


        /// <summary>
        /// Looks up a workflow template by name; SDK failures are logged and give null.
        /// </summary>
        public IWorkflowTemplateInfo GetWorkflowTemplate(string template_name)
        {
            try
            {
                return WorkflowTemplateInfo.FromWorkflowTemplate(_database.GetWorkflowTemplate(template_name));
           }
            catch (System.Exception ex)
            {
                _debugLog.LogException(ex);
                return null;
            }
        }


        /// <summary>
        /// Looks up a location by name, while GetLocationByUri below uses the numeric overload of
        /// the same database call.
        /// </summary>
        public ILocationInfo GetLocation(string location_name )
        {
            try
            {
                return LocationInfo.FromLocation(_database.GetLocation(location_name));
            }
            catch (System.Exception ex)
            {
                _debugLog.LogException(ex);
                return null;
            }
        }
        

        public ILocationInfo GetLocationByUri( int location_uri )
        {
            try
            {
                return LocationInfo.FromLocation(_database.GetLocation(location_uri));
            }
            catch (System.Exception ex)
            {
                _debugLog.LogException(ex);
                return null;
            }
        }
        

        /// <summary>
        /// Lists records from the documents tray, narrowed by file type only when filter_file_types
        /// is not null or empty.
        /// </summary>
        public RecordInfo BrowseRecords(string filter_file_types, IntPtr parent_handle)
        {
            try
            {
                Interop.TRIMSDK.RecordSearch record_search = _database.NewRecordSearch();
                record_search.AddTrayClause(Interop.TRIMSDK.ttTrayType.ttDocuments);

                if (!string.IsNullOrEmpty(filter_file_types))
                {
                    record_search.FilterFileTypes(filter_file_types);
                }

                Interop.TRIMSDK.Records records = record_search.GetRecords();
                Interop.TRIMSDK.Record rec = records.ChooseOneUI(parent_handle.ToInt32());

                return RecordInfo.FromRecord(rec);
            }
            catch (System.Exception ex)
            {
                _debugLog.LogException(ex);
                return null;
            }
        }


        /// <summary>
        /// Unlike the other browse methods, failures come back as an error ClientResult carrying
        /// the exception rather than null.
        /// </summary>
        public ClientResult<RecordInfo> BrowseContainerRecordUI(IntPtr parent_handle)
        {
            try
            {
                var rec = _database.GetContainerRecordUI(parent_handle.ToInt32(), "", null);
                return ClientResult.Success(RecordInfo.FromRecord(rec));
            }
            catch (System.Exception ex)
            {
                _debugLog.LogException(ex);
                return ClientResult.Error<RecordInfo>(ex);
            }
        }


        public string BrowseLookupSetItems(string lookup_set_name, IntPtr parent_handle)
        {
            try
            {
                // SdkVersion picks between two lookup-item paths, and both return the chosen
                // item's name, or null when none is chosen.
                if (_database.SdkVersion >= 82)
                {
                    return BrowseLookupSetItemsNew(lookup_set_name, parent_handle);
                }
                else
                {
                    return BrowseLookupSetItemsOld(lookup_set_name, parent_handle);
                }
            }
            catch (Exception ex)
            {
                _debugLog.LogException(ex);

                return null;
            }
        }

        private string BrowseLookupSetItemsOld(string lookup_set_name, IntPtr parent_handle)
        {
            var lookup_set = _database.GetLookupSet(lookup_set_name);
            var lookup_set_item = lookup_set.CdsLookupItems.ChooseOneUI(parent_handle.ToInt32());
            return lookup_set_item?.Name;
        }

        /// <summary>
        /// Casts the database to the TRIMSDK82 type; if the cast fails, the caller's catch returns
        /// null. Items are found with a search string built from the set name, so a set named
        /// Colours gives set:Colours.
        /// </summary>
        private string BrowseLookupSetItemsNew(string lookup_set_name, IntPtr parent_handle)
        {
            var trim_82_database = (Interop.TRIMSDK82.Database)_database;
            var lookup_set = trim_82_database.GetLookupSet(lookup_set_name);
            var lookup_set_items = trim_82_database.MakeLookupItems();
            lookup_set_items.SearchString = $"set:{lookup_set.Name}";
            var lookup_set_item = lookup_set_items.ChooseOneUI(parent_handle.ToInt32());
            return lookup_set_item?.Name;
            
        }


        public IRecordSearchInfo BrowseRecordSearches(IntPtr parent_handle)
        {
            try
            {
                Interop.TRIMSDK.RecordSearchs saved_searches = _database.MakeRecordSearches();
                Interop.TRIMSDK.RecordSearch saved_search = saved_searches.ChooseOneUI(parent_handle.ToInt32());

                return RecordSearchInfo.FromRecordSearch(saved_search);
            }
            catch (System.Exception ex)
            {
                _debugLog.LogException(ex);
                return null;
            }
        }


        #endregion

        /// <summary>
        /// The record is found by Uri when the handle has one, otherwise by Number. Error comes
        /// back when the record is not found or the save sets a non-zero ErrorCode, Cancel when the
        /// properties dialog returns false, and Success only after a save with ErrorCode 0.
        /// </summary>
        public PriraTor.Connectors.HPRecordsManager.Library.Models.DisplayRecordPropertiesForEditResult DisplayRecordPropertiesForEdit(RecordHandle record_handle, IntPtr parent_window_handle)
        {
            try
            {
                Interop.TRIMSDK.Record rec;
                if (record_handle.Uri.HasValue)
                {
                    _debugLog.LogInfoNormalMessage($"Getting record by uri '{record_handle.Uri}'");
                    rec = _database.GetRecord(record_handle.Uri);
                }
                else
                {
                    _debugLog.LogInfoNormalMessage($"Getting record by number '" + record_handle.Number + "'");
                    rec = _database.GetRecord(record_handle.Number);
                }

                if (rec == null)
                {
                    _debugLog.LogWarnNormalMessage("Could not find record");
                    return new PriraTor.Connectors.HPRecordsManager.Library.Models.DisplayRecordPropertiesForEditResult(TrimActionResult.Error, "Could not find record.");
                }

                _debugLog.LogInfoNormalMessage("Displaying properties UI");
                // Changes are saved only when the properties dialog returns true.
                if (rec.PropertiesUI(parent_window_handle.ToInt32()))
                {
                    _debugLog.LogInfoNormalMessage("Saving record changes");
                    rec.Save();

                    // A failed save is reported through the record's ErrorCode and ErrorMessage,
                    // not by an exception, so the code checks them after Save.
                    if (rec.ErrorCode == 0)
                    {
                        return new PriraTor.Connectors.HPRecordsManager.Library.Models.DisplayRecordPropertiesForEditResult(TrimActionResult.Success);
                    }
                    else
                    {
                        _debugLog.LogWarnSevereMessage($"Save failed - {rec.ErrorMessage} [{rec.ErrorCode}]");
                        return new PriraTor.Connectors.HPRecordsManager.Library.Models.DisplayRecordPropertiesForEditResult(TrimActionResult.Error, rec.ErrorMessage);
                    }
                }
                else
                {
                    _debugLog.LogInfoNormalMessage("User cancelled dialog");
                    return new PriraTor.Connectors.HPRecordsManager.Library.Models.DisplayRecordPropertiesForEditResult(TrimActionResult.Cancel);
                }

            }
            catch (System.Exception ex)
            {
                _debugLog.LogException(ex);
                return new PriraTor.Connectors.HPRecordsManager.Library.Models.DisplayRecordPropertiesForEditResult(TrimActionResult.Error, ex.Message);
            }
        }
    }
}
