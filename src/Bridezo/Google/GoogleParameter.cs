#if WINDOWS_PHONE || SILVERLIGHT
using System.Net.Browser;
#endif


namespace Bridezo.Google
{
    /// <summary>
    /// Represents a single HTTP get parameter.
    /// </summary>
    public class GoogleParameter
    {
        #region Public Properties

        /// <summary>
        /// Gets or sets the name of the parameter.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the value of the parameter.
        /// </summary>
        public string Value { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="GoogleParameter" /> class.
        /// </summary>
        /// <param name="name">The name of the parameter.</param>
        /// <param name="value">The value of the parameter.</param>
        public GoogleParameter(string name, string value)
        {
            this.Name = name;
            this.Value = value;
        }

        #endregion
    }
}
