/*
 * Applies string field values from an import to a record through the records SDK database handle
 * `_database`, and reads related data back. ApplyFieldValue converts each value by its declared
 * type into an SDK value. It then sets that value as a user-defined field when a field definition
 * with that name exists, and otherwise as a record property. Separate helpers set security level,
 * caveats, alternative containers and the created and due dates, and multi-valued inputs are split
 * on "|||". The bool helpers catch exceptions, log them through `_debugLog` and report failure as
 * false plus a ref message, while lookup helpers return null. Other members attach OCR text or
 * renditions, create workflows from templates, list workflow values for a record and download a
 * record's document.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Interop.TRIMSDK;
using System.IO;
using System.ServiceModel.Syndication;
using System.Windows.Forms;


namespace PriraTor.Connectors.HPRecordsManager.Library
{
    public partial class RecordsManagerClient : IRecordsManagerClient, IDisposable
    {
        /// <summary>
        /// Looks up the security level named by field_value and assigns it to the record;
        /// field_name is not read. An unresolved level is a failure, because the record cannot be
        /// created without a valid level.
        /// </summary>
        private bool ApplySecurityLevel(string field_name, string field_value, Record record, ref string error_message)
        {
            bool success = true;
            error_message = "";

            try
            {
                // A null result is the not-found case handled below; an exception from the lookup
                // goes to the catch and is reported with its message instead.
                SecurityLevel security_level = _database.GetSecurityLevel(field_value);
                if (security_level != null)
                {
                    record.SecLevel = security_level;
                    _debugLog.LogInfoNormalMessage("Security level set to = " + security_level.Uri);
                }
                else
                {
                    error_message = "A valid security level must be selected to create a document";
                    success = false; // set error as a valid sec level is mandatory for electronic documents
                }
            }
            catch (Exception ex)
            {
                _debugLog.LogException(ex);
                error_message = "Apply security level failed - " + ex.Message;
                success = false;
            }
            return success;
        }

        /// <summary>
        /// Adds one caveat per "|||"-separated name in field_value. Caveats added before an
        /// unresolvable name stay on the record, so a false result can leave the record partly
        /// updated.
        /// </summary>
        private bool ApplySecurityCaveats(string field_name, string field_value, Record record, ref string error_message)
        {
            bool success = true;
            error_message = "";

            try
            {
                // RemoveEmptyEntries drops empty pieces: "A|||B" and "A||||||B" both give
                // ["A","B"], and an empty value gives no caveats and returns true. A null value
                // throws here and is reported by the catch.
                string[] caveats = field_value.Split(new string[] { "|||" }, StringSplitOptions.RemoveEmptyEntries);

                // The loop condition includes success, so processing stops at the first name that
                // does not resolve and the error message names no later caveat.
                for (int i = 0; i < caveats.Length && success; i++)
                {
                    SecurityCaveat security_caveat = _database.GetSecurityCaveat(caveats[i]);
                    if (security_caveat != null)
                    {
                        record.AddCaveat(security_caveat);
                        _debugLog.LogInfoNormalMessage("AddCaveat set to = " + security_caveat.Name);
                    }
                    else
                    {
                        error_message = "A valid security caveat must be selected to create a document";
                        success = false; // set error as a valid sec caveat is mandatory for electronic documents
                    }
                }
            }
            catch (Exception ex)
            {
                _debugLog.LogException(ex);
                error_message = "Apply security caveat failed - " + ex.Message;
                success = false;
            }
            return success;
        }

        /// <summary>
        /// Links the record to every container number listed in field_value, separated by "|||" as
        /// for caveats. The first resolved container fills the record's single AltContainer slot if
        /// it is empty, and every other one is attached as an "is alternative in" relationship.
        /// </summary>
        private bool ApplyAlternativeContainer(Record record, string field_value, ref string error_message)
        {
            bool success = true;
            error_message = "";
            try
            {
                // Example "C1|||C2" on a record with no alternative container: C1 becomes
                // AltContainer and C2 is attached as a relationship. If AltContainer was already
                // set, both are attached as relationships.
                string[] containers = field_value.Split(new string[] { "|||" }, StringSplitOptions.RemoveEmptyEntries);

                for (int i = 0; i < containers.Length && success; i++)
                {
                    string container_number = containers[i];
                    _debugLog.LogInfoNormalMessage("Getting alternative container: " + container_number);
                    // GetRecord swallows lookup exceptions and returns null, so a lookup error
                    // surfaces here as "Invalid alternative container specified" and stops the
                    // loop.
                    Record container_record = GetRecord(container_number);
                    if (container_record != null)
                    {
                        if (record.AltContainer == null)
                        {
                            _debugLog.LogInfoNormalMessage("Applying alternative container to record");
                            record.AltContainer = container_record;
                            success = true;
                        }
                        else
                        {
                            _debugLog.LogInfoNormalMessage("Attaching alternative container to record");
                            record.AttachRelationship(container_record, rrRecordRelationship.rrIsAltIn);
                            success = true;
                        }
                    }
                    else
                    {
                        _debugLog.LogWarnSevereMessage("Invalid alternative container specified");
                        error_message = "Invalid alternative container specified";
                        success = false;
                    }
                }
            }
            catch (Exception ex)
            {
                _debugLog.LogException(ex);
                error_message = string.Format("Failed to apply alternative container = {0}, {1}", field_value, ex.Message);
                success = false;
            }

            return success;
        }


        /// <summary>
        /// Converts field_value according to field_type, then writes it to the record. A matching
        /// user-defined field takes precedence, and the record property of that name is used only
        /// when no field exists. It returns false with error_message set when the conversion, the
        /// name lookup or the SDK set fails. A field_type not listed in the switch, or an empty URI
        /// or record number, leaves the value null. In that case nothing is written, and the call
        /// still succeeds if the name resolves.
        /// </summary>
        private bool ApplyFieldValue(Record record, string field_name, string field_type, string field_value, ref string error_message)
        {
            bool success = true;

            error_message = "";
            try
            {
                bool success_field_processing = true;

                object field_value_processed = null;

                // field_type is matched case-sensitively against fixed strings, so for example
                // "string" falls through with no value produced.
                switch (field_type)
                {
                    case "Boolean":
                        // Boolean and date strings are turned into typed values by the shared
                        // converters. Numeric, text and currency values are passed to the SDK as
                        // raw strings, which leaves their parsing to the SDK set call.
                        field_value_processed = ConvertBooleanString(field_value);
                        break;

                    case "Decimal":
                    case "Integer":
                    case "String":
                    case "Text":
                    case "Currency":
                        field_value_processed = field_value;
                        break;

                    case "Date":
                    case "Date/Time":
                        field_value_processed = ConvertDateString(field_value);
                        break;

                    case "Location":
                    case "Location Barcode":
                        {
                            string location_data = field_value;
                            // A barcode is validated and turned into a URI string first, so both
                            // location types end up resolved by ExtractLocation from the same kind
                            // of input.
                            if (field_type == "Location Barcode")
                            {
                                _debugLog.LogInfoNormalMessage(string.Format("Validating barcode value = {0}", field_value));
                                // Validates against type "L" and the current database ID.
                                // error_message is passed by reference so the validator can supply
                                // the failure text, and a failure skips location resolution.
                                success_field_processing = BarcodeUtil.Validate(field_value, "L", CurrentDatabaseID, ref error_message);
                                if (success_field_processing)
                                {
                                    location_data = BarcodeUtil.ExtractUri(field_value).ToString();
                                }
                            }

                            if (success_field_processing)
                            {
                                // The location's Uri, not the Location object, is what gets
                                // written to the field or property.
                                Location location = ExtractLocation(location_data);
                                if (location != null)
                                {
                                    _debugLog.LogInfoNormalMessage(string.Format("Location set to = {0}", location.Uri));
                                    field_value_processed = location.Uri;
                                }
                                else
                                {
                                    _debugLog.LogWarnNormalMessage("Unresolved location " + field_value);
                                    error_message = "Could not resolve location '" + field_value + "' for attribute or property '" + field_name + "'";
                                    success_field_processing = false;
                                }
                            }
                        }
                        break;

                    case "URI":
                        // typically a URI will be bound to an attribute/property value via script in this situation we
                        // only possess the URI as a string and we have to derive the int value contained by the string
                        if (!string.IsNullOrEmpty(field_value))
                        {
                            _debugLog.LogInfoNormalMessage("Converting URI " + field_value + " to integer");
                            // Only a whole-number string is accepted, e.g. "1234" becomes 1234.
                            // Text such as "abc" or a value beyond Int32 makes Convert throw, and
                            // the catch reports it as a failed field value.
                            field_value_processed = Convert.ToInt32(field_value);
                        }
                        break;

                    case "RecordNumber":
                        {
                            // typically a record number will be bound to an attribute/property value via script in this situation we
                            // only possess the record number as a string and we have to find the record and obtain the uri
                            if (!string.IsNullOrEmpty(field_value))
                            {
                                _debugLog.LogInfoNormalMessage("Finding record with number " + field_value);
                                // Resolves the record number to its record and stores that
                                // record's Uri, so the field ends up holding a reference rather
                                // than the number text.
                                Record associated_record = GetRecord(field_value);
                                if (associated_record != null)
                                {
                                    _debugLog.LogInfoNormalMessage(string.Format("Record URI = {0}", associated_record.Uri));
                                    field_value_processed = associated_record.Uri;
                                }
                                else
                                {
                                    _debugLog.LogWarnNormalMessage("Unresolved record " + field_value);
                                    error_message = "Could not resolve record number '" + field_value + "' for attribute or property '" + field_name + "'";
                                    success_field_processing = false;
                                }
                            }
                        }
                        break;
                }

                // The name lookup runs even when no value was produced, so an unknown field name
                // is reported whether or not there is a value to set.
                PropertyDef property_definition = null;
                FieldDefinition field_definition = null;

                // determine if the field name is an attribute or a property
                if (success_field_processing)
                {
                    // The property definition is only searched for when no user-defined field has
                    // this name, which makes field definitions win any name clash.
                    field_definition = _database.GetFieldDefinition(field_name);
                    if (field_definition == null)
                    {
                        property_definition = GetPropertyDefinition(field_name, btyBaseObjectTypes.btyRecord);
                    }

                    if (field_definition == null && property_definition == null)
                    {
                        error_message = "Invalid attribute or property detected - " + field_name;
                        success_field_processing = false;
                    }
                }

                // A null processed value skips the write entirely rather than clearing the field.
                if (success_field_processing && field_value_processed != null)
                {
                    if (field_definition != null)
                    {
                        _debugLog.LogInfoNormalMessage("Setting field '" + field_name + "' = '" + field_value_processed?.ToString() + "'");
                        // For text-format fields the " || " delimiter, with its surrounding
                        // spaces, marks line breaks: "line1 || line2" becomes the two lines joined
                        // by Environment.NewLine, while "a||b" is left unchanged.
                        if (field_definition.Format == ufUserFieldFormats.ufText)
                        {
                            if (field_value_processed.GetType() == typeof(String) && field_value_processed.ToString().Contains(" || "))
                            {
                                _debugLog.LogInfoNormalMessage("Replacing multi-line delimiter(s) with vbCrLf");
                                field_value_processed = field_value_processed.ToString().Replace(" || ", Environment.NewLine);
                            }

                        }
                        record.SetUserField(field_definition, field_value_processed);
                    }

                    if (property_definition != null)
                    {
                        _debugLog.LogInfoNormalMessage("Setting property '" + field_name + "' = '" + field_value_processed?.ToString() + "'");

                        // Properties are set by their definition Id on the record as the base
                        // object type.
                        record.SetProperty(property_definition.Id, field_value_processed);
                    }

                    // SDK set calls report failure through the record's ErrorCode and ErrorMessage
                    // rather than by throwing, so the code checks the error code after the write.
                    if (record.ErrorCode != 0)
                    {
                        error_message = string.Format("Failed to apply field value = {0}, {1}", field_value, record.ErrorMessage);
                        success_field_processing = false;
                    }
                }

                success = success_field_processing;
            }
            catch (Exception ex)
            {
                _debugLog.LogException(ex);
                error_message = string.Format("Failed to apply field value = {0}, {1}", field_value, ex.Message);
                success = false;
            }

            return success;
        }



        /// <summary>
        /// Function to handle special record/workflow fields
        /// </summary>
        private bool ApplyRecordDate(string field_name, string field_value, Record record, ref string error_message)
        {
            // Handles only the field names "Date Created" and "Date Due", each with a non-empty
            // value. Any other name, or an empty value, returns true without touching the record.
            // Both dates go through ConvertDateString, and each write is checked through the
            // record's error code.
            bool success = true;
            error_message = "";

            try
            {
                // Date created
                if (field_name == "Date Created" && !string.IsNullOrEmpty(field_value))
                {
                    _debugLog.LogInfoNormalMessage("Setting DATE CREATED = " + field_value);
                    record.DateCreated = ConvertDateString(field_value);
                    if (record.ErrorCode != 0)
                    {
                        error_message = string.Format("Failed to apply record created date value = {0}, {1}", field_value, record.ErrorMessage);
                        success = false;
                    }
                }
                // Due date
                if (field_name == "Date Due" && !string.IsNullOrEmpty(field_value))
                {
                    _debugLog.LogInfoNormalMessage("Setting DUE DATE = " + field_value);
                    record.DateDue = ConvertDateString(field_value);
                    if (record.ErrorCode != 0)
                    {
                        error_message = string.Format("Failed to apply record due date value = {0}, {1}", field_value, record.ErrorMessage);
                        success = false;
                    }
                }
            }
            catch (Exception ex)
            {
                _debugLog.LogException(ex);
                error_message = string.Format("Failed to apply record dates - {0}", ex.Message);
                success = false;
            }

            return success;
        }





        /// <summary>
        /// Wraps the action definition for the given name in an IActionInfo. Any exception, from
        /// the lookup or from the conversion, is logged and yields null.
        /// </summary>
        public IActionInfo GetActionInfo(string name)
        {
            IActionInfo data = null;
            try
            {
                data = ActionInfo.FromActionDef(_database.GetActionDef(name));
            }
            catch (Exception ex)
            {
                _debugLog.LogException(ex);
            }
            return data;
        }

        /// <summary>
        /// Returns the raw action definition, or null when the lookup throws; a null returned by
        /// the lookup itself is passed through unchanged.
        /// </summary>
        private ActionDef GetAction(string name)
        {
            ActionDef data = null;
            try
            {
                data = _database.GetActionDef(name);
            }
            catch (Exception ex)
            {
                _debugLog.LogException(ex);
            }
            return data;
        }

        /// <summary>
        /// Selects every record type allowed by the filter and returns the first whose name matches
        /// case-insensitively, e.g. "document" matches "Document". It returns null when no type
        /// matches or on any exception.
        /// </summary>
        private RecordType GetRecordType(string name, rfRecordTypeFilter filter)
        {
            RecordType matching_type = null;
            try
            {
                RecordTypes record_types = _database.MakeRecordTypes();
                record_types.SetFilter(filter);
                record_types.SelectAll();
                // The loop stops at the first match, so when several types share a name ignoring
                // case, the one earliest in the selection wins.
                for (int i = 0; i < record_types.Count && matching_type == null; i++)
                {
                    if (String.Compare(name, record_types.Item(i).Name, true) == 0)
                    {
                        matching_type = record_types.Item(i);
                    }
                }
            }
            catch (Exception ex)
            {
                _debugLog.LogException(ex);
                matching_type = null;
            }

            return matching_type;
        }

        /// <summary>
        /// Chooses one of four mutually exclusive actions from the options: writing ad-hoc OCR text
        /// into a notes field, storing it as an OCR rendition, attaching document_path itself as a
        /// rendition, or appending NotesMessage to the record notes. Afterwards it deletes the
        /// temporary OCR text file if present. Exceptions are logged and swallowed, and no result
        /// is returned, so callers cannot tell whether anything was written.
        /// </summary>
        private void ApplyRecordNotes(IntPtr parent_handle, string document_path, Record record, bool is_rendition, string rendition_description, ApplyRecordNotesOptions options)
        {
            try
            {
                // Build the file path - we use the ocr txt file path to set the NOTES after the document is checked in
                string ocr_path = string.Format("{0}_OCR.TXT", Path.GetFileNameWithoutExtension(document_path));
                // The OCR file sits beside the document: "C:\scan\doc.tif" gives
                // "C:\scan\doc_OCR.TXT". Because that path is deleted at the end of every branch,
                // any existing file of that name beside the document is also removed.
                ocr_path = Path.Combine(Path.GetDirectoryName(document_path), ocr_path);

                // The first branch writes OCR text into a notes field and needs OCR performed, a
                // notes attribute named and the file option off. If OCR was performed but no
                // attribute is named and the file option is off, control falls through to the
                // rendition or plain-notes branches.
                if (options.AdhocOcrWasPerformed && !String.IsNullOrEmpty(options.NotesAttribute) && !options.UseOcrFile)
                {

                    // Characters are swapped one for one, so the text length is unchanged.
                    string ocr_notes = options.AdhocOcrText.Replace('\x0022', '\x0027'); /* replace double quote with single quote to avoid record save error */

                    // flatten the text inside the ocr file to improve readability for searching
                    if (options.RemoveCRLF)
                    {
                        // Only line feeds are replaced, so in Windows-style text each carriage
                        // return remains next to the inserted space.
                        ocr_notes = ocr_notes.Replace('\n', ' ');
                    }

                    // set the ocr text to the records notes
                    if (options.NotesAttribute.ToUpper() != "NOTES")
                    {
                        // Any attribute name other than "NOTES", in any case, is treated as a
                        // user-defined field name and looked up by that name.
                        if (!options.OverWriteOcrText)
                        {
                            // update custom field
                            _debugLog.LogInfoNormalMessage("Appending Adhoc OCR results to custom notes field");
                            FieldDefinition field = _database.GetFieldDefinition(options.NotesAttribute);
                            // Append mode keeps the current field text (read with default string
                            // display) and adds the OCR text after it, separated and followed by
                            // blank lines.
                            record.SetUserField(field, string.Format("{0}\n\n{1}\n\n", record.GetUserField(field, sdStringDisplayType.sdDefault), ocr_notes));
                        }
                        else
                        {
                            // update custom field
                            _debugLog.LogInfoNormalMessage("Overwriting custom notes field with Adhoc OCR results");
                            FieldDefinition field = _database.GetFieldDefinition(options.NotesAttribute);
                            record.SetUserField(field, string.Format("{0}\n\n", ocr_notes));
                        }
                    }
                    else
                    {
                        // update notes only if append option is selected
                        if (!options.OverWriteOcrText)
                        {
                            _debugLog.LogInfoNormalMessage("Appending Adhoc OCR results to notes field");
                            // Append mode keeps the existing notes and inserts a marker line
                            // before the OCR text; overwrite mode replaces the notes with a
                            // different marker line and the text.
                            record.Notes = string.Format("{0}\n\n''OCR_Text_Appended_By_PriraTor\n\n{1}\n\n", record.Notes, ocr_notes);
                        }
                        else
                        {
                            _debugLog.LogInfoNormalMessage("Overwriting notes field with Adhoc OCR results");
                            record.Notes = string.Format("OCR_Text_Updated_By_PriraTor\n\n{0}\n\n", ocr_notes);
                        }
                    }
                }
                else if (options.AdhocOcrWasPerformed && options.UseOcrFile)
                {
                    /* the write all is necessary otherwise there may be a delay before the text is written to the ocr file */
                    System.IO.File.WriteAllText(ocr_path, options.AdhocOcrText);

                    // see if any renditions exist - only one allowed in HPRM
                    RecRenditions renditions = record.RecRenditions;
                    // In the second branch the OCR text is saved to the temporary file and stored
                    // as an OCR rendition, reusing the record's first existing OCR rendition as
                    // the candidate to replace.
                    RecRendition rendition = null;
                    for (int i = 0; i < renditions.Count && rendition == null; i++)
                    {
                        if (renditions.Item(i).RenditionType == rtRenditionType.rtOcr)
                        {
                            _debugLog.LogWarnNormalMessage("Found existing rendition");
                            rendition = renditions.Item(i);
                        }
                    }

                    if (rendition == null)
                    {
                        _debugLog.LogInfoNormalMessage("Creating new rendition using Adhoc OCR results");
                        // A new rendition is built from the temporary file, which is deleted at
                        // the end of the method once the rendition has been created. The rendition
                        // notes are filled only when a notes attribute is named, and its value is
                        // not used here.
                        rendition = renditions.NewRendition(ocr_path, rtRenditionType.rtOcr, "OCR Rendition attached by PriraTor");
                        // set notes field
                        if (!string.IsNullOrEmpty(options.NotesAttribute))
                        {
                            _debugLog.LogInfoNormalMessage("Assigning Adhoc OCR results to new rendition notes field");
                            rendition.Notes = options.AdhocOcrText + "\n\n";
                        }
                    }
                    else
                    {
                        // check with user before overwriting existing rendition
                        NativeWindow win32_window = NativeWindow.FromHandle(parent_handle);
                        string message = "A rendition of this type already exists, overwrite it?";
                        // Replacing an existing OCR rendition requires a Yes from a modal dialog
                        // owned by the caller's window handle. The old rendition is deleted before
                        // the new one is created, and No leaves the existing rendition unchanged.
                        if (MessageBox.Show(win32_window, message, "", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                        {
                            rendition.Delete();
                            _debugLog.LogInfoNormalMessage("Overwriting existing rendition using new Adhoc OCR results");
                            rendition = renditions.NewRendition(ocr_path, rtRenditionType.rtOcr, "OCR Rendition attached by PriraTor");
                            // set notes field
                            if (!string.IsNullOrEmpty(options.NotesAttribute))
                            {
                                _debugLog.LogInfoNormalMessage("Assigning Adhoc OCR results to new rendition notes field");
                                rendition.Notes = options.AdhocOcrText + "\n\n";
                            }
                        }
                        else
                        {
                            _debugLog.LogInfoNormalMessage("Skipping this rendition");
                        }
                    }
                }
                else if (is_rendition)
                {
                    // In the third branch the document itself becomes a rendition, with its type
                    // chosen from the file extension by GetRenditionType.
                    record.RecRenditions.NewRendition(document_path, GetRenditionType(document_path), rendition_description);
                }
                else
                {
                    // In the last branch NotesMessage is appended on a new line and the existing
                    // notes are kept.
                    record.SetNotes(options.NotesMessage, nuNotesUpdateType.nuAppendWithNewLine);
                    _debugLog.LogInfoNormalMessage(string.Format("Notes updated with = {0}, Mode = nuAppendWithNewLine", options.NotesMessage));
                }

                // Delete the temporary file (OCR TXT file)
                if (File.Exists(ocr_path))
                {
                    // This runs after every branch, including the rendition branch that wrote the
                    // file.
                    _debugLog.LogInfoDetailMessage("Deleting temporary file: " + ocr_path);
                    File.Delete(ocr_path);
                }
            }
            catch (Exception ex)
            {
                _debugLog.LogException(ex);
            }
        }

        /// <summary>
        /// Maps the file extension to a rendition type, ignoring case because the extension is
        /// upper-cased first. "mail.eml" gives native mail, "doc.pdf" long-term storage, and
        /// "photo.jpeg" multimedia. Anything else, including ".tif" or a path with no extension (an
        /// empty extension string), gives the generic other type.
        /// </summary>
        private rtRenditionType GetRenditionType(string document_path)
        {

            string extension = Path.GetExtension(document_path).ToUpper();

            rtRenditionType rendition_type;

            switch (extension)
            {
                case ".EML":
                    _debugLog.LogInfoNormalMessage("Rendition Type: Native Mail");
                    rendition_type = rtRenditionType.rtNativeMail;
                    break;

                case ".PDF":
                    _debugLog.LogInfoNormalMessage("Rendition Type: Long Term Storage (PDF)");
                    rendition_type = rtRenditionType.rtLongevity;
                    break;

                case ".JPEG":
                case ".JPG":
                case ".GIF":
                case ".PNG":
                case ".BMP":
                    _debugLog.LogInfoNormalMessage("Rendition Type: Multimedia");
                    rendition_type = rtRenditionType.rtMultimedia;
                    break;

                default:
                    _debugLog.LogInfoNormalMessage("Rendition Type: Other");
                    rendition_type = rtRenditionType.rtOther1;
                    break;

            }

            return rendition_type;
        }

        /// <summary>
        /// Parses location_data into a sort name and a URI and looks the location up by URI when
        /// one greater than zero was found, or by sort name otherwise. It returns null when the
        /// lookup finds nothing or when the parse or lookup throws.
        /// </summary>
        private Location ExtractLocation(string location_data)
        {
            Location location = null;

            try
            {
                string sort_name = "";
                int location_uri = 0;
                CommonFunctions.GetInfoFromLocationString(location_data, out sort_name, out location_uri);
                if (location_uri > 0)
                {
                    _debugLog.LogInfoDetailMessage("Extracting Location by URI");
                    location = _database.GetLocation(location_uri);
                }
                else
                {
                    _debugLog.LogInfoDetailMessage("Extracting Location by Sort Name");
                    location = _database.GetLocation(sort_name);
                }
            }
            catch (Exception ex)
            {
                _debugLog.LogException(ex);
                location = null;
            }

            return location;
        }

        /// <summary>
        /// This creates a unique workflow, and allows a reference document to be attached
        /// 
        /// >> caution: the workflow templates can be embedded with user-defined fields and when this
        /// is the case the create workflow object will have its fields copied BUT ONLY AFTER Save() is called on the workflow
        /// </summary>
        private bool CreateWorkflowFromTemplate(string template_name, string workflow_title, Location next_action_assignee, Record reference_document, ref string error_message)
        {
            // Creates a workflow from a named template, referencing the given record, and saves it
            // before touching its activities, since template fields reach the workflow only after
            // Save. It then gives the assignee to each activity that is ready to start and has no
            // assignee. Returns false with a message when the template is missing, the save
            // reports an error or anything throws.
            bool success = false;
            error_message = "";
            try
            {
                WorkflowTemplate template = null;
                Workflow workflow = null;

                bool validation_success = true;

                // validation_success starts true, so the template lookup always runs; each later
                // stage runs only if the earlier ones succeeded.
                if (validation_success)
                {
                    template = _database.GetWorkflowTemplate(template_name);
                    if (template == null)
                    {
                        error_message = "Template name not found";
                        validation_success = false;
                    }
                }
                if (validation_success)
                {
                    workflow = template.NewWorkflow(reference_document);
                    if (string.IsNullOrEmpty(workflow_title))
                    {
                        _debugLog.LogInfoDetailMessage("Generating default title for workflow");
                        // A missing or empty title becomes the template name followed by the
                        // current short date and short time, separated by spaces and formatted for
                        // the current culture.
                        workflow_title = template_name + " " + DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString();
                    }
                    _debugLog.LogInfoNormalMessage("Creating workflow with title '" + workflow_title + "'");
                    workflow.Name = workflow_title;
                    // may require the save below to set extra fields defined in the template
                    workflow.Save();

                    // detect error during save process
                    if (workflow.ErrorCode != 0)
                    {
                        // Save reports failure through ErrorCode rather than throwing. A failed
                        // save returns false before any activity is assigned.
                        error_message = "Save workflow failed: " + workflow.ErrorMessage;
                        validation_success = false;
                    }
                }

                if (validation_success)
                {
                    // With a null assignee no activity is changed, and the call still succeeds
                    // once the workflow has been saved.
                    if (next_action_assignee != null)
                    {
                        for (int i = 0; i < workflow.ActivityCount; i++)
                        {
                            Activity act = workflow.GetActivity(i);
                            if (act.State == wasActivityStates.wasReadyToStart)
                            {
                                _debugLog.LogInfoNormalMessage("Activity '" + act.Name + "' is ready to start, assigned to = '" + act.AssignedTo?.FormattedName + "'");
                                // Activities that already have an assignee keep it. Each activity
                                // changed is saved on its own, and an error during those saves
                                // goes to the catch and returns false, although the workflow
                                // itself is already saved.
                                if (act.AssignedTo == null)
                                {
                                    _debugLog.LogInfoNormalMessage("Setting activitity assignee = '" + next_action_assignee.FormattedName + "'");
                                    act.AssignedTo = next_action_assignee;
                                    act.Save();
                                }
                            }
                        }
                    }

                    workflow = null;
                    template = null;
                }

                success = validation_success;
            }
            catch (Exception ex)
            {
                _debugLog.LogException(ex);
                error_message = ex.Message;
                success = false;
            }
            return success;
        }

        /// <summary>
        /// Returns one value per workflow linked to the record, in selection order, using
        /// GetWorkflowPropertyValue for each. A record with no workflows gives an empty list, while
        /// any exception gives null, so callers must handle both.
        /// </summary>
        private IEnumerable<string> GetRecordWorkflowValues(Record record, string property_name)
        {
            try
            {
                _debugLog.LogInfoNormalMessage("Lookup up workflows for record '" + record.Number + "'");
                Workflows workflows = _database.MakeWorkflows();
                // The selection is filled by Start before Count and Item are read.
                workflows.SelectByWorkflowRecords(record);
                workflows.Start();
                _debugLog.LogInfoNormalMessage(string.Format("Workflow count = {0}", workflows.Count));
                List<string> ret = new List<string>();
                for (int i = 0; i < workflows.Count; i++)
                {
                    ret.Add(GetWorkflowPropertyValue(workflows.Item(i), property_name));
                }
                return ret;
            }
            catch (Exception ex)
            {
                _debugLog.LogException(ex);
                return null;
            }
        }

        /// <summary>
        /// Reads one named value from a workflow. A null or empty name defaults to NAME, and the
        /// name is matched case-insensitively, so "jobnumber" returns JobNumber. Any other name
        /// goes to the generic object property lookup.
        /// </summary>
        private string GetWorkflowPropertyValue(Workflow workflow, string property_name)
        {
            if (string.IsNullOrEmpty(property_name))
            {
                property_name = "NAME";
            }

            _debugLog.LogInfoNormalMessage("Getting workflow property or field: " + property_name);

            switch (property_name.ToUpperInvariant())
            {
                case "NAME":
                    return workflow.Name;
                case "JOBNUMBER":
                    return workflow.JobNumber;
                default:
                    return GetObjectPropertyValue((IBaseObject)workflow, property_name);
            }
        }

        /// <summary>
        /// Get the current logged on user location on the trim server
        /// </summary>
        private string GetLoggedOnUser()
        {
            // Returns the user string built from the current database user's location, or an empty
            // string if anything throws.
            string user = "";

            try
            {
                user = CommonFunctions.GetUserString(LocationInfo.FromLocation(_database.CurrentUser));
            }
            catch (Exception ex)
            {
                _debugLog.LogException(ex);
            }

            return user;
        }


        /// <summary>
        /// Only checks that a workflow template with this name exists, using the same lookup as
        /// CreateWorkflowFromTemplate. On false the message is either "Template name not found" or
        /// the exception text.
        /// </summary>
        private bool ValidateWorkflowTemplate(string template_name, ref string error_message)
        {
            bool success = false;
            error_message = "";
            try
            {
                _debugLog.LogInfoNormalMessage("Getting workflow template by name '" + template_name + "'");

                WorkflowTemplate template = _database.GetWorkflowTemplate(template_name);
                if (template != null)
                {
                    _debugLog.LogInfoDetailMessage("Found workflow template");
                    success = true;
                }
                else
                {
                    error_message = "Template name not found";
                    success = false;
                }
            }
            catch (Exception ex)
            {
                _debugLog.LogException(ex);
                error_message = ex.Message;
                success = false;
            }
            return success;
        }


        /// <summary>
        /// Downloads a record's electronic document and returns its local path through
        /// document_path. It fails if the URI finds no record, the record is checked out, the
        /// record is not electronic, or the download reports an error. Checks run in that order and
        /// the first failure sets error_message.
        /// </summary>
        public bool ImportRecord(int record_uri, out string document_path, out string error_message)
        {
            bool success = false;

            document_path = "";
            error_message = "";
            try
            {
                bool validation_success = true;

                // This calls the database directly rather than the GetRecord wrapper, so a lookup
                // exception lands in this method's catch and produces the "Import Record failed"
                // message.
                Record record = _database.GetRecord(record_uri);
                if (validation_success && record == null)
                {
                    error_message = "Record URI not found.";
                    validation_success = false;
                }

                // validation_success is checked first in each test, which keeps record from being
                // dereferenced after the not-found case.
                if (validation_success && !String.IsNullOrEmpty(record.CheckedOutPath))
                {
                    error_message = "Unable to import file. The record is currently checked out.";
                    validation_success = false;
                }

                if (validation_success && !record.IsElectronic)
                {
                    error_message = "Only electronic files (TIF, PDF) can be imported.";
                    validation_success = false;
                }

                if (validation_success)
                {
                    _debugLog.LogInfoNormalMessage("Downloading file to temp path");
                    // The call is given the literal "%TEMP%" as the target folder, and the path it
                    // returns is the one passed back. Download failure is read from the record's
                    // error code, not from an exception.
                    document_path = record.GetDocument("%TEMP%", false, "", "");
                    if (record.ErrorCode != 0)
                    {
                        error_message = record.ErrorMessage;
                        validation_success = false;
                    }
                }

                success = validation_success;
            }
            catch (Exception ex)
            {
                _debugLog.LogException(ex);
                error_message = "Import Record failed - " + ex.Message;
                success = false;
            }
            return success;
        }

        /// <summary>
        /// Finds a record by its number, returning null both when no record matches and when the
        /// lookup throws, with the exception only logged.
        /// </summary>
        private Record GetRecord(string record_number)
        {
            Record data = null;
            try
            {
                data = _database.GetRecord(record_number);
            }
            catch (Exception ex)
            {
                _debugLog.LogException(ex);
            }
            return data;
        }

        /// <summary>
        /// Same as the string overload, but finds the record by its integer URI.
        /// </summary>
        private Record GetRecord(int record_uri)
        {
            Record data = null;
            try
            {
                data = _database.GetRecord(record_uri);
            }
            catch (Exception ex)
            {
                _debugLog.LogException(ex);
            }
            return data;
        }
    }
}
