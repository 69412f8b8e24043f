using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Serialization;
using System.ServiceModel.Syndication;
using Bridezo.Google.Base;
namespace Bridezo.Google.Reader
{
    /// <summary>
    /// Represents an item of a Google Reader stream.
    /// </summary>
    public class ReaderItem : GoogleSyndicationItem
    {
        /// <summary>
        /// Gets or sets the id of the item.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the title of the item.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets the HTML of the item: its summary, else its content.
        /// </summary>
        public string Summary { get; set; }

        /// <summary>
        /// Gets or sets the name of the item's first author.
        /// </summary>
        public string Author { get; set; }

        /// <summary>
        /// Gets or sets the publish date of the item.
        /// </summary>
        [XmlIgnore()]
        public DateTimeOffset PublishDate { get; set; }

        /// <summary>
        /// Gets or sets the publish date as a string.  Used for serialization of the <see cref="PublishDate" /> property,
        /// which the phone's XmlSerializer cannot write.
        /// </summary>
        public string PublishDateString
        {
            get
            {
                return this.PublishDate.ToString("o");
            }
            set
            {
                this.PublishDate = DateTimeOffset.Parse(value, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Gets or sets the names of the item's labels.
        /// </summary>
        public List<string> Tags { get; set; }

        /// <summary>
        /// Gets or sets the feed the item comes from.
        /// </summary>
        public Feed Feed { get; set; }

        internal ReaderItem(SyndicationItem item)
            : base(item)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReaderItem" /> class.
        /// </summary>
        public ReaderItem()
        {
            this.Tags = new List<string>();
            this.Feed = new Feed();
        }

        /// <summary>
        /// Loads the specified item.
        /// </summary>
        /// <param name="item">An the syndication item to use to initialize this instance.</param>
        protected override void LoadItem(SyndicationItem item)
        {
            this.Id = item.Id;
            this.Title = item.Title != null ? item.Title.Text : "";
            this.Summary = item.Summary != null ? GetTextSyndicationContent(item.Summary) : GetTextSyndicationContent(item.Content);
            this.Author = item.Authors.Count > 0 ? item.Authors[0].Name : "";
            this.PublishDate = item.PublishDate;
            // Only label categories ("user/ID/label/NAME") are tags; state categories are not.
            this.Tags = item.Categories.Where(o => o.Name != null && o.Name.Contains("/label/"))
                .Select(o => o.Name.Substring(o.Name.IndexOf("/label/") + 7)).ToList();
            this.Feed = new Feed(item);
        }
    }
}
