using System;
using System.Net;

namespace Bridezo.Google
{
    /// <summary>
    /// WebResponse returned an error status code (e.g. 403 Forbidden)
    /// </summary>
    public class WebResponseException : Exception
    {
        /// <summary>
        /// The HttpStatusCode of the exception
        /// </summary>
        public HttpStatusCode StatusCode { get; private set; }

        /// <summary>
        /// Construct the exception with a status code and description
        /// </summary>
        /// <param name="statusCode">Status code of the failure</param>
        /// <param name="statusDescription">Description of the error</param>
        public WebResponseException(HttpStatusCode statusCode, string statusDescription)
            : base(statusDescription)
        {
            // The setter is private, so the status is fixed once construction ends.
            this.StatusCode = statusCode;
        }
    }

    /// <summary>
    /// Adds no members. The separate type lets callers catch Google responses apart from other
    /// WebResponseException failures.
    /// </summary>
    public class GoogleResponseException : WebResponseException
    {
        public GoogleResponseException(HttpStatusCode statusCode, string statusDescription)
            :base(statusCode,statusDescription)
        {
        }

    }


}
