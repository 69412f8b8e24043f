namespace BestGoogleReader
{
    /// <summary>
    /// The item type of MainViewModel.Items; the app adds no items.
    /// </summary>
    public class ItemViewModel
    {
    }
}
