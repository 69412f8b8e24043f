using System;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceModel.Syndication;
using System.Threading;
using System.Xml;
using System.Xml.Linq;

namespace Bridezo.Google
{
    /// <summary>
    /// A connection to the service, signed with the Auth token that ClientLogin returned.
    /// </summary>
    public class GoogleSession : IDisposable
    {
        /// <summary>
        /// Base address of the service. ClientLogin and ReaderService build every address from it.
        /// </summary>
        public static string BaseAddress = "https://www.google.com";

        private readonly string auth;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="auth">the Auth token of a ClientLogin sign-in</param>
        public GoogleSession(string auth)
        {
            this.auth = auth;
        }

        /// <summary>
        /// Downloads a picture whole, so that the returned stream knows its Length.
        /// </summary>
        public Stream GetPicResponseStream(string url)
        {
            return GetResponseStream(url);
        }

        /// <summary>
        /// Loads an Atom stream, with the parameters as query values.
        /// </summary>
        internal SyndicationFeed GetFeed(string url, params GoogleParameter[] parameters)
        {
            using (XmlReader reader = XmlReader.Create(GetResponseStream(url, parameters)))
            {
                return SyndicationFeed.Load(reader);
            }
        }

        /// <summary>
        /// Loads an XML answer such as the tag or subscription list.
        /// </summary>
        internal XDocument GetXml(string url)
        {
            return XDocument.Load(GetResponseStream(url));
        }

        /// <summary>
        /// The phone's HttpWebRequest is asynchronous only, so the calling thread waits for the
        /// answer and a WebException captured in the callback is thrown again here. Must not be
        /// called on the UI thread.
        /// </summary>
        private MemoryStream GetResponseStream(string url, params GoogleParameter[] parameters)
        {
            string query = string.Join("&", parameters.Select(p => p.Name + "=" + Uri.EscapeDataString(p.Value)).ToArray());
            RequestState state = new RequestState();
            state.request = (HttpWebRequest)WebRequest.Create(query.Length == 0 ? url : url + "?" + query);
            state.request.Headers[HttpRequestHeader.Authorization] = "GoogleLogin auth=" + auth;
            using (state.resetEvent = new ManualResetEvent(false))
            {
                state.request.BeginGetResponse(ResponseCallback, state);
                state.resetEvent.WaitOne();
            }
            if (state.webException != null)
                throw state.webException;

            MemoryStream result = new MemoryStream();
            Stream stream = state.response.GetResponseStream();
            try
            {
                byte[] buffer = new byte[4096];
                int read;
                while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                    result.Write(buffer, 0, read);
            }
            finally
            {
                stream.Close();
                state.response.Close();
            }
            if (result.Length == 0)
                throw new GoogleResponseNullException();
            result.Position = 0;
            return result;
        }

        private static void ResponseCallback(IAsyncResult result)
        {
            RequestState state = (RequestState)result.AsyncState;
            try
            {
                state.response = (HttpWebResponse)state.request.EndGetResponse(result);
            }
            catch (WebException e)
            {
                state.webException = e;
            }
            finally
            {
                state.resetEvent.Set();
            }
        }

        /// <summary>
        /// Nothing is held between requests.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
