/*
 * Lets a caller list the Records Manager databases in the SDK's Databases collection and hold one
 * connection at a time in _database, optionally opened as an impersonated login. Connect sets that
 * connection and Disconnect clears it; the record methods all go through it. ReplaceRecord,
 * AttachRendition and AttachVersion share one pattern: fetch the record by URI, refuse checked-out
 * records, run each later step only while a local proceed flag is still true, then Save and turn
 * the record into a RecordInfo. SDK failures are mostly read from ErrorCode and ErrorMessage after
 * each call, and exceptions are caught and turned into a false, Error or null result.
 */
using System;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using System.Windows.Forms;
using System.ServiceModel;
using Interop.TRIMSDK;
using System.Runtime.Remoting.Contexts;
using System.Runtime.InteropServices;
using System.ServiceModel.Channels;
using System.Threading;

namespace PriraTor.Connectors.HPRecordsManager.Library
{
    public partial class RecordsManagerClient : IRecordsManagerClient, IDisposable
    {

        /// <summary>
        /// Created once in the constructor; most methods write progress and failures through it,
        /// but the catch blocks of ReplaceRecord, AttachRendition, AttachVersion and CreateRecord
        /// only copy the exception text into error_message.
        /// </summary>
        private Logging_Class _debugLog;
        /// <summary>
        /// The single open connection, or null when none is held. Connect sets it, and may replace
        /// it with an impersonated copy, then sets it back to null if connecting fails. Disconnect
        /// also clears it. The record methods call it without a null check, so with no connection
        /// each one hits an exception that its own handler turns into a failure result.
        /// </summary>
        private Interop.TRIMSDK.Database _database;
        /// <summary>
        /// Holds the login given to Connect when impersonating. Disconnect resets it to an empty
        /// string, and nothing shown here reads it.
        /// </summary>
        private string _impersonatedLoginName;

        #region Constructor

        /// <summary>
        /// Only the logger is created here; no database is opened until Connect is called.
        /// </summary>
        public RecordsManagerClient() : base()
        {
            _debugLog = new Logging_Class();
        }

        #endregion

        #region Exposed methods

        /// <summary>
        /// Returns the names and identifiers of the Records Manager databases, through out parameters.
        /// </summary>
        /// <returns></returns>
        public bool GetDatabases(out string[] names, out string[] ids, out string error_message)
        {

            bool status = false;
            // The out parameters get empty values before any work starts, so a caller sees
            // zero-length arrays and an empty message even when the first SDK call throws.
            ids = new string[0];
            names = new string[0];
            error_message = "";

            try
            {
                _debugLog.LogInfoDetailMessage("Getting database names");

                // Connect creates the SDK's database collection the same way.
                foreach (Interop.TRIMSDK.Database database in new Interop.TRIMSDK.Databases())
                {
                    // Databases whose IsValid is false are skipped, so the result can be shorter
                    // than the collection or empty.
                    if (database.IsValid)
                    {
                        // Resize method will increase the size of the array by one
                        Array.Resize(ref ids, ids.Length + 1);
                        // Both arrays grow by one inside the same branch, so ids[i] and names[i]
                        // always describe the same database. With three valid databases, each
                        // array ends with length 3.
                        ids[ids.GetUpperBound(0)] = database.Id;
                        Array.Resize(ref names, names.Length + 1);
                        names[names.GetUpperBound(0)] = database.Name;
                    }
                }

                // Return success
                status = true;

            }
            catch (System.Exception ex)
            {
                _debugLog.LogErrorSevereMessage(ex.Message);
                // Resize reassigns the out arrays directly, so after an exception they still hold
                // the databases read before the failure, while the method returns false.
                error_message = ex.Message;
                return false;
            }

            return status;
        }

