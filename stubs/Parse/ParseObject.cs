// Stands in for the Parse SDK's ParseObject: a row of a class, saved to, fetched from and deleted in the in-process Parse server.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Parse
{
    public class ParseObject
    {
        private readonly Dictionary<string, object> m_data = new Dictionary<string, object>();
        private readonly HashSet<string> m_dirty = new HashSet<string>();

        public string ClassName { get; private set; }
        public string ObjectId { get; internal set; }
        public DateTime? CreatedAt { get; private set; }
        public DateTime? UpdatedAt { get; private set; }

        public ParseObject(string className)
        {
            ClassName = className;
        }

        internal static ParseObject CreateWithoutData(string className, string objectId)
        {
            ParseObject obj = New(className);
            obj.ObjectId = objectId;
            return obj;
        }

        public static ParseQuery<ParseObject> GetQuery(string className)
        {
            return new ParseQuery<ParseObject>(className);
        }

        public object this[string key]
        {
            get
            {
                object v;
                if (!m_data.TryGetValue(key, out v))
                {
                    throw new KeyNotFoundException("Key " + key + " not found in " + ClassName);
                }
                return v;
            }
            set
            {
                Set(key, value);
            }
        }

        public bool ContainsKey(string key)
        {
            return m_data.ContainsKey(key);
        }

        public void Add(string key, object value)
        {
            if (m_data.ContainsKey(key))
            {
                throw new ArgumentException("Key already exists", key);
            }
            Set(key, value);
        }

        public void Remove(string key)
        {
            m_data.Remove(key);
            m_dirty.Add(key);
        }

        public T Get<T>(string key)
        {
            return (T)ParseServer.ConvertTo(this[key], typeof(T));
        }

        public bool TryGetValue<T>(string key, out T result)
        {
            object v;
            if (m_data.TryGetValue(key, out v) && (v != null || !typeof(T).IsValueType))
            {
                try
                {
                    result = (T)ParseServer.ConvertTo(v, typeof(T));
                    return true;
                }
                catch (Exception)
                {
                }
            }
            result = default(T);
            return false;
        }

        public void AddToList(string key, object value)
        {
            object v;
            List<object> list = m_data.TryGetValue(key, out v) && v != null ? (List<object>)ParseServer.ConvertTo(v, typeof(List<object>)) : new List<object>();
            list.Add(value);
            Set(key, list);
        }

        public void Revert()
        {
            // Revert reads the dirty keys back from the row now in the store, so it picks up
            // anything saved there since this object last loaded. The SDK instead restores the
            // object's own last known server state.
            Dictionary<string, object> row = ParseServer.Find(ClassName, ObjectId);
            foreach (string key in m_dirty)
            {
                object stored;
                if (row != null && row.TryGetValue(key, out stored) && !IsHidden(key))
                {
                    m_data[key] = ParseServer.Decode(stored, false);
                }
                else
                {
                    m_data.Remove(key);
                }
            }
            m_dirty.Clear();
        }

        public Task SaveAsync()
        {
            try
            {
                SaveNow();
                return ParseServer.Done(this);
            }
            catch (ParseException e)
            {
                return ParseServer.Fail<ParseObject>(e.Code, e.Message);
            }
        }

        public Task<ParseObject> FetchAsync()
        {
            Dictionary<string, object> row = ParseServer.Find(ClassName, ObjectId);
            if (row == null)
            {
                return ParseServer.Fail<ParseObject>(ParseException.ErrorCode.ObjectNotFound, "Object not found.");
            }
            m_dirty.Clear();
            m_data.Clear();
            Load(row, null);
            return ParseServer.Done(this);
        }

        public Task DeleteAsync()
        {
            // A row that does not exist is deleted silently here, with a completed task. Parse
            // Server fails such a delete with ObjectNotFound.
            ParseServer.Delete(ClassName, ObjectId);
            return ParseServer.Done(this);
        }

        public static Task SaveAllAsync<T>(IEnumerable<T> objects) where T : ParseObject
        {
            try
            {
                foreach (T obj in objects)
                {
                    obj.SaveNow();
                }
                return ParseServer.Done(true);
            }
            catch (ParseException e)
            {
                return ParseServer.Fail<bool>(e.Code, e.Message);
            }
        }

        public static Task DeleteAllAsync<T>(IEnumerable<T> objects) where T : ParseObject
        {
            foreach (T obj in objects)
            {
                ParseServer.Delete(obj.ClassName, obj.ObjectId);
            }
            return ParseServer.Done(true);
        }

        public override string ToString()
        {
            return ClassName + ":" + ObjectId;
        }

        internal static ParseObject New(string className)
        {
            if (className == "_User")
            {
                return new ParseUser();
            }
            if (className == "_Session")
            {
                return new ParseSession();
            }
            return new ParseObject(className);
        }

        internal static ParseObject FromRow(string className, Dictionary<string, object> row, ICollection<string> includes)
        {
            ParseObject obj = New(className);
            obj.Load(row, includes);
            return obj;
        }

        internal void Load(Dictionary<string, object> row, ICollection<string> includes)
        {
            foreach (KeyValuePair<string, object> kv in row)
            {
                if (kv.Key == "objectId" || kv.Key == "createdAt" || kv.Key == "updatedAt" || IsHidden(kv.Key))
                {
                    continue;
                }
                m_data[kv.Key] = ParseServer.Decode(kv.Value, includes != null && includes.Contains(kv.Key));
            }
            ObjectId = (string)row["objectId"];
            CreatedAt = (DateTime)row["createdAt"];
            UpdatedAt = (DateTime)row["updatedAt"];
        }

        internal void Set(string key, object value)
        {
            m_data[key] = value;
            m_dirty.Add(key);
        }

        internal object GetOrNull(string key)
        {
            object v;
            m_data.TryGetValue(key, out v);
            return v;
        }

        internal virtual bool IsHidden(string key)
        {
            return false;
        }

        // Writes the changed keys (and every list or map, which may have changed in place) to the store.
        internal virtual void SaveNow()
        {
            Dictionary<string, object> row = ParseServer.Find(ClassName, ObjectId);
            if (ObjectId != null && row == null)
            {
                throw new ParseException(ParseException.ErrorCode.ObjectNotFound, "Object not found.");
            }
            if (row == null)
            {
                row = ParseServer.Insert(ClassName, new Dictionary<string, object>());
                ObjectId = (string)row["objectId"];
            }
            foreach (string key in new List<string>(m_data.Keys))
            {
                object v = m_data[key];
                if (m_dirty.Contains(key) || v is System.Collections.IEnumerable && !(v is string))
                {
                    row[key] = ParseServer.Encode(v);
                    m_data[key] = ParseServer.Localize(v);
                }
            }
            foreach (string key in m_dirty)
            {
                if (!m_data.ContainsKey(key) && !IsHidden(key))
                {
                    row.Remove(key);
                }
            }
            row["updatedAt"] = DateTime.UtcNow;
            m_dirty.Clear();
            CreatedAt = (DateTime)row["createdAt"];
            UpdatedAt = (DateTime)row["updatedAt"];
        }
    }
}
