using System;
using System.IO;
using System.Linq;
using Xunit;
using PriraTor.Connectors.HPRecordsManager.Library;
using PriraTor.Connectors.HPRecordsManager.Library.Models;
using Client = PriraTor.Connectors.HPRecordsManager.Library.RecordsManagerClient;
using Sdk = Interop.TRIMSDK;

namespace RecordsManagerClient.Tests
{
    public class RecordJobTests
    {
        #region helpers

        private static UploadFieldDictionary Fields(params string[] names_and_values)
        {
            var fields = new UploadFieldDictionary();
            for (int i = 0; i + 1 < names_and_values.Length; i += 2)
                fields.Add(new UploadFieldInfo { FieldName = names_and_values[i], Value = names_and_values[i + 1] });
            return fields;
        }

        private static string Unique(string prefix)
        {
            return prefix + Guid.NewGuid().ToString("N").Substring(0, 8).ToUpperInvariant();
        }

        /// <summary>
        /// A new record of the type, holding the file when a name is given.
        /// </summary>
        private static IRecordInfo NewRecord(Client client, string record_type, string file_name = null, string content = "")
        {
            string error_message = "";
            IRecordInfo record_info;
            string path = file_name == null ? null : TestSupport.WriteFile(file_name, content);
            var options = new CreateRecordOptions { RecordType = record_type, DefaultTitleToFileName = true };
            Assert.Equal(TrimActionResult.Success, client.CreateRecord(IntPtr.Zero, path, options, false, ref error_message, out record_info));
            return record_info;
        }

        private static IRecordInfo Upload(Client client, UploadFieldDictionary fields, out string error_message, bool create_missing_containers = false)
        {
            IRecordInfo record_info;
            string path = TestSupport.WriteFile("upload.txt", "uploaded content");
            client.UploadDocument(path, fields, "Folder", create_missing_containers, true, false, out error_message, out record_info);
            return record_info;
        }

        private static string StoredContent(int uri)
        {
            return System.Text.Encoding.UTF8.GetString(TestSupport.StoredRecord(uri).Revisions.Last().Content);
        }

        #endregion

        #region CreateRecord

        [Fact]
        public void CreateRecordMakesAFinalDocumentFromTheFile()
        {
            using (var client = TestSupport.Connect())
            {
                string error_message = "";
                IRecordInfo record_info;
                string path = TestSupport.WriteFile("Invoice 42.txt", "invoice");
                var options = new CreateRecordOptions
                {
                    RecordType = "Document", DefaultTitleToFileName = true, DefaultContainer = "F2",
                    InField = "Project Code", UseValue = "GAMMA", MakeRecord = true
                };

                Assert.Equal(TrimActionResult.Success, client.CreateRecord(IntPtr.Zero, path, options, false, ref error_message, out record_info));
                Assert.Equal("Invoice 42", record_info.Title);
                Assert.True(record_info.IsElectronic);
                Assert.Equal("F2", client.GetRecordFieldValue(record_info.Number, "Container"));
                Assert.Equal("GAMMA", client.GetRecordFieldValue(record_info.Number, "Project Code"));
                Assert.True(TestSupport.StoredRecord(record_info.Uri).IsFinalized);
                Assert.Equal("invoice", StoredContent(record_info.Uri));
            }
        }

        [Fact]
        public void CreateRecordInheritsFromItsParentAndRelatesToIt()
        {
            using (var client = TestSupport.Connect())
            {
                string error_message = "";
                IRecordInfo record_info;
                var options = new CreateRecordOptions
                {
                    RecordType = "Document", ParentRecordUri = 3, InheritSDFValues = "AUTHOR||TITLE",
                    InheritUDFValues = "Page Count||Project Code", ParentRelationship = RelationshipType.RelatedTo
                };

                Assert.Equal(TrimActionResult.Success, client.CreateRecord(IntPtr.Zero, null, options, false, ref error_message, out record_info));
                Assert.Equal("Budget forecast 2026", record_info.Title);
                Assert.Equal("12", client.GetRecordFieldValue(record_info.Number, "Page Count"));
                Assert.Equal("ALPHA", client.GetRecordFieldValue(record_info.Number, "Project Code"));
                var stored = TestSupport.StoredRecord(record_info.Uri);
                Assert.Equal(1, stored.AuthorLoc.Uri);
                Assert.Contains(stored.Relationships, r => r.Key == Sdk.rrRecordRelationship.rrIsRelatedTo && r.Value.Uri == 3);
            }
        }

