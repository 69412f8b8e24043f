/*
 * A plain holder, with no logic, for one request, its response, a wait event and any WebException.
 */
using System.Net;
using System.Threading;

namespace Bridezo.Google
{
    public class RequestState
    {
        public HttpWebRequest request;
        public HttpWebResponse response;
        public ManualResetEvent resetEvent;
        public WebException webException; 
    }
}
