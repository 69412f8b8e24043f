/*
 * Chooses on first load between the main pivot view and the login form, depending on whether an
 * Auth token was saved. With a token it clears the back stack and shows MainPivotPage; otherwise
 * it adds a LoginControl.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;

using System.Windows.Media.Animation;
using System.Device.Location;
using System.Windows.Resources;
using Microsoft.Devices;
using Microsoft.Phone.Controls;

using System.IO.IsolatedStorage;
using System.ServiceModel.Syndication;
using System.Xml.Serialization;

namespace BestGoogleReader
{
	public partial class MainPage : PhoneApplicationPage
	{
        IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;
       private static MainPivotPage mainPivotPage;

        private static LoginControl loginContent;
		// 建構函式
		public MainPage()
        {
			InitializeComponent();
            this.Loaded += new RoutedEventHandler(MainPage_Loaded);
		}

		// Content, LayoutRoot and NavigationService are there only once the page is built and
		// navigated to, so the content is chosen here, once per page instance.
		private void MainPage_Loaded(object sender, RoutedEventArgs e)
		{
            // LoginControl saves UserName, Passwd and Auth together, so at least three settings
            // are expected alongside a non-null Auth.
            if (settings.Count >= 3 && settings.Contains("Auth") && settings["Auth"] != null)
            {
                // navigate back
                if (!Content.ToString().Contains("MainPivotPage"))
                {
                    // Emptying the back stack makes the back key leave the app instead of
                    // returning to earlier pages.
                    while (this.NavigationService.CanGoBack)
                    {
                        this.NavigationService.RemoveBackEntry();
                    }
                    mainPivotPage = new MainPivotPage();
                    LayoutRoot.Children.Clear();
                    LayoutRoot.Children.Add(mainPivotPage);
                }
                
            }
            else
            { 
                loginContent = new LoginControl();
                LayoutRoot.Children.Add(loginContent);
            }
            // A new delegate for the same method and target compares equal, so this removes the
            // handler added in the constructor.
            this.Loaded -= new RoutedEventHandler(MainPage_Loaded);
		}
        
	}
}
