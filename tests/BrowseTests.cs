/*
 * Checks each Browse method of the client library against the stub store by asserting on the one
 * item, list, text or result each call returns. Every test opens its own client with
 * TestSupport.Connect in a using block, so that client is disposed at the end of its block. Two
 * tests connect a second time, under another login or to the legacy database, to show results that
 * depend on the user or the database. The Options helper builds the location dialog settings that
 * the two location tests vary. A null result means the narrowed offer was empty, and several such
 * cases are checked beside the items that are found.
 */
using System;
using System.Linq;
using Xunit;
using PriraTor.Connectors.HPRecordsManager.Library;

namespace RecordsManagerClient.Tests
{
    /// <summary>
    /// The dialogs are the server's own: ChooseOneUI gives the first item offered (the lowest
    /// uri), so each result shows what the library's filters left in the offer.
    /// </summary>
    public class BrowseTests
    {
        /// <summary>
        /// Passed as the parent window to every browse call. The stub's ChooseOneUI ignores its
        /// window argument, so a zero handle is enough here.
        /// </summary>
        private static readonly IntPtr NoParent = IntPtr.Zero;

        /// <summary>
        /// The flags are active, inactive, within (for internal locations) and external. For
        /// example, Options(SelectAll, true, false, true, false) offers only active internal
        /// locations.
        /// </summary>
        private static LocationDialogOptions Options(LocationSelections selection, bool active, bool inactive, bool within, bool external)
        {
            return new LocationDialogOptions
            {
                InitialSelection = selection, ShowActiveLocations = active, ShowInactiveLocations = inactive,
                ShowInternalLocations = within, ShowExternalLocations = external
            };
        }

        [Fact]
        public void BrowseClassificationsOffersTopLevelsForTheRecordType()
        {
            using (var client = TestSupport.Connect())
            {
                var any = client.BrowseClassifications(NoParent, null);
                // The tuple pins title, id number and uri together. With no record type, the first
                // top level offered has uri 1.
                Assert.Equal(("Finance", "100", 1), (any.Title, any.IdNumber, any.Uri));
                // Finance is only for Document records, so a Folder gets the next top level.
                Assert.Equal("Human Resources", client.BrowseClassifications(NoParent, "Folder").Title);
                // Naming Document keeps the same first choice as no record type, so only the
                // Folder case is narrowed away from it.
                Assert.Equal("Finance", client.BrowseClassifications(NoParent, "Document").Title);
            }
        }

        [Fact]
        public void BrowseContainersOffersTheContainersTray()
        {
            using (var client = TestSupport.Connect())
            {
                var container = client.BrowseContainers(NoParent);
                // IsContainer being true shows the tray offers a container record, not a document.
                Assert.Equal(("F1", "Finance 2026", true), (container.Number, container.Title, container.IsContainer));
            }
        }

        [Fact]
        public void BrowseContainersByClassificationGetsTheRecordWithTheClassificationsUri()
        {
            using (var client = TestSupport.Connect())
            {
                // Finance (classification uri 1) is chosen; its uri is read as a record uri.
                var record = client.BrowseContainersByClassification(NoParent);
                // The uri and number together show the record is F1, the same container the
                // containers tray gives first.
                Assert.Equal((1, "F1"), (record.Uri, record.Number));
            }
        }

        [Fact]
        public void BrowseContainersByQueryUsesTheContainersTrayOrTheSavedSearch()
        {
            using (var client = TestSupport.Connect())
            {
                // A null search name falls back to the containers tray, giving the same F1 as
                // BrowseContainers.
                Assert.Equal("F1", client.BrowseContainersByQuery(null, NoParent).Number);
                // A saved search replaces the tray, so it may offer documents.
                Assert.Equal("D3", client.BrowseContainersByQuery("Budget documents", NoParent).Number);
                // A name that matches no saved search gives null rather than falling back to the
                // tray.
                Assert.Null(client.BrowseContainersByQuery("No such search", NoParent));
            }
        }

