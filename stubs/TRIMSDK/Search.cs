// Stand-in for the records-manager server's COM SDK: record searches (clauses in postfix order,
// narrowed by filters), saved searches and record collections.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Interop.TRIMSDK
{
    /// <summary>
    /// Each Add...Clause pushes a test; And and Or combine the last two. What is left at the end
    /// must all hold. A saved search is stored with its name and clauses.
    /// </summary>
    public class RecordSearch : NamedObject, IRecordSearch
    {
        private readonly List<Func<Record, bool>> _clauses = new List<Func<Record, bool>>();
        private readonly List<RecordType> _recordTypes = new List<RecordType>();
        private string[] _fileTypes = new string[0];
        private List<Record> _results;
        private int _cursor;
        private bool _malformed;

        public override btyBaseObjectTypes Type => btyBaseObjectTypes.btyNone;
        internal string DatabaseId { get; set; }

        #region Saved search clauses

        public string RecordTypeFilter
        {
            get { return string.Join("|", _recordTypes.Select(t => t.Name)); }
            set { FilterRecordType(Store.Find<RecordType>(value), true); }
        }

        public string TitleWords
        {
            // Reading TitleWords always gives null in this stub, and the SDK gives back the words.
            // Setting it only adds a title-word clause.
            get { return null; }
            set { AddTitleWordClause(value); }
        }

        #endregion

        private void Push(Func<Record, bool> clause)
        {
            _clauses.Add(clause);
            _results = null;
        }

        private void Combine(Func<bool, bool, bool> join)
        {
            if (_clauses.Count < 2)
            {
                _malformed = true;
                return;
            }
            var right = _clauses[_clauses.Count - 1];
            var left = _clauses[_clauses.Count - 2];
            _clauses.RemoveRange(_clauses.Count - 2, 2);
            Push(r => join(left(r), right(r)));
        }

        public void And() => Combine((a, b) => a && b);
        public void Or() => Combine((a, b) => a || b);

        #region Filters

        public void FilterRecordType(RecordType record_type, bool include)
        {
            if (record_type == null) return;
            _recordTypes.Remove(record_type);
            if (include) _recordTypes.Add(record_type);
            _results = null;
        }

        public void FilterClear(sfSearchFilterTypes filter)
        {
            if (filter == sfSearchFilterTypes.sfRecordType) _recordTypes.Clear();
            else _fileTypes = new string[0];
            _results = null;
        }

        /// <summary>
        /// Extensions separated by commas or semicolons, with or without "*.".
        /// </summary>
        public void FilterFileTypes(string file_types)
        {
            _fileTypes = file_types.Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(t => t.TrimStart('*', '.')).ToArray();
            _results = null;
        }

        #endregion

        #region Clauses

        public void AddTitleWordClause(string words)
        {
            string[] wanted = Split(Regex.Replace(words, @"\\(.)", "$1"));
            Push(r => wanted.All(w => Split(r.Title).Contains(w, StringComparer.OrdinalIgnoreCase)));
        }

        private static string[] Split(string text)
        {
            return (text ?? "").Split(new[] { ' ', ',', '-', '.', '_', '"' }, StringSplitOptions.RemoveEmptyEntries);
        }

        public void AddRecordNumberClause(string number) => Push(r => string.Equals(r.Number, number, StringComparison.OrdinalIgnoreCase));
        public void AddExternalIDClause(string from, string to) => Push(r => r.ExternalId != null && string.CompareOrdinal(r.ExternalId, from) >= 0 && string.CompareOrdinal(r.ExternalId, to) <= 0);
        public void AddClassificationClause(Classification classification) => Push(r => r.Classification == classification);
        public void AddDateCreatedClause(DateTime from, DateTime to) => Push(r => InRange(r.DateCreated, from, to));
        public void AddDateClosedClause(DateTime from, DateTime to) => Push(r => InRange(r.DateClosed, from, to));
        public void AddTrayClause(ttTrayType tray) => Push(r => r.IsContainer == (tray == ttTrayType.ttContainers));

        public void AddUrisClause(string uris)
        {
            var wanted = uris.Split(',').Select(u => int.Parse(u.Trim())).ToList();
            Push(r => wanted.Contains(r.Uri));
        }

        /// <summary>
        /// Records within the container at any depth.
        /// </summary>
        public void AddContainedWithinClause(Record container)
        {
            Push(r => Within(r, container, false));
        }

        public void AddContainedWithinAltClause(Record container, bool include_alternatives)
        {
            Push(r => Within(r, container, include_alternatives));
        }

        private static bool Within(Record record, Record container, bool alternatives)
        {
            if (container == null) return false;
            if (alternatives && (record.AltContainer == container || record.Relationships.Any(p => p.Key == rrRecordRelationship.rrIsAltIn && p.Value == container))) return true;
            for (Record parent = record.Container; parent != null; parent = parent.Container)
                if (parent == container) return true;
            return false;
        }

        /// <summary>
        /// A barcode is R, the database id and the uri in seven base-36 digits; an external
        /// search matches the same value.
        /// </summary>
        public void AddBarcodeClause(string barcode, bool internal_barcode)
        {
            // internal_barcode is ignored in this stub, so internal and external barcodes are
            // decoded the same way. A barcode of any other shape leaves uri at -1, so it matches
            // no record.
            int uri = -1;
            if (barcode.Length == 10 && char.ToUpperInvariant(barcode[0]) == 'R' && string.Equals(barcode.Substring(1, 2), DatabaseId, StringComparison.OrdinalIgnoreCase))
                uri = barcode.Substring(3).ToUpperInvariant().Aggregate(0, (value, digit) => value * 36 + "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ".IndexOf(digit));
            Push(r => r.Uri == uri);
        }

        /// <summary>
        /// Text compares as text; other formats compare by their typed value (a Date field by its
        /// day), between the two values when a second is given, an object field by the uri it holds.
        /// </summary>
        public void AddUserFieldClause(FieldDefinition field, object value, object value_to = null)
        {
            Push(r =>
            {
                object stored = r.GetUserField(field);
                if (stored == null) return false;
                if (stored is string)
                    return string.Equals((string)stored, Convert.ToString(value, CultureInfo.InvariantCulture), StringComparison.OrdinalIgnoreCase);
                object from = field.TryStoredValue(value);
                object to = value_to == null || value_to == System.Type.Missing ? from : field.TryStoredValue(value_to);
                if (from == null || to == null) return false;
                if (field.Format == ufUserFieldFormats.ufDate)
                {
                    stored = ((DateTime)stored).Date;
                    from = ((DateTime)from).Date;
                    to = ((DateTime)to).Date;
                }
                var comparable = (IComparable)stored;
                return comparable.CompareTo(from) >= 0 && comparable.CompareTo(to) <= 0;
            });
        }

        /// <summary>
        /// The same date twice, at midnight, means that whole day.
        /// </summary>
        private static bool InRange(DateTime value, DateTime from, DateTime to)
        {
            if (from == to && from.TimeOfDay == TimeSpan.Zero && from != DateTime.MinValue) return value.Date == from;
            return value >= from && value <= to;
        }

        #endregion

        #region Running

        private List<Record> Run()
        {
            return Store.All<Record>()
                .Where(r => _recordTypes.Count == 0 || _recordTypes.Contains(r.RecordType))
                .Where(r => _fileTypes.Length == 0 || _fileTypes.Contains(r.Extension, StringComparer.OrdinalIgnoreCase))
                .Where(r => _clauses.All(clause => clause(r)))
                .ToList();
        }

        public void Start()
        {
            _cursor = 0;
            _results = null;
            if (_malformed)
            {
                Fail("The search has an And or Or without two clauses before it.");
                _results = new List<Record>();
                return;
            }
            Ok();
            _results = Run();
        }

        public Record GetNext()
        {
            if (_results == null) Start();
            return _cursor < _results.Count ? _results[_cursor++] : null;
        }

        /// <summary>
        /// Runs the search again, so a saved search gives the records stored now.
        /// </summary>
        public Records GetRecords()
        {
            Start();
            var records = new Records();
            records.Select(_results);
            return records;
        }

        /// <summary>
        /// The dialog is the server's own; it answers OK and changes nothing.
        /// </summary>
        public bool EditQueryUI(int parent_window)
        {
            return true;
        }

        #endregion
    }

    public class RecordSearchs : TrimCollection<RecordSearch> { }

    public class Records : TrimCollection<Record>
    {
        public void SelectContentsOf(Record container)
        {
            if (container == null) throw new ArgumentNullException(nameof(container), "A container record is required.");
            Select(Source.Where(r => r.Container == container));
        }
    }
}
