// Stand-in for the records-manager server's COM SDK: the server's in-memory store, read once per
// process from TrimStore.xml beside this assembly (or the file that TRIMSDK_STORE names), and the
// base of every stored object.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("RecordsManagerClient.Tests")]

namespace Interop.TRIMSDK
{
    internal class Store
    {
        private static Store _instance;
        private static readonly object _lock = new object();

        internal readonly List<Database> Databases = new List<Database>();
        internal readonly List<BaseObject> Objects = new List<BaseObject>();
        internal string CurrentLogin;
        private readonly Dictionary<Type, int> _lastUris = new Dictionary<Type, int>();

        internal static Store Instance
        {
            get
            {
                lock (_lock)
                {
                    try
                    {
                        return _instance ?? (_instance = Load());
                    }
                    catch
                    {
                        _instance = null;
                        throw;
                    }
                }
            }
        }

        internal IEnumerable<T> All<T>() where T : BaseObject
        {
            return Objects.OfType<T>().ToList();
        }

        /// <summary>
        /// An int finds by uri, a string by any of the object's names (case-insensitive).
        /// </summary>
        internal T Find<T>(object key) where T : BaseObject
        {
            if (key == null || key == Type.Missing) return null;
            if (key is int || key is long) return All<T>().FirstOrDefault(o => o.Uri == Convert.ToInt32(key));
            string name = key.ToString();
            return All<T>().FirstOrDefault(o => o.Names.Any(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase)));
        }

        /// <summary>
        /// A new uri is one more than the highest ever given for the type, so a deleted object's
        /// uri is never given again.
        /// </summary>
        internal void Add(BaseObject item)
        {
            int given;
            _lastUris.TryGetValue(item.GetType(), out given);
            item.Uri = _lastUris[item.GetType()] = Math.Max(given, Objects.Where(o => o.GetType() == item.GetType()).Select(o => o.Uri).DefaultIfEmpty(0).Max()) + 1;
            Objects.Add(item);
        }

        private static Store Load()
        {
            string path = Environment.GetEnvironmentVariable("TRIMSDK_STORE");
            if (string.IsNullOrEmpty(path))
                path = Path.Combine(Path.GetDirectoryName(new Uri(typeof(Store).Assembly.CodeBase).LocalPath), "TrimStore.xml");
            var store = new Store();
            _instance = store;
            XElement root = XElement.Load(path);
            store.CurrentLogin = (string)root.Attribute("CurrentUser");
            foreach (XElement element in root.Elements())
            {
                if (element.Name.LocalName == "Database")
                {
                    var database = new Database();
                    Apply(database, element);
                    store.Databases.Add(database);
                    continue;
                }
                var item = (BaseObject)Activator.CreateInstance(typeof(Store).Assembly.GetType("Interop.TRIMSDK." + element.Name.LocalName), true);
                Apply(item, element);
                store.Objects.Add(item);
                foreach (XElement child in element.Elements())
                    item.LoadChild(child);
            }
            return store;
        }

        /// <summary>
        /// Sets each attribute on the property of the same name.
        /// </summary>
        internal static void Apply(object target, XElement element)
        {
            foreach (XAttribute attribute in element.Attributes())
            {
                var property = target.GetType().GetProperty(attribute.Name.LocalName);
                property.SetValue(target, ConvertValue(attribute.Value, property.PropertyType));
            }
        }