        /// <summary>
        /// Connects to the database.
        /// </summary>
        /// <param name="database_id">The database identifier.</param>
        /// <param name="impersonate_login">The impersonate login.</param>
        /// <param name="error_message">The error message.</param>
        /// <returns></returns>
        public bool Connect(string database_id, string impersonate_login, out string error_message)
        {
            // The message stays empty on success; each failure path below fills it before
            // returning false.
            error_message = "";

            try
            {
                // Clean up any active connection
                Disconnect();

                // Attempt to Connect to the database
                var databases = new Interop.TRIMSDK.Databases();
                // Ids match ignoring case under the current culture, so "ab1" finds a database
                // whose Id is "AB1". If two entries match, FirstOrDefault keeps the first. The
                // Disconnect call above has already dropped any earlier connection, so a miss
                // leaves the client with none.
                this._database = databases.Cast<Interop.TRIMSDK.Database>().FirstOrDefault(i => string.Equals(i.Id, database_id, StringComparison.CurrentCultureIgnoreCase));
                if (this._database == null)
                {
                    error_message = "Could not find Database Id " + database_id + ".";
                    _debugLog.LogWarnNormalMessage(error_message);
                    return false;
                }

                  _debugLog.LogInfoNormalMessage("Found Database ID = " + database_id);
               

                // Impersonate someone
                if (!string.IsNullOrEmpty(impersonate_login))
                {
                    _debugLog.LogInfoNormalMessage("Impersonating login '" + impersonate_login + "'");
                    // The impersonated database replaces the one just found, so the Connect call
                    // below and every later record call run as that login. An empty or null login
                    // skips this and connects as the current user.
                    this._database = _database.SpawnImpersonatedDatabase(impersonate_login);
                    _impersonatedLoginName = impersonate_login;
                }

                _debugLog.LogInfoNormalMessage("Attempting connection to database");
                _database.Connect();
                // The IsConnected check below runs after a fixed 100 ms pause, not directly after
                // Connect returns.
                System.Threading.Thread.Sleep(100);
                _debugLog.LogInfoDetailMessage("Verifying connection to database");
                // A false IsConnected is treated like an exception: the field goes back to null so
                // later calls do not use a half-open database.
                if (!_database.IsConnected)
                {
                    error_message = "Could not connect to the database.";
                    _debugLog.LogWarnSevereMessage(error_message);
                    _database = null;
                    return false;
                }
            }
            catch (Exception ex)
            {
                // The exception is logged in full, but only its Message reaches the caller.
                _debugLog.LogException(ex);
                error_message = ex.Message;
                _database = null;
                return false;
            }

            return true;
        }

       

        /// <summary>
        /// Disconnects from the database.
        /// </summary>
        public void Disconnect()
        {
            try
            {
                // With no connection this does nothing, so calling it twice, or before Connect, is
                // harmless.
                if (_database != null)
                {
                    if (_database.IsConnected)
                    {
                        _debugLog.LogInfoDetailMessage("Disconnecting Database");
                        this._database.Disconnect();
                    }

                    // Both fields are cleared even when IsConnected was already false. Any
                    // exception from the SDK is logged and swallowed, so Connect can call this
                    // without its own handling.
                    this._impersonatedLoginName = "";
                    this._database = null;
                }
            }
            catch (Exception ex)
            {
                _debugLog.LogException(ex);
            }
        }

        /// <summary>
        /// Indicates if the database is connected.
        /// </summary>
        /// <param name="database_id">The database identifier.</param>
        /// <returns>
        ///   <c>true</c> if [is database connected] [the specified database_id]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsDatabaseConnected(string database_id)
        {
            bool status = false;

            try
            {
                // Ids are compared ignoring case, for example "db1" against "DB1". When nothing is
                // connected or the id names a different database, the result is false and
                // IsConnected is never asked.
                if (_database != null && string.Compare(database_id, _database.Id, true) == 0)
                {
                    _debugLog.LogInfoDetailMessage("Checking if database is still connected");
                    status = (_database.IsConnected);
                }
            }
            catch (Exception ex)
            {
                _debugLog.LogException(ex);
                status = false;
            }

            return status;
        }
      
