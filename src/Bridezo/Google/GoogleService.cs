using System;
using System.Linq;

namespace Bridezo.Google
{
    /// <summary>
    /// Base class for all Google services
    /// </summary>
    public abstract class GoogleService :IDisposable
    {
        /// <summary>
        /// Current connection session with service.
        /// </summary>
        protected GoogleSession session;
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="service">service identifier</param>
        protected GoogleService(string service,string username)
        {
            // Restores a saved "Auth" token into the session; without it the session stays null.
            System.IO.IsolatedStorage.IsolatedStorageSettings settings = System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings;
            if (settings.Count >= 1)
            {
                if (settings.Contains("Auth"))
                {
                    this.session = new GoogleSession(settings["Auth"].ToString());
                }
            }

        }

        

        /// <summary>
        /// Null check covers services built when no token was saved.
        /// </summary>
        public void Dispose()
        {
            if (this.session != null)
                this.session.Dispose();
        }
    }
}
