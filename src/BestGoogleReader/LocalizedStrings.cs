/*
 * Exposes one shared AppResource through an instance property: the property reads the public
 * static field, so every LocalizedStrings instance returns the same object, including any later
 * replacement.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace BestGoogleReader
{
    public class LocalizedStrings
    {
        public LocalizedStrings()
        {
        }
        public static AppResource localizedresources = new AppResource();

        public AppResource Localizedresources
        {
            get
            {
                return localizedresources;
            }
        }
    }
}
