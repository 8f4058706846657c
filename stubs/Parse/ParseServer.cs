// Stands in for the Parse server: an in-memory store of class rows, holding values in the forms that the server's JSON gave the SDK.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;

namespace Parse
{
    internal class ParsePointer
    {
        public string ClassName;
        public string ObjectId;
    }

    internal static class ParseServer
    {
        /// <summary>
        /// Rows live only as long as the process and start again from the seed on each run. A Parse
        /// Server keeps them in its database.
        /// </summary>
        private static readonly Dictionary<string, Dictionary<string, Dictionary<string, object>>> s_classes =
            new Dictionary<string, Dictionary<string, Dictionary<string, object>>>();
        /// <summary>
        /// The seed is fixed, so every run produces the same sequence of object ids and session
        /// tokens. Parse Server generates random ones.
        /// </summary>
        private static readonly Random s_random = new Random(7);
        private static bool s_seeded;

        internal static readonly List<string> PasswordResetRequests = new List<string>();

        internal static void EnsureSeeded()
        {
            if (!s_seeded)
            {
                s_seeded = true;
                ParseSeed.Seed();
            }
        }

        internal static Dictionary<string, Dictionary<string, object>> Rows(string className)
        {
            EnsureSeeded();
            Dictionary<string, Dictionary<string, object>> rows;
            if (!s_classes.TryGetValue(className, out rows))
            {
                rows = new Dictionary<string, Dictionary<string, object>>();
                s_classes[className] = rows;
            }
            return rows;
        }

        internal static Dictionary<string, object> Find(string className, string objectId)
        {
            Dictionary<string, object> row;
            if (objectId != null && Rows(className).TryGetValue(objectId, out row))
            {
                return row;
            }
            return null;
        }

        // Adds a row of stored values (already encoded) and gives it an id and dates.
        internal static Dictionary<string, object> Insert(string className, Dictionary<string, object> fields)
        {
            string id = NewId();
            DateTime now = DateTime.UtcNow;
            fields["objectId"] = id;
            fields["createdAt"] = now;
            fields["updatedAt"] = now;
            Rows(className)[id] = fields;
            return fields;
        }

        internal static void Delete(string className, string objectId)
        {
            if (objectId != null)
            {
                Rows(className).Remove(objectId);
            }
        }

        internal static string NewId()
        {
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
            char[] id = new char[10];
            for (int i = 0; i < id.Length; i++)
            {
                id[i] = chars[s_random.Next(chars.Length)];
            }
            return new string(id);
        }

        internal static Task<T> Done<T>(T value)
        {
            // Every task from this stub is already complete when it is returned. In the SDK, a
            // task completes only after the server has replied.
            return Task.FromResult(value);
        }

        internal static Task<T> Fail<T>(ParseException.ErrorCode code, string message)
        {
            return Task.FromException<T>(new ParseException(code, message));
        }

        // A client value in the form the server keeps: numbers as long/double, lists and maps as List<object>/Dictionary<string, object>, objects as pointers.
        internal static object Encode(object v, bool saveNew = true)
        {
            if (v == null || v is string || v is bool || v is DateTime || v is ParsePointer)
            {
                return v;
            }
            if (v is Enum)
            {
                return Convert.ToInt64(v);
            }
            if (v is float || v is double || v is decimal)
            {
                return Convert.ToDouble(v, CultureInfo.InvariantCulture);
            }
            if (v is IConvertible && v.GetType().IsPrimitive)
            {
                return Convert.ToInt64(v, CultureInfo.InvariantCulture);
            }
            ParseObject obj = v as ParseObject;
            if (obj != null)
            {
                if (obj.ObjectId == null && saveNew)
                {
                    obj.SaveNow();
                }
                return new ParsePointer { ClassName = obj.ClassName, ObjectId = obj.ObjectId };
            }
            IDictionary dict = v as IDictionary;
            if (dict != null)
            {
                Dictionary<string, object> d = new Dictionary<string, object>();
                foreach (DictionaryEntry e in dict)
                {
                    d[Convert.ToString(e.Key)] = Encode(e.Value, saveNew);
                }
                return d;
            }
            IEnumerable list = v as IEnumerable;
            if (list != null)
            {
                List<object> l = new List<object>();
                foreach (object o in list)
                {
                    l.Add(Encode(o, saveNew));
                }
                return l;
            }
            throw new ParseException(ParseException.ErrorCode.OtherCause, "Invalid type for value in ParseObject: " + v.GetType());
        }

        // A client value after a save, as the SDK decodes it: maps and lists keep their instances, their contents converted in place.
        internal static object Localize(object v)
        {
            if (v is ParseObject)
            {
                return v;
            }
            Dictionary<string, object> d = v as Dictionary<string, object>;
            if (d != null)
            {
                foreach (string key in new List<string>(d.Keys))
                {
                    d[key] = Localize(d[key]);
                }
                return d;
            }
            List<object> l = v as List<object>;
            if (l != null)
            {
                for (int i = 0; i < l.Count; i++)
                {
                    l[i] = Localize(l[i]);
                }
                return l;
            }
            if (v is IDictionary || (v is IEnumerable && !(v is string)))
            {
                List<object> converted = new List<object>();
                if (v is IDictionary)
                {
                    Dictionary<string, object> nd = new Dictionary<string, object>();
                    foreach (DictionaryEntry e in (IDictionary)v)
                    {
                        nd[Convert.ToString(e.Key)] = Localize(e.Value);
                    }
                    return nd;
                }
                foreach (object o in (IEnumerable)v)
                {
                    converted.Add(Localize(o));
                }
                return converted;
            }
            return Encode(v);
        }

