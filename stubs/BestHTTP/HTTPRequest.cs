// Stand-in for BestHTTP (BestHTTP): there is no network here, so a sent request finishes at once in an error with no response.
using System;

namespace BestHTTP
{
    public enum HTTPRequestStates { Initial, Finished, Error }
    public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);

    public class HTTPResponse { }

    public class HTTPRequest
    {
        readonly OnRequestFinishedDelegate m_callback;
        public HTTPRequest(Uri uri, OnRequestFinishedDelegate callback) { Uri = uri; m_callback = callback; }
        public Uri Uri { get; private set; }
        public HTTPRequestStates State { get; private set; }
        public Exception Exception { get; private set; }

        public HTTPRequest Send()
        {
            State = HTTPRequestStates.Error;
            Exception = new Exception("No network: " + Uri);
            if (m_callback != null) m_callback(this, null);
            return this;
        }
    }
}
