/*
 * Hosts any user control named in the query string and adds a shared menu. On load, the
 * "UserControl" query value names a type in the BestGoogleReader namespace, which is created by
 * reflection and placed in ContentPanel. The Account and About menu items navigate back to this
 * same page with a different control name. Settings goes to its own page.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace BestGoogleReader
{
	public partial class LoadUserControl : PhoneApplicationPage
	{
        private string usercontrol;
        UserControl uc;
		public LoadUserControl()
		{
			InitializeComponent();
		}

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            if (NavigationContext.QueryString.ContainsKey("UserControl"))
            {
                 usercontrol = NavigationContext.QueryString["UserControl"].ToString();
                 // For example, "LoginControl" resolves to BestGoogleReader.LoginControl. An
                 // unknown name gives a null type, and CreateInstance then throws.
                 uc = (UserControl)Activator.CreateInstance(Type.GetType("BestGoogleReader." + usercontrol));
                
                ContentPanel.Children.Add(uc);
                // The menu is only built when a control was actually hosted.
                CreateListPageApplicationBar();
            }
            // Built once per page instance: Loaded fires again when the user comes back here.
            Loaded -= PhoneApplicationPage_Loaded;
        }

        /// <summary>
        /// A minimized bar with three menu items and no icon buttons.
        /// </summary>
        private void CreateListPageApplicationBar()
        {
            ApplicationBar = new ApplicationBar();
            ApplicationBar.Mode = ApplicationBarMode.Minimized;
            ApplicationBar.Opacity = 0.5;
            ApplicationBar.IsVisible = true;
            ApplicationBar.IsMenuEnabled = true;

            ApplicationBarMenuItem menuItem1 = new ApplicationBarMenuItem();
            menuItem1.Text = AppResource.Settings;
            menuItem1.Click += new EventHandler(btnSetting_Click);
            ApplicationBar.MenuItems.Add(menuItem1);

            ApplicationBarMenuItem menuItem2 = new ApplicationBarMenuItem();
            menuItem2.Text = AppResource.Account;
            menuItem2.Click += new EventHandler(btnAccount_Click);
            ApplicationBar.MenuItems.Add(menuItem2);

            ApplicationBarMenuItem menuItem3 = new ApplicationBarMenuItem();
            menuItem3.Text = AppResource.About;
            menuItem3.Click += new EventHandler(btnAbout_Click);
            ApplicationBar.MenuItems.Add(menuItem3);
        }

        private void btnAccount_Click(object sender, EventArgs e)
        {
            // Opens a new instance of this page that hosts the login form.
            NavigationService.Navigate(new Uri("/LoadUserControl.xaml?UserControl=LoginControl", UriKind.Relative));
        }

        private void btnSetting_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/Setting.xaml", UriKind.Relative));
        }

        private void btnAbout_Click(object sender, EventArgs e)
        {
            // Same host page, this time showing the About control.
            NavigationService.Navigate(new Uri("/LoadUserControl.xaml?UserControl=About", UriKind.Relative));
        }

        private void PhoneApplicationPage_BackKeyPress(object sender, CancelEventArgs e)
        {
        }
	}
}
