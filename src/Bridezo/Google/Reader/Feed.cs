using System;
using System.Linq;
using System.Xml.Serialization;
using System.ServiceModel.Syndication;
using Bridezo.Google.Base;
namespace Bridezo.Google.Reader
{
    /// <summary>
    /// Represents a syndication item from a Google Reader feed.
    /// </summary>
    public class Feed : GoogleSyndicationItem
    {
        /// <summary>
        /// Gets or sets the title of the feed.
        /// </summary>
        /// <value>The title of the feed.</value>
        [XmlAttribute("Title")]
        public string Title { get; set; }
        
        /// <summary>
        /// Gets or sets the URL of the feed.
        /// </summary>
        /// <value>The URL of the feed.</value>
        [XmlIgnore()]
        public Uri Url { get; set; }

        /// <summary>
        /// Gets or sets a string containing the URL to the feed.  Used for serialization of the <see cref="Url" /> property.
        /// </summary>
        /// <value>A string containing the URL to the feed.</value>
        [XmlAttribute("Url")]
        public string UrlString
        {
            // Url carries XmlIgnore because Uri is not XML-serializable; this string stands in for
            // it, with null mapping to null both ways.
            get
            {
                return this.Url == null ? null : this.Url.ToString();
            }
            set
            {
                // new Uri(string) needs an absolute URI; a relative string throws
                // UriFormatException.
                this.Url = value == null ? null : new Uri(value);
            }
        }

        internal Feed(SyndicationItem item)
            : base(item)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Feed" /> class.
        /// </summary>
        public Feed()
        {
        }

        /// <summary>
        /// Loads the specified item.
        /// </summary>
        /// <param name="item">An the syndication item to use to initialize this instance.</param>
        protected override void LoadItem(SyndicationItem item)
        {
            // Title and Url come only from the item's SourceFeed; without one both are left unset.
            // Of several links only the first becomes Url.
            if (item.SourceFeed != null)
            {
                if (item.SourceFeed.Title != null)
                    this.Title = item.SourceFeed.Title.Text;

                if ((item.SourceFeed.Links != null) && (item.SourceFeed.Links.Count > 0))
                    this.Url = item.SourceFeed.Links[0].Uri;
            }
        }
    }
}