        /// <summary>
        /// Replaces the record with the specified file, overwriting the current document.
        /// </summary>
        /// <param name="record_info">The updated record info.</param>
        /// <returns></returns>
        public bool ReplaceRecord(string document_path, int record_uri, ref string error_message, out RecordInfo record_info)
        {
            bool status = false;

            record_info = null;
            // error_message is passed by ref, but whatever the caller put in it is overwritten
            // here.
            error_message = "";

            try
            {
                // Each step below runs only while proceed is still true. The first failure sets
                // the message and stops the rest, including Save and the building of record_info.
                bool proceed = true;

                // Get the record object
                Interop.TRIMSDK.Record trim_record = _database.GetRecord(record_uri);
                // A null record stops the chain here, so the later checks that read trim_record's
                // properties never dereference null.
                if (trim_record == null)
                {
                    error_message = "Record number not found";
                    proceed = false;
                }

                // If the record is checked out, we should bail out right now
                if (proceed && !String.IsNullOrEmpty(trim_record.CheckedOutPath))
                {
                    error_message = "This is currently checked out";
                    proceed = false;
                }

                // Paperdocs do not allow this option, they have no document.
                if (proceed && !trim_record.IsElectronic)
                {
                    error_message = "This option is not allowed for paperdocs";
                    proceed = false;
                }

                // We need to work out the file format from the current document with the record
                if (proceed)
                {
                    // The current document is written out to a temporary location only to learn
                    // whether it can be read. The copy is deleted before ErrorCode is checked, so
                    // it is removed even when the SDK reports an error.
                    string filename = trim_record.GetDocument("%TEMP%", true, "", "");

                    // we don't need the file, so let's delete it
                    if (File.Exists(filename))
                    {
                        _debugLog.LogInfoDetailMessage("Deleting temporary file: " + filename);
                        File.Delete(filename);
                    }

                    // The SDK reports this failure through ErrorCode rather than an exception, so
                    // the check has to come after the GetDocument call.
                    if (trim_record.ErrorCode != 0)
                    {
                        error_message = trim_record.ErrorMessage;
                        proceed = false;
                    }
                }

                // Check the file formats of the original and the new document
                // If we are switching formats, then report it in the log
                if (proceed)
                {
                    // A change of file type is only logged; it never stops the replace. For
                    // example "C:\\a\\report.DOCX" gives ".DOCX", then "DOCX", which matches an
                    // Extension of "docx" ignoring case, so nothing is logged. A path with no
                    // extension gives an empty string, which differs from any non-empty stored
                    // extension.
                    string check_ext = Path.GetExtension(document_path);
                    check_ext = check_ext.TrimStart('.');
                    if (String.Compare(trim_record.Extension, check_ext, true) != 0)
                    {
                        _debugLog.LogInfoNormalMessage("Your new document is changing the file type from " + trim_record.Extension.ToUpper() + " to " + check_ext.ToUpper());
                    }
                }
                
                _debugLog.LogTodoItemMessage("Add missing Notes/AdhocOCR code here");

               
                // Add the revised version
                if (proceed)
                {
                    _debugLog.LogInfoNormalMessage("Document.SetAsFile " + document_path);
                    InputDocument file = new InputDocument();
                    file.SetAsFile(document_path);

                    _debugLog.LogInfoNormalMessage("Executing Record.SetDocument");
                    // The second argument is false here, the same value AttachVersion passes when
                    // replace_existing is true.
                    if (!trim_record.SetDocument(file, false, false, ""))
                    {
                        error_message = trim_record.ErrorMessage;
                        proceed = false;
                    }
                }

                // Save the changes
                if (proceed)
                {
                    _debugLog.LogInfoNormalMessage("Executing Record.Save");
                    trim_record.Save();
                    // Save returns nothing to test, so success is judged by ErrorCode afterwards.
                    if (trim_record.ErrorCode != 0)
                    {
                        error_message = "Save failed - " + trim_record.ErrorMessage;
                        proceed = false;
                    }
                }

                // Create a returnable version of the record
                if (proceed)
                {
                    _debugLog.LogInfoNormalMessage("Parsing record info");
                    // record_info is built only after a successful save; on any failure it stays
                    // null.
                    record_info = RecordInfo.FromRecord(trim_record);
                }

                // status follows proceed, so true means every step above succeeded.
                status = proceed;

            }
            catch (Exception ex)
            {
                // An exception, including one from a null _database when nothing is connected,
                // becomes a false result with a prefixed message.
                error_message = "ReplaceRecord Exception: " + ex.Message;
                return false;
            }

            return status;
        }
      
