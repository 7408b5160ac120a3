using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

using Interop.TRIMSDK;

namespace PriraTor.Connectors.HPRecordsManager.Library
{
    public partial class RecordsManagerClient : IRecordsManagerClient, IDisposable
    {
        #region Private

        /// <summary>
        /// Converts a string in the PriraTor default Date format to a DateTime object
        /// </summary>
        /// <param name="date_string">The string containing the date in the Prirator default date format</param>
        /// <returns>The converted DateTime; throws a FormatException if the string cannot be converted</returns>
        private DateTime ConvertDateString(string date_string)
        {
            // NOW and TODAY are matched case-insensitively and checked before any pattern, so
            // "now" or "Today" never reach the parsers; NOW keeps the current time of day, TODAY
            // returns midnight.
            try
            {
                if (string.Compare(date_string, "NOW", true) == 0)
                {
                    _debugLog.LogInfoDetailMessage("Detected date variable: NOW");
                    return DateTime.Now;
                }

                if (string.Compare(date_string, "TODAY", true) == 0)
                {
                    _debugLog.LogInfoDetailMessage("Detected date variable: TODAY");
                    return DateTime.Today;
                }

                // Left null when no fixed pattern matches, which sends the value to the
                // current-culture parse below.
                string date_string_format = null;

                // Format: ddMMyy or ddMMyyyy
                if (Regex.IsMatch(date_string, "^\\d{6}$"))
                    date_string_format = "ddMMyy";
                else if (Regex.IsMatch(date_string, "^\\d{6} \\d{4}$"))
                    date_string_format = "ddMMyy HHmm";
                else if (Regex.IsMatch(date_string, "^\\d{6} \\d{2}:\\d{2}$"))
                    date_string_format = "ddMMyy HH:mm";
                else if (Regex.IsMatch(date_string, "^\\d{6} \\d{6}$"))
                    date_string_format = "ddMMyy HHmmss";
                else if (Regex.IsMatch(date_string, "^\\d{6} \\d{2}:\\d{2}:\\d{2}$"))
                    date_string_format = "ddMMyy HH:mm:ss";
                else if (Regex.IsMatch(date_string, "^\\d{8}$"))
                    date_string_format = "ddMMyyyy";
                else if (Regex.IsMatch(date_string, "^\\d{8} \\d{4}$"))
                    date_string_format = "ddMMyyyy HHmm";
                else if (Regex.IsMatch(date_string, "^\\d{8} \\d{2}:\\d{2}$"))
                    date_string_format = "ddMMyyyy HH:mm";
                else if (Regex.IsMatch(date_string, "^\\d{8} \\d{6}$"))
                    date_string_format = "ddMMyyyy HHmmss";
                else if (Regex.IsMatch(date_string, "^\\d{8} \\d{2}:\\d{2}:\\d{2}$"))
                    date_string_format = "ddMMyyyy HH:mm:ss";

                // Patterns are tried in order and each is anchored, so only whole-string matches
                // pick a format. "010224" reads as ddMMyy and gives 1 February 2024; "01022024
                // 13:45" reads as ddMMyyyy HH:mm and gives 1 February 2024 13:45.
                _debugLog.LogInfoNormalMessage("Date string before conversion = " + date_string);

                DateTime date;
                // A value with no fixed pattern, such as "2024-02-01", is parsed with the culture
                // of the running process, so the same string can give different dates on machines
                // with different regional settings.
                if (!string.IsNullOrEmpty(date_string_format))
                {
                    _debugLog.LogInfoNormalMessage(@"Converting date using custom format = " + date_string_format);
                    // ParseExact with the invariant culture makes the fixed patterns independent
                    // of machine settings, and it throws on impossible values such as day 32 or
                    // month 13.
                    date = DateTime.ParseExact(date_string, date_string_format, CultureInfo.InvariantCulture);
                }
                else
                {
                    _debugLog.LogInfoNormalMessage(@"Converting date using current culture = " + CultureInfo.CurrentCulture.DisplayName);
                    date = DateTime.Parse(date_string, CultureInfo.CurrentCulture);
                }

                _debugLog.LogInfoDetailMessage("DateTime = " + date.ToString("yyyy-MM-dd HH:mm:ss"));

                return date;
            }
            catch (Exception)
            {
                // Every failure, including a null input that fails inside Regex.IsMatch, is
                // rethrown as a FormatException carrying the original text; the inner exception is
                // dropped.
                throw new FormatException("Unable to convert date string: " + date_string);
            }
        }

