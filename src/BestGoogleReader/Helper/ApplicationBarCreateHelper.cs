/*
 * Declares an empty class whose only member is a constructor that does nothing.
 */
using Microsoft.Phone.Shell;
using System.Windows;


namespace BestGoogleReader.Helper
{
    public class ApplicationBarCreateHelper
    {
        public ApplicationBarCreateHelper()
        {
        }

    }
}