        [Fact]
        public void CreateRecordReportsAnInvalidTypeOrMissingContainer()
        {
            using (var client = TestSupport.Connect())
            {
                string error_message = "";
                IRecordInfo record_info;

                Assert.Equal(TrimActionResult.Error, client.CreateRecord(IntPtr.Zero, null, new CreateRecordOptions { RecordType = "Memo" }, false, ref error_message, out record_info));
                Assert.Equal("An invalid record type 'Memo' was specified.", error_message);

                var options = new CreateRecordOptions { RecordType = "Document", DefaultContainer = "F999" };
                Assert.Equal(TrimActionResult.Error, client.CreateRecord(IntPtr.Zero, null, options, false, ref error_message, out record_info));
                Assert.Equal("Failed to set the default container", error_message);
                Assert.Null(record_info);
            }
        }

        #endregion

        #region UploadDocument

        [Fact]
        public void UploadDocumentFilesANewRecordWithItsFields()
        {
            using (var client = TestSupport.Connect())
            {
                string number = Unique("UP-");
                string surname = Unique("Newman");
                string tr5_folder = Path.Combine(Path.GetTempPath(), "rmc-tests", Unique("tr5"));
                var fields = Fields(
                    "Title", "Quarterly report", "Record Type", "Document", "Record Number Pattern", number, "Container", "F2",
                    "AuthorLoc", "Jones, Mary -lu 2|||SURNAME||" + surname + "||GIVENNAMES||Ann||TYPE||Person",
                    "Classification", "Finance - Budgets", "Retention Schedule", "Keep 7 years", "Security Level", "In Confidence",
                    "Security Caveat", "Legal|||Medical", "Record Access Controls", "ViewDocument||Private||Jones, Mary -lu 2",
                    "Record Action", "Sign Off || Jones, Mary -lu 2 || 0 || 0 || 0", "Record Is Related To", "D3",
                    "Alternative Container", "F1", "Date Created", "15032024", "Notes", "Uploaded by test",
                    "Finalise Record", "Yes", "TR5 Output Path", tr5_folder, "TR5 File Name", "reference");
                fields.Add(new UploadFieldInfo { FieldName = "Reviewed", SelectedType = "Boolean", Value = "Y", isUserCustom = true });

                string error_message;
                IRecordInfo record_info = Upload(client, fields, out error_message);

                Assert.True(record_info != null, error_message);
                Assert.Equal(number, record_info.Number);
                Assert.Equal("Quarterly report", record_info.Title);
                Assert.Equal("F2", client.GetRecordFieldValue(number, "Container"));
                Assert.Equal("2024-03-15 00:00:00", client.GetRecordFieldValue(number, "Date Created"));
                Assert.Equal("Uploaded by test", client.GetRecordFieldValue(number, "Notes"));
                Assert.Equal("True", client.GetRecordFieldValue(number, "Reviewed"));
                Assert.Equal("uploaded content", StoredContent(record_info.Uri));

                var stored = TestSupport.StoredRecord(record_info.Uri);
                var authors = Enumerable.Range(0, stored.RecLocations.Count).Select(stored.RecLocations.Item)
                    .Where(l => l.SubType == Sdk.ctContactType.ctAuthor).Select(l => l.Location).ToList();
                Assert.Equal(2, authors[0].Uri);
                Assert.Equal(surname, authors[1].Surname);
                Assert.True(authors[1].Uri > 5);
                Assert.Equal("Finance - Budgets", stored.Classification.Title);
                Assert.Equal("Keep 7 years", stored.RetSchedule.Name);
                Assert.Equal("In Confidence", stored.SecLevel.Name);
                Assert.Equal(new[] { "Legal", "Medical" }, stored.Caveats.Select(c => c.Name));
                Assert.Equal(Sdk.asAccessControlSettings.asPrivate, stored.AccessControls[Sdk.dxRecordAccess.dxViewDocument].Key);
                Assert.Equal("2", stored.AccessControls[Sdk.dxRecordAccess.dxViewDocument].Value);
                Assert.Contains(stored.Actions, a => a.Key.ActionName == "Sign Off" && a.Value.Uri == 2);
                Assert.Contains(stored.Relationships, r => r.Key == Sdk.rrRecordRelationship.rrIsRelatedTo && r.Value.Number == "D3");
                Assert.Equal("F1", stored.AltContainer.Number);
                Assert.True(stored.IsFinalized);
                Assert.Contains("Number=" + number, File.ReadAllText(Path.Combine(tr5_folder, "reference.tr5")));
            }
        }