        /// <summary>
        /// Adds a new rendition to the record.
        /// </summary>
        /// <param name="record_info">The updated record info.</param>
        /// <returns></returns>
        public bool AttachRendition(IntPtr parent_handle, 
                                    string document_path, 
                                    int record_uri,
                                    ApplyRecordNotesOptions notes_options,
                                    string rendition_description,
                                    ref string error_message, 
                                    out IRecordInfo record_info)
        {
            bool status = false;

            record_info = null;
            error_message = "";

            try
            {
                bool proceed = true;

                _debugLog.LogInfoNormalMessage("Getting record by URI = " + record_uri.ToString());
                // The lookup and the checked-out test below work as in ReplaceRecord. Unlike
                // ReplaceRecord, paper records are not refused here.
                Interop.TRIMSDK.Record trim_record = _database.GetRecord(record_uri);
                if (trim_record == null)
                {
                    error_message = "Could not get record with URI = " + record_uri.ToString();
                    proceed = false;
                }

                // If the record is checked out, we should bail out right now
                if (proceed && !String.IsNullOrEmpty(trim_record.CheckedOutPath))
                {
                    error_message = "This is currently checked out";
                    proceed = false;
                }


                // Attach the document as a rendition
                if (proceed)
                {
                    _debugLog.LogInfoNormalMessage("Applying record notes with rendition enabled");
                    // The rendition flag and description are handed to ApplyRecordNotes. Its
                    // result is not checked, so the only failure this step can report is the Save
                    // error that follows.
                    ApplyRecordNotes(parent_handle, document_path, trim_record, true, rendition_description, notes_options);

                    _debugLog.LogInfoNormalMessage("Saving record changes");
                    // Success is judged by ErrorCode after Save, not by a return value.
                    trim_record.Save();
                    if (trim_record.ErrorCode != 0)
                    {
                        error_message = "Save failed - " + trim_record.ErrorMessage;
                        proceed = false;
                    }
                }

                // Create a returnable version of the record
                if (proceed)
                {
                    _debugLog.LogInfoNormalMessage("Parsing record info");
                    record_info = RecordInfo.FromRecord(trim_record);
                }

                status = proceed;

            }
            catch (Exception ex)
            {
                error_message = "AttachRendition Exception: " + ex.Message;
                return false;
            }

            return status;
        }

        /// <summary>
        /// Adds a new version to the record.
        /// </summary>
        /// <param name="record_info">The record info.</param>
        /// <returns></returns>
        public bool AttachVersion(IntPtr parent_handle, 
                                  string document_path, 
                                  int record_uri, 
                                  ApplyRecordNotesOptions notes_options,
                                  bool replace_existing,
                                  ref string error_message, 
                                  out IRecordInfo record_info)
        {
            bool status = false;

            record_info = null;
            error_message = "";

            try
            {
                bool proceed = true;

                _debugLog.LogInfoNormalMessage("Getting record by URI = " + record_uri.ToString());
                Interop.TRIMSDK.Record trim_record = _database.GetRecord(record_uri);
                if (trim_record == null)
                {
                    error_message = "Could not get record with URI = " + record_uri.ToString();
                    proceed = false;
                }

                // If the record is checked out, we should bail out right now
                if (proceed && !String.IsNullOrEmpty(trim_record.CheckedOutPath))
                {
                    error_message = "This is currently checked out";
                    proceed = false;
                }

                // For paperdocs we do not need to do this check
                if (proceed && trim_record.IsElectronic)
                {
                    // We need to work out the file format from the current document with the record
                    string filename = trim_record.GetDocument("%TEMP%", true, "", "");

                    // we don't need the file, so let's delete it
                    if (File.Exists(filename))
                    {
                        _debugLog.LogInfoDetailMessage("Deleting temporary file: " + filename);
                        File.Delete(filename);
                    }

                    // This check, and the type comparison below it, runs only for electronic
                    // records. A paper record goes straight on to the notes and SetDocument steps.
                    if (trim_record.ErrorCode != 0)
                    {
                        error_message = "Get document failed - " + trim_record.ErrorMessage;
                        proceed = false;
                    }

                    // Check the file formats of the original and the new document
                    // If we are switching formats, then report it in the log
                    if (proceed)
                    {
                        // As in ReplaceRecord, a different extension is only logged. For example,
                        // a stored "pdf" and a new "x.docx" log a change from PDF to DOCX and the
                        // version is still attached.
                        string check_ext = Path.GetExtension(document_path);
                        check_ext = check_ext.TrimStart('.');
                        if (String.Compare(trim_record.Extension, check_ext, true) != 0)
                        {
                            _debugLog.LogInfoNormalMessage("Your new document is changing the file type from " + trim_record.Extension.ToUpper() + " to " + check_ext.ToUpper());
                        }
                    }
                }


                // Apply Record Notes Options
                if (proceed)
                {
                    _debugLog.LogInfoNormalMessage("Applying record notes");
                    // The notes step runs before the document is set, with rendition turned off
                    // and no description.
                    ApplyRecordNotes(parent_handle, document_path, trim_record, false, "", notes_options);

                    // Add the revised version
                    _debugLog.LogInfoNormalMessage("Document.SetAsFile " + document_path);
                    InputDocument file = new InputDocument();
                    file.SetAsFile(document_path);

                    _debugLog.LogInfoNormalMessage("Executing Record.SetDocument");
                    // replace_existing is inverted here. Passing true sends false, the same value
                    // ReplaceRecord uses; passing false sends true.
                    if (!trim_record.SetDocument(file, !replace_existing, false, ""))
                    {
                        error_message = trim_record.ErrorMessage;
                        proceed = false;
                    }
                }

                // Save the changes
                if (proceed)
                {
                    _debugLog.LogInfoNormalMessage("Executing Record.Save");
                    trim_record.Save();
                    if (trim_record.ErrorCode != 0)
                    {
                        error_message = "Save failed - " + trim_record.ErrorMessage;
                        proceed = false;
                    }
                }

                // Create a returnable version of the record
                if (proceed)
                {
                    _debugLog.LogInfoNormalMessage("Parsing record info");
                    record_info = RecordInfo.FromRecord(trim_record);
                }

                status = proceed;

            }
            catch (Exception ex)
            {
                error_message = "AttachVersion Exception: " + ex.Message;
                return false;
            }

            return status;

        }

    

