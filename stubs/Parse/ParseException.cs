// Stands in for the Parse SDK's ParseException: an error answered by the in-process Parse server.
using System;

namespace Parse
{
    public class ParseException : Exception
    {
        public enum ErrorCode
        {
            OtherCause = -1,
            ObjectNotFound = 101,
            ScriptFailed = 141,
            UsernameMissing = 200,
            PasswordMissing = 201,
            UsernameTaken = 202,
            AccountAlreadyLinked = 208,
            InvalidSessionToken = 209,
            UnsupportedService = 252
        }

        public ErrorCode Code { get; private set; }

        public ParseException(ErrorCode code, string message) : base(message)
        {
            Code = code;
        }
    }
}
