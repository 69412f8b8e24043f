using System;
using System.IO;
using System.Net;
using System.Text;

namespace Bridezo.Google
{
    /// <summary>
    /// Signs in with an e-mail and a password through the service's ClientLogin.
    /// </summary>
    public static class ClientLogin
    {
        /// <summary>
        /// Gets the service's answer (the SID=, LSID= and Auth= lines), or "ErrorMessage:"
        /// followed by the reason.
        /// </summary>
        public delegate void PostCallback(string response);

        /// <summary>
        /// Posts the sign-in form asynchronously; the callback runs on a background thread.
        /// </summary>
        public static void PostRequest(string service, string email, string password, string source, PostCallback callback)
        {
            byte[] form = Encoding.UTF8.GetBytes("accountType=GOOGLE&Email=" + Uri.EscapeDataString(email)
                + "&Passwd=" + Uri.EscapeDataString(password) + "&service=" + Uri.EscapeDataString(service)
                + "&source=" + Uri.EscapeDataString(source));
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(GoogleSession.BaseAddress + "/accounts/ClientLogin");
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            request.BeginGetRequestStream(sent =>
            {
                try
                {
                    using (Stream stream = request.EndGetRequestStream(sent))
                    {
                        stream.Write(form, 0, form.Length);
                    }
                    request.BeginGetResponse(answered => callback(ReadResponse(request, answered)), null);
                }
                catch (WebException e)
                {
                    callback(ErrorMessage(e));
                }
            }, null);
        }

        private static string ReadResponse(HttpWebRequest request, IAsyncResult answered)
        {
            try
            {
                WebResponse response = request.EndGetResponse(answered);
                try
                {
                    return new StreamReader(response.GetResponseStream()).ReadToEnd();
                }
                finally
                {
                    response.Close();
                }
            }
            catch (WebException e)
            {
                return ErrorMessage(e);
            }
        }

        /// <summary>
        /// A 403 with Error=BadAuthentication is a wrong e-mail or password; anything else is a
        /// failed sign-in.
        /// </summary>
        private static string ErrorMessage(WebException e)
        {
            LoginFailedException failure;
            HttpWebResponse response = e.Response as HttpWebResponse;
            if (response != null && response.StatusCode == HttpStatusCode.Forbidden
                && new StreamReader(response.GetResponseStream()).ReadToEnd().Contains("Error=BadAuthentication"))
                failure = new IncorrectUsernameOrPasswordException(response.StatusCode, "Incorrect username or password.");
            else
                failure = new LoginFailedException(response != null ? response.StatusCode : 0, e.Message);
            return "ErrorMessage:" + failure.Message;
        }
    }
}
