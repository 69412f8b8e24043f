/*
 * Fills a Google Reader subscription from its XML element. The values are read from child "string"
 * and "list" elements, found by their name attribute.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Bridezo.Google.Base;

namespace Bridezo.Google.Reader
{
    /// <summary>
    /// A Google Reader feed.
    /// </summary>
    public class Subscription : GoogleXmlItem
    {
        /// <summary>
        /// 
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// 
        /// </summary>
        public string Title { get; set; }
        /// <summary>
        /// 
        /// </summary>
        public string Url { get; set; }
        /// <summary>
        /// 
        /// </summary>
        public List<string> Categories { get; set; }

        internal Subscription(XElement item)
            : base(item)
        {
        }

        ///<summary>
        ///</summary>
        protected override void LoadItem(XElement item)
        {
            // LoadItem runs inside the base constructor, and only when the element is not null.
            // With a null element, Categories stays null.
            Categories = new List<string>();

            Id = GetDescendantValue(item, "string", "name", "id");
            Title = GetDescendantValue(item, "string", "name", "title");
            // Url is the part of Id after the first '/'. For example, Id "feed/abc" gives Url
            // "abc". If Id has no '/', Url stays null.
            if (Id.Contains('/')) Url = Id.Substring(Id.IndexOf('/') + 1, Id.Length - Id.IndexOf('/') - 1);

            XElement temp = GetDescendant(item, "list", "name", "categories");
            if (temp != null && temp.HasElements)
            {
                // Labels are searched across the whole item, not only inside the categories list
                // found above.
                IEnumerable<XElement> result = GetDescendants(item, "string", "name", "label");
                Categories.AddRange(result.Select(o => o.Value));
            }
        }
    }
}
