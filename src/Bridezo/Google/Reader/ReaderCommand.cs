namespace Bridezo.Google.Reader
{
    /// <summary>
    /// An enumeration containing the various valid Reader commands for
    /// subscription, tag and list management.
    /// </summary>
    public enum ReaderCommand
    {
        /// <summary>
        /// The command to add a new Reader subscription.
        /// </summary>
        SubscriptionAdd = 0,

        /// <summary>
        /// The command to edit an existing Reader subscription.
        /// </summary>
        SubscriptionEdit,

        /// <summary>
        /// The command to retrieve a list of Reader subscriptions, 
        /// optionally by tag.
        /// </summary>
        SubscriptionList,

        /// <summary>
        /// The command to add a new Reader tag.
        /// </summary>
        TagAdd,

        /// <summary>
        /// The command to edit an existing Reader tag.
        /// </summary>
        TagEdit,

        /// <summary>
        /// The command to retrieve a list of Reader tags.
        /// </summary>
        TagList,

        /// <summary>
        /// The command to rename an existing Reader tag.
        /// </summary>
        TagRename,

        /// <summary>
        /// The command to delete an existing Reader tag.
        /// </summary>
        TagDelete
    }
}