        // A stored value as the client gets it: a fresh copy, pointers as ParseObjects (with their data when included).
        internal static object Decode(object v, bool withData)
        {
            ParsePointer p = v as ParsePointer;
            if (p != null)
            {
                Dictionary<string, object> row = withData ? Find(p.ClassName, p.ObjectId) : null;
                if (row != null)
                {
                    return ParseObject.FromRow(p.ClassName, row, null);
                }
                return ParseObject.CreateWithoutData(p.ClassName, p.ObjectId);
            }
            Dictionary<string, object> d = v as Dictionary<string, object>;
            if (d != null)
            {
                Dictionary<string, object> copy = new Dictionary<string, object>();
                foreach (KeyValuePair<string, object> kv in d)
                {
                    copy[kv.Key] = Decode(kv.Value, false);
                }
                return copy;
            }
            List<object> l = v as List<object>;
            if (l != null)
            {
                List<object> copy = new List<object>();
                foreach (object o in l)
                {
                    copy.Add(Decode(o, false));
                }
                return copy;
            }
            return v;
        }

        // Get<T>'s conversion, as the SDK converted decoded JSON values.
        internal static object ConvertTo(object v, Type t)
        {
            if (v == null)
            {
                return t.IsValueType ? Activator.CreateInstance(t) : null;
            }
            if (t.IsInstanceOfType(v))
            {
                return v;
            }
            Type nullable = Nullable.GetUnderlyingType(t);
            if (nullable != null)
            {
                return ConvertTo(v, nullable);
            }
            if (t == typeof(DateTime) && v is string)
            {
                return DateTime.Parse((string)v, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
            }
            if (t.IsEnum)
            {
                return Enum.ToObject(t, Convert.ToInt64(v, CultureInfo.InvariantCulture));
            }
            if (t.IsPrimitive || t == typeof(string) || t == typeof(decimal))
            {
                return Convert.ChangeType(v, t, CultureInfo.InvariantCulture);
            }
            if (t.IsGenericType)
            {
                Type[] args = t.GetGenericArguments();
                Type def = t.GetGenericTypeDefinition();
                if (args.Length == 1 && v is IEnumerable && !(v is IDictionary) && !(v is string)
                    && (def == typeof(List<>) || def == typeof(IList<>) || def == typeof(IEnumerable<>) || def == typeof(ICollection<>) || def == typeof(IReadOnlyList<>)))
                {
                    IList list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(args[0]));
                    foreach (object o in (IEnumerable)v)
                    {
                        list.Add(ConvertTo(o, args[0]));
                    }
                    return list;
                }
                if (args.Length == 2 && args[0] == typeof(string) && v is IDictionary
                    && (def == typeof(Dictionary<,>) || def == typeof(IDictionary<,>) || def == typeof(IReadOnlyDictionary<,>)))
                {
                    IDictionary dict = (IDictionary)Activator.CreateInstance(typeof(Dictionary<,>).MakeGenericType(args));
                    foreach (DictionaryEntry e in (IDictionary)v)
                    {
                        dict[Convert.ToString(e.Key)] = ConvertTo(e.Value, args[1]);
                    }
                    return dict;
                }
            }
            if (t.IsArray && v is IEnumerable && !(v is string))
            {
                List<object> items = new List<object>();
                foreach (object o in (IEnumerable)v)
                {
                    items.Add(o);
                }
                Array arr = Array.CreateInstance(t.GetElementType(), items.Count);
                for (int i = 0; i < items.Count; i++)
                {
                    arr.SetValue(ConvertTo(items[i], t.GetElementType()), i);
                }
                return arr;
            }
            throw new InvalidCastException("Cannot convert " + v.GetType() + " to " + t);
        }

        internal static bool ValueEquals(object stored, object wanted)
        {
            List<object> list = stored as List<object>;
            if (list != null && !(wanted is List<object>))
            {
                foreach (object o in list)
                {
                    if (ValueEquals(o, wanted))
                    {
                        return true;
                    }
                }
                return false;
            }
            if (stored == null || wanted == null)
            {
                return stored == null && wanted == null;
            }
            ParsePointer a = stored as ParsePointer;
            ParsePointer b = wanted as ParsePointer;
            if (a != null || b != null)
            {
                return a != null && b != null && a.ObjectId == b.ObjectId && a.ClassName == b.ClassName;
            }
            if (IsNumber(stored) && IsNumber(wanted))
            {
                return Convert.ToDouble(stored) == Convert.ToDouble(wanted);
            }
            return Equals(stored, wanted);
        }

        // Orders two stored values of one kind; null when they can't be compared.
        internal static int? Compare(object a, object b)
        {
            if (a == null || b == null)
            {
                return null;
            }
            if (IsNumber(a) && IsNumber(b))
            {
                return Convert.ToDouble(a).CompareTo(Convert.ToDouble(b));
            }
            if (a is DateTime && b is DateTime)
            {
                return ((DateTime)a).ToUniversalTime().CompareTo(((DateTime)b).ToUniversalTime());
            }
            if (a is string && b is string)
            {
                return string.CompareOrdinal((string)a, (string)b);
            }
            if (a is bool && b is bool)
            {
                return ((bool)a).CompareTo((bool)b);
            }
            return null;
        }

        private static bool IsNumber(object v)
        {
            return v is long || v is double || v is int || v is float;
        }
    }
}
