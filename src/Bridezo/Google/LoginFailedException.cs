using System.Net;

namespace Bridezo.Google
{
    /// <summary>
    /// The base class for login exceptions.
    /// </summary>
    public class LoginFailedException : WebResponseException
    {
        /// <summary>
        /// 
        /// </summary>
        public LoginFailedException(HttpStatusCode statusCode, string statusDescription)
            : base(statusCode, statusDescription) { }
    }

    /// <summary>
    /// The exception that is thrown on a failed login with an incorrect
    /// username or password combination.
    /// </summary>
    public class IncorrectUsernameOrPasswordException : LoginFailedException
    {
        /// <summary>
        /// 
        /// </summary>
        public IncorrectUsernameOrPasswordException(HttpStatusCode statusCode, string statusDescription)
            : base(statusCode, statusDescription) { }
    }
}
