// Stands in for the Parse SDK's ParseConfig: the server's config (seeded from Resources/ParseConfig.json), fetched into CurrentConfig.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Parse
{
    public class ParseConfig
    {
        internal static readonly Dictionary<string, object> ServerValues = new Dictionary<string, object>();

        private readonly Dictionary<string, object> m_values;

        private ParseConfig(Dictionary<string, object> values)
        {
            m_values = values;
        }

        public static ParseConfig CurrentConfig { get; private set; } = new ParseConfig(new Dictionary<string, object>());

        public static Task<ParseConfig> GetAsync()
        {
            ParseServer.EnsureSeeded();
            CurrentConfig = new ParseConfig((Dictionary<string, object>)ParseServer.Decode(ServerValues, false));
            return ParseServer.Done(CurrentConfig);
        }

        public T Get<T>(string key)
        {
            return (T)ParseServer.ConvertTo(m_values[key], typeof(T));
        }

        public bool TryGetValue<T>(string key, out T result)
        {
            object v;
            if (m_values.TryGetValue(key, out v))
            {
                // If the value fails to convert, the cast exception escapes here. The SDK's
                // ParseConfig.TryGetValue catches that failure and returns false.
                result = (T)ParseServer.ConvertTo(v, typeof(T));
                return true;
            }
            result = default(T);
            return false;
        }
    }
}