        [Fact]
        public void BrowseRecordsByQueryUsesTheDocumentsTrayOrTheSavedSearch()
        {
            using (var client = TestSupport.Connect())
            {
                // An empty search name is treated like null here, so the documents tray is used
                // and gives D3, which is not a container.
                var document = client.BrowseRecordsByQuery("", NoParent);
                Assert.Equal(("D3", false), (document.Number, document.IsContainer));
                // The saved search overrides the documents tray, so a container can come back from
                // a records browse too.
                Assert.Equal("F1", client.BrowseRecordsByQuery("All folders", NoParent).Number);
                Assert.Null(client.BrowseRecordsByQuery("No such search", NoParent));
            }
        }

        [Fact]
        public void BrowseActionsGivesTheActionWithItsResponsibleLocation()
        {
            using (var client = TestSupport.Connect())
            {
                var action = client.BrowseActions(NoParent);
                // The responsible location is checked through its uri 5 and sort name, so the
                // location object must come back populated.
                Assert.Equal(("Review", 5, "Records Unit"), (action.ActionName, action.RespLocation.Uri, action.RespLocation.SortName));
            }
        }

        [Fact]
        public void BrowseLocationsOffersTheSelectionNarrowedByStatus()
        {
            using (var client = TestSupport.Connect())
            {
                // With SelectAll, each flag set acts as a filter: first only active internal
                // locations, then only inactive ones of either kind, then only external ones. Each
                // gives a different first location.
                Assert.Equal("Smith, John", client.BrowseLocations(Options(LocationSelections.SelectAll, true, false, true, false), NoParent).SortName);
                Assert.Equal("Brown, Peter", client.BrowseLocations(Options(LocationSelections.SelectAll, false, true, true, true), NoParent).SortName);
                Assert.Equal("Acme Corporation", client.BrowseLocations(Options(LocationSelections.SelectAll, true, true, false, true), NoParent).SortName);
                // SelectFavourites with every flag set gives the same first location as the active
                // internal case. Favourites start from a smaller offer that the same flags then
                // narrow.
                Assert.Equal("Smith, John", client.BrowseLocations(Options(LocationSelections.SelectFavourites, true, true, true, true), NoParent).SortName);
                // No favourite is inactive or external.
                Assert.Null(client.BrowseLocations(Options(LocationSelections.SelectFavourites, false, true, true, true), NoParent));
                // External-only favourites leave nothing either, so the result is null rather than
                // a fallback to all locations.
                Assert.Null(client.BrowseLocations(Options(LocationSelections.SelectFavourites, true, true, false, true), NoParent));
            }
        }

        [Fact]
        public void BrowseResponsibleLocationsOffersOnlyWorkflowAssignees()
        {
            using (var client = TestSupport.Connect())
            {
                var assignee = client.BrowseResponsibleLocations(Options(LocationSelections.SelectAll, true, true, true, true), NoParent);
                // Every flag is set and an assignee still comes back; its id number is checked
                // along with the sort name.
                Assert.Equal(("Smith, John", "E100"), (assignee.SortName, assignee.IdNumber));
                Assert.Equal("Smith, John", client.BrowseResponsibleLocations(Options(LocationSelections.SelectFavourites, true, false, true, false), NoParent).SortName);
                // Acme and Peter Brown have no login, so they cannot be assigned.
                Assert.Null(client.BrowseResponsibleLocations(Options(LocationSelections.SelectAll, true, true, false, true), NoParent));
                // Inactive-only also leaves no assignee, so null comes back.
                Assert.Null(client.BrowseResponsibleLocations(Options(LocationSelections.SelectAll, false, true, true, true), NoParent));
            }
        }

        [Fact]
        public void BrowseLookupSetsGivesALookupSet()
        {
            using (var client = TestSupport.Connect())
            {
                var lookup_set = client.BrowseLookupSets(NoParent);
                Assert.Equal(("Regions", 1), (lookup_set.Name, lookup_set.Uri));
            }
        }

        [Fact]
        public void BrowseRecordTypesOffersContainerOrDocumentTypes()
        {
            using (var client = TestSupport.Connect())
            {
                // ContainerTypes gives a type with no electronic store and DocumentTypes one with
                // a store, so the filter separates the two kinds.
                var container_type = client.BrowseRecordTypes(RecordTypeFilters.ContainerTypes, NoParent);
                Assert.Equal(("Folder", false), (container_type.Name, container_type.HasElectronicStore));
                var document_type = client.BrowseRecordTypes(RecordTypeFilters.DocumentTypes, NoParent);
                Assert.Equal(("Document", true), (document_type.Name, document_type.HasElectronicStore));
            }
        }

