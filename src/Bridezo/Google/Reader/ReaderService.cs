using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel.Syndication;
using System.Xml.Linq;

namespace Bridezo.Google.Reader
{
    /// <summary>
    /// The Google Reader service: tags, subscriptions and item streams of the signed-in user.
    /// </summary>
    public class ReaderService : GoogleService
    {
        private const string ApiUrl = "/reader/api/0/";
        private const string AtomUrl = "/reader/atom/";

        /// <summary>
        /// Constructor; the session is the one of the saved "Auth" token.
        /// </summary>
        public ReaderService(string username)
            : base("reader", username)
        {
        }

        /// <summary>
        /// The names of the user's labels, without the state tags.
        /// </summary>
        public List<string> GetTags()
        {
            XDocument result = session.GetXml(GoogleSession.BaseAddress + ApiUrl + "tag/list");
            return result.Descendants("string").Where(o => (string)o.Attribute("name") == "id" && o.Value.Contains("/label/"))
                .Select(o => o.Value.Substring(o.Value.IndexOf("/label/") + 7)).ToList();
        }

        /// <summary>
        /// The user's subscriptions.
        /// </summary>
        public List<Subscription> GetSubscriptions()
        {
            XDocument result = session.GetXml(GoogleSession.BaseAddress + ApiUrl + "subscription/list");
            XElement list = result.Descendants("list").First(o => (string)o.Attribute("name") == "subscriptions");
            return list.Elements("object").Select(o => new Subscription(o)).ToList();
        }

        /// <summary>
        /// The items of one feed.
        /// </summary>
        public IEnumerable<ReaderItem> GetFeedContent(string url, params GoogleParameter[] parameters)
        {
            return GetItems("feed/" + Uri.EscapeDataString(url), parameters);
        }

        /// <summary>
        /// The items of the feeds under one label.
        /// </summary>
        public IEnumerable<ReaderItem> GetTagItems(string tag, params GoogleParameter[] parameters)
        {
            return GetItems("user/-/label/" + Uri.EscapeDataString(tag), parameters);
        }

        /// <summary>
        /// The items of all the user's feeds (the reading list).
        /// </summary>
        public IEnumerable<ReaderItem> GetAllTagItems(params GoogleParameter[] parameters)
        {
            return GetItems("user/-/state/com.google/reading-list", parameters);
        }

        /// <summary>
        /// The newest recommended items in a language.
        /// </summary>
        public IEnumerable<ReaderItem> GetPopTopicItems(string lang, int count)
        {
            return GetPopTopicItems(lang, new GoogleParameter("n", count.ToString()));
        }

        /// <summary>
        /// The recommended items in a language.
        /// </summary>
        public IEnumerable<ReaderItem> GetPopTopicItems(string lang, params GoogleParameter[] parameters)
        {
            return GetItems("pop/topic/top/language/" + Uri.EscapeDataString(lang), parameters);
        }

        /// <summary>
        /// The items of an Atom stream, in the order the service sent them.
        /// </summary>
        private IEnumerable<ReaderItem> GetItems(string stream, GoogleParameter[] parameters)
        {
            SyndicationFeed feed = session.GetFeed(GoogleSession.BaseAddress + AtomUrl + stream, parameters);
            return feed.Items.Select(o => new ReaderItem(o)).ToList();
        }
    }
}
