/*
 * Drives the client's write operations end to end: creating records, uploading documents described
 * by field dictionaries, changing stored content, checking out and importing, setting user fields,
 * finding or creating containers and relating records. Each result is checked through the client's
 * own readers and also by inspecting the SDK Store and its Record objects directly. xUnit builds a
 * new instance per test, so each test gets its own connection, and the shared _error field holds
 * whatever message the last call wrote. Unique suffixes keep record numbers, titles and surnames
 * distinct, which the Single and in-use checks rely on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using PriraTor.Connectors.HPRecordsManager.Library;
using PriraTor.Connectors.HPRecordsManager.Library.Models;
using Client = PriraTor.Connectors.HPRecordsManager.Library.RecordsManagerClient;
using Sdk = Interop.TRIMSDK;

namespace RecordsManagerClient.Tests
{
    public class RecordJobTests : IDisposable
    {
        /// <summary>
        /// A fresh connection is opened for each test because xUnit creates a new class instance
        /// per test; Dispose closes it.
        /// </summary>
        private readonly Client _client = TestSupport.Connect();
        /// <summary>
        /// _error is passed by ref or out into the client calls and then used as the assertion
        /// message, so a failure shows the client's own explanation.
        /// </summary>
        private string _error = "";

        public void Dispose()
        {
            _client.Dispose();
        }

        #region helpers

        /// <summary>
        /// Takes alternating names and values, and a trailing name with no value is dropped because
        /// the loop needs a full pair; ("Title", "A", "Notes") yields only the Title entry.
        /// </summary>
        private static UploadFieldDictionary Fields(params string[] names_and_values)
        {
            var fields = new UploadFieldDictionary();
            for (int i = 0; i + 1 < names_and_values.Length; i += 2)
                fields.Add(new UploadFieldInfo { FieldName = names_and_values[i], Value = names_and_values[i + 1] });
            return fields;
        }

        private static string Unique(string prefix)
        {
            // Appends the first 8 hex digits of a new GUID, upper-cased, so values differ across
            // tests and runs.
            return prefix + Guid.NewGuid().ToString("N").Substring(0, 8).ToUpperInvariant();
        }

        // A new record of the type, holding the file when a name is given.
        private IRecordInfo NewRecord(string record_type, string file_name = null, string content = "")
        {
            IRecordInfo record_info;
            // With no file name the path is null and the record holds no document, as is done here
            // for folders and paper files.
            string path = file_name == null ? null : TestSupport.WriteFile(file_name, content);
            var options = new CreateRecordOptions { RecordType = record_type, DefaultTitleToFileName = true };
            Assert.Equal(TrimActionResult.Success, _client.CreateRecord(IntPtr.Zero, path, options, false, ref _error, out record_info));
            return record_info;
        }

        private IRecordInfo Upload(UploadFieldDictionary fields, bool create_missing_containers = false, bool latest_file_part_when_closed = false)
        {
            IRecordInfo record_info;
            // Every upload writes the same temporary file name. The client's out message replaces
            // _error on each call, so tests read it right afterwards, and a failed upload returns
            // null.
            string path = TestSupport.WriteFile("upload.txt", "uploaded content");
            _client.UploadDocument(path, fields, "Folder", create_missing_containers, true, latest_file_part_when_closed, out _error, out record_info);
            return record_info;
        }

        private static string[] StoredRevisions(int uri)
        {
            // Decodes each stored revision as UTF-8 in stored order, so tests compare revision
            // text directly.
            return TestSupport.StoredRecord(uri).Revisions.Select(d => System.Text.Encoding.UTF8.GetString(d.Content)).ToArray();
        }

        #endregion

        #region CreateRecord

        [Fact]
        public void CreateRecordMakesAFinalDocumentFromTheFile()
        {
            IRecordInfo record_info;
            // DefaultTitleToFileName turns "Invoice 42.txt" into the title "Invoice 42". InField
            // and UseValue set one user field, and with MakeRecord the stored record ends up
            // finalised.
            string path = TestSupport.WriteFile("Invoice 42.txt", "invoice"), folder = NewRecord("Folder").Number;
            var options = new CreateRecordOptions
            {
                RecordType = "Document", DefaultTitleToFileName = true, DefaultContainer = folder,
                InField = "Project Code", UseValue = "GAMMA", MakeRecord = true
            };

            Assert.Equal(TrimActionResult.Success, _client.CreateRecord(IntPtr.Zero, path, options, false, ref _error, out record_info));
            Assert.Equal("Invoice 42", record_info.Title);
            Assert.True(record_info.IsElectronic);
            Assert.Equal(folder, _client.GetRecordFieldValue(record_info.Number, "Container"));
            Assert.Equal("GAMMA", _client.GetRecordFieldValue(record_info.Number, "Project Code"));
            Assert.True(TestSupport.StoredRecord(record_info.Uri).IsFinalized);
            Assert.Equal(new[] { "invoice" }, StoredRevisions(record_info.Uri));
        }

        [Fact]
        public void CreateRecordInheritsFromItsParentAndRelatesToIt()
        {
            // The parent gets a title, an author and a Page Count user field so each inherited
            // value can be checked. InheritSDFValues lists standard fields separated by "||", and
            // InheritUDFValues names user fields.
            IRecordInfo record_info, parent = Upload(Fields("Title", "Parent " + Unique(""), "AuthorLoc", "Jones, Mary -lu 2"));
            Assert.True(_client.SetRecordCustomFields(new[] { new CustomField { Name = "Page Count", Type = "Integer", Value = "12" } }, parent.Number, ref _error), _error);
            var options = new CreateRecordOptions
            {
                RecordType = "Document", ParentRecordUri = parent.Uri, InheritSDFValues = "AUTHOR||TITLE",
                InheritUDFValues = "Page Count", ParentRelationship = RelationshipType.RelatedTo
            };

            // With a null path the new record holds no document. It takes the parent's title and
            // author, copies Page Count, and is linked back with an is-related-to relationship.
            Assert.Equal(TrimActionResult.Success, _client.CreateRecord(IntPtr.Zero, null, options, false, ref _error, out record_info));
            Assert.Equal(parent.Title, record_info.Title);
            Assert.Equal("12", _client.GetRecordFieldValue(record_info.Number, "Page Count"));
            var stored = TestSupport.StoredRecord(record_info.Uri);
            Assert.Equal(2, stored.AuthorLoc.Uri);
            Assert.Contains(stored.Relationships, r => r.Key == Sdk.rrRecordRelationship.rrIsRelatedTo && r.Value.Uri == parent.Uri);

            // An unsupported field in the inherit list fails the whole call with a message naming
            // it, and the unchanged count shows no partial record was stored.
            int stored_count = Sdk.Store.Instance.All<Sdk.Record>().Count();
            options.InheritSDFValues = "TITLE||COLOUR";
            Assert.Equal(TrimActionResult.Error, _client.CreateRecord(IntPtr.Zero, null, options, false, ref _error, out record_info));
            Assert.Equal("Currently unsupported SDF field COLOUR", _error);
            Assert.Equal(stored_count, Sdk.Store.Instance.All<Sdk.Record>().Count());
        }

        [Fact]
        public void CreateRecordReportsAnInvalidTypeOrMissingContainer()
        {
            IRecordInfo record_info;

            // An unknown record type fails with a message naming it. An unresolvable default
            // container also fails and leaves record_info null.
            Assert.Equal(TrimActionResult.Error, _client.CreateRecord(IntPtr.Zero, null, new CreateRecordOptions { RecordType = "Memo" }, false, ref _error, out record_info));
            Assert.Equal("An invalid record type 'Memo' was specified.", _error);

            var options = new CreateRecordOptions { RecordType = "Document", DefaultContainer = "F999" };
            Assert.Equal(TrimActionResult.Error, _client.CreateRecord(IntPtr.Zero, null, options, false, ref _error, out record_info));
            Assert.Equal("Failed to set the default container", _error);
            Assert.Null(record_info);
        }

        #endregion

        #region UploadDocument

        [Fact]
        public void UploadDocumentFilesANewRecordWithItsFields()
        {
            // One upload covers most field kinds. Multi-value fields use "|||" between entries and
            // "||" between parts: AuthorLoc lists location 2 and then a new person built from
            // SURNAME, GIVENNAMES and TYPE. Record Access Controls gives access type, setting and
            // location, and Record Action gives action and location followed by three zero values.
            string number = Unique("UP-"), folder = NewRecord("Folder").Number, alternative = NewRecord("Folder").Number;
            string surname = Unique("Newman");
            string tr5_folder = Path.Combine(Path.GetTempPath(), "rmc-tests", Unique("tr5"));
            var fields = Fields(
                "Title", "Quarterly report", "Record Type", "Document", "Record Number Pattern", number, "Container", folder,
                "AuthorLoc", "Jones, Mary -lu 2|||SURNAME||" + surname + "||GIVENNAMES||Ann||TYPE||Person",
                "Classification", "Finance - Budgets", "Retention Schedule", "Keep 7 years", "Security Level", "In Confidence",
                "Security Caveat", "Legal|||Medical", "Record Access Controls", "ViewDocument||Private||Jones, Mary -lu 2",
                "Record Action", "Sign Off || Jones, Mary -lu 2 || 0 || 0 || 0", "Record Is Related To", "D3",
                "Alternative Container", alternative, "Date Created", "15032024", "Notes", "Uploaded by test",
                "Finalise Record", "Yes", "TR5 Output Path", tr5_folder, "TR5 File Name", "reference");
            // User fields are marked with isUserCustom and carry their type in SelectedType; the
            // Boolean "Y" reads back as "True".
            fields.Add(new UploadFieldInfo { FieldName = "Reviewed", SelectedType = "Boolean", Value = "Y", isUserCustom = true });
            IRecordInfo record_info = Upload(fields);

            Assert.True(record_info != null, _error);
            Assert.Equal(number, record_info.Number);
            Assert.Equal("Quarterly report", record_info.Title);
            Assert.Equal(folder, _client.GetRecordFieldValue(number, "Container"));
            // Date Created is entered as day, month, year digits and reads back in yyyy-MM-dd
            // HH:mm:ss form.
            Assert.Equal("2024-03-15 00:00:00", _client.GetRecordFieldValue(number, "Date Created"));
            Assert.Equal("Uploaded by test", _client.GetRecordFieldValue(number, "Notes"));
            Assert.Equal("True", _client.GetRecordFieldValue(number, "Reviewed"));
            Assert.Equal(new[] { "uploaded content" }, StoredRevisions(record_info.Uri));

            var stored = TestSupport.StoredRecord(record_info.Uri);
            // Authors are picked out of RecLocations by contact subtype, in stored order. The
            // first is location 2, and the second is a newly created location with the unique
            // surname and a uri above 5.
            var authors = Enumerable.Range(0, stored.RecLocations.Count).Select(stored.RecLocations.Item)
                .Where(l => l.SubType == Sdk.ctContactType.ctAuthor).Select(l => l.Location).ToList();
            Assert.Equal(2, authors[0].Uri);
            Assert.True(authors[1].Surname == surname && authors[1].Uri > 5);
            Assert.Equal(("Finance - Budgets", "Keep 7 years", "In Confidence", alternative), (stored.Classification.Title, stored.RetSchedule.Name, stored.SecLevel.Name, stored.AltContainer.Number));
            Assert.Equal(new[] { "Legal", "Medical" }, stored.Caveats.Select(c => c.Name));
            // Access controls are stored per access type as a setting paired with the location uri
            // in string form.
            Assert.Equal(new KeyValuePair<Sdk.asAccessControlSettings, string>(Sdk.asAccessControlSettings.asPrivate, "2"), stored.AccessControls[Sdk.dxRecordAccess.dxViewDocument]);
            Assert.Contains(stored.Actions, a => a.Key.ActionName == "Sign Off" && a.Value.Uri == 2);
            Assert.Contains(stored.Relationships, r => r.Key == Sdk.rrRecordRelationship.rrIsRelatedTo && r.Value.Number == "D3");
            Assert.True(stored.IsFinalized);
            // TR5 Output Path and TR5 File Name make the upload write reference.tr5 into the
            // folder, and it contains a Number= line for the new record.
            Assert.Contains("Number=" + number, File.ReadAllText(Path.Combine(tr5_folder, "reference.tr5")));
        }

        [Fact]
        public void UploadDocumentFindsOrCreatesItsContainer()
        {
            // The container barcode must encode this database's id 45 and the folder's uri to
            // resolve.
            IRecordInfo folder = NewRecord("Folder"), by_barcode = Upload(Fields("Container Barcode", BarcodeUtil.EncodeValue("R", "45", folder.Uri)));
            Assert.True(by_barcode != null, _error);
            Assert.Equal(folder.Number, _client.GetRecordFieldValue(by_barcode.Number, "Container"));

            string title = "Upload box " + Unique("");
            // With creation allowed, "type||title" under Container New creates the folder on the
            // first upload and finds it on the second, so one record has that title and both
            // documents share the same container object. Without creation, a title that does not
            // exist fails with the match count in the message.
            IRecordInfo first = Upload(Fields("Container New", "Folder||" + title), true);
            Assert.True(first != null, _error);
            IRecordInfo second = Upload(Fields("Container New", "Folder||" + title), true);
            Assert.True(second != null, _error);

            var container = TestSupport.StoredRecord(first.Uri).Container;
            Assert.Equal(title, container.Title);
            Assert.Same(container, TestSupport.StoredRecord(second.Uri).Container);
            Assert.Single(Sdk.Store.Instance.All<Sdk.Record>(), r => r.Title == title);

            Assert.Null(Upload(Fields("Container New", "Folder||Missing " + title), false));
            Assert.Equal("Search by container title 'Missing " + title + "' found 0 results", _error);
        }

        [Fact]
        public void UploadDocumentIntoAClosedPartGoesToTheLatestPartWhenAsked()
        {
            // F6's documents go to F7 when latest_file_part_when_closed is set; otherwise they
            // stay in F6 as given.
            IRecordInfo latest = Upload(Fields("Container", "F6"), false, true), given = Upload(Fields("Container", "F6"));

            Assert.True(latest != null && given != null, _error);
            Assert.Equal("F7", _client.GetRecordFieldValue(latest.Number, "Container"));
            Assert.Equal("F6", _client.GetRecordFieldValue(given.Number, "Container"));
        }

        [Fact]
        public void UploadDocumentRunsWorkflowsAndRemovesTheRecordWhenOneFails()
        {
            // Attach To Workflow names an existing workflow by job number. Workflow Template is
            // "template||name||location uri", which creates a workflow whose first activity goes
            // to location 1; its second activity goes to location 2.
            IRecordInfo record_info = Upload(Fields("Attach To Workflow", "WF1", "Workflow Template", "Approval||Approval of upload||1"));

            Assert.True(record_info != null, _error);
            var record = TestSupport.StoredRecord(record_info.Uri);
            var workflows = Sdk.Store.Instance.All<Sdk.Workflow>().Where(w => w.WkfDocuments.Items.Contains(record)).ToList();
            Assert.Contains(workflows, w => w.JobNumber == "WF1");
            var created = workflows.Single(w => w.Name == "Approval of upload");
            Assert.Equal(1, created.GetActivity(0).AssignedTo.Uri);
            Assert.Equal(2, created.GetActivity(1).AssignedTo.Uri);

            // When a workflow step fails, the record already created is removed: record_info still
            // carries its uri, but the store no longer holds it.
            record_info = Upload(Fields("Attach To Workflow", "WF99"));
            Assert.Equal("Unable to attach document to workflow. Workflow WF99 does not exist", _error);
            Assert.Null(TestSupport.StoredRecord(record_info.Uri));

            record_info = Upload(Fields("Workflow Template", "Unknown template"));
            Assert.Equal("Template name not found", _error);
            Assert.Null(TestSupport.StoredRecord(record_info.Uri));
        }

        [Fact]
        public void UploadDocumentResolvesSearchedLocationsOrRefusesThem()
        {
            // A searched location is given as "||"-separated name and value pairs. The existing
            // matching location is used, here as the current location.
            IRecordInfo record_info = Upload(Fields("AutoLoc", "TYPE||Person||SURNAME||Jones||GIVENNAMES||Mary||CONTACTTYPE||Current"));
            Assert.True(record_info != null, _error);
            var stored = TestSupport.StoredRecord(record_info.Uri);
            Assert.Equal(2, Enumerable.Range(0, stored.RecLocations.Count).Select(stored.RecLocations.Item).Single(l => l.RecLocType == Sdk.rlRecordLocationType.rlCurrent).Location.Uri);

            string nameless = "TYPE||Person||SURNAME||||GIVENNAMES||" + Unique("Ann");
            // An empty surname cannot be resolved, and the message names the field and the entry.
            // A trailing CONTACTTYPE without a value fails with the raw array-bounds message,
            // under the same standard-fields prefix.
            Assert.Null(Upload(Fields("AuthorLoc", nameless)));
            Assert.Equal("Set record standard fields failed - Unresolved AuthorLoc location " + nameless, _error);
            Assert.Null(Upload(Fields("AutoLoc", "TYPE||Person||SURNAME||Jones||GIVENNAMES||Mary||CONTACTTYPE")));
            Assert.Equal("Set record standard fields failed - Index was outside the bounds of the array.", _error);
        }

        [Fact]
        public void UploadDocumentRefusesATakenRecordNumber()
        {
            // A Record Number Pattern equal to an existing number is refused with a message
            // quoting it.
            Assert.Null(Upload(Fields("Record Number Pattern", "D3")));
            Assert.Equal("Record number 'D3' is already in use.", _error);
        }

        #endregion

        #region Changing the document

        [Fact]
        public void UploadRevisionAddsOrReplacesTheCurrentRevision()
        {
            IRecordInfo record = NewRecord("Document", "draft.txt", "first");
            IRecordInfo record_info;

            // The fourth argument chooses between adding a revision (false) and replacing the
            // current one (true), so "second" is replaced by "third" while "first" stays. The
            // title remains the file name without its extension.
            Assert.True(_client.UploadRevision(TestSupport.WriteFile("draft.txt", "second"), Fields(), record.Uri, false, "Folder", false, true, false, out _error, out record_info), _error);
            Assert.Equal(new[] { "first", "second" }, StoredRevisions(record.Uri));

            Assert.True(_client.UploadRevision(TestSupport.WriteFile("draft.txt", "third"), Fields(), record.Uri, true, "Folder", false, true, false, out _error, out record_info), _error);
            Assert.Equal(new[] { "first", "third" }, StoredRevisions(record.Uri));
            Assert.Equal("draft", record_info.Title);
        }

        [Fact]
        public void ReplaceRecordOverwritesTheDocument()
        {
            IRecordInfo record = NewRecord("Document", "scan.txt", "old");
            RecordInfo record_info;

            // Replacing overwrites the only revision, takes the new file's extension and leaves no
            // checkout path.
            Assert.True(_client.ReplaceRecord(TestSupport.WriteFile("scan.pdf", "new"), record.Uri, ref _error, out record_info), _error);
            Assert.Equal("pdf", record_info.Extension);
            Assert.Equal("", record_info.CheckedOutPath);
            Assert.Equal(new[] { "new" }, StoredRevisions(record.Uri));
        }

        [Fact]
        public void AttachVersionAddsOrReplacesTheDocumentWithItsNotes()
        {
            IRecordInfo record = NewRecord("Document", "plan.txt", "v1");
            IRecordInfo record_info;
            var notes = new ApplyRecordNotesOptions { NotesMessage = "Second version" };

            // The notes message is written to the Notes field. As with UploadRevision, the boolean
            // chooses between adding a version and replacing the latest one.
            Assert.True(_client.AttachVersion(IntPtr.Zero, TestSupport.WriteFile("plan.txt", "v2"), record.Uri, notes, false, ref _error, out record_info), _error);
            Assert.Equal(new[] { "v1", "v2" }, StoredRevisions(record.Uri));
            Assert.Equal("Second version", _client.GetRecordFieldValue(record.Number, "Notes"));

            Assert.True(_client.AttachVersion(IntPtr.Zero, TestSupport.WriteFile("plan.txt", "v3"), record.Uri, notes, true, ref _error, out record_info), _error);
            Assert.Equal(new[] { "v1", "v3" }, StoredRevisions(record.Uri));
        }

        [Fact]
        public void AttachRenditionAddsALongTermStorageRenditionForAPdf()
        {
            IRecordInfo record = NewRecord("Document", "letter.txt", "letter");
            IRecordInfo record_info;

            // The rendition is stored with the long-term storage type, the given description and
            // the file's extension, and the revisions stay untouched. A later version attached
            // with OCR options adds an OCR rendition after it.
            Assert.True(_client.AttachRendition(IntPtr.Zero, TestSupport.WriteFile("letter.pdf", "pdf"), record.Uri, new ApplyRecordNotesOptions(), "Archive copy", ref _error, out record_info), _error);
            var rendition = TestSupport.StoredRecord(record.Uri).RecRenditions.Item(0);
            Assert.Equal(Sdk.rtRenditionType.rtLongevity, rendition.RenditionType);
            Assert.Equal(("Archive copy", "pdf"), (rendition.Description, rendition.Extension));
            Assert.Equal(new[] { "letter" }, StoredRevisions(record.Uri));

            var ocr = new ApplyRecordNotesOptions { AdhocOcrWasPerformed = true, UseOcrFile = true, AdhocOcrText = "scanned text" };
            Assert.True(_client.AttachVersion(IntPtr.Zero, TestSupport.WriteFile("letter.txt", "scanned"), record.Uri, ocr, false, ref _error, out record_info), _error);
            var renditions = TestSupport.StoredRecord(record.Uri).RecRenditions;
            Assert.Equal(new[] { Sdk.rtRenditionType.rtLongevity, Sdk.rtRenditionType.rtOcr }, Enumerable.Range(0, renditions.Count).Select(i => renditions.Item(i).RenditionType).ToArray());
        }

        [Fact]
        public void DocumentChangesRefusePaperCheckedOutAndUnknownRecords()
        {
            IRecordInfo paper = NewRecord("Paper File");
            IRecordInfo checked_out = NewRecord("Document", "busy.txt", "busy");
            string path = TestSupport.WriteFile("new.txt", "new"), checkout_path = "";
            RecordInfo replaced;
            IRecordInfo record_info;
            var notes = new ApplyRecordNotesOptions();
            // Asserts that the call failed and left exactly the expected message in _error.
            void Refused(bool done, string expected) { Assert.False(done); Assert.Equal(expected, _error); }
            Assert.True(_client.CheckOutDocument(checked_out.Uri, ref checkout_path, ref _error), _error);

            // Each operation words its refusals in its own way, so ReplaceRecord and AttachVersion
            // give different messages for paper records and unknown uris.
            Refused(_client.ReplaceRecord(path, paper.Uri, ref _error, out replaced), "This option is not allowed for paperdocs");
            Refused(_client.AttachVersion(IntPtr.Zero, path, paper.Uri, notes, false, ref _error, out record_info), "Records of type Paper File cannot hold an electronic document.");
            Refused(_client.ReplaceRecord(path, checked_out.Uri, ref _error, out replaced), "This is currently checked out");
            Refused(_client.AttachVersion(IntPtr.Zero, path, checked_out.Uri, notes, false, ref _error, out record_info), "This is currently checked out");
            Refused(_client.AttachRendition(IntPtr.Zero, path, checked_out.Uri, notes, "", ref _error, out record_info), "This is currently checked out");
            Refused(_client.ReplaceRecord(path, 99999, ref _error, out replaced), "Record number not found");
            Refused(_client.AttachVersion(IntPtr.Zero, path, 99999, notes, false, ref _error, out record_info), "Could not get record with URI = 99999");
            Refused(_client.AttachRendition(IntPtr.Zero, path, 99999, notes, "", ref _error, out record_info), "Could not get record with URI = 99999");
        }

        #endregion

        #region CheckOutDocument and ImportRecord

        [Fact]
        public void CheckOutDocumentAndImportRecordGiveTheStoredContent()
        {
            IRecordInfo record = NewRecord("Document", "minutes.txt", "minutes of the meeting");
            string document_path, checkout_path = "";

            // ImportRecord copies the content to a file without checking the record out, whereas
            // CheckOutDocument stores the returned path as CheckedOutPath.
            Assert.True(_client.ImportRecord(record.Uri, out document_path, out _error), _error);
            Assert.Equal("minutes of the meeting", File.ReadAllText(document_path));
            Assert.Equal("", _client.GetRecordInfoByUri(record.Uri).CheckedOutPath);

            Assert.True(_client.CheckOutDocument(record.Uri, ref checkout_path, ref _error), _error);
            Assert.Equal("minutes of the meeting", File.ReadAllText(checkout_path));
            Assert.Equal(checkout_path, _client.GetRecordInfoByUri(record.Uri).CheckedOutPath);
        }

        [Fact]
        public void CheckOutAndImportRefuseContainersCheckedOutAndPaperRecords()
        {
            IRecordInfo record = NewRecord("Document", "held.txt", "held");
            IRecordInfo paper = NewRecord("Paper File");
            string document_path, checkout_path = "";

            void Refused(bool done, string expected) { Assert.False(done); Assert.Equal(expected, _error); }

            // Uri 1 is container F1, which cannot be checked out. A second checkout and an import
            // of a checked-out record are both refused, and so is importing a paper record.
            Refused(_client.CheckOutDocument(1, ref checkout_path, ref _error), "Record must not be a container");
            Assert.True(_client.CheckOutDocument(record.Uri, ref checkout_path, ref _error), _error);
            Refused(_client.CheckOutDocument(record.Uri, ref checkout_path, ref _error), "Record is currently checked out.");
            Refused(_client.ImportRecord(record.Uri, out document_path, out _error), "Unable to import file. The record is currently checked out.");
            Refused(_client.ImportRecord(paper.Uri, out document_path, out _error), "Only electronic files (TIF, PDF) can be imported.");
        }

        #endregion

        #region Fields, containers and relationships

        [Fact]
        public void SetRecordCustomFieldsStoresTypedValues()
        {
            IRecordInfo record = NewRecord("Document", "typed.txt", "typed");
            string folder = NewRecord("Folder").Number;
            // Type decides how Value is read: "Yes" for Boolean, day, month, year digits for Date,
            // a location string for Location, and a record number for RecordNumber, which here
            // sets the standard Container field.
            var fields = new[]
            {
                new CustomField { Name = "Reviewed", Type = "Boolean", Value = "Yes" },
                new CustomField { Name = "Review Date", Type = "Date", Value = "01022024" },
                new CustomField { Name = "Project Code", Type = "String", Value = "OMEGA" },
                new CustomField { Name = "Case Officer", Type = "Location", Value = "Jones, Mary -lu 2" },
                new CustomField { Name = "Container", Type = "RecordNumber", Value = folder },
            };

            Assert.True(_client.SetRecordCustomFields(fields, record.Number, ref _error), _error);
            Assert.Equal("True", _client.GetRecordFieldValue(record.Number, "Reviewed"));
            Assert.Equal("2024-02-01 00:00:00", _client.GetRecordFieldValue(record.Number, "Review Date"));
            Assert.Equal("OMEGA", _client.GetRecordFieldValue(record.Number, "Project Code"));
            Assert.Equal("Jones, Mary -lu 2", _client.GetRecordFieldValue(record.Number, "Case Officer"));
            Assert.Equal(folder, _client.GetRecordFieldValue(record.Number, "Container"));

            var unknown = new[] { new CustomField { Name = "Shoe Size", Type = "String", Value = "9" } };
            // An unknown name fails, and the message prefixes the operation to the underlying
            // cause.
            Assert.False(_client.SetRecordCustomFields(unknown, record.Number, ref _error));
            Assert.Equal("Set record custom fields failed - Invalid attribute or property detected - Shoe Size", _error);
        }

        [Fact]
        public void GetOrCreateUploadContainerFindsOrCreatesTheContainer()
        {
            string title = "Intake box " + Unique("");

            IRecordInfo folder = NewRecord("Folder");
            string barcode = BarcodeUtil.EncodeValue("R", "45", folder.Uri);
            // A container found by barcode also gets the other fields in the dictionary applied,
            // here its retention schedule.
            Assert.True(_client.GetOrCreateUploadContainer(Fields("Container Barcode", barcode, "Retention Schedule", "Keep permanently"), "Folder", false, ref _error), _error);
            Assert.Equal("Keep permanently", TestSupport.StoredRecord(folder.Uri).RetSchedule.Name);

            // The boolean allows a missing container to be created; the second call finds the new
            // one without that permission, so only one folder has this title.
            Assert.True(_client.GetOrCreateUploadContainer(Fields("Container New", "Folder||" + title), "Folder", true, ref _error), _error);
            Assert.True(_client.GetOrCreateUploadContainer(Fields("Container New", "Folder||" + title), "Folder", false, ref _error), _error);
            Assert.Single(Sdk.Store.Instance.All<Sdk.Record>(), r => r.Title == title && r.RecordType.Name == "Folder");

            // Barcode validation failures are reported with a prefix naming the field. A
            // well-formed barcode for a uri that does not exist also fails.
            Assert.False(_client.GetOrCreateUploadContainer(Fields("Container Barcode", "L450000002"), "Folder", false, ref _error));
            Assert.Equal("Container Barcode value failed validation - The barcode type 'L' is invalid - 'R' is required", _error);
            Assert.False(_client.GetOrCreateUploadContainer(Fields("Container Barcode", BarcodeUtil.EncodeValue("R", "45", 99999)), "Folder", false, ref _error));
        }

        [Fact]
        public void AddRelationshipRelatesTwoRecords()
        {
            IRecordInfo record = NewRecord("Document", "reply.txt", "reply");

            // Success is reported only as a bool with no message, and an unknown target number
            // gives false.
            Assert.True(_client.AddRelationship(record.Number, "D4"));
            Assert.Contains(TestSupport.StoredRecord(record.Uri).Relationships, r => r.Value.Number == "D4");
            Assert.False(_client.AddRelationship(record.Number, "D99999"));
        }

        [Fact]
        public void DisplayRecordPropertiesForEditSavesTheRecord()
        {
            IRecordInfo record = NewRecord("Document", "edit.txt", "edit");

            // A RecordHandle can be built from a uri or from a number, and both find the record.
            Assert.Equal(TrimActionResult.Success, _client.DisplayRecordPropertiesForEdit(new RecordHandle(record.Uri), IntPtr.Zero).Result);
            Assert.Equal(TrimActionResult.Success, _client.DisplayRecordPropertiesForEdit(new RecordHandle(record.Number), IntPtr.Zero).Result);

            var missing = _client.DisplayRecordPropertiesForEdit(new RecordHandle("D99999"), IntPtr.Zero);
            Assert.Equal(TrimActionResult.Error, missing.Result);
            Assert.Equal("Could not find record.", missing.ErrorMessage);

            string taken = NewRecord("Document").Number;
            // Giving the stored record another record's number makes the save inside the edit fail
            // with the in-use message.
            TestSupport.StoredRecord(record.Uri).LongNumber = taken;
            var unsaved = _client.DisplayRecordPropertiesForEdit(new RecordHandle(record.Uri), IntPtr.Zero);
            Assert.Equal((TrimActionResult.Error, "Record number '" + taken + "' is already in use."), (unsaved.Result, unsaved.ErrorMessage));
        }

        #endregion
    }
}
