using System.Collections.Generic;
using System.Linq;
using System.ServiceModel.Syndication;
using System.Xml.Linq;


namespace Bridezo.Google.Base
{
    /// <summary>
    /// Base class for <see cref="Reader.Subscription"/>.
    /// </summary>
    public abstract class GoogleXmlItem : SyndicationItem
    {
        /// <summary>
        /// All derived classes must implement this method in order to parse their respective Xml item properly.
        /// </summary>
        protected abstract void LoadItem(XElement item);

        /// <summary>
        /// LoadItem runs inside this base constructor, before any derived constructor body, which
        /// can overwrite what it sets. A null item skips loading.
        /// </summary>
        internal GoogleXmlItem(XElement item)
        {
            if (item != null) LoadItem(item);
        }

        /// <summary>
        /// 
        /// </summary>
        protected IEnumerable<XElement> GetDescendants(XElement item, string descendant, string attribute, string attributeValue)
        {
            // Searches descendants at any depth. Elements without the attribute never match.
            return item.Descendants(descendant).Where(o => o.Attribute(attribute) != null && o.Attribute(attribute).Value == attributeValue);
        }

        /// <summary>
        /// 
        /// </summary>
        protected XElement GetDescendant(XElement item, string descendant, string attribute, string attributeValue)
        {
            return GetDescendants(item, descendant, attribute, attributeValue).FirstOrDefault();
        }

        /// <summary>
        /// 
        /// </summary>
        protected string GetDescendantValue(XElement item, string descendant, string attribute, string attributeValue)
        {
            XElement result = GetDescendant(item, descendant, attribute, attributeValue);
            // Never returns null; gives an empty string when nothing matches.
            return result != null ? result.Value : "";
        }
    }
}