        [Fact]
        public void UploadDocumentFindsOrCreatesItsContainer()
        {
            using (var client = TestSupport.Connect())
            {
                string error_message;
                IRecordInfo by_barcode = Upload(client, Fields("Container Barcode", BarcodeUtil.EncodeValue("R", "45", 1)), out error_message);
                Assert.True(by_barcode != null, error_message);
                Assert.Equal("F1", client.GetRecordFieldValue(by_barcode.Number, "Container"));

                string title = "Upload box " + Unique("");
                IRecordInfo first = Upload(client, Fields("Container New", "Folder||" + title), out error_message, true);
                Assert.True(first != null, error_message);
                IRecordInfo second = Upload(client, Fields("Container New", "Folder||" + title), out error_message, true);
                Assert.True(second != null, error_message);

                var container = TestSupport.StoredRecord(first.Uri).Container;
                Assert.Equal(title, container.Title);
                Assert.Same(container, TestSupport.StoredRecord(second.Uri).Container);
                Assert.Single(Sdk.Store.Instance.All<Sdk.Record>(), r => r.Title == title);

                Assert.Null(Upload(client, Fields("Container New", "Folder||Missing " + title), out error_message, false));
                Assert.Equal("Search by container title 'Missing " + title + "' found 0 results", error_message);
            }
        }

        [Fact]
        public void UploadDocumentRunsWorkflowsAndRemovesTheRecordWhenOneFails()
        {
            using (var client = TestSupport.Connect())
            {
                string error_message;
                IRecordInfo record_info = Upload(client, Fields("Attach To Workflow", "WF1", "Workflow Template", "Approval||Approval of upload||1"), out error_message);

                Assert.True(record_info != null, error_message);
                var record = TestSupport.StoredRecord(record_info.Uri);
                var workflows = Sdk.Store.Instance.All<Sdk.Workflow>().Where(w => w.WkfDocuments.Items.Contains(record)).ToList();
                Assert.Contains(workflows, w => w.JobNumber == "WF1");
                var created = workflows.Single(w => w.Name == "Approval of upload");
                Assert.Equal(1, created.GetActivity(0).AssignedTo.Uri);
                Assert.Equal(2, created.GetActivity(1).AssignedTo.Uri);

                record_info = Upload(client, Fields("Attach To Workflow", "WF99"), out error_message);
                Assert.Equal("Unable to attach document to workflow. Workflow WF99 does not exist", error_message);
                Assert.Null(TestSupport.StoredRecord(record_info.Uri));

                record_info = Upload(client, Fields("Workflow Template", "Unknown template"), out error_message);
                Assert.Equal("Template name not found", error_message);
                Assert.Null(TestSupport.StoredRecord(record_info.Uri));
            }
        }

        [Fact]
        public void UploadDocumentRefusesATakenRecordNumber()
        {
            using (var client = TestSupport.Connect())
            {
                string error_message;
                Assert.Null(Upload(client, Fields("Record Number Pattern", "D3"), out error_message));
                Assert.Equal("Record number 'D3' is already in use.", error_message);
            }
        }

        #endregion

        #region Changing the document

