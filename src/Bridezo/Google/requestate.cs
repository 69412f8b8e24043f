using System.Net;
using System.Threading;

namespace Bridezo.Google
{
    /// <summary>
    /// Fields only: a request, its response, a wait handle and a captured WebException.
    /// </summary>
    public class requestate
    {
        public HttpWebRequest request;
        public HttpWebResponse response;
        public ManualResetEvent resetevent;
        public WebException webException; 
    }
}
