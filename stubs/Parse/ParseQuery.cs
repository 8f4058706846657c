// Stands in for the Parse SDK's ParseQuery<T>: the constraints, order, limit, include and select that the game builds, run on the in-process server's rows.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Parse
{
    public class ParseQuery<T> where T : ParseObject
    {
        private readonly string m_className;
        private readonly List<Func<Dictionary<string, object>, bool>> m_where = new List<Func<Dictionary<string, object>, bool>>();
        private readonly List<KeyValuePair<string, bool>> m_order = new List<KeyValuePair<string, bool>>();
        private readonly List<string> m_includes = new List<string>();
        private List<string> m_selected;
        private int m_limit = 100;

        public ParseQuery(string className)
        {
            m_className = className;
        }

        private ParseQuery(ParseQuery<T> from)
        {
            m_className = from.m_className;
            m_where.AddRange(from.m_where);
            m_order.AddRange(from.m_order);
            m_includes.AddRange(from.m_includes);
            m_selected = from.m_selected != null ? new List<string>(from.m_selected) : null;
            m_limit = from.m_limit;
        }

        private ParseQuery<T> Where(string key, Func<object, bool> test, bool matchMissing = false)
        {
            ParseQuery<T> q = new ParseQuery<T>(this);
            q.m_where.Add(row =>
            {
                object v;
                return row.TryGetValue(key, out v) ? test(v) : matchMissing;
            });
            return q;
        }

        public ParseQuery<T> WhereEqualTo(string key, object value)
        {
            object wanted = ParseServer.Encode(value, false);
            return Where(key, v => ParseServer.ValueEquals(v, wanted));
        }

        public ParseQuery<T> WhereNotEqualTo(string key, object value)
        {
            object wanted = ParseServer.Encode(value, false);
            return Where(key, v => !ParseServer.ValueEquals(v, wanted), true);
        }

        public ParseQuery<T> WhereContainedIn<TIn>(string key, IEnumerable<TIn> values)
        {
            List<object> wanted = (List<object>)ParseServer.Encode(values ?? new List<TIn>(), false);
            return Where(key, v => wanted.Exists(w => ParseServer.ValueEquals(v, w)));
        }

        public ParseQuery<T> WhereNotContainedIn<TIn>(string key, IEnumerable<TIn> values)
        {
            List<object> wanted = (List<object>)ParseServer.Encode(values ?? new List<TIn>(), false);
            return Where(key, v => !wanted.Exists(w => ParseServer.ValueEquals(v, w)), true);
        }

        public ParseQuery<T> WhereGreaterThan(string key, object value)
        {
            return WhereCompare(key, value, c => c > 0);
        }

        public ParseQuery<T> WhereGreaterThanOrEqualTo(string key, object value)
        {
            return WhereCompare(key, value, c => c >= 0);
        }

        public ParseQuery<T> WhereLessThanOrEqualTo(string key, object value)
        {
            return WhereCompare(key, value, c => c <= 0);
        }

        private ParseQuery<T> WhereCompare(string key, object value, Func<int, bool> test)
        {
            object wanted = ParseServer.Encode(value, false);
            return Where(key, v =>
            {
                int? c = ParseServer.Compare(v, wanted);
                return c.HasValue && test(c.Value);
            });
        }

        public ParseQuery<T> WhereContains(string key, string substring)
        {
            return Where(key, v => v is string && ((string)v).Contains(substring));
        }

        public ParseQuery<T> WhereMatches(string key, string regex, string modifiers)
        {
            // Only the i modifier has any effect here. Other modifiers, such as m, are ignored,
            // while Parse passes them on to the server's regular expression.
            Regex r = new Regex(regex, modifiers != null && modifiers.Contains("i") ? RegexOptions.IgnoreCase : RegexOptions.None);
            return Where(key, v => v is string && r.IsMatch((string)v));
        }

        public ParseQuery<T> Or(ParseQuery<T> other)
        {
            ParseQuery<T> q = new ParseQuery<T>(this);
            q.m_where.Clear();
            ParseQuery<T> first = this;
            q.m_where.Add(row => first.Matches(row) || other.Matches(row));
            return q;
        }

        public ParseQuery<T> OrderBy(string key)
        {
            ParseQuery<T> q = new ParseQuery<T>(this);
            q.m_order.Clear();
            q.m_order.Add(new KeyValuePair<string, bool>(key, false));
            return q;
        }

        public ParseQuery<T> OrderByDescending(string key)
        {
            ParseQuery<T> q = new ParseQuery<T>(this);
            q.m_order.Clear();
            q.m_order.Add(new KeyValuePair<string, bool>(key, true));
            return q;
        }

        public ParseQuery<T> Limit(int count)
        {
            ParseQuery<T> q = new ParseQuery<T>(this);
            q.m_limit = count;
            return q;
        }

        public ParseQuery<T> Include(string key)
        {
            ParseQuery<T> q = new ParseQuery<T>(this);
            q.m_includes.Add(key);
            return q;
        }

        public ParseQuery<T> Select(string key)
        {
            ParseQuery<T> q = new ParseQuery<T>(this);
            if (q.m_selected == null)
            {
                q.m_selected = new List<string>();
            }
            q.m_selected.Add(key);
            return q;
        }

        public Task<IEnumerable<T>> FindAsync()
        {
            return ParseServer.Done<IEnumerable<T>>(Run(m_limit));
        }

        public Task<T> FirstOrDefaultAsync()
        {
            List<T> found = Run(1);
            return ParseServer.Done(found.Count > 0 ? found[0] : null);
        }

        private bool Matches(Dictionary<string, object> row)
        {
            foreach (Func<Dictionary<string, object>, bool> test in m_where)
            {
                if (!test(row))
                {
                    return false;
                }
            }
            return true;
        }

        private List<T> Run(int limit)
        {
            List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
            foreach (Dictionary<string, object> row in ParseServer.Rows(m_className).Values)
            {
                if (Matches(row))
                {
                    rows.Add(row);
                }
            }
            if (m_order.Count > 0)
            {
                string key = m_order[0].Key;
                int sign = m_order[0].Value ? -1 : 1;
                List<Dictionary<string, object>> sorted = new List<Dictionary<string, object>>(rows);
                sorted.Sort((a, b) =>
                {
                    object va, vb;
                    a.TryGetValue(key, out va);
                    b.TryGetValue(key, out vb);
                    int? c = ParseServer.Compare(va, vb);
                    int r = c ?? (va == null ? (vb == null ? 0 : -1) : 1);
                    return r != 0 ? sign * r : rows.IndexOf(a).CompareTo(rows.IndexOf(b));
                });
                rows = sorted;
            }
            List<T> result = new List<T>();
            for (int i = 0; i < rows.Count && result.Count < limit; i++)
            {
                Dictionary<string, object> row = rows[i];
                if (m_selected != null)
                {
                    Dictionary<string, object> part = new Dictionary<string, object>();
                    foreach (KeyValuePair<string, object> kv in row)
                    {
                        if (kv.Key == "objectId" || kv.Key == "createdAt" || kv.Key == "updatedAt" || m_selected.Contains(kv.Key))
                        {
                            part[kv.Key] = kv.Value;
                        }
                    }
                    row = part;
                }
                // Includes match top-level keys only. A dotted path such as a.b fetches nothing,
                // and pointers inside lists stay without data. Parse Server follows dotted paths
                // and fills pointers held in arrays.
                result.Add((T)ParseObject.FromRow(m_className, row, m_includes));
            }
            return result;
        }
    }
}