        [Fact]
        public void UploadRevisionAddsOrReplacesTheCurrentRevision()
        {
            using (var client = TestSupport.Connect())
            {
                IRecordInfo record = NewRecord(client, "Document", "draft.txt", "first");
                string error_message;
                IRecordInfo record_info;

                Assert.True(client.UploadRevision(TestSupport.WriteFile("draft.txt", "second"), Fields(), record.Uri, false, "Folder", false, true, false, out error_message, out record_info), error_message);
                Assert.Equal(new[] { "first", "second" }, TestSupport.StoredRecord(record.Uri).Revisions.Select(d => System.Text.Encoding.UTF8.GetString(d.Content)));

                Assert.True(client.UploadRevision(TestSupport.WriteFile("draft.txt", "third"), Fields(), record.Uri, true, "Folder", false, true, false, out error_message, out record_info), error_message);
                Assert.Equal(new[] { "first", "third" }, TestSupport.StoredRecord(record.Uri).Revisions.Select(d => System.Text.Encoding.UTF8.GetString(d.Content)));
                Assert.Equal("draft", record_info.Title);
            }
        }

        [Fact]
        public void ReplaceRecordOverwritesTheDocument()
        {
            using (var client = TestSupport.Connect())
            {
                IRecordInfo record = NewRecord(client, "Document", "scan.txt", "old");
                string error_message = "";
                RecordInfo record_info;

                Assert.True(client.ReplaceRecord(TestSupport.WriteFile("scan.pdf", "new"), record.Uri, ref error_message, out record_info), error_message);
                Assert.Equal("pdf", record_info.Extension);
                Assert.Equal("", record_info.CheckedOutPath);
                Assert.Single(TestSupport.StoredRecord(record.Uri).Revisions);
                Assert.Equal("new", StoredContent(record.Uri));
            }
        }

        [Fact]
        public void AttachVersionAddsOrReplacesTheDocumentWithItsNotes()
        {
            using (var client = TestSupport.Connect())
            {
                IRecordInfo record = NewRecord(client, "Document", "plan.txt", "v1");
                string error_message = "";
                IRecordInfo record_info;
                var notes = new ApplyRecordNotesOptions { NotesMessage = "Second version" };

                Assert.True(client.AttachVersion(IntPtr.Zero, TestSupport.WriteFile("plan.txt", "v2"), record.Uri, notes, false, ref error_message, out record_info), error_message);
                Assert.Equal(2, TestSupport.StoredRecord(record.Uri).Revisions.Count);
                Assert.Contains("Second version", client.GetRecordFieldValue(record.Number, "Notes"));

                Assert.True(client.AttachVersion(IntPtr.Zero, TestSupport.WriteFile("plan.txt", "v3"), record.Uri, notes, true, ref error_message, out record_info), error_message);
                Assert.Equal(2, TestSupport.StoredRecord(record.Uri).Revisions.Count);
                Assert.Equal("v3", StoredContent(record.Uri));
            }
        }

        [Fact]
        public void AttachRenditionAddsALongTermStorageRenditionForAPdf()
        {
            using (var client = TestSupport.Connect())
            {
                IRecordInfo record = NewRecord(client, "Document", "letter.txt", "letter");
                string error_message = "";
                IRecordInfo record_info;

                Assert.True(client.AttachRendition(IntPtr.Zero, TestSupport.WriteFile("letter.pdf", "pdf"), record.Uri, new ApplyRecordNotesOptions(), "Archive copy", ref error_message, out record_info), error_message);
                var rendition = TestSupport.StoredRecord(record.Uri).RecRenditions.Item(0);
                Assert.Equal(Sdk.rtRenditionType.rtLongevity, rendition.RenditionType);
                Assert.Equal(("Archive copy", "pdf"), (rendition.Description, rendition.Extension));
                Assert.Equal("letter", StoredContent(record.Uri));
            }
        }

