// Stand-in for the records-manager server's COM SDK: the configured databases and a connection to
// one of them. Every database works on the one store of the process.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Interop.TRIMSDK
{
    public class Databases : IEnumerable
    {
        public IEnumerator GetEnumerator()
        {
            return Store.Instance.Databases.Select(d => d.Copy(null)).GetEnumerator();
        }
    }

    public class Database : ErrorReporting, Interop.TRIMSDK82.Database
    {
        private string _login;

        public string Id { get; set; }
        public string Name { get; set; }
        public int SdkVersion { get; set; }
        public bool Valid { get; set; }
        public bool IsValid => Valid;
        public bool IsConnected { get; private set; }

        internal Store Store => Store.Instance;

        internal Database Copy(string login)
        {
            return new Database { Id = Id, Name = Name, SdkVersion = SdkVersion, Valid = Valid, _login = login };
        }

        public Location CurrentUser => Store.All<Location>().FirstOrDefault(l => string.Equals(l.LogsInAs, _login ?? Store.CurrentLogin, StringComparison.OrdinalIgnoreCase));

        public Database SpawnImpersonatedDatabase(string login)
        {
            return Copy(login);
        }

        public void Connect()
        {
            IsConnected = false;
            if (!Valid)
                Fail("Database " + Id + " is not available.");
            else if (CurrentUser == null)
                Fail("Unknown login '" + (_login ?? Store.CurrentLogin) + "'.");
            else
                IsConnected = Ok();
        }

        public void Disconnect()
        {
            IsConnected = false;
        }

        private T Get<T>(object key, string what) where T : BaseObject
        {
            T found = Store.Find<T>(key);
            if (found == null) Fail(what + " '" + key + "' was not found.");
            else Ok();
            return found;
        }

        private TCollection Make<TCollection>() where TCollection : DatabaseBound, new()
        {
            return new TCollection { Database = this };
        }

        #region Get by uri or name

        public Record GetRecord(object key) => Get<Record>(key, "Record");
        public Location GetLocation(object key) => Get<Location>(key, "Location");
        public FieldDefinition GetFieldDefinition(object key) => Get<FieldDefinition>(key, "Field");
        public RecordType GetRecordType(object key) => Get<RecordType>(key, "Record type");
        public Classification GetClassification(object key) => Get<Classification>(key, "Classification");
        public Schedule GetSchedule(object key) => Get<Schedule>(key, "Retention schedule");
        public SecurityLevel GetSecurityLevel(object key) => Get<SecurityLevel>(key, "Security level");
        public SecurityCaveat GetSecurityCaveat(object key) => Get<SecurityCaveat>(key, "Security caveat");
        public ActionDef GetActionDef(object key) => Get<ActionDef>(key, "Action");
        public Workflow GetWorkflow(object key) => Get<Workflow>(key, "Workflow");
        public WorkflowTemplate GetWorkflowTemplate(object key) => Get<WorkflowTemplate>(key, "Workflow template");
        public LookupSet GetLookupSet(object key) => Get<LookupSet>(key, "Lookup set");

        public RecordSearch GetRecordSearch(object key) => Get<RecordSearch>(key, "Saved search");

        #endregion

        #region New objects

        public Record NewRecord(RecordType record_type)
        {
            if (record_type == null)
            {
                Fail("A record type is required.");
                return null;
            }
            Ok();
            return new Record { RecordType = record_type, DateCreated = DateTime.Now, DateModified = DateTime.Now };
        }

        public Location NewLocation()
        {
            Ok();
            return new Location { IsActive = true };
        }

        public RecordSearch NewRecordSearch()
        {
            Ok();
            return new RecordSearch { DatabaseId = Id };
        }

        #endregion

        #region Collections

        public Records MakeRecords() => Make<Records>();
        public Locations MakeLocations() => Make<Locations>();
        public RecordTypes MakeRecordTypes() => Make<RecordTypes>();
        public Classifications MakeClassifications() => Make<Classifications>();
        public Schedules MakeSchedules() => Make<Schedules>();
        public SecurityLevels MakeSecurityLevels() => Make<SecurityLevels>();
        public SecurityCaveats MakeSecurityCaveats() => Make<SecurityCaveats>();
        public ActionDefs MakeActionDefs() => Make<ActionDefs>();
        public Workflows MakeWorkflows() => Make<Workflows>();
        public WorkflowTemplates MakeWorkflowTemplates() => Make<WorkflowTemplates>();
        public LookupSets MakeLookupSets() => Make<LookupSets>();
        public RecordSearchs MakeRecordSearches() => Make<RecordSearchs>();

        Interop.TRIMSDK82.Classifications Interop.TRIMSDK82.Database.MakeClassifications() => Make<Classifications>();
        Interop.TRIMSDK82.LookupItems Interop.TRIMSDK82.Database.MakeLookupItems() => Make<LookupItems>();

        #endregion

        /// <summary>
        /// The dialog is the server's own; it picks the first container.
        /// </summary>
        public Record GetContainerRecordUI(int parent_window, string caption, object initial_record)
        {
            // No dialog appears here: parent_window, caption and initial_record are ignored, and
            // the result is null when the store holds no container record, whereas the SDK's call
            // lets the user choose.
            return Store.All<Record>().FirstOrDefault(r => r.IsContainer);
        }
    }
}