        /// <summary>
        /// Creates a new Record, with various options
        /// </summary>
        /// <param name="record_info">The created record.</param>
        /// <returns></returns>
        public TrimActionResult CreateRecord(IntPtr parent_handle,
                                             string document_path,
                                             CreateRecordOptions options,
                                             bool show_ui,
                                             ref string error_message,
                                             out IRecordInfo record_info)
        {

            // The result starts as Success and changes only to Error on a failure or to Cancel
            // when the properties dialog is dismissed. Each failure also clears proceed, so the
            // later steps, Save included, are skipped.
            TrimActionResult status = TrimActionResult.Success;

            // Unlike the other methods, the message starts as null, and it stays null on success
            // and on Cancel.
            error_message = null;
            record_info = null;

            try
            {
                bool proceed = true;
                Interop.TRIMSDK.RecordType record_type = null;
                Interop.TRIMSDK.Record trim_record = null;
                Interop.TRIMSDK.Record parent_record = null;

                _debugLog.LogInfoNormalMessage(string.Format("Getting record type - {0}", options.RecordType));
                // The type name is resolved with the create filter. An unknown name fails before
                // any record object exists.
                record_type = GetRecordType(options.RecordType, rfRecordTypeFilter.rfAllForCreate);
                if (record_type == null)
                {
                    error_message = string.Format("An invalid record type '{0}' was specified.", options.RecordType);
                    status = TrimActionResult.Error;
                    proceed = false;
                }

                if (proceed)
                {
                    _debugLog.LogInfoNormalMessage("Creating record object");
                    // The new record exists only in memory until one of the Save calls below runs.
                    trim_record = _database.NewRecord(record_type);
                    if (trim_record == null)
                    {
                        error_message = "Unable to create new record object.";
                        status = TrimActionResult.Error;
                        proceed = false;
                    }
                }

                // Set Title
                if (proceed)
                {
                    // Title uses the file name without its folder or extension. For example
                    // "C:\\docs\\Q3 Budget.xlsx" gives "Q3 Budget". Otherwise, and always when no
                    // document path is given, DefaultTitle is used. An inherited TITLE further
                    // down overwrites either value.
                    if (options.DefaultTitleToFileName && !String.IsNullOrEmpty(document_path))
                    {
                        // If we were requested, just take the document name as an overriding title,
                        // Note, if we would populate any other fields from some 'mail merge' like markup,
                        // this code would need changing to take that into acount, and only default the
                        // title if it cannot generate one itself.
                        _debugLog.LogInfoNormalMessage("Setting record title to filename (no ext)");
                        trim_record.Title = Path.GetFileNameWithoutExtension(document_path);
                    }
                    else
                    {
                        _debugLog.LogInfoNormalMessage("Setting record title to default value");
                        trim_record.Title = options.DefaultTitle;
                    }
                }

                // Set Container
                if (proceed && !string.IsNullOrWhiteSpace(options.DefaultContainer))
                {
                    _debugLog.LogInfoNormalMessage(string.Format("Getting container - {0}", options.DefaultContainer));
                    // The container is looked up by its record number string. A name that finds no
                    // record fails the whole create instead of being skipped.
                    Interop.TRIMSDK.Record container = _database.GetRecord(options.DefaultContainer);
                    if (container != null)
                    {
                        trim_record.SetContainer(container, true);
                        _debugLog.LogInfoNormalMessage("Record Container set to = " + container.Number);
                    }
                    else
                    {
                        error_message = "Failed to set the default container";
                        status = TrimActionResult.Error;
                        proceed = false;
                    }
                }

                // Set Created date to match current date
                if (proceed)
                {

                    // The created date is today plus the current hour and minute, with seconds
                    // dropped; for example 14:37:52 becomes 14:37:00. Day, hour and minute come
                    // from one reading of the clock.
                    DateTime now = DateTime.Now;
                    // now.Date keeps the day and drops the time of day, so adding back only Hour
                    // and Minute gives a value with zero seconds and milliseconds.
                    DateTime current = now.Date;

                    // Move the hour and minutes forward
                    current = current.AddHours(now.Hour);
                    current = current.AddMinutes(now.Minute);

                    // Set the new date
                    trim_record.DateCreated = current;
                }

                // Populate the user fields
                if (proceed && !String.IsNullOrWhiteSpace(options.InField) && !String.IsNullOrWhiteSpace(options.UseValue))
                {
                    // The field value is set only when both InField and UseValue are non-blank;
                    // either one blank skips this step without an error.
                    FieldDefinition field_def = _database.GetFieldDefinition(options.InField);
                    if (field_def != null)
                    {
                        _debugLog.LogInfoNormalMessage("Settings custom field value");
                        trim_record.SetUserField(field_def, options.UseValue);
                    }
                    else
                    {
                        error_message = "Failed to find the field called " + options.InField;
                        status = TrimActionResult.Error;
                        proceed = false;
                    }
                }

                // Get a parent record, if we were asked.
                if (proceed && options.ParentRecordUri > 0)
                {
                    // A ParentRecordUri of zero or below means there is no parent. If the lookup
                    // returns null, the inherit and relationship steps below are skipped without
                    // any error.
                    _debugLog.LogInfoNormalMessage("Getting parent record, uri=" + options.ParentRecordUri.ToString());
                    parent_record = _database.GetRecord(options.ParentRecordUri);
                }

                // Inheritance needs a parent; without one, the names in InheritSDFValues are
                // ignored.
                if (proceed && !String.IsNullOrWhiteSpace(options.InheritSDFValues) && parent_record != null)
                {
                    _debugLog.LogInfoNormalMessage("Applying Inherited SDF values");
                    // Names are separated by "||", and empty pieces are dropped. For example
                    // "Author||Title||" gives "Author" and "Title", which the switch then reads as
                    // "AUTHOR" and "TITLE".
                    string[] list = options.InheritSDFValues.Split(new string[] { "||" }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string s in list)
                    {
                        // Matching uses the upper-case form, so the name is case-insensitive, but
                        // spacing must be exact. "retention schedule" matches while
                        // "RetentionSchedule" falls to the default case.
                        string field_name = s.ToUpper();
                        switch (field_name)
                        {
                            case "AUTHOR":
                                if (parent_record.AuthorLoc != null)
                                {
                                    _debugLog.LogInfoNormalMessage("Inheriting SDF value " + parent_record.AuthorLoc.FullFormattedName + " for field " + field_name + " from existing record " + parent_record.Number);
                                    trim_record.AuthorLoc = parent_record.AuthorLoc;
                                }

                                break;
                            case "CONTAINER":
                                if (parent_record.Container != null)
                                {
                                    _debugLog.LogInfoNormalMessage("Inheriting SDF value " + parent_record.Container.Number + " for field " + field_name + " from existing record " + parent_record.Number);
                                    trim_record.Container = parent_record.Container;
                                }
                                break;
                            // AUTHOR, CONTAINER and RETENTION SCHEDULE copy only when the parent
                            // has a value, so a null on the parent leaves the new record's current
                            // value in place. The container copied here replaces any
                            // DefaultContainer set earlier.
                            case "RETENTION SCHEDULE":
                                if (parent_record.RetSchedule != null)
                                {
                                    _debugLog.LogInfoNormalMessage("Inheriting SDF value " + parent_record.RetSchedule.Name + " for field " + field_name + " from existing record " + parent_record.Number);
                                    trim_record.RetSchedule = parent_record.RetSchedule;
                                }
                                break;
                            case "TITLE":
                                _debugLog.LogInfoNormalMessage("Inheriting SDF value " + parent_record.Title + " for field " + field_name + " from existing record " + parent_record.Number);
                                // TITLE is copied without a null test, and it overwrites the title
                                // chosen from the file name or DefaultTitle.
                                trim_record.Title = parent_record.Title;
                                break;
                            default:
                                {
                                    // An unsupported name marks the create as failed; the loop
                                    // keeps going, but the Save below is skipped.
                                    error_message = "Currently unsupported SDF field " + field_name;
                                    status = TrimActionResult.Error;
                                    proceed = false;
                                }
                                break;
                        }
                    }
                    if (proceed)
                    {
                        _debugLog.LogInfoNormalMessage("Saving inherited SDF values");
                        // This Save runs before the document, relationship and finalise steps. Its
                        // ErrorCode is not checked, and the later steps then work on a record that
                        // has already been saved once.
                        trim_record.Save();
                    }
                }
                
                
                if (proceed && !String.IsNullOrWhiteSpace(options.InheritUDFValues) && parent_record != null)
                {
                    _debugLog.LogInfoNormalMessage("Applying Inherited UDF values");
                    // UDF names use the same "||" format and are looked up in upper case; a field
                    // that is not found marks the create as failed and skips the Save that
                    // follows, but does not stop the loop.
                    string[] list = options.InheritUDFValues.Split(new string[] { "||" }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string s in list)
                    {
                        string user_field_name = s.ToUpper();
                        // The upper-cased name is what is looked up. For example "cost centre" is
                        // requested as "COST CENTRE".
                        FieldDefinition field_def = _database.GetFieldDefinition(user_field_name);
                        if (field_def != null)
                        {
                            _debugLog.LogInfoNormalMessage("Inheriting UDF value " + parent_record.GetUserField(field_def) + " for field " + user_field_name + " from existing record " + parent_record.Number);
                            // The parent's current value of each field is copied as returned by
                            // GetUserField.
                            trim_record.SetUserField(field_def, parent_record.GetUserField(field_def));
                        }
                        else
                        {
                            error_message = "Inherit UDF value failed, unable to find the field called " + user_field_name;
                            status = TrimActionResult.Error;
                            proceed = false;
                        }
                    }
                    if (proceed)
                    {
                        _debugLog.LogInfoNormalMessage("Saving inherited UDF values");
                        // As with the SDF Save above, this runs before the document is attached,
                        // and its ErrorCode is not checked.
                        trim_record.Save();
                    }
                }


                // Set Document
                if (proceed && !string.IsNullOrEmpty(document_path))
                {

                    _debugLog.LogInfoNormalMessage("Applying record notes");
                    ApplyRecordNotes(parent_handle, document_path, trim_record, false, "", options.RecordNotesOptions);

                    // The notes step above runs even when the file is missing. A path that names
                    // no existing file sets no document and reports no error, so the record is
                    // created without one.
                    if (File.Exists(document_path))
                    {
                        _debugLog.LogInfoNormalMessage("Setting document file");
                        InputDocument file = new InputDocument();
                        file.SetAsFile(document_path);
                        if (!trim_record.SetDocument(file, false, false, ""))
                        {
                            error_message = "Set document failed - " + trim_record.ErrorMessage;
                            status = TrimActionResult.Error;
                            proceed = false;
                        }
                    }

                 }

                // Attach a relationship
                if (proceed && parent_record != null)
                {
                    // Only RedactionOf and RelatedTo add a relationship; any other value attaches
                    // nothing before the ErrorCode check below.
                    switch (options.ParentRelationship)
                    {
                        case RelationshipType.RedactionOf: _debugLog.LogInfoNormalMessage("Applying Relationship between this redacted record and the original record");
                            trim_record.AttachRelationship(parent_record, Interop.TRIMSDK.rrRecordRelationship.rrRedactionOf);
                            break;
                        case RelationshipType.RelatedTo: _debugLog.LogInfoNormalMessage("Applying Relationship between this record and the original record");
                            trim_record.AttachRelationship(parent_record, Interop.TRIMSDK.rrRecordRelationship.rrIsRelatedTo);
                            break;
                    }
                    // ErrorCode is read after the switch, so it is checked even when no
                    // relationship was attached.
                    if (trim_record.ErrorCode != 0)
                    {
                        error_message = "Attach Relationship failed - " + trim_record.ErrorMessage;
                        status = TrimActionResult.Error;
                        proceed = false;
                    }
                }
                

                // Set as final, if requested
                if (proceed && options.MakeRecord)
                {
                    _debugLog.LogInfoNormalMessage("Finalising Record, retaining any prior versions");
                    // Finalising runs only when MakeRecord is set, and only after the document and
                    // relationship steps have succeeded.
                    trim_record.SetAsFinal(false);
                    if (trim_record.ErrorCode != 0)
                    {
                        error_message = "Finalising Record failed - " + trim_record.ErrorMessage;
                        status = TrimActionResult.Error;
                        proceed = false;
                    }
                }

                // Show PropertyUI, if requested
                if (proceed & show_ui)
                {
                    _debugLog.LogInfoNormalMessage("Showing record properties UI");
                    // The window handle is passed as a 32-bit value; on a 64-bit process a handle
                    // too large for int makes ToInt32 throw, which the catch below turns into
                    // Error. A false return from the dialog is treated as Cancel, not as an error.
                    if (!trim_record.PropertiesUI(parent_handle.ToInt32()))
                    {
                        // Cancel leaves error_message null and record_info null, and it skips the
                        // final Save.
                        status = TrimActionResult.Cancel;
                        proceed = false;
                    }
                }

                // Save the new object, if the UI was not cancelled, and we had no errors
                if (proceed)
                {
                    _debugLog.LogInfoNormalMessage("Saving record");
                    // This is the last Save. When neither inherit step ran, it is the only one, so
                    // no earlier step leaves anything stored.
                    trim_record.Save();
                    if (trim_record.ErrorCode != 0)
                    {
                        error_message = "Save failed - " + trim_record.ErrorMessage;
                        status = TrimActionResult.Error;
                        proceed = false;
                    }
                }

                // Create a returnable version of the record
                if (proceed)
                {
                    _debugLog.LogInfoNormalMessage("Parsing record info");
                    record_info = RecordInfo.FromRecord(trim_record);
                }


            }
            catch (Exception ex)
            {
                // Any exception, including a missing connection or a null options argument, gives
                // Error with a prefixed message; record_info stays null.
                error_message = "CreateRecord Exception: " + ex.Message;
                status = TrimActionResult.Error;
            }

            return status;
        
        }