        [Fact]
        public void DocumentChangesRefusePaperCheckedOutAndUnknownRecords()
        {
            using (var client = TestSupport.Connect())
            {
                IRecordInfo paper = NewRecord(client, "Paper File");
                IRecordInfo checked_out = NewRecord(client, "Document", "busy.txt", "busy");
                string path = TestSupport.WriteFile("new.txt", "new"), checkout_path = "", error_message = "";
                RecordInfo replaced;
                IRecordInfo record_info;
                var notes = new ApplyRecordNotesOptions();
                Assert.True(client.CheckOutDocument(checked_out.Uri, ref checkout_path, ref error_message), error_message);

                Assert.False(client.ReplaceRecord(path, paper.Uri, ref error_message, out replaced));
                Assert.Equal("This option is not allowed for paperdocs", error_message);
                Assert.False(client.AttachVersion(IntPtr.Zero, path, paper.Uri, notes, false, ref error_message, out record_info));
                Assert.Equal("Records of type Paper File cannot hold an electronic document.", error_message);

                Assert.False(client.ReplaceRecord(path, checked_out.Uri, ref error_message, out replaced));
                Assert.Equal("This is currently checked out", error_message);
                Assert.False(client.AttachVersion(IntPtr.Zero, path, checked_out.Uri, notes, false, ref error_message, out record_info));
                Assert.Equal("This is currently checked out", error_message);
                Assert.False(client.AttachRendition(IntPtr.Zero, path, checked_out.Uri, notes, "", ref error_message, out record_info));
                Assert.Equal("This is currently checked out", error_message);

                Assert.False(client.ReplaceRecord(path, 99999, ref error_message, out replaced));
                Assert.Equal("Record number not found", error_message);
                Assert.False(client.AttachVersion(IntPtr.Zero, path, 99999, notes, false, ref error_message, out record_info));
                Assert.Equal("Could not get record with URI = 99999", error_message);
                Assert.False(client.AttachRendition(IntPtr.Zero, path, 99999, notes, "", ref error_message, out record_info));
                Assert.Equal("Could not get record with URI = 99999", error_message);
            }
        }

        #endregion

        #region CheckOutDocument and ImportRecord

        [Fact]
        public void CheckOutDocumentAndImportRecordGiveTheStoredContent()
        {
            using (var client = TestSupport.Connect())
            {
                IRecordInfo record = NewRecord(client, "Document", "minutes.txt", "minutes of the meeting");
                string document_path, checkout_path = "", error_message = "";

                Assert.True(client.ImportRecord(record.Uri, out document_path, out error_message), error_message);
                Assert.Equal("minutes of the meeting", File.ReadAllText(document_path));
                Assert.Equal("", client.GetRecordInfoByUri(record.Uri).CheckedOutPath);

                Assert.True(client.CheckOutDocument(record.Uri, ref checkout_path, ref error_message), error_message);
                Assert.Equal("minutes of the meeting", File.ReadAllText(checkout_path));
                Assert.Equal(checkout_path, client.GetRecordInfoByUri(record.Uri).CheckedOutPath);
            }
        }

        [Fact]
        public void CheckOutAndImportRefuseContainersCheckedOutAndPaperRecords()
        {
            using (var client = TestSupport.Connect())
            {
                IRecordInfo record = NewRecord(client, "Document", "held.txt", "held");
                IRecordInfo paper = NewRecord(client, "Paper File");
                string document_path, checkout_path = "", error_message = "";

                Assert.False(client.CheckOutDocument(1, ref checkout_path, ref error_message));
                Assert.Equal("Record must not be a container", error_message);

                Assert.True(client.CheckOutDocument(record.Uri, ref checkout_path, ref error_message), error_message);
                Assert.False(client.CheckOutDocument(record.Uri, ref checkout_path, ref error_message));
                Assert.Equal("Record is currently checked out.", error_message);
                Assert.False(client.ImportRecord(record.Uri, out document_path, out error_message));
                Assert.Equal("Unable to import file. The record is currently checked out.", error_message);

                Assert.False(client.ImportRecord(paper.Uri, out document_path, out error_message));
                Assert.Equal("Only electronic files (TIF, PDF) can be imported.", error_message);
            }
        }

        #endregion

        #region Fields, containers and relationships

