/*
 * Abstract base for items read from a SyndicationItem. The internal constructor hands a non-null
 * item to the subclass's LoadItem; the parameterless one leaves fields unset.
 */
using System.ServiceModel.Syndication;

namespace Bridezo.Google.Base
{
    /// <summary>
    /// Represents a Google SyndicationItem
    /// </summary>
    public abstract class GoogleSyndicationItem
    {
        protected abstract void LoadItem(SyndicationItem item);

        internal GoogleSyndicationItem(SyndicationItem item)
        {
            if (item != null) LoadItem(item);
        }

        public GoogleSyndicationItem()
        {
        }

        public string GetTextSyndicationContent(SyndicationContent content)
        {
            var textContent = content as TextSyndicationContent;
            // Non-text content gives an empty string.
            if (textContent != null) return textContent.Text; else return "";
        }


    }
}
