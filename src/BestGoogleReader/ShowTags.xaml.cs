using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;

namespace BestGoogleReader
{
    public partial class StartTags : UserControl
    {
        /// <summary>
        /// Control with an empty layout grid; no code-behind logic.
        /// </summary>
        public StartTags()
        {
            InitializeComponent();
        }
    }
}
