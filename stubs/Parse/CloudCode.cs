// Stands in for the game's Parse cloud code: one plain handler for each function that the game calls, working on the in-process store.
using System;
using System.Collections.Generic;

namespace Parse
{
    internal static partial class CloudCode
    {
        internal static readonly Dictionary<string, Func<IDictionary<string, object>, object>> Functions =
            new Dictionary<string, Func<IDictionary<string, object>, object>>();
    }
}
