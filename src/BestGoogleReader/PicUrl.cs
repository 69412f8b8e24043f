/*
 * Pairs a picture's remote URL with its local storage path and an integer count.
 */
namespace BestGoogleReader
{
    public class PicUrl
    {
        public string picurl { get; set; }
        public string picLocalpath { get; set; }
        public int count { get; set; }
    }
}
