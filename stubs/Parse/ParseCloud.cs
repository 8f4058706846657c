// Stands in for the Parse SDK's ParseCloud: runs the game's cloud functions (CloudCode) on the in-process server.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Parse
{
    public static class ParseCloud
    {
        public static Task<T> CallFunctionAsync<T>(string name, IDictionary<string, object> parameters)
        {
            Func<IDictionary<string, object>, object> function;
            // Unlike the Parse SDK, which sends the call to the Parse server, this runs a delegate
            // from CloudCode.Functions in process, and an unknown name fails with ScriptFailed.
            if (!CloudCode.Functions.TryGetValue(name, out function))
            {
                return ParseServer.Fail<T>(ParseException.ErrorCode.ScriptFailed, "Invalid function: \"" + name + "\"");
            }
            try
            {
                object result = function(parameters ?? new Dictionary<string, object>());
                return ParseServer.Done((T)ParseServer.ConvertTo(result, typeof(T)));
            }
            catch (ParseException e)
            {
                return ParseServer.Fail<T>(e.Code, e.Message);
            }
            catch (Exception e)
            {
                Exception inner = e is System.Reflection.TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                return ParseServer.Fail<T>(ParseException.ErrorCode.ScriptFailed, inner.Message);
            }
        }
    }
}
