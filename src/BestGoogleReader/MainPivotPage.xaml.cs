/*
 * Hosts a pivot control and, on its first load, appends one more pivot item named whatsNew that
 * holds a new WhatsNew control.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;

namespace BestGoogleReader
{
    public partial class MainPivotPage : UserControl
    {
        public MainPivotPage()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The item count check and the unsubscribe keep later Loaded events from appending
            // further WhatsNew items.
            if (pivot.Items.Count<2)
            {
                PivotItem pivotItem = new PivotItem();
                WhatsNew whatsNew = new WhatsNew();
                pivotItem.Content = whatsNew;
                pivotItem.Name = "whatsNew";
                pivot.Items.Add(pivotItem);
                Loaded -= UserControl_Loaded;
            }
        }
    }
}
