/*
 * Code-behind for a user control that only loads its XAML-defined layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace BestGoogleReader
{
    public partial class About : UserControl
    {
        public About()
        {
            InitializeComponent();
        }
     


    }

 

}