        /// <summary>
        /// Gets a RecordInfo object for the record with the specified URI.
        /// </summary>
        /// <param name="record_uri"></param>
        /// <returns></returns>
        public IRecordInfo GetRecordInfoByUri(int record_uri)
        {

            RecordInfo record_info = null;

            try
            {
                // Any exception, including one caused by having no connection, is logged and gives
                // a null result instead of escaping to the caller.
                record_info = RecordInfo.FromRecord(this._database.GetRecord(record_uri));
            }
            catch (Exception ex)
            {
                _debugLog.LogException(ex);
            }

            return record_info;

        }

        /// <summary>
        /// Gets a RecordInfo object for the record with the specified number.
        /// </summary>
        /// <param name="record_number"></param>
        /// <returns></returns>
        public IRecordInfo GetRecordInfoByNumber(string record_number)
        {
            RecordInfo record_info = null;

            try
            {
                // Looks the record up by its number string instead of its URI. Failures are
                // handled the same way as in GetRecordInfoByUri.
                record_info = RecordInfo.FromRecord(this._database.GetRecord(record_number));
            }
            catch (Exception ex)
            {
                _debugLog.LogException(ex);
            }

            return record_info;

        }
     
        /// <summary>
        /// Gets the field value for the given record number and field. 
        /// </summary>
        /// <param name="record_number"></param>
        /// <param name="field_name"></param>
        /// <returns></returns>
        public string GetRecordFieldValue(string record_number, string field_name)
        {
            try
            {
                // A missing record is logged as a warning and gives null, the same result a caller
                // gets when an exception is thrown.
                Interop.TRIMSDK.Record trim_record = this._database.GetRecord(record_number);
                if (trim_record == null)
                {
                    _debugLog.LogWarnNormalMessage("Record not found: " + record_number);
                    return null;
                }

                // The field name is handed on as given; the value, or null when the lookup fails,
                // comes from GetRecordPropertyValue.
                return GetRecordPropertyValue(trim_record, field_name);

            }
            catch (Exception ex)
            {
                _debugLog.LogException(ex);
                return null;
            }
        }

        /// <summary>
        /// Optional handle to a window, used with the Connect method
        /// </summary>
        public virtual IntPtr HostWindowHandle
        {
            // This class supplies no window. Because the property is virtual, a subclass can
            // return a real handle instead of IntPtr.Zero.
            get { return IntPtr.Zero; }
        }

        #endregion

     

        #region IDisposable

        private bool _isDisposed;

        #endregion

    }

}