        [Fact]
        public void SetRecordCustomFieldsStoresTypedValues()
        {
            using (var client = TestSupport.Connect())
            {
                IRecordInfo record = NewRecord(client, "Document", "typed.txt", "typed");
                string error_message = "";
                var fields = new[]
                {
                    new CustomField { Name = "Reviewed", Type = "Boolean", Value = "Yes" },
                    new CustomField { Name = "Review Date", Type = "Date", Value = "01022024" },
                    new CustomField { Name = "Project Code", Type = "String", Value = "OMEGA" },
                    new CustomField { Name = "Case Officer", Type = "Location", Value = "Jones, Mary -lu 2" },
                    new CustomField { Name = "Container", Type = "RecordNumber", Value = "F2" },
                };

                Assert.True(client.SetRecordCustomFields(fields, record.Number, ref error_message), error_message);
                Assert.Equal("True", client.GetRecordFieldValue(record.Number, "Reviewed"));
                Assert.Equal("2024-02-01 00:00:00", client.GetRecordFieldValue(record.Number, "Review Date"));
                Assert.Equal("OMEGA", client.GetRecordFieldValue(record.Number, "Project Code"));
                Assert.Equal("Jones, Mary -lu 2", client.GetRecordFieldValue(record.Number, "Case Officer"));
                Assert.Equal("F2", client.GetRecordFieldValue(record.Number, "Container"));

                var unknown = new[] { new CustomField { Name = "Shoe Size", Type = "String", Value = "9" } };
                Assert.False(client.SetRecordCustomFields(unknown, record.Number, ref error_message));
                Assert.Equal("Set record custom fields failed - Invalid attribute or property detected - Shoe Size", error_message);
            }
        }

        [Fact]
        public void GetOrCreateUploadContainerFindsOrCreatesTheContainer()
        {
            using (var client = TestSupport.Connect())
            {
                string error_message = "";
                string title = "Intake box " + Unique("");

                IRecordInfo folder = NewRecord(client, "Folder");
                string barcode = BarcodeUtil.EncodeValue("R", "45", folder.Uri);
                Assert.True(client.GetOrCreateUploadContainer(Fields("Container Barcode", barcode, "Retention Schedule", "Keep permanently"), "Folder", false, ref error_message), error_message);
                Assert.Equal("Keep permanently", TestSupport.StoredRecord(folder.Uri).RetSchedule.Name);

                Assert.True(client.GetOrCreateUploadContainer(Fields("Container New", "Folder||" + title), "Folder", true, ref error_message), error_message);
                Assert.True(client.GetOrCreateUploadContainer(Fields("Container New", "Folder||" + title), "Folder", false, ref error_message), error_message);
                Assert.Single(Sdk.Store.Instance.All<Sdk.Record>(), r => r.Title == title && r.RecordType.Name == "Folder");

                Assert.False(client.GetOrCreateUploadContainer(Fields("Container Barcode", "L450000002"), "Folder", false, ref error_message));
                Assert.Equal("Container Barcode value failed validation - The barcode type 'L' is invalid - 'R' is required", error_message);
            }
        }

        [Fact]
        public void AddRelationshipRelatesTwoRecords()
        {
            using (var client = TestSupport.Connect())
            {
                IRecordInfo record = NewRecord(client, "Document", "reply.txt", "reply");

                Assert.True(client.AddRelationship(record.Number, "D4"));
                Assert.Contains(TestSupport.StoredRecord(record.Uri).Relationships, r => r.Value.Number == "D4");
                Assert.False(client.AddRelationship(record.Number, "D99999"));
            }
        }

        [Fact]
        public void DisplayRecordPropertiesForEditSavesTheRecord()
        {
            using (var client = TestSupport.Connect())
            {
                IRecordInfo record = NewRecord(client, "Document", "edit.txt", "edit");

                Assert.Equal(TrimActionResult.Success, client.DisplayRecordPropertiesForEdit(new RecordHandle(record.Uri), IntPtr.Zero).Result);
                Assert.Equal(TrimActionResult.Success, client.DisplayRecordPropertiesForEdit(new RecordHandle(record.Number), IntPtr.Zero).Result);

                var missing = client.DisplayRecordPropertiesForEdit(new RecordHandle("D99999"), IntPtr.Zero);
                Assert.Equal(TrimActionResult.Error, missing.Result);
                Assert.Equal("Could not find record.", missing.ErrorMessage);
            }
        }

        #endregion
    }
}
