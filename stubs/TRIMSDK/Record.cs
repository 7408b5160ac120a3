// Stand-in for the records-manager server's COM SDK: records with their documents, revisions,
// renditions, versions, contacts, containers, relationships, security, actions and notes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace Interop.TRIMSDK
{
    public class Record : BaseObject, IRecord
    {
        internal readonly List<StoredDocument> Revisions = new List<StoredDocument>();
        internal readonly List<SecurityCaveat> Caveats = new List<SecurityCaveat>();
        internal readonly List<KeyValuePair<rrRecordRelationship, Record>> Relationships = new List<KeyValuePair<rrRecordRelationship, Record>>();
        internal readonly Dictionary<dxRecordAccess, KeyValuePair<asAccessControlSettings, string>> AccessControls = new Dictionary<dxRecordAccess, KeyValuePair<asAccessControlSettings, string>>();
        internal readonly List<KeyValuePair<ActionDef, Location>> Actions = new List<KeyValuePair<ActionDef, Location>>();
        private Classification _classification;
        private DateTime _dateCreated;
        private DateTime _dateDue;

        public override btyBaseObjectTypes Type => btyBaseObjectTypes.btyRecord;
        public RecordType RecordType { get; set; }
        public string LongNumber { get; set; } = "";
        public string Number => LongNumber;
        public string TypedTitle { get; set; } = "";
        public string GeneratedTitle { get; set; } = "";
        public string ExternalId { get; set; }
        public string Notes { get; set; } = "";
        public DateTime DateModified { get; set; }
        public DateTime DateClosed { get; set; }
        public Record Container { get; set; }
        public bool Enclosed { get; set; }
        public Record AltContainer { get; set; }
        public Record PartOf { get; set; }
        public Record VersionOf { get; set; }
        public Schedule RetSchedule { get; set; }
        public SecurityLevel SecLevel { get; set; }
        public string CheckedOutPath { get; private set; } = "";
        public bool IsFinalized { get; private set; }
        public bool FinalizeOnSave { get; set; }
        public RecLocations RecLocations { get; } = new RecLocations();
        public RecRenditions RecRenditions { get; } = new RecRenditions();
        internal override IEnumerable<string> Names => new[] { LongNumber };

        public string Title
        {
            get { return string.IsNullOrEmpty(GeneratedTitle) ? TypedTitle : (GeneratedTitle + " " + TypedTitle).Trim(); }
            set { TypedTitle = value; }
        }

        public DateTime DateCreated
        {
            get { return _dateCreated; }
            set { Ok(); _dateCreated = value; }
        }

        public DateTime DateDue
        {
            get { return _dateDue; }
            set { Ok(); _dateDue = value; }
        }

        public Classification Classification
        {
            get { return _classification; }
            set
            {
                if (value != null && !value.IsFor(RecordType))
                {
                    Fail("The classification '" + value.Title + "' cannot be used for " + RecordType.Name + " records.");
                    return;
                }
                Ok();
                _classification = value;
            }
        }

        public bool IsContainer => RecordType.UsualBehaviour == bhRecordBehaviour.bhFolder || Store.All<Record>().Any(r => r.Container == this);
        public bool IsElectronic => Revisions.Count > 0;
        public bool IsCheckedOut => !string.IsNullOrEmpty(CheckedOutPath);
        public string Extension => Revisions.Count > 0 ? Revisions.Last().Extension : "";
        public bool IsPart => PartOf != null || Store.All<Record>().Any(r => r.PartOf == this);
        public Record LastPartRecord => Store.All<Record>().Where(r => r.PartOf == (PartOf ?? this)).LastOrDefault() ?? PartOf ?? this;
        public Record CurrentVersion => Store.All<Record>().Where(r => r.VersionOf == (VersionOf ?? this)).LastOrDefault() ?? this;

        public lsRecLocSubTypes CurrentLocationStatus
        {
            get
            {
                if (Container != null && Enclosed) return lsRecLocSubTypes.lsInContainer;
                return GetLocation(rlRecordLocationType.rlCurrent) != null ? lsRecLocSubTypes.lsAtLocation : lsRecLocSubTypes.lsUnknown;
            }
        }

        #region Contacts and locations

        public Location AuthorLoc { get { return GetContact(ctContactType.ctAuthor); } set { AttachContact(value, ctContactType.ctAuthor, true, DateTime.Now); } }
        public Location AddresseeLoc { get { return GetContact(ctContactType.ctAddressee); } set { AttachContact(value, ctContactType.ctAddressee, true, DateTime.Now); } }
        public Location ClientLoc { get { return GetContact(ctContactType.ctClient); } set { AttachContact(value, ctContactType.ctClient, true, DateTime.Now); } }
        public Location OtherLoc { get { return GetContact(ctContactType.ctOther); } set { AttachContact(value, ctContactType.ctOther, true, DateTime.Now); } }

        private Location GetContact(ctContactType contact_type)
        {
            var contacts = RecLocations.Items.Where(l => l.RecLocType == rlRecordLocationType.rlContact && l.SubType == contact_type).ToList();
            return (contacts.FirstOrDefault(l => l.IsPrimary) ?? contacts.FirstOrDefault())?.Location;
        }

        private Location GetLocation(rlRecordLocationType location_type)
        {
            return RecLocations.Items.FirstOrDefault(l => l.RecLocType == location_type)?.Location;
        }

        /// <summary>
        /// A primary contact takes the place of the contact type's earlier primary contact.
        /// </summary>
        public void AttachContact(Location location, ctContactType contact_type, bool is_primary, DateTime date_attached)
        {
            if (location == null)
            {
                // date_attached is ignored and not stored with the contact in this stub.
                Fail("A contact needs a location.");
                return;
            }
            Ok();
            if (is_primary)
                RecLocations.Items.RemoveAll(l => l.RecLocType == rlRecordLocationType.rlContact && l.SubType == contact_type && l.IsPrimary);
            RecLocations.Items.Add(new RecLocation { RecLocType = rlRecordLocationType.rlContact, SubType = contact_type, Location = location, IsPrimary = is_primary });
        }

        private void SetLocation(rlRecordLocationType location_type, Location location)
        {
            Ok();
            RecLocations.Items.RemoveAll(l => l.RecLocType == location_type);
            RecLocations.Items.Add(new RecLocation { RecLocType = location_type, Location = location });
        }

        /// <summary>
        /// date_moved is ignored here, so no move date or movement history is kept. The SDK records
        /// when the record moved.
        /// </summary>
        public void SetCurrentLocation(Location location, DateTime date_moved) => SetLocation(rlRecordLocationType.rlCurrent, location);
        public void SetHomeLocation(Location location) => SetLocation(rlRecordLocationType.rlHome, location);
        public void SetOwnerLocation(Location location) => SetLocation(rlRecordLocationType.rlOwner, location);

        #endregion

        #region Containers, relationships, security and actions

        public void SetContainer(Record container, bool enclosed)
        {
            if (container == null || container == this)
            {
                Fail("A record cannot be its own container.");
                return;
            }
            Ok();
            Container = container;
            Enclosed = enclosed;
        }

        public void AttachRelationship(Record related_record, rrRecordRelationship relationship)
        {
            if (related_record == null || related_record == this)
            {
                Fail("A relationship needs another record.");
                return;
            }
            Ok();
            Relationships.Add(new KeyValuePair<rrRecordRelationship, Record>(relationship, related_record));
        }

        public void AddCaveat(SecurityCaveat caveat)
        {
            Ok();
            if (!Caveats.Contains(caveat)) Caveats.Add(caveat);
        }

        public void SetAccessControlDetails(dxRecordAccess access, asAccessControlSettings setting, object locations)
        {
            SetAccessControlDetailsEx(access, setting, locations as string ?? "");
        }

        public void SetAccessControlDetailsEx(dxRecordAccess access, asAccessControlSettings setting, string location_uris)
        {
            Ok();
            AccessControls[access] = new KeyValuePair<asAccessControlSettings, string>(setting, location_uris);
        }

        public void AttachAction(ActionDef action, Location responsible_location)
        {
            Ok();
            Actions.Add(new KeyValuePair<ActionDef, Location>(action, responsible_location));
        }

        #endregion

        #region Documents and versions

        public string GetDocument(string folder, bool check_out, string comments = "", string extension = "")
        {
            // comments and extension are ignored in this stub. The file always takes the latest
            // revision's extension, and no check-out comment is kept.
            if (!IsElectronic)
            {
                Fail("Record " + Number + " has no electronic document.");
                return "";
            }
            if (check_out && IsCheckedOut)
            {
                Fail("Record " + Number + " is already checked out.");
                return "";
            }
            Ok();
            folder = folder.Replace("%TEMP%", Path.GetTempPath());
            Directory.CreateDirectory(folder);
            string name = string.Join("_", Number.Split(Path.GetInvalidFileNameChars()));
            string path = Path.Combine(folder, name + "." + Extension);
            File.WriteAllBytes(path, Revisions.Last().Content);
            if (check_out) CheckedOutPath = path;
            return path;
        }

        /// <summary>
        /// Copies the file in as a new revision, or in place of the current one, and checks the
        /// record back in.
        /// </summary>
        public bool SetDocument(InputDocument document, bool new_revision, bool keep_checked_out = false, string comments = "")
        {
            // comments is ignored in this stub, so no revision comment is stored.
            if (RecordType.StoreType == stStoreType.stNone)
                return Fail("Records of type " + RecordType.Name + " cannot hold an electronic document.");
            if (document == null || !File.Exists(document.FilePath))
                return Fail("The document file could not be found.");
            Ok();
            var stored = new StoredDocument { Content = File.ReadAllBytes(document.FilePath), Extension = Path.GetExtension(document.FilePath).TrimStart('.') };
            if (new_revision || Revisions.Count == 0)
                Revisions.Add(stored);
            else
                Revisions[Revisions.Count - 1] = stored;
            if (!keep_checked_out) CheckedOutPath = "";
            DateModified = DateTime.Now;
            return true;
        }

        public Record CreateNewVersion(string comments, string notes)
        {
            // comments and notes are ignored in this stub, and the new version is returned
            // unsaved.
            Ok();
            Record original = VersionOf ?? this;
            return new Record
            {
                RecordType = RecordType, TypedTitle = TypedTitle, Container = Container, Enclosed = Enclosed, VersionOf = original,
                LongNumber = original.Number + "." + (Store.All<Record>().Count(r => r.VersionOf == original) + 2),
                DateCreated = DateTime.Now, DateModified = DateTime.Now
            };
        }

        public void SetAsFinal(bool remove_old_revisions)
        {
            if (IsFinalized)
            {
                Fail("Record " + Number + " is already final.");
                return;
            }
            Ok();
            if (remove_old_revisions && Revisions.Count > 1) Revisions.RemoveRange(0, Revisions.Count - 1);
            IsFinalized = true;
        }

        /// <summary>
        /// Writes a reference file that names the record, and returns its path.
        /// </summary>
        public string MakeReference(string path)
        {
            // This stub writes a short UTF-8 text file holding the Uri, Number and Title. It does
            // not write the SDK's own reference file format.
            Ok();
            File.WriteAllText(path, "[Record]\r\nUri=" + Uri + "\r\nNumber=" + Number + "\r\nTitle=" + Title + "\r\n", Encoding.UTF8);
            return path;
        }

        #endregion

        public void SetNotes(string text, nuNotesUpdateType update_type)
        {
            Ok();
            string separator = string.IsNullOrEmpty(Notes) ? "" : Environment.NewLine;
            switch (update_type)
            {
                case nuNotesUpdateType.nuReplace:
                    Notes = text;
                    break;
                case nuNotesUpdateType.nuPrepend:
                    Notes = text + separator + Notes;
                    break;
                case nuNotesUpdateType.nuAppendWithNewLine:
                    Notes = Notes + separator + text;
                    break;
                case nuNotesUpdateType.nuAppendWithUserStamp:
                    Notes = Notes + separator + string.Format("[{0:yyyy-MM-dd HH:mm} {1}] {2}", DateTime.Now, Store.CurrentLogin, text);
                    break;
            }
        }

        /// <summary>
        /// The dialog is the server's own; it answers OK and changes nothing.
        /// </summary>
        public bool PropertiesUI(int parent_window)
        {
            return true;
        }

        /// <summary>
        /// A new record gets its uri and, unless a free number was set, a number from its record
        /// type's pattern.
        /// </summary>
        public override void Save()
        {
            if (!string.IsNullOrEmpty(LongNumber) && Store.All<Record>().Any(r => r != this && string.Equals(r.Number, LongNumber, StringComparison.OrdinalIgnoreCase)))
            {
                Fail("Record number '" + LongNumber + "' is already in use.");
                return;
            }
            base.Save();
            if (string.IsNullOrEmpty(LongNumber)) LongNumber = string.Format(RecordType.NumberPattern ?? "{0}", Uri);
            if (FinalizeOnSave) IsFinalized = true;
            DateModified = DateTime.Now;
        }

        internal override void LoadChild(XElement child)
        {
            switch (child.Name.LocalName)
            {
                case "Contact":
                    AttachContact(Store.Find<Location>(int.Parse((string)child.Attribute("Location"))), (ctContactType)Enum.Parse(typeof(ctContactType), (string)child.Attribute("Type")), (bool?)child.Attribute("Primary") ?? true, DateTime.Now);
                    break;
                case "Document":
                    Revisions.Add(new StoredDocument { Content = Encoding.UTF8.GetBytes(child.Value), Extension = (string)child.Attribute("Extension") });
                    break;
                default:
                    base.LoadChild(child);
                    break;
            }
        }
    }

    internal class StoredDocument
    {
        internal byte[] Content;
        internal string Extension;
    }

    public class InputDocument : Interop.TRIMSDK82.InputDocument
    {
        internal string FilePath { get; private set; }
        public string MessageId { get; set; }

        public void SetAsFile(string file_path)
        {
            FilePath = file_path;
        }
    }

    public class RecLocation
    {
        public rlRecordLocationType RecLocType { get; internal set; }
        public ctContactType SubType { get; internal set; }
        public Location Location { get; internal set; }
        public bool IsPrimary { get; internal set; }
    }

    public class RecLocations
    {
        internal readonly List<RecLocation> Items = new List<RecLocation>();
        public int Count => Items.Count;
        public RecLocation Item(int index) => Items[index];
    }

    public class RecRendition
    {
        internal RecRenditions Owner;
        internal byte[] Content;
        public rtRenditionType RenditionType { get; internal set; }
        public string Description { get; internal set; }
        public string Extension { get; internal set; }
        public string Notes { get; set; }

        public void Delete()
        {
            Owner.Items.Remove(this);
        }
    }

    public class RecRenditions
    {
        internal readonly List<RecRendition> Items = new List<RecRendition>();
        public int Count => Items.Count;
        public RecRendition Item(int index) => Items[index];

        /// <summary>
        /// Copies the file in as a rendition of the given type.
        /// </summary>
        public RecRendition NewRendition(string file_path, rtRenditionType rendition_type, string description)
        {
            var rendition = new RecRendition
            {
                Owner = this, Content = File.ReadAllBytes(file_path), RenditionType = rendition_type,
                Description = description, Extension = Path.GetExtension(file_path).TrimStart('.')
            };
            Items.Add(rendition);
            return rendition;
        }
    }
}
