namespace Bridezo.Google.Reader
{
    /// <summary>
    /// An enumeration containing the various states (categories) of a Reader feed.
    /// </summary>
    public enum State
    {
        /// <summary>
        /// Used when there is no category corresponding to the current feed.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Corresponds to the category word "label".
        /// </summary>
        Label,

        /// <summary>
        /// Corresponds to the category word "starred".
        /// </summary>
        Starred,

        /// <summary>
        /// Corresponds to the category word "broadcast".
        /// </summary>
        Broadcast,

        /// <summary>
        /// Corresponds to the category word "like".
        /// </summary>
        Like,

        /// <summary>
        /// Corresponds to the category word "read". Denotes an article
        /// that has already been opened.
        /// </summary>
        Read,

        /// <summary>
        /// Corresponds to the category word "tracking-kept-unread".
        /// </summary>
        Fresh,

        /// <summary>
        /// Denotes the 'My Items' tag.
        /// </summary>
        ReadingList
    }
}