        internal static object ConvertValue(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value)) return value;
            if (typeof(BaseObject).IsAssignableFrom(type))
            {
                int uri;
                object key = int.TryParse(value.ToString(), out uri) ? (object)uri : value;
                return typeof(Store).GetMethod("Find", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                    .MakeGenericMethod(type).Invoke(Instance, new[] { key });
            }
            string text = value.ToString();
            if (type.IsEnum) return Enum.Parse(type, text);
            if (type == typeof(bool)) return text.StartsWith("Y", StringComparison.OrdinalIgnoreCase) || text.StartsWith("T", StringComparison.OrdinalIgnoreCase) || text == "1";
            if (type == typeof(DateTime)) return DateTime.Parse(text, CultureInfo.InvariantCulture);
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// The error of an object's last call, as every SDK object reports it.
    /// </summary>
    public abstract class ErrorReporting
    {
        public int ErrorCode { get; private set; }
        public string ErrorMessage { get; private set; } = "";

        internal bool Ok()
        {
            ErrorCode = 0;
            ErrorMessage = "";
            return true;
        }

        internal bool Fail(string message)
        {
            ErrorCode = 1;
            ErrorMessage = message;
            return false;
        }
    }

    /// <summary>
    /// What every stored object has: a uri, the error of its last call, user fields and
    /// properties by property definition id.
    /// </summary>
    public abstract class BaseObject : ErrorReporting, IBaseObject
    {
        private readonly Dictionary<string, object> _userFields = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<int, object> _properties = new Dictionary<int, object>();

        public int Uri { get; internal set; }
        public abstract btyBaseObjectTypes Type { get; }
        public bool Favourite { get; set; }
        internal virtual IEnumerable<string> Names => new string[0];
        internal Store Store => Store.Instance;

        internal virtual void LoadChild(XElement child)
        {
            if (child.Name.LocalName == "Field")
                SetUserField(Store.Find<FieldDefinition>((string)child.Attribute("Name")), (string)child.Attribute("Value"));
        }

        public object GetUserField(FieldDefinition field, sdStringDisplayType display_type = sdStringDisplayType.sdDefault)
        {
            object value;
            return field != null && _userFields.TryGetValue(field.Name, out value) ? value : null;
        }

        public void SetUserField(FieldDefinition field, object value)
        {
            if (field == null)
            {
                Fail("Unknown user field");
                return;
            }
            object stored = field.TryStoredValue(value);
            if (stored == null && value != null)
            {
                Fail(string.Format("'{0}' is not a valid value for {1}", value, field.Name));
                return;
            }
            _userFields[field.Name] = stored;
            Ok();
        }

        /// <summary>
        /// A property that maps to a member reads that member (a stored object as its uri);
        /// others keep what they were given.
        /// </summary>
        public object GetProperty(int property_id)
        {
            var definition = Store.All<PropertyDef>().FirstOrDefault(d => d.Id == property_id);
            if (definition != null && !string.IsNullOrEmpty(definition.Member))
            {
                object value = GetType().GetProperty(definition.Member).GetValue(this);
                return value is BaseObject ? ((BaseObject)value).Uri : value;
            }
            object stored;
            return _properties.TryGetValue(property_id, out stored) ? stored : null;
        }

        public void SetProperty(int property_id, object value)
        {
            var definition = Store.All<PropertyDef>().FirstOrDefault(d => d.Id == property_id);
            if (definition == null)
            {
                Fail("Unknown property " + property_id);
                return;
            }
            Ok();
            if (string.IsNullOrEmpty(definition.Member))
            {
                _properties[property_id] = value;
                return;
            }
            var member = GetType().GetProperty(definition.Member);
            object converted = Store.ConvertValue(value, member.PropertyType);
            if (converted == null && value != null)
            {
                Fail(string.Format("'{0}' is not a valid value for {1}", value, definition.Caption));
                return;
            }
            member.SetValue(this, converted);
        }

        /// <summary>
        /// Gives a new object its uri and puts it in the store.
        /// </summary>
        public virtual void Save()
        {
            Ok();
            if (Uri == 0) Store.Add(this);
        }

        public virtual void Delete()
        {
            Ok();
            Store.Objects.Remove(this);
        }
    }

    /// <summary>
    /// A collection's current selection, narrowed by its filters. A new collection has every
    /// stored object of its type selected; dialogs choose from the selection.
    /// </summary>
    public abstract class DatabaseBound
    {
        internal Database Database { get; set; }
    }

    public abstract class TrimCollection<T> : DatabaseBound, System.Collections.IEnumerable where T : BaseObject
    {
        private List<T> _selection;
        private int _cursor;

        internal virtual IEnumerable<T> Source => Store.Instance.All<T>();
        internal virtual bool Filter(T item) => true;
        internal List<T> Current => (_selection ?? Source).Where(Filter).ToList();

        public int Count => Current.Count;
        public T Item(int index) => Current[index];
        [System.Runtime.CompilerServices.IndexerName("ItemAt")]
        public T this[int index] => Current[index];

        public void Start()
        {
            _cursor = 0;
        }

        public T Next()
        {
            var current = Current;
            return _cursor < current.Count ? current[_cursor++] : null;
        }

        public void SelectAll()
        {
            Select(Source);
        }

        public void SelectFavorites()
        {
            Select(Source.Where(item => item.Favourite));
        }

        public T ChooseOneUI(int parent_window)
        {
            // Shows no dialog and ignores parent_window. It returns the first item of the current
            // filtered selection, or null when nothing is left. The SDK instead shows a dialog for
            // the user to pick from.
            return Current.FirstOrDefault();
        }

        internal void Select(IEnumerable<T> items)
        {
            _selection = items.ToList();
            _cursor = 0;
        }

        internal void Narrow(Func<T, bool> predicate)
        {
            Select((_selection ?? Source).Where(predicate));
        }

        public System.Collections.IEnumerator GetEnumerator()
        {
            return Current.GetEnumerator();
        }
    }
}
