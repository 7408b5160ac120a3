/*
 * Runs the client's read and search methods against fixed data such as containers F1 and F6,
 * documents D3 and D4, paper file P5 and locations 1 to 5, mostly on the main database. The legacy
 * database is used where a feature depends on the SDK version. Three private helpers keep each
 * search to one line: Filter builds a SearchFilter, and Numbers and LocationUris run a search,
 * assert that it succeeded and project the hits to record numbers or sorted location uris. The
 * Read region covers lookups by uri, number and property path, and the Search region covers
 * filters, their combination and result limits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using PriraTor.Connectors.HPRecordsManager.Library;
using Interop.TRIMSDK;

namespace RecordsManagerClient.Tests
{
    public class ReadSearchTests
    {
        /// <summary>
        /// By default a filter is joined with And and uses ContainsWords, which matches whole words
        /// in any order, as the TITLE search for "forecast budget" shows.
        /// </summary>
        private static SearchFilter Filter(string field, string value, LogicalOperators logical_operator = LogicalOperators.And, string match = "ContainsWords")
        {
            return new SearchFilter { Field = field, Value = value, LogicalOperator = logical_operator, Operator = match };
        }

        private static string[] Numbers(IRecordsManagerClient client, int max_results, string[] record_types, params SearchFilter[] filters)
        {
            List<IRecordInfo> results;
            string error_message;
            // The error message is passed as the assertion's message, so a failing search explains
            // itself; the hits keep the client's order, which some tests compare exactly.
            Assert.True(client.SearchForRecords(record_types, filters.ToList(), max_results, out results, out error_message), error_message);
            return results.Select(r => r.Number).ToArray();
        }

        private static int[] LocationUris(IRecordsManagerClient client, params SearchFilter[] filters)
        {
            List<ILocationInfo> results;
            string error_message;
            Assert.True(client.SearchForLocations(filters.ToList(), 10, out results, out error_message), error_message);
            // Uris are sorted so tests can compare exact arrays whatever order the client returns;
            // the result limit is fixed at 10.
            return results.Select(l => l.Uri).OrderBy(u => u).ToArray();
        }

        #region Read

        [Fact]
        public void GetRecordInfoGivesTheStoredRecord()
        {
            using (var client = TestSupport.Connect())
            {
                var by_uri = client.GetRecordInfoByUri(3);
                Assert.Equal("D3", by_uri.Number);
                Assert.Equal("Budget forecast 2026", by_uri.Title);
                Assert.True(by_uri.IsElectronic);
                Assert.Equal("txt", by_uri.Extension);
                Assert.Equal("Document", by_uri.RecordType.Name);

                var by_number = client.GetRecordInfoByNumber("F1");
                Assert.Equal(1, by_number.Uri);
                Assert.True(by_number.IsContainer);

                // Both lookups return null for an unknown uri or number instead of throwing.
                Assert.Null(client.GetRecordInfoByUri(9999));
                Assert.Null(client.GetRecordInfoByNumber("NOPE"));
            }
        }

        [Fact]
        public void GetRecordFieldValueFollowsPropertyPaths()
        {
            using (var client = TestSupport.Connect())
            {
                // An empty path returns the record number itself. Otherwise a path names a
                // standard property, a user field by its display name, or a dotted walk through a
                // related object, matched regardless of case. AUTHORLOC[1] gives the second
                // author, so the index counts from zero, and locations come back as "sort name -lu
                // uri".
                Assert.Equal("D3", client.GetRecordFieldValue("D3", ""));
                Assert.Equal("Budget forecast 2026", client.GetRecordFieldValue("D3", "Title"));
                Assert.Equal("ALPHA", client.GetRecordFieldValue("D3", "Project Code"));
                Assert.Equal("john.smith@example.org", client.GetRecordFieldValue("D3", "AUTHORLOC.EMAILADDRESS"));
                Assert.Equal("Jones, Mary -lu 2", client.GetRecordFieldValue("D3", "AUTHORLOC[1]"));
                Assert.Equal("Finance 2026", client.GetRecordFieldValue("D3", "CONTAINER.TITLE"));
                Assert.Equal("Budget approval", client.GetRecordFieldValue("D3", "WORKFLOW.NAME"));
            }
        }

        [Fact]
        public void GetRecordFieldValueGivesNullForUnknownNamesAndEmptyForUnsetValues()
        {
            using (var client = TestSupport.Connect())
            {
                // Null and empty mean different things: null marks an unknown field or record,
                // while an empty string is a known field with no value, including an author index
                // past the last one.
                Assert.Null(client.GetRecordFieldValue("D3", "No Such Field"));
                Assert.Null(client.GetRecordFieldValue("NOPE", "Title"));
                Assert.Equal("", client.GetRecordFieldValue("D4", "Project Code"));
                Assert.Equal("", client.GetRecordFieldValue("D3", "AUTHORLOC[5]"));
            }
        }

        [Fact]
        public void LocationReadersGiveTheLocationsValues()
        {
            using (var client = TestSupport.Connect())
            {
                var record = TestSupport.StoredRecord(3);
                // A null index with an empty property gives the first author as a location string;
                // index 1 selects the second author, whose IDNUMBER is E200.
                Assert.Equal("Smith, John -lu 1", client.GetRecordContactPropertyValue(record, ctContactType.ctAuthor, null, ""));
                Assert.Equal("E200", client.GetRecordContactPropertyValue(record, ctContactType.ctAuthor, 1, "IDNUMBER"));

                // User fields of a location are read by location uri, and an unknown uri gives
                // null.
                Assert.Equal("Senior", client.GetLocationFieldValue(1, "Staff Grade"));
                Assert.Equal("Records Officer", client.GetLocationFieldValue(1, "Job Title"));
                Assert.Null(client.GetLocationFieldValue(999, "Staff Grade"));

                Location location = Store.Instance.Find<Location>(1);
                // This overload takes the SDK Location object itself, fetched from the store, and
                // returns even the numeric uri as a string.
                Assert.Equal("555 0100", client.GetLocationPropertyValue(location, "Phone"));
                Assert.Equal("1", client.GetLocationPropertyValue(location, "uri"));

                // GetLocation matches the sort name alone, with no " -lu" suffix; both finders
                // return null when nothing matches.
                var by_name = client.GetLocation("Jones, Mary");
                Assert.Equal(2, by_name.Uri);
                Assert.Equal("mary.jones@example.org", by_name.EmailAddress);
                var by_uri = client.GetLocationByUri(3);
                Assert.Equal("Acme Corporation", by_uri.SortName);
                Assert.Equal("ORG1", by_uri.IdNumber);
                Assert.Null(client.GetLocation("Nobody"));
                Assert.Null(client.GetLocationByUri(999));
            }
        }

        [Fact]
        public void GetRecordTypeUserFieldsGivesTypesAndLookupSet()
        {
            using (var client = TestSupport.Connect())
            {
                // The record type name matches regardless of case. LookupSet is null for a field
                // without one, and on the main database the disabled field Legacy Ref is still
                // listed.
                var fields = client.GetRecordTypeUserFields("document").ToDictionary(f => f.Name);
                Assert.Equal(UserFieldTypes.String, fields["Project Code"].FieldType);
                Assert.Equal(20, fields["Project Code"].Length);
                Assert.Equal(UserFieldTypes.Date, fields["Review Date"].FieldType);
                Assert.Equal(UserFieldTypes.Object, fields["Case Officer"].FieldType);
                Assert.Equal("Regions", fields["Region"].LookupSet);
                Assert.Null(fields["Project Code"].LookupSet);
                Assert.True(fields.ContainsKey("Legacy Ref"));
            }
        }

        [Fact]
        public void GetRecordTypeUserFieldsLeavesOutDisabledFieldsBeforeSdk80()
        {
            using (var client = TestSupport.Connect(TestSupport.LegacyDatabase))
            {
                // On the legacy database, below SDK 8.0, disabled user fields such as Legacy Ref
                // are left out.
                var names = client.GetRecordTypeUserFields("Document").Select(f => f.Name).ToList();
                Assert.Contains("Project Code", names);
                Assert.DoesNotContain("Legacy Ref", names);
            }
        }

        [Fact]
        public void GetRecordTypeUserFieldsThrowsForMissingOrUnknownTypes()
        {
            using (var client = TestSupport.Connect())
            {
                // An empty name raises ArgumentNullException, while an unknown name raises a plain
                // Exception with a fixed message, so callers must catch both.
                Assert.Throws<ArgumentNullException>(() => client.GetRecordTypeUserFields(""));
                var ex = Assert.Throws<Exception>(() => client.GetRecordTypeUserFields("Memo"));
                Assert.Equal("Unable to find record type 'Memo'", ex.Message);
                // Only record types for electronic documents are looked up.
                Assert.Throws<Exception>(() => client.GetRecordTypeUserFields("Folder"));
            }
        }

        [Fact]
        public void GetActionInfoAndWorkflowTemplateGiveTheirDefinitions()
        {
            using (var client = TestSupport.Connect())
            {
                // When an action has a responsible location, RespLocation comes back with its uri
                // and sort name; otherwise it is null. An unknown action name gives null, not an
                // exception.
                var action = client.GetActionInfo("Review");
                Assert.Equal("Review", action.ActionName);
                Assert.Equal(5, action.RespLocation.Uri);
                Assert.Equal("Records Unit", action.RespLocation.SortName);
                Assert.Null(client.GetActionInfo("Sign Off").RespLocation);
                Assert.Null(client.GetActionInfo("Shred"));

                var template = client.GetWorkflowTemplate("Publication");
                Assert.Equal("Publication", template.Name);
                Assert.Equal(2, template.Uri);
                Assert.Null(client.GetWorkflowTemplate("Nothing"));
            }
        }

        #endregion

        #region Search

        [Fact]
        public void RecordExistsFindsTheContainerByUserFields()
        {
            using (var client = TestSupport.Connect())
            {
                string record_number;
                var fields = new[]
                {
                    new CustomField { Name = "Project Code", Value = "ALPHA" },
                    new CustomField { Name = "Case Officer", Value = "Smith, John -lu 1" }
                };
                // F1 is found because both user field values match, the location one given in
                // "sort name -lu uri" form. On a miss the out number is an empty string. A wrong
                // value, the third argument "NOPE" or an unknown field name all give false.
                Assert.True(client.RecordExists("ignored", "Folder", "", fields, out record_number));
                Assert.Equal("F1", record_number);

                Assert.False(client.RecordExists("", "Folder", "", new[] { new CustomField { Name = "Project Code", Value = "GAMMA" } }, out record_number));
                Assert.Equal("", record_number);
                Assert.False(client.RecordExists("", "Folder", "NOPE", fields, out record_number));
                Assert.False(client.RecordExists("", "Folder", "", new[] { new CustomField { Name = "Shoe Size", Value = "9" } }, out record_number));
            }
        }

        [Fact]
        public void GetChildRecordsAndFavouritesListTheRecords()
        {
            using (var client = TestSupport.Connect())
            {
                List<IRecordInfo> records;
                string error_message;
                // Only F1's own contents are listed, so P5 is absent. The favourites mix
                // containers and documents.
                Assert.True(client.GetChildRecords("F1", out records, out error_message), error_message);
                Assert.Contains(records, r => r.Number == "D3");
                Assert.Contains(records, r => r.Number == "D4");
                Assert.DoesNotContain(records, r => r.Number == "P5");

                Assert.True(client.GetFavouriteRecords(out records, out error_message), error_message);
                Assert.Contains(records, r => r.Number == "F1");
                Assert.Contains(records, r => r.Number == "D3");
                Assert.DoesNotContain(records, r => r.Number == "D4");

                // On failure the list is null rather than empty and the error text is set, so
                // callers must check the return value before using the records.
                Assert.False(client.GetChildRecords("NOPE", out records, out error_message));
                Assert.Null(records);
                Assert.False(string.IsNullOrEmpty(error_message));
            }
        }

        [Fact]
        public void SearchForRecordsFindsByIdentifiers()
        {
            using (var client = TestSupport.Connect())
            {
                // URI takes a comma-separated list. BARCODE only matches when the barcode carries
                // the connected database's id, 45, so the same uri encoded for 71 finds nothing.
                // TITLE with word matching accepts the words in any order and still excludes D4.
                Assert.Equal(new[] { "D3" }, Numbers(client, 10, null, Filter("NUMBER", "D3")));
                Assert.Equal(new[] { "D3", "P5" }, Numbers(client, 10, null, Filter("URI", "3,5")));
                Assert.Equal(new[] { "D3" }, Numbers(client, 10, null, Filter("BARCODE", BarcodeUtil.EncodeValue("R", "45", 3))));
                Assert.Empty(Numbers(client, 10, null, Filter("BARCODE", BarcodeUtil.EncodeValue("R", "71", 3))));
                Assert.Equal(new[] { "D3" }, Numbers(client, 10, null, Filter("EXTERNALID", "EXT-3")));
                Assert.Contains("D3", Numbers(client, 10, null, Filter("TITLE", "forecast budget")));
                Assert.DoesNotContain("D4", Numbers(client, 10, null, Filter("TITLE", "forecast budget")));
            }
        }

        [Fact]
        public void SearchForRecordsFindsByContainerDatesAndUserFields()
        {
            using (var client = TestSupport.Connect())
            {
                // Dates are given as day, month, year digits. The value " blank ", spaces
                // included, matches records with no closed date, so with the container filter it
                // keeps the open D3 and drops the closed D4. User fields are searched by display
                // name with values in their own type: integer, location string and a yyyy-MM-dd
                // date.
                var contents = Numbers(client, 100, null, Filter("CONTAINER", "F1"));
                Assert.Contains("D3", contents);
                Assert.Contains("D4", contents);
                Assert.DoesNotContain("P5", contents);
                Assert.Contains("D3", Numbers(client, 10, null, Filter("DATECREATED", "15012026")));
                Assert.DoesNotContain("D4", Numbers(client, 10, null, Filter("DATECREATED", "15012026")));
                Assert.Contains("D4", Numbers(client, 10, null, Filter("DATECLOSED", "01022026")));
                var open = Numbers(client, 100, null, Filter("CONTAINER", "F1"), Filter("DATECLOSED", " blank "));
                Assert.Contains("D3", open);
                Assert.DoesNotContain("D4", open);
                Assert.Contains("D3", Numbers(client, 10, null, Filter("Page Count", "12")));
                Assert.Contains("F1", Numbers(client, 10, null, Filter("Case Officer", "Smith, John -lu 1")));
                Assert.Equal(new[] { "D3" }, Numbers(client, 10, null, Filter("Review Date", "2025-04-03")));
            }
        }

        [Fact]
        public void SearchForRecordsCombinesFiltersTypesAndLimits()
        {
            using (var client = TestSupport.Connect())
            {
                // Or widens the search to either number, while And with a second different number
                // matches nothing. record_types limits the hits to the named types, and
                // max_results caps the count, here at one of F1's several children.
                Assert.Equal(new[] { "D3", "P5" }, Numbers(client, 10, null, Filter("NUMBER", "D3"), Filter("NUMBER", "P5", LogicalOperators.Or)));
                Assert.Empty(Numbers(client, 10, null, Filter("NUMBER", "D3"), Filter("NUMBER", "P5", LogicalOperators.And)));
                var folders = Numbers(client, 10, new[] { "Folder" }, Filter("Project Code", "ALPHA"));
                Assert.Contains("F1", folders);
                Assert.DoesNotContain("D3", folders);
                Assert.Equal(new[] { "P5" }, Numbers(client, 10, new[] { "Paper File" }, Filter("URI", "3,4,5")));
                Assert.Single(Numbers(client, 1, null, Filter("CONTAINER", "F1")));
            }
        }

        [Fact]
        public void SearchForRecordsRejectsAnUnknownField()
        {
            using (var client = TestSupport.Connect())
            {
                List<IRecordInfo> results;
                string error_message;
                // An unknown field fails the whole search with a message naming it, and results
                // stays null.
                Assert.False(client.SearchForRecords(null, new List<SearchFilter> { Filter("Colour", "Red") }, 10, out results, out error_message));
                Assert.Equal("Invalid record search field detected - Colour", error_message);
                Assert.Null(results);
            }
        }

        [Fact]
        public void SearchForObjectValueFormatsTheFoundObjects()
        {
            using (var client = TestSupport.Connect())
            {
                var number = new List<SearchFilter> { Filter("NUMBER", "D3") };
                // Each {Name} in the template is replaced by that property path's value on the
                // found object. Object type and property names ignore case, dotted names walk to
                // related objects, and an unknown name such as {Nope} becomes empty.
                Assert.Equal(new[] { "D3 Budget forecast 2026" }, client.SearchForObjectValue("RECORD", number, "{Number} {Title}"));
                Assert.Equal(new[] { "D3: Finance 2026 / ALPHA" }, client.SearchForObjectValue("Record", number, "{Number}: {Container.Title} / {Project Code}{Nope}", SearchResultReturnType.Definitive));

                var two = new List<SearchFilter> { Filter("URI", "3,4") };
                // With All, each match yields its own string. With Definitive and more than one
                // match, the template is rendered with every placeholder empty but its literal
                // text kept. Asking for Folder objects finds nothing among these two documents.
                Assert.Equal(new[] { "D3", "D4" }, client.SearchForObjectValue("RECORD", two, "{NUMBER}", SearchResultReturnType.All));
                Assert.Equal(new[] { "[] " }, client.SearchForObjectValue("RECORD", two, "[{Number}] {Title}", SearchResultReturnType.Definitive));
                Assert.Empty(client.SearchForObjectValue("Folder", two, "{NUMBER}", SearchResultReturnType.All));

                var exact = new List<SearchFilter> { Filter("TITLE", "budget forecast", match: "Equals") };
                // Equals needs the whole title, so the partial text matches nothing, and the
                // default return type then still yields a single empty string; Contains accepts
                // the substring.
                Assert.Equal(new[] { "" }, client.SearchForObjectValue("RECORD", exact, "{Number}"));
                exact = new List<SearchFilter> { Filter("TITLE", "budget forecast", match: "Contains") };
                Assert.Equal(new[] { "D3" }, client.SearchForObjectValue("RECORD", exact, "{Number}"));

                var people = new List<SearchFilter> { Filter("IDNUMBER", "E100") };
                // FORMATTEDID gives a location's "sort name -lu uri" string. Definitive with two
                // locations gives one empty string, as it does for records.
                Assert.Equal(new[] { "Smith, John -lu 1 <john.smith@example.org>" }, client.SearchForObjectValue("LOCATION", people, "{FORMATTEDID} <{EMAILADDRESS}>"));
                var two_people = new List<SearchFilter> { Filter("URI", "1,2") };
                Assert.Equal(new[] { "E100", "E200" }, client.SearchForObjectValue("location", two_people, "{IdNumber}", SearchResultReturnType.All));
                Assert.Equal(new[] { "" }, client.SearchForObjectValue("LOCATION", two_people, "{IdNumber}", SearchResultReturnType.Definitive));

                // An empty filter list is refused with ArgumentNullException rather than searching
                // everything.
                Assert.Throws<ArgumentNullException>(() => client.SearchForObjectValue("RECORD", new List<SearchFilter>(), "{Number}"));
            }
        }

        [Fact]
        public void SearchForClassificationsNeedsSdk82()
        {
            using (var client = TestSupport.Connect())
            {
                // Classification search reports through a ClientResult instead of throwing. On the
                // main database it finds one match for "budgets" and honours the limit of 2. On
                // the legacy database, below SDK 8.2, it fails with a fixed message.
                var result = client.SearchForClassifications("budgets", 10);
                Assert.True(result.IsSuccess);
                var found = Assert.Single(result.Value);
                Assert.Equal("100/1", found.IdNumber);
                Assert.Equal("Finance - Budgets", found.Title);
                Assert.Equal(2, found.Uri);
                Assert.Equal(2, client.SearchForClassifications("finance", 2).Value.Count);
            }
            using (var client = TestSupport.Connect(TestSupport.LegacyDatabase))
            {
                var result = client.SearchForClassifications("budgets", 10);
                Assert.False(result.IsSuccess);
                Assert.Equal("Classification search can only be used with SDK version 8.2 or higher", result.Error.Message);
            }
        }

        [Fact]
        public void SearchForLocationsFindsByEachFilter()
        {
            using (var client = TestSupport.Connect())
            {
                // NAME accepts a trailing wildcard and, like IDNUMBER, ignores case; a location
                // user field such as Staff Grade is searched by its display name.
                Assert.Contains(1, LocationUris(client, Filter("NAME", "smith*")));
                Assert.DoesNotContain(2, LocationUris(client, Filter("NAME", "smith*")));
                Assert.Equal(new[] { 2 }, LocationUris(client, Filter("IDNUMBER", "e200")));
                Assert.Equal(new[] { 1 }, LocationUris(client, Filter("LOGINNAME", "jsmith")));
                Assert.Equal(new[] { 3 }, LocationUris(client, Filter("EMAILADDRESS", "info@acme.example")));
                Assert.Equal(new[] { 3, 5 }, LocationUris(client, Filter("URI", "3,5")));
                Assert.Contains(1, LocationUris(client, Filter("Staff Grade", "Senior")));
                Assert.Empty(LocationUris(client, Filter("URI", "1,2"), Filter("IDNUMBER", "E300", LogicalOperators.Or)));

                List<ILocationInfo> results;
                string error_message;
                // An unknown location field fails with its own message naming the field.
                Assert.False(client.SearchForLocations(new List<SearchFilter> { Filter("Shoe Size", "9") }, 10, out results, out error_message));
                Assert.Equal("Invalid location search field detected - Shoe Size", error_message);
            }
        }

        #endregion
    }
}
