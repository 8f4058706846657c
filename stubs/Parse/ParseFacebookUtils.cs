// Stands in for the Parse SDK's ParseFacebookUtils: nobody signs in or links through Facebook here, so both calls fail.
using System;
using System.Threading.Tasks;

namespace Parse
{
    public static class ParseFacebookUtils
    {
        public static Task<ParseUser> LogInAsync(string userId, string accessToken, DateTime tokenExpiration)
        {
            return ParseServer.Fail<ParseUser>(ParseException.ErrorCode.UnsupportedService, "Facebook sign-in is not available.");
        }

        public static Task LinkAsync(ParseUser user, string userId, string accessToken, DateTime tokenExpiration)
        {
            return ParseServer.Fail<bool>(ParseException.ErrorCode.UnsupportedService, "Facebook sign-in is not available.");
        }
    }
}
