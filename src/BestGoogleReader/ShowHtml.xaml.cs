/*
 * User control that only loads its XAML layout through InitializeComponent.
 */
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Bridezo.Google.Base;



namespace BestGoogleReader 
{
    public partial class ShowHtml : UserControl
    {
        public ShowHtml()
        {
            InitializeComponent();
        }
    }
}