        [Fact]
        public void BrowseRetentionSchedulesGivesASchedule()
        {
            using (var client = TestSupport.Connect())
            {
                var schedule = client.BrowseRetentionSchedules(NoParent);
                Assert.Equal(("Keep 7 years", 1), (schedule.Name, schedule.Uri));
            }
        }

        [Fact]
        public void BrowseSecurityCaveatsGivesTheCaveatsTheUserHolds()
        {
            using (var client = TestSupport.Connect())
            {
                // The caveats come back as a sequence in this order, Legal then Medical, for the
                // login that Connect uses by default.
                Assert.Equal(new[] { "Legal", "Medical" }, client.BrowseSecurityCaveats(NoParent).Select(c => c.Name));
            }
            using (var client = TestSupport.Connect(TestSupport.MainDatabase, "mjones"))
            {
                // Assert.Empty fails on null, so a user with no caveats must still get an empty
                // sequence.
                Assert.Empty(client.BrowseSecurityCaveats(NoParent));
            }
        }

        [Fact]
        public void BrowseSecurityLevelsGivesALevel()
        {
            using (var client = TestSupport.Connect())
            {
                var level = client.BrowseSecurityLevels(NoParent);
                Assert.Equal(("Unrestricted", 1), (level.Name, level.Uri));
            }
        }

        [Fact]
        public void BrowseWorkflowTemplatesGivesATemplate()
        {
            using (var client = TestSupport.Connect())
            {
                var template = client.BrowseWorkflowTemplates(NoParent);
                Assert.Equal(("Approval", 1), (template.Name, template.Uri));
            }
        }

        [Fact]
        public void BrowseRecordsOffersDocumentsOfTheFileTypes()
        {
            using (var client = TestSupport.Connect())
            {
                // With no file types, every document is offered and D3 comes first.
                Assert.Equal("D3", client.BrowseRecords(null, NoParent).Number);
                // File types are given as semicolon-separated wildcard patterns. The pdf found is
                // electronic, and its extension is read without the dot.
                var pdf = client.BrowseRecords("*.docx;*.pdf", NoParent);
                Assert.Equal(("D4", "pdf", true), (pdf.Number, pdf.Extension, pdf.IsElectronic));
            }
        }

        [Fact]
        public void BrowseContainerRecordUIGivesAContainerInAClientResult()
        {
            using (var client = TestSupport.Connect())
            {
                var result = client.BrowseContainerRecordUI(NoParent);
                // This variant wraps its record in a result; IsSuccess is checked before Value is
                // read.
                Assert.True(result.IsSuccess);
                Assert.Equal(("F1", true), (result.Value.Number, result.Value.IsContainer));
            }
        }

        [Fact]
        public void BrowseLookupSetItemsGivesAnItemOfTheNamedSet()
        {
            using (var client = TestSupport.Connect())
            {
                // The set is named by a string, and the chosen item's text is returned. Asking for
                // Sizes gives null.
                Assert.Equal("Red", client.BrowseLookupSetItems("Colours", NoParent));
                Assert.Equal("North", client.BrowseLookupSetItems("Regions", NoParent));
                Assert.Null(client.BrowseLookupSetItems("Sizes", NoParent));
            }
            // The legacy database gives the same answers for Colours and Sizes.
            using (var client = TestSupport.Connect(TestSupport.LegacyDatabase))
            {
                Assert.Equal("Red", client.BrowseLookupSetItems("Colours", NoParent));
                Assert.Null(client.BrowseLookupSetItems("Sizes", NoParent));
            }
        }

        [Fact]
        public void BrowseRecordSearchesGivesASavedSearch()
        {
            using (var client = TestSupport.Connect())
            {
                var search = client.BrowseRecordSearches(NoParent);
                // The first saved search offered is All folders with uri 1, the same search the
                // records-by-query test uses.
                Assert.Equal(("All folders", 1), (search.Name, search.Uri));
            }
        }
    }
}