        /// <summary>
        /// Converts a string in the PriraTor default boolean format to a boolean value
        /// </summary>
        /// <param name="boolean_string">The string containing the boolean value in the PriraTor default boolean format</param>
        /// <returns>bool: True if the string starts with Y, T or 1, otherwise False</returns>
        private bool ConvertBooleanString(string boolean_string)
        {
            // Only the first character counts and case is ignored, so "yes", "True", "t" and "1"
            // give true, while "0", "no", null and whitespace give false; text such as "Nope" is
            // false because N is not in the set.
            return !String.IsNullOrWhiteSpace(boolean_string) && Regex.IsMatch(boolean_string, "^[YT1]", RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Creates a new record
        /// </summary>
        /// <param name="upload_fields">The upload fields</param>
        /// <returns>bool</returns>
        private bool CreateRecord(IUploadFieldDictionary upload_fields, ref Record record, ref string error_message)
        {
            // Callers see success only through the return value; when it is false, error_message
            // holds the reason and record is left as it was passed in.
            bool result = false;
            try
            {
                // Both keys are read unconditionally; an empty Value for either is valid and
                // handled below.
                string record_type = upload_fields["Record Type"].Value;
                string record_number = upload_fields["Record Number Pattern"].Value;


                // Validation
                bool valid = true;
                RecordType type_object = null;


                // An empty record type falls back to the literal type name "Document".
                if (string.IsNullOrEmpty(record_type))
                {
                    _debugLog.LogWarnNormalMessage(@"Record type not specified. Defaulting to 'Document' record type");

                    record_type = "Document";
                }

                // The number is checked for availability only when one is supplied; with no number
                // the database assigns one when the record is created.
                if (!String.IsNullOrEmpty(record_number) && !IsRecordNumberAvailable(record_number))
                {
                    error_message = String.Format("Record number '{0}' is already in use.", record_number);
                    valid = false;
                }

                if (valid)
                {
                    // Check record type exists
                    _debugLog.LogInfoNormalMessage(@"Getting record type: " + record_type);
                    // Record types are looked up with the filter for electronic types that allow
                    // creation, so a name that exists but does not satisfy that filter gives null
                    // here.
                    type_object = this.GetRecordType(record_type, rfRecordTypeFilter.rfElectronicForCreate);
                    if (type_object == null)
                    {
                        error_message = "A valid record type must be selected to create a document";
                        valid = false;
                    }
                }

                if (valid)
                {
                    // Now create the record object
                    _debugLog.LogInfoDetailMessage("Creating record using specified record type");
                    // The record is created only after both checks pass, so no new record exists
                    // when validation fails.
                    record = this._database.NewRecord(type_object);

                    // Apply long number pattern if specified
                    if (!string.IsNullOrEmpty(record_number))
                    {
                        _debugLog.LogInfoNormalMessage(@"Setting record number = " + record_number);
                        // LongNumber is set right after creation and before any other field, so
                        // the requested number is in place before record.Number is logged below.
                        record.LongNumber = record_number;
                    }

                    _debugLog.LogInfoDetailMessage("Created record " + record.Number);

                    result = true;
                }
            }
            catch (Exception ex)
            {
                // Any SDK exception becomes false with its message; no partly created record is
                // released here, and record may already refer to the new object.
                error_message = "CreateRecord Exception: " + ex.Message;
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Checks if a record number is available or already in use.
        /// </summary>
        /// <param name="long_record_number">A long record number (e.g. "Records")</param>
        /// <returns>True: Record number is available, False: Record number is already in use</returns>
        private bool IsRecordNumberAvailable(string long_record_number)
        {
            try
            {
                // A number is free only when the lookup returns null; a lookup that throws counts
                // as taken, so CreateRecord rejects the number rather than risk a duplicate.
                return _database.GetRecord(long_record_number) == null;
            }
            catch (Exception e)
            {
                _debugLog.LogException(e);
                return false;
            }
        }

        /// <summary>
        /// Checks if a field value has any inherit from parent placeholders
        /// </summary>
        /// <param name="field_value">The string which might contain an inherit from parent placeholder</param>
        /// <returns>bool: True or False</returns>
        private bool FieldHasInheritFromParentPlaceholder(string field_value)
        {
            // Matches the <<INHERIT_FROM_PARENT>> placeholder anywhere in the value, ignoring
            // case; null gives false.
            return (field_value != null) ? field_value.ToUpper().Contains("<<INHERIT_FROM_PARENT>>") : false;
        }

        /// <summary>
        /// Checks if a field value has a INHERIT_FROM_PARENT flag.
        /// </summary>
        /// <param name="field_value">The string which might contain an inherit from parent flag</param>
        private bool FieldHasInheritFromParentFlag(string field_value)
        {
            // Unlike the placeholder check, this only matches at the start and needs no angle
            // brackets, so "inherit_from_parent - extra" counts and "X INHERIT_FROM_PARENT" does
            // not.
            return (field_value != null) ? field_value.ToUpper().StartsWith("INHERIT_FROM_PARENT") : false;
        }

        /// <summary>
        /// Gets the record title by replacing any inherit from parent placeholders with the container title
        /// </summary>
        /// <param name="upload_fields">The upload fields</param>
        /// <param name="document_path">The original file name</param>
        /// <param name="container">The container that record will be assigned to</param>
        /// <param name="record">The record in which the title is being applied to</param>
        /// <param name="revising_record">Is the system revising the record?</param>
        private string GetRecordTitle(IUploadFieldDictionary upload_fields, string document_path, Record container, Record record, bool revising_record)
        {
            string result = "";
            // An ignored Title field leaves the result empty, which the empty-title rule below
            // then handles.
            if (!upload_fields["Title"].isIgnored)
            {
                result = upload_fields["Title"].Value;

                // Inherit Title from Parent Placeholder detected in field value. Replace it.
                if (container != null && FieldHasInheritFromParentPlaceholder(result))
                {
                    _debugLog.LogInfoNormalMessage(@"Replacing inherit placeholder(s) with container title");
                    // Each placeholder is replaced with the container's typed title, ignoring
                    // case. "Scan of <<INHERIT_FROM_PARENT>>" under a container titled "Invoices
                    // 2024" becomes "Scan of Invoices 2024".
                    result = Regex.Replace(result, "<<INHERIT_FROM_PARENT>>", container.TypedTitle, RegexOptions.IgnoreCase);
                }

                // Inherit Title from Parent Flag detected in field value. Replace it.
                if (container != null && FieldHasInheritFromParentFlag(result))
                {
                    _debugLog.LogInfoNormalMessage(@"Inheriting title from container");
                    result = container.TypedTitle;
                }
                // Title is being set to the file name. Remove the extension
                if (string.Compare(System.IO.Path.GetFileName(document_path), result, true) == 0)
                {
                    _debugLog.LogInfoDetailMessage(@"Removing file extension from record title");
                    result = System.IO.Path.GetFileNameWithoutExtension(document_path);
                }
            }

            // If the title is empty, set it to a space. HPRM does not allow an empty string title,
            // res 61334
            if (string.IsNullOrEmpty(result))
            {
                if (revising_record)
                    result = record.Title;
                else
                    result = " ";
            }

            _debugLog.LogInfoNormalMessage(@"Record title set to = " + result);
            return result;
        }

        /// <summary>
        /// Calls the SetAsFinal method on the IRecord instance.
        /// When the SetAsFinal method completes, the new version is current but existing
        /// revisions of the record remain possible.(ie. Update Mode = nuUpdateInPlace)
        /// </summary>
        /// <param name="record">The current record</param>
        /// <param name="error_message">Passes a string back in case there's an error</param>
        private bool MarkRecordAsFinal(IRecord record, ref string error_message)
        {
            bool ok = true;
            error_message = "";
            try
            {
                _debugLog.LogInfoNormalMessage(@"Finalising Record, retaining any prior versions");
                // Passing false keeps earlier revisions; the outcome is checked through ErrorCode
                // because the call can fail without throwing.
                record.SetAsFinal(false);
                if (record.ErrorCode != 0)
                {
                    _debugLog.LogWarnNormalMessage(record.ErrorMessage);
                    error_message = string.Format("Mark record as final failed - {0}", record.ErrorMessage);
                    ok = false;
                }
            }
            catch (Exception ex)
            {
                error_message = string.Format("Mark record as final exception - {0}", ex.Message);
                ok = false;
            }
            return ok;
        }

        /// <summary>
        /// Sets standard system fields on a HPRM RECORD object from the UploadFieldDictionary's set field values. Uses UploadFieldDictionary's FieldName property to detect
        /// the corresponding object field.
        /// </summary>
        /// <param name="upload_fields">The upload fields</param>
        /// <param name="record">The record to set the fields on</param>
        /// <param name="error_message">Returns any error messages in this string parameter</param>
        /// <returns>True: If all successful, False: if an error occurred</returns>
        private bool SetRecordStandardFields(IUploadFieldDictionary upload_fields, Record record, ref string error_message)
        {
            // Fields are applied in dictionary order and the loop stops at the first failed
            // action, so fields after a failure are never applied; direct property assignments set
            // no ok flag, and any failure they cause surfaces only through the catch.
            bool result = true;
            error_message = "";

            try
            {
                // Loop through all upload fields. Perform assignment based on FieldName (assigned by JSONSettingsConfigurationDialogControl)
                // To proceed with assigning of fields there must be a valid value and the field must not be flagged as ignored
                bool ok = true;
                string field_error_message = "";
                for (int i = 0; i < upload_fields.Count && ok; i++)
                {
                    UploadFieldInfo info = upload_fields[i];
                    if (!info.isIgnored && !string.IsNullOrEmpty(info.Value))
                    {
                        _debugLog.LogInfoDetailMessage("Processing field: " + info.FieldName);
                        switch (info.FieldName)
                        {
                            case "Title (Structured Part)":
                                record.GeneratedTitle = info.Value;
                                break;

                            case "AutoLoc":
                                // AutoLoc is passed with an empty field name, unlike the named
                                // location fields below that pass their own name.
                                ok = ApplyLocation("", info.Value, info.SelectedType, record, ref field_error_message);
                                break;

                            case "AddresseeLoc":
                            case "AuthorLoc":
                            case "ClientLoc":
                            case "HomeLoc":
                            case "OwnerLoc":
                            case "OtherLoc":
                            case "PrimaryContactLoc":
                            case "Custom1Loc":
                            case "Custom2Loc":
                            case "Custom3Loc":
                            case "Custom4Loc":
                            case "Custom5Loc":
                            case "Custom6Loc":
                            case "Custom7Loc":
                            case "Custom8Loc":
                            case "Custom9Loc":
                            case "Custom10Loc":
                                ok = ApplyLocation(info.FieldName, info.Value, info.SelectedType, record, ref field_error_message);
                                break;

                            case "Classification":
                                ok = ApplyClassificationType(info.FieldName, info.Value, record, ref field_error_message);
                                break;

                            case "External ID":
                                record.ExternalId = info.Value;
                                break;

                            case "Notes":
                                // Database connection option must be set to multiple notes
                                record.SetNotes(info.Value, nuNotesUpdateType.nuAppendWithNewLine);
                                _debugLog.LogInfoNormalMessage(string.Format(@"Notes updated with = {0}, Mode = AppendWithNewLine", info.Value));
                                break;

                            case "Notes With User Stamp":
                                // Database connection option must be set to multiple notes
                                record.SetNotes(info.Value, nuNotesUpdateType.nuAppendWithUserStamp);
                                _debugLog.LogInfoNormalMessage(string.Format(@"Notes updated with = {0}, Mode = AppendWithUserStamp", info.Value));
                                break;

                            case "Record Access Controls":
                                ok = SetAccessControls(info.Value, record, ref field_error_message);
                                break;

                            case "Record Action":
                                ok = ApplyRecordAction(info.FieldName, info.Value, record, ref field_error_message);
                                break;

                            case "Record Is Attached To":
                                ok = ApplyRecordLink(info.FieldName, info.Value, record, rrRecordRelationship.rrIsAttachmentOf, ref field_error_message);
                                break;

                            case "Record Is Related To":
                            // The plain and Barcode variants share one relationship; the field
                            // name passed on lets ApplyRecordLink tell them apart.
                            case "Record Barcode Is Related To":
                                ok = ApplyRecordLink(info.FieldName, info.Value, record, rrRecordRelationship.rrIsRelatedTo, ref field_error_message);
                                break;

                            case "Record Is Redaction Of":
                            case "Record Barcode Is Redaction Of":
                                ok = ApplyRecordLink(info.FieldName, info.Value, record, rrRecordRelationship.rrRedactionOf, ref field_error_message);
                                break;

                            case "Retention Schedule":
                                ok = ApplyRetentionSchedule(info.FieldName, info.Value, record, ref field_error_message);
                                break;

                            case "Security Caveat":
                                ok = ApplySecurityCaveats(info.FieldName, info.Value, record, ref field_error_message);
                                break;

                            case "Security Level":
                                ok = ApplySecurityLevel(info.FieldName, info.Value, record, ref field_error_message);
                                break;

                            case "Alternative Container":
                                ok = ApplyAlternativeContainer(record, info.Value, ref field_error_message);
                                break;
                        }
                    }
                }

                if (!ok)
                {
                    error_message = @"Set record standard fields failed - " + field_error_message;
                    result = false;
                }
            }
            catch (Exception ex)
            {
                _debugLog.LogException(ex);
                error_message = @"Set record standard fields failed - " + ex.Message;
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Applies only Date Created and Date Due; these are set in a separate pass from the other
        /// standard fields.
        /// </summary>
        private bool SetRecordStandardFieldsBeforeSave(IUploadFieldDictionary upload_fields, Record record, ref string error_message)
        {
            var result = true;
            try
            {
                // Loop through all upload fields. 
                bool ok = true;
                string field_error_message = "";

                // As in the main pass, the loop stops at the first failed date.
                for (int i = 0; i < upload_fields.Count && ok; i++)
                {
                    UploadFieldInfo info = upload_fields[i];

                    if (!info.isIgnored && !string.IsNullOrEmpty(info.Value))
                    {
                        switch (info.FieldName)
                        {
                            case "Date Created":
                                ok = ApplyRecordDate(info.FieldName, info.Value, record, ref field_error_message);
                                break;

                            case "Date Due":
                                ok = ApplyRecordDate(info.FieldName, info.Value, record, ref field_error_message);
                                break;
                        }
                    }
                }

                if (!ok)
                {
                    error_message = @"Set record standard fields before save failed - " + field_error_message;
                    result = false;
                }
            }
            catch (Exception ex)
            {
                _debugLog.LogException(ex);
                error_message = @"Set record standard fields before save failed - " + ex.Message;
                result = false;
            }

            return result;
        }

        /// <summary>
        /// updated_items is only ever set to true here, never cleared, so a caller can pass one
        /// flag through several passes and save the record again when it ends up true.
        /// </summary>
        private bool SetRecordStandardFieldsAfterSave(IUploadFieldDictionary upload_fields, Record record, ref bool updated_items, ref string error_message)
        {
            var result = true;
            try
            {
                // TF-13696 - We need to set CurrentLoc after the record has been saved
                // Loop through all upload fields. 
                bool ok = true;
                string field_error_message = "";

                for (int i = 0; i < upload_fields.Count && ok; i++)
                {
                    UploadFieldInfo info = upload_fields[i];

                    if (!info.isIgnored && !string.IsNullOrEmpty(info.Value))
                    {
                        switch (info.FieldName)
                        {
                            case "CurrentLoc":
                                ok = ApplyLocation(info.FieldName, info.Value, info.SelectedType, record, ref field_error_message);
                                // The flag is raised even when ApplyLocation fails, so
                                // updated_items means an attempt was made, not that it succeeded.
                                updated_items = true;
                                break;
                        }
                    }
                }

                if (!ok)
                {
                    error_message = @"Set record standard fields after save failed - " + field_error_message;
                    result = false;
                }
            }
            catch (Exception ex)
            {
                _debugLog.LogException(ex);
                error_message = @"Set record standard fields after save failed - " + ex.Message;
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Gets a PropertyDef instance of the specified property name and type.
        /// </summary>
        /// <param name="property_name">The property name in the HPRM Database</param>
        /// <param name="object_type">The HPRM object type the property belongs to</param>
        /// <returns>PropertyDef if found, otherwise NULL.</returns>
        private PropertyDef GetPropertyDefinition(string property_name, btyBaseObjectTypes object_type)
        {
            PropertyDef propertyDef = null;
            try
            {
                // The property definitions collection is created from its SDK class instead of
                // through the database object; SelectAll then loads every definition for the given
                // object type.
                PropertyDefs propertyDefs = new PropertyDefs();
                propertyDefs.SelectAll(object_type);

                // Captions are compared without regard to case and the first match wins, so when
                // two definitions share a caption the lower index is returned.
                for (int i = 0; i < propertyDefs.Count && propertyDef == null; i++)
                {
                    if (string.Compare(propertyDefs[i].GetCaption(null, false), property_name, true) == 0)
                    {
                        propertyDef = propertyDefs[i];
                    }
                }
            }
            catch (Exception ex)
            {
                // Any COM failure is logged and treated the same as not found, returning null.
                _debugLog.LogException(ex);
                propertyDef = null;
            }

            return propertyDef;
        }

        /// <summary>
        /// Sets custom HPRM object fields on a HPRM RECORD object.
        /// </summary>
        /// <param name="fields">A list of custom fields to set on the document/record</param>
        /// <param name="record_number">Long record/document number</param>
        /// <param name="error_message">Returns any error messages in this string parameter</param>
        /// <returns>True: If all successful. False: if an error occurred</returns>
        public bool SetRecordCustomFields(CustomField[] fields, string record_number, ref string error_message)
        {
            bool result = true;
            try
            {
                // A missing record number or a null field array does nothing and still returns
                // true.
                if (!string.IsNullOrEmpty(record_number) && fields != null)
                {
                    Record record = GetRecord(record_number);

                    // Fields with empty values are skipped; the first field that fails returns at
                    // once without saving, so values already applied to the in-memory record are
                    // not stored.
                    foreach (var field in fields)
                    {
                        if (!String.IsNullOrEmpty(field.Value) && !ApplyFieldValue(record, field.Name, field.Type, field.Value, ref error_message))
                        {
                            error_message = @"Set record custom fields failed - " + error_message;
                            result = false;
                            return result;
                        }
                    }

                    // One Save after all fields are applied, so the record is saved once only when
                    // every field succeeded.
                    record.Save();
                }
            }
            catch (Exception ex)
            {
                _debugLog.LogException(ex);
                error_message = @"Set record custom fields failed - " + ex.Message;
                result = false;
            }
            return result;
        }

        private bool SetRecordCustomFields(IUploadFieldDictionary upload_fields, Record record, ref string error_message)
        {
            bool result = true;
            try
            {
                // Loop through all upload fields. Perform assignment based on FieldName (assigned by JSONSettingsConfigurationDialogControl)
                // To proceed with assigning of fields there must be a valid value and the field must not be flagged as ignored
                bool ok = true;
                for (int i = 0; i < upload_fields.Count && ok; i++)
                {
                    UploadFieldInfo info = upload_fields[i];

                    // Only user custom fields are applied here; unlike the standard pass, the
                    // isIgnored flag is not checked.
                    if (info.isUserCustom && !string.IsNullOrEmpty(info.Value))
                    {
                        // ApplyFieldValue receives the field's FieldName as the property name,
                        // which GetPropertyDefinition matches against captions without regard to
                        // case.
                        if (!ApplyFieldValue(record, info.FieldName, info.SelectedType, info.Value, ref error_message))
                        {
                            error_message = @"Set record custom fields failed - " + error_message;
                            ok = false;
                            result = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _debugLog.LogException(ex);
                error_message = @"Set record custom fields failed - " + ex.Message;
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Sets standard system fields on a HPRM container object from the ContainerCreationFieldDictionary's set field values.
        /// </summary>
        /// <param name="fields">The new container fields</param>
        /// <param name="container">The container to set the fields on</param>
        /// <param name="error_message">Returns any error messages in this string parameter</param>
        /// <returns>True: If all successful, False: if an error occurred</returns>
        private bool SetContainerStandardFields(IEnumerable<NewContainerField> fields, Record container,
            ref string error_message)
        {
            try
            {
                // Each field is applied on its own and the method returns at the first failure, so
                // later fields are left unprocessed.
                foreach (var field in fields)
                {
                    // Whitespace-only values count as empty for containers, whereas the record
                    // passes skip only null or empty values.
                    if (!String.IsNullOrWhiteSpace(field.Value))
                    {
                        bool ok = true;
                        string field_error_message = "";

                        // Names are upper-cased so configured names match regardless of case,
                        // while the mixed-case canonical name is what gets passed on.
                        switch (field.Name.ToUpper())
                        {
                            case "ADDRESSEELOC":
                                ok = ApplyLocation("AddresseeLoc", field.Value, field.Type, container, ref field_error_message);
                                // Processed is set whenever the name matches, even when the action
                                // fails, so it marks a field as handled by this pass rather than
                                // as applied.
                                field.Processed = true;
                                break;
                            case "AUTHORLOC":
                                ok = ApplyLocation("AuthorLoc", field.Value, field.Type, container, ref field_error_message);
                                field.Processed = true;
                                break;
                            case "CLIENTLOC":
                                ok = ApplyLocation("ClientLoc", field.Value, field.Type, container, ref field_error_message);
                                field.Processed = true;
                                break;
                            case "HOMELOC":
                                ok = ApplyLocation("HomeLoc", field.Value, field.Type, container, ref field_error_message);
                                field.Processed = true;
                                break;
                            case "OWNERLOC":
                                ok = ApplyLocation("OwnerLoc", field.Value, field.Type, container, ref field_error_message);
                                field.Processed = true;
                                break;
                            case "OTHERLOC":
                                ok = ApplyLocation("OtherLoc", field.Value, field.Type, container, ref field_error_message);
                                field.Processed = true;
                                break;
                            case "CUSTOM1LOC":
                                ok = ApplyLocation("Custom1Loc", field.Value, field.Type, container, ref field_error_message);
                                field.Processed = true;
                                break;
                            case "CUSTOM2LOC":
                                ok = ApplyLocation("Custom2Loc", field.Value, field.Type, container, ref field_error_message);
                                field.Processed = true;
                                break;
                            case "CUSTOM3LOC":
                                ok = ApplyLocation("Custom3Loc", field.Value, field.Type, container, ref field_error_message);
                                field.Processed = true;
                                break;
                            case "CUSTOM4LOC":
                                ok = ApplyLocation("Custom4Loc", field.Value, field.Type, container, ref field_error_message);
                                field.Processed = true;
                                break;
                            case "CUSTOM5LOC":
                                ok = ApplyLocation("Custom5Loc", field.Value, field.Type, container, ref field_error_message);
                                field.Processed = true;
                                break;
                            case "CUSTOM6LOC":
                                ok = ApplyLocation("Custom6Loc", field.Value, field.Type, container, ref field_error_message);
                                field.Processed = true;
                                break;
                            case "CUSTOM7LOC":
                                ok = ApplyLocation("Custom7Loc", field.Value, field.Type, container, ref field_error_message);
                                field.Processed = true;
                                break;
                            case "CUSTOM8LOC":
                                ok = ApplyLocation("Custom8Loc", field.Value, field.Type, container, ref field_error_message);
                                field.Processed = true;
                                break;
                            case "CUSTOM9LOC":
                                ok = ApplyLocation("Custom9Loc", field.Value, field.Type, container, ref field_error_message);
                                field.Processed = true;
                                break;
                            case "CUSTOM10LOC":
                                ok = ApplyLocation("Custom10Loc", field.Value, field.Type, container, ref field_error_message);
                                field.Processed = true;
                                break;
                            case "PRIMARYCONTACTLOC":
                                ok = ApplyLocation("PrimaryContactLoc", field.Value, field.Type, container, ref field_error_message);
                                field.Processed = true;
                                break;
                            case "CLASSIFICATION":
                                ok = ApplyClassificationType("Classification", field.Value, container, ref field_error_message);
                                field.Processed = true;
                                break;
                            case "EXTERNAL ID":
                                container.ExternalId = field.Value;
                                field.Processed = true;
                                break;
                            case "NOTES":
                                // Database connection option must be set to multiple notes
                                container.SetNotes(field.Value, nuNotesUpdateType.nuAppendWithNewLine);
                                _debugLog.LogInfoNormalMessage(string.Format(@"Notes updated with = {0}, Mode = AppendWithNewLine", field.Value));
                                field.Processed = true;
                                break;
                            case "RECORD ACTION":
                                ok = ApplyRecordAction("Record Action", field.Value, container, ref field_error_message);
                                field.Processed = true;
                                break;
                            case "RECORD IS ATTACHED TO":
                                ok = ApplyRecordLink("Record Is Attached To", field.Value, container, rrRecordRelationship.rrIsAttachmentOf, ref field_error_message);
                                field.Processed = true;
                                break;
                            case "RECORD IS RELATED TO":
                                ok = ApplyRecordLink("Record Is Related To", field.Value, container, rrRecordRelationship.rrIsRelatedTo, ref field_error_message);
                                field.Processed = true;
                                break;
                            case "RECORD IS REDACTION OF":
                                ok = ApplyRecordLink("Record Is Redaction Of", field.Value, container, rrRecordRelationship.rrRedactionOf, ref field_error_message);
                                field.Processed = true;
                                break;
                            case "SECURITY CAVEAT":
                                ok = ApplySecurityCaveats("Security Caveat", field.Value, container, ref field_error_message);
                                field.Processed = true;
                                break;
                            case "SECURITY LEVEL":
                                ok = ApplySecurityLevel("Security Level", field.Value, container, ref field_error_message);
                                field.Processed = true;
                                break;
                        }

                        if (!ok)
                        {
                            error_message = @"Set container standard fields failed - " + field_error_message;
                            return false;
                        }
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                _debugLog.LogException(ex);
                error_message = @"Set container standard fields failed - " + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// CurrentLoc is applied to containers only after save, matching the record after-save
        /// pass.
        /// </summary>
        private bool SetContainerStandardFieldsAfterSave(IEnumerable<NewContainerField> fields, Record container,
            ref bool updated_items, ref string error_message)
        {
            try
            {
                foreach (var field in fields)
                {
                    if (!String.IsNullOrWhiteSpace(field.Value))
                    {
                        bool ok = true;
                        string field_error_message = "";

                        switch (field.Name.ToUpper())
                        {
                            case "CURRENTLOC":
                                ok = ApplyLocation("CurrentLoc", field.Value, field.Type, container, ref field_error_message);
                                field.Processed = true;
                                // As for records, this is raised whether or not ApplyLocation
                                // succeeds, and it is never reset to false.
                                updated_items = true;
                                break;
                        }

                        if (!ok)
                        {
                            error_message = @"Set container standard fields after save failed - " + field_error_message;
                            return false;
                        }
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                _debugLog.LogException(ex);
                error_message = @"Set container standard fields after save failed - " + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Sets custom fields on a HPRM container object from the ContainerCreationFieldDictionary's set field values.
        /// </summary>
        /// <param name="fields">The new container fields</param>
        /// <param name="container">The container to set the fields on</param>
        /// <param name="error_message">Returns any error messages in this string parameter</param>
        /// <returns>True: If all successful, False: if an error occurred</returns>
        private bool SetContainerCustomFields(IEnumerable<NewContainerField> fields, Record container,
            ref string error_message)
        {
            try
            {
                foreach (var field in fields)
                {
                    // Every field with a value is passed on here, including those the standard
                    // pass already handled, so the same field can be applied in both passes.
                    if (!String.IsNullOrWhiteSpace(field.Value))
                    {
                        if (
                            !ApplyFieldValue(container, field.Name, field.Type,
                                field.Value, ref error_message))
                        {
                            error_message = @"Set container custom fields failed - " + error_message;
                            return false;
                        }
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                _debugLog.LogException(ex);
                error_message = @"Set container custom fields failed - " + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Try to get or create a container and always return the container if possible
        /// </summary>
        /// <param name="upload_fields">The uploadfields passed from import script</param>
        /// <param name="error_message">The HPRM error_message</param>
        public bool GetOrCreateUploadContainer(IUploadFieldDictionary upload_fields, string default_container_record_type, bool create_missing_containers, ref string error_message)
        {
            // The container found or created is discarded; this public overload reports only
            // success and the error message.
            Record container = null;

            return GetOrCreateUploadContainer(upload_fields, default_container_record_type, create_missing_containers,
                out container, out error_message);
        }

        private bool ContainerIsClosed(Record container)
        {
            // A container counts as closed when DateClosed is later than DateTime.MinValue; null
            // counts as not closed.
            return container != null && container.DateClosed > DateTime.MinValue;
        }

        private static bool RecordIsContainer(Record record, string default_container_record_type)
        {
            // A record counts as a container either by its own container flag or because its type
            // name matches the default container record type, ignoring case.
            return record.IsContainer ||
                   string.Equals(record.RecordType.Name, default_container_record_type,
                       StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// Get upload container and always return the container not matter success or fail
        /// </summary>
        private bool GetOrCreateUploadContainer(IUploadFieldDictionary upload_fields, string default_container_record_type, bool create_missing_containers, out Record container, out string error_message)
        {
            bool result = true;
            error_message = "";
            container = null;

            _debugLog.LogInfoDetailMessage("Started GetOrCreateUploadContainer");

            try
            {
                // The container fields are tried in a fixed order and only the first non-empty one
                // is used: Container, then Container Barcode/Record Barcode, then Container
                // Barcode, then Container New.
                bool created = false;

                // Get container
                if (!string.IsNullOrEmpty(upload_fields["Container"].Value))
                {
                    // Load an existing container using container field value
                    result = GetUploadContainerByContainerField(upload_fields["Container"], out container,
                        out error_message);
                }
                else if (!string.IsNullOrEmpty(upload_fields["Container Barcode/Record Barcode"].Value))
                {
                    // For this field a barcode that names a non-container record still returns
                    // true but leaves container null.
                    result = GetUploadContainerByBarcodeField(upload_fields["Container Barcode/Record Barcode"],
                        default_container_record_type,
                        out container, out error_message);
                }
                else if (!string.IsNullOrEmpty(upload_fields["Container Barcode"].Value))
                {
                    result = GetUploadContainerByBarcodeField(upload_fields["Container Barcode"],
                        default_container_record_type,
                        out container, out error_message);
                }
                else if (!string.IsNullOrEmpty(upload_fields["Container New"].Value))
                {
                    result = GetUploadContainerByContainerNewField(upload_fields, default_container_record_type, create_missing_containers,
                        out created,
                        out container, out error_message);
                }

                // Apply retention if assigned to a new or existing container
                // Container created has been assigned in creation function (see above function)
                if (result && container != null && !created)
                {
                    string retention_schedule_id = upload_fields["Retention Schedule"].Value;

                    if (container != null && !string.IsNullOrEmpty(retention_schedule_id))
                    {
                        // The result of applying retention is not checked, so a failure here does
                        // not turn a found container into an overall failure.
                        ApplyRetentionToContainer(container, retention_schedule_id);
                    }
                }
            }
            catch (Exception ex)
            {
                _debugLog.LogException(ex);
                error_message = @"Get upload container failed - " + ex.Message;
                result = false;
            }

            _debugLog.LogInfoDetailMessage("Finished GetOrCreateUploadContainer");

            return result;
        }

        /// <summary>
        /// Gets an container from the HPRM database by extracting the URI from the inputted field.
        /// </summary>
        /// <param name="upload_field">The field to use to get the URI</param>
        /// <param name="container">The container object if found</param>
        /// <param name="error_message">Error message</param>
        /// <returns>True if successful, false if not found or an error occurred.</returns>
        private bool GetUploadContainerByContainerField(UploadFieldInfo upload_field, out Record container,
            out string error_message)
        {
            bool result = true;
            error_message = "";
            container = null;

            _debugLog.LogInfoDetailMessage("Started GetUploadContainerByContainerField");

            try
            {
                bool is_uri = false;

                // A value recognised as a numeric URI is loaded by URI; anything else is treated
                // as a record number.
                string field_value = CommonFunctions.CalculateIfFieldValueIsNumericURI(upload_field.Value, ref is_uri);

                if (is_uri)
                {
                    _debugLog.LogInfoNormalMessage("Getting container using URI: " + field_value);
                    // Int32.Parse throws for a value outside the int range, which the catch below
                    // turns into a failed lookup.
                    container = _database.GetRecord(Int32.Parse(field_value));
                }
                else
                {
                    _debugLog.LogInfoNormalMessage("Getting container using Number: " + field_value);
                    container = _database.GetRecord(field_value);
                }

                if (container == null)
                {
                    // The database's last error message is placed into the text to explain why the
                    // lookup returned null.
                    error_message = string.Format("Get container {0} failed", _database.ErrorMessage);
                    _debugLog.LogErrorSevereMessage(error_message);
                    result = false;
                }
            }
            catch (Exception ex)
            {
                _debugLog.LogException(ex);
                error_message = @"Get upload container by container field failed - " + ex.Message;
                result = false;
            }

            _debugLog.LogInfoDetailMessage("Started GetUploadContainerByContainerField");

            return result;
        }

        /// <summary>
        /// Gets an container from the HPRM database by extracting the URI from the inputted barcode field.
        /// </summary>
        /// <param name="upload_field">The field to use to get the URI</param>
        /// <param name="container">The container object if found</param>
        /// <param name="error_message">Error message field</param>
        /// <returns>True if successful, False if an validation error occurred, error occurs or if no record found</returns>
        private bool GetUploadContainerByBarcodeField(UploadFieldInfo upload_field, string default_container_record_type, out Record container,
            out string error_message)
        {
            bool result = true;
            error_message = "";
            container = null;

            _debugLog.LogInfoDetailMessage("Started GetUploadContainerByBarcodeField");

            try
            {
                string barcode_string = upload_field.Value;
                string barcode_message = "";

                _debugLog.LogInfoNormalMessage(@"Validating barcode field " + barcode_string);

                // Validate barcode
                if (!BarcodeUtil.Validate(barcode_string, "R", CurrentDatabaseID, ref barcode_message))
                {
                    error_message = string.Format("{0} value failed validation - {1}", upload_field.FieldName,
                        barcode_message);
                    _debugLog.LogWarnSevereMessage(error_message);
                    result = false;
                }

                // Get container
                if (result)
                {
                    // Try and extract URI value
                    int uri = BarcodeUtil.ExtractUri(barcode_string);
                    _debugLog.LogInfoNormalMessage(@"Getting container using URI: " + uri.ToString());
                    container = _database.GetRecord(uri);

                    if (container == null)
                    {
                        error_message = string.Format("Get container {0} failed", _database.ErrorMessage);
                        _debugLog.LogErrorSevereMessage(error_message);
                        result = false;
                    }

                    // NOTE: When dealing with Record Barcodes that are used as containers, (and IsContainer is false)
                    // the client should select the appropriate 'Import To' option (eg Container Barcode or Record Barcode)
                    // However for convienence we now allow the custom field value (eg 'Container Barcode') to map to a Record Barcode. 

                    if (result && String.Equals(upload_field.FieldName, "Container Barcode/Record Barcode", StringComparison.CurrentCultureIgnoreCase))
                    {
                        _debugLog.LogInfoNormalMessage(@"Checking if the uri is for a container");

                        if (!RecordIsContainer(container, default_container_record_type))
                        {
                            // Ignore this result
                            _debugLog.LogInfoNormalMessage(string.Format(@"Record Barcode detected by '{0}' option. Ignoring Record Barcode value", upload_field.FieldName));
                            // Clearing the container while keeping result true lets the caller go
                            // on without a container instead of failing the upload.
                            container = null;
                        }   
                    }
                }
            }
            catch (Exception ex)
            {
                _debugLog.LogException(ex);
                error_message = @"Get upload container by barcode field failed - " + ex.Message;
                result = false;
            }

            _debugLog.LogInfoDetailMessage("Started GetUploadContainerByBarcodeValue");

            return result;
        }

        #endregion
    }
}
