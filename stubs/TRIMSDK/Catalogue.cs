// Stand-in for the records-manager server's COM SDK: the server's configuration objects (record
// types, user fields, property definitions, classifications, schedules, security, actions and
// lookup sets) and their collections.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Interop.TRIMSDK
{
    public abstract class NamedObject : BaseObject, INamedObject
    {
        public string Name { get; set; }
        internal override IEnumerable<string> Names => new[] { Name };
    }

    public class RecordType : NamedObject, IRecordType
    {
        private readonly List<string> _userFields = new List<string>();

        public override btyBaseObjectTypes Type => btyBaseObjectTypes.btyRecordType;
        public bhRecordBehaviour UsualBehaviour { get; set; }
        public stStoreType StoreType { get; set; }
        public bool AllowReplace { get; set; }
        public bool AllowVersions { get; set; }
        /// <summary>Format of new record numbers, {0} being the record's uri.</summary>
        public string NumberPattern { get; set; }

        public string UserFieldNames
        {
            get { return string.Join("|", _userFields); }
            set { _userFields.Clear(); _userFields.AddRange(value.Split('|')); }
        }

        public FieldDefinitions UserFields()
        {
            var fields = new FieldDefinitions();
            fields.Select(_userFields.Select(name => Store.Find<FieldDefinition>(name)).Where(f => f != null));
            return fields;
        }

        internal bool Passes(rfRecordTypeFilter filter)
        {
            switch (filter)
            {
                case rfRecordTypeFilter.rfElectronicForCreate:
                    return UsualBehaviour == bhRecordBehaviour.bhDocument && StoreType != stStoreType.stNone;
                case rfRecordTypeFilter.rfFolderToCreate:
                case rfRecordTypeFilter.rfFolderToCreateElectronic:
                    return UsualBehaviour == bhRecordBehaviour.bhFolder;
                default:
                    return true;
            }
        }
    }

    public class RecordTypes : TrimCollection<RecordType>
    {
        private rfRecordTypeFilter _filter = rfRecordTypeFilter.rfAll;

        public void SetFilter(rfRecordTypeFilter filter)
        {
            _filter = filter;
        }

        internal override bool Filter(RecordType item) => item.Passes(_filter);
    }

    public class FieldDefinition : NamedObject
    {
        public override btyBaseObjectTypes Type => btyBaseObjectTypes.btyNone;
        public ufUserFieldFormats Format { get; set; }
        public btyBaseObjectTypes ObjectType { get; set; }
        public int Length { get; set; }
        public LookupSet LookupSet { get; set; }
        public bool Enabled { get; set; } = true;

        /// <summary>
        /// The value in the field's format; an object field keeps the object's uri.
        /// </summary>
        internal object ToStoredValue(object value)
        {
            if (value == null) return null;
            if (value is BaseObject) value = ((BaseObject)value).Uri;
            string text = Convert.ToString(value, CultureInfo.InvariantCulture);
            switch (Format)
            {
                case ufUserFieldFormats.ufBoolean:
                    return value is bool ? value : Store.ConvertValue(text, typeof(bool));
                case ufUserFieldFormats.ufNumber:
                case ufUserFieldFormats.ufObject:
                    return Convert.ToInt32(value, CultureInfo.InvariantCulture);
                case ufUserFieldFormats.ufDecimal:
                case ufUserFieldFormats.ufCurrency:
                    return Convert.ToDecimal(value, CultureInfo.InvariantCulture);
                case ufUserFieldFormats.ufDate:
                case ufUserFieldFormats.ufDatetime:
                    return value is DateTime ? value : DateTime.Parse(text, CultureInfo.InvariantCulture);
                default:
                    return text;
            }
        }

        /// <summary>
        /// The value in the field's format, or null when it does not fit the format.
        /// </summary>
        internal object TryStoredValue(object value)
        {
            try
            {
                return ToStoredValue(value);
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException)
            {
                return null;
            }
        }
    }

    public class FieldDefinitions : TrimCollection<FieldDefinition> { }

    public class PropertyDef : BaseObject
    {
        public override btyBaseObjectTypes Type => btyBaseObjectTypes.btyNone;
        public int Id { get; set; }
        /// <summary>The kind of object the property belongs to.</summary>
        public btyBaseObjectTypes OwnerType { get; set; }
        /// <summary>The kind of object the property's value refers to, if any.</summary>
        public btyBaseObjectTypes ObjectType { get; set; }
        public string Caption { get; set; }
        /// <summary>The stand-in member that holds the value; empty keeps the value as given.</summary>
        public string Member { get; set; }

        /// <summary>
        /// This stub ignores language and plural and always returns the one Caption, whereas the
        /// SDK's GetCaption gives the caption for the language and number asked for.
        /// </summary>
        public string GetCaption(object language = null, bool plural = false)
        {
            return Caption;
        }
    }

    public class PropertyDefs : TrimCollection<PropertyDef>
    {
        public void SelectAll(btyBaseObjectTypes object_type)
        {
            Select(Source.Where(d => d.OwnerType == object_type));
        }
    }

    public class Classification : BaseObject, IClassification, Interop.TRIMSDK92.Classification
    {
        private readonly List<RecordType> _onlyRecordTypes = new List<RecordType>();

        public override btyBaseObjectTypes Type => btyBaseObjectTypes.btyClassification;
        public string Name { get; set; }
        public string IdNumber { get; set; }
        public Classification Parent { get; set; }
        public string Title => Parent == null ? Name : Parent.Title + " - " + Name;
        public Database Database { get; internal set; }
        internal override IEnumerable<string> Names => new[] { Name, Title, IdNumber };

        /// <summary>The record types the classification is for; none means any.</summary>
        public string OnlyRecordTypeNames
        {
            get { return string.Join("|", _onlyRecordTypes.Select(t => t.Name)); }
            set { _onlyRecordTypes.Clear(); _onlyRecordTypes.AddRange(value.Split('|').Select(n => Store.Find<RecordType>(n))); }
        }

        public RecordType OnlyRecordType => _onlyRecordTypes.FirstOrDefault();

        public Interop.TRIMSDK92.PlnOnlyRecordTypes PlnOnlyRecordTypes => new PlnOnlyRecordTypes(_onlyRecordTypes);

        internal bool IsFor(RecordType record_type)
        {
            return record_type == null || _onlyRecordTypes.Count == 0 || _onlyRecordTypes.Contains(record_type);
        }
    }

    public class PlnOnlyRecordTypes : Interop.TRIMSDK92.PlnOnlyRecordTypes
    {
        private readonly List<RecordType> _types;

        internal PlnOnlyRecordTypes(List<RecordType> types)
        {
            _types = types;
        }

        public int Count => _types.Count;
        public Interop.TRIMSDK92.PlnOnlyRecordType Item(int index) => new PlnOnlyRecordType { RecordType = _types[index] };
    }

    public class PlnOnlyRecordType : Interop.TRIMSDK92.PlnOnlyRecordType
    {
        public RecordType RecordType { get; internal set; }
    }

    public class Classifications : TrimCollection<Classification>, Interop.TRIMSDK82.Classifications
    {
        private RecordType _purposeRecordType;
        private string _searchString;

        /// <summary>
        /// Offers the classifications for the purpose's record type, each bound to this database.
        /// </summary>
        internal override bool Filter(Classification item)
        {
            item.Database = Database;
            return item.IsFor(_purposeRecordType);
        }

        public void SetPurposeFilter(cpClassificationPurpose purpose, RecordType record_type)
        {
            _purposeRecordType = purpose == cpClassificationPurpose.cpForRecordCreation ? record_type : null;
        }

        public void SelectTopLevels()
        {
            Select(Source.Where(c => c.Parent == null));
        }

        public void SelectByChildClassifications(Classification parent)
        {
            Select(Source.Where(c => c.Parent == parent));
        }

        /// <summary>
        /// Selects the classifications whose title holds every word of the search string.
        /// </summary>
        public string SearchString
        {
            get { return _searchString; }
            set
            {
                _searchString = value;
                string[] words = (value ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                Select(Source.Where(c => words.All(w => c.Title.IndexOf(w.Trim('*'), StringComparison.OrdinalIgnoreCase) >= 0)));
            }
        }

        object Interop.TRIMSDK82.Classifications.Next() => Next();
    }

    public class Schedule : NamedObject, ISchedule
    {
        public override btyBaseObjectTypes Type => btyBaseObjectTypes.btyNone;
    }

    public class Schedules : TrimCollection<Schedule> { }

    public class SecurityLevel : NamedObject, ISecurityLevel
    {
        public override btyBaseObjectTypes Type => btyBaseObjectTypes.btyNone;
    }

    public class SecurityLevels : TrimCollection<SecurityLevel> { }

    public class SecurityCaveat : NamedObject, ISecurityCaveat
    {
        public override btyBaseObjectTypes Type => btyBaseObjectTypes.btyNone;
    }

    /// <summary>
    /// Offers only the caveats that the connected user holds.
    /// </summary>
    public class SecurityCaveats : TrimCollection<SecurityCaveat>
    {
        internal override bool Filter(SecurityCaveat item) => Database == null || Database.CurrentUser.HoldsCaveat(item);

        /// <summary>
        /// This stub shows no dialog and ignores parent_window, filling the result from Current
        /// with no user choice, whereas the SDK's ChooseManyUI asks the user to pick caveats.
        /// </summary>
        public SecurityCaveats ChooseManyUI(int parent_window)
        {
            var chosen = new SecurityCaveats { Database = Database };
            chosen.Select(Current);
            return chosen;
        }
    }

    public class ActionDef : BaseObject, IActionDef
    {
        public override btyBaseObjectTypes Type => btyBaseObjectTypes.btyNone;
        public string ActionName { get; set; }
        public Location RespLocation { get; set; }
        public int Days { get; set; }
        public int Hours { get; set; }
        public int Minutes { get; set; }
        internal override IEnumerable<string> Names => new[] { ActionName };
    }

    public class ActionDefs : TrimCollection<ActionDef> { }

    public class LookupSet : NamedObject, ILookupSet
    {
        public override btyBaseObjectTypes Type => btyBaseObjectTypes.btyNone;

        public LookupItems CdsLookupItems
        {
            get
            {
                var items = new LookupItems();
                items.Select(Store.All<LookupItem>().Where(i => i.LookupSet == this));
                return items;
            }
        }

        internal override void LoadChild(XElement child)
        {
            var item = new LookupItem { LookupSet = this };
            Store.Apply(item, child);
            Store.Add(item);
        }
    }

    public class LookupSets : TrimCollection<LookupSet> { }

    public class LookupItem : NamedObject
    {
        public override btyBaseObjectTypes Type => btyBaseObjectTypes.btyNone;
        public LookupSet LookupSet { get; set; }
    }

    public class LookupItems : TrimCollection<LookupItem>, Interop.TRIMSDK82.LookupItems
    {
        private string _searchString;

        /// <summary>
        /// "set:Name" selects the items of that lookup set; other text, items whose name holds it.
        /// </summary>
        public string SearchString
        {
            get { return _searchString; }
            set
            {
                _searchString = value ?? "";
                if (_searchString.StartsWith("set:", StringComparison.OrdinalIgnoreCase))
                    Select(Source.Where(i => string.Equals(i.LookupSet.Name, _searchString.Substring(4), StringComparison.OrdinalIgnoreCase)));
                else
                    Select(Source.Where(i => i.Name.IndexOf(_searchString, StringComparison.OrdinalIgnoreCase) >= 0));
            }
        }
    }
}
