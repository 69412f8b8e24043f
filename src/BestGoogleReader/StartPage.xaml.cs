/*
 * The start page shows either the main pivot or the login control, depending on stored settings.
 * It also picks the accent colour and builds an app bar whose menu items open the settings,
 * account and about pages. The Back key closes a DetailsPage overlay before it leaves the page.
 * Static font-size and colour fields for the HTML view are changed by a second app bar's buttons.
 * A sync path reads the pivot items on the UI thread, handles each one on a pool thread, and
 * inserts the results into a list box through the UI thread.
 */
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using System.Collections;
using Microsoft.Phone.Shell;
using System.Threading;
using System.Windows.Media;
using Bridezo.Google.Base;
using BestGoogleReader;

namespace BestGoogleReader
{
    public partial class StartPage : PhoneApplicationPage
    {
        /// <summary>
        /// Static, so the created controls stay referenced across instances of this page.
        /// </summary>
        static MainPivotPage mainPivotPage = null;
        static LoginControl loginContent = null;
        /// <summary>
        /// These three values are static and shared by all instances. The font buttons change the
        /// size in steps of 2, and colour reverse swaps the two colours.
        /// </summary>
        private static int fontsize = 20;                                                                            //html界面前端设置
        private static string fontcolorset = "rgb(0,0,0)";                                                           //html界面前端设置
        private static string bgcolorset = "rgb(200,200,200)";                                                       //html界面前端设置
        IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;
        public StartPage()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Looks for a DetailsPage inside LayoutRoot. If one is found, it is removed, the content
        /// panel is shown again and the back navigation is cancelled. Without one, Back works as
        /// usual.
        /// </summary>
        private void PhoneApplicationPage_BackKeyPress(object sender, System.ComponentModel.CancelEventArgs e)         //PhoneApplicationPage_BackKeyPress  在 Details界面中消除 控件Details 而回退界面
        {

            DetailsPage details = VTHelper.GetChildObject<DetailsPage>(LayoutRoot, "");
            if (details != null)
            {
                LayoutRoot.Children.Remove(details);
                this.ContentPanel.Visibility = Visibility.Visible;
                e.Cancel = true;
            }

        }

        public void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {


            // The main view is shown only when there are at least three stored settings and a
            // non-null "Auth" entry. Count includes every key, not just these.
            if ((settings.Count >= 3) &&  settings.Contains("Auth") &&  settings["Auth"] != null )
            {
                // Skips rebuilding when the string form of the page content already contains
                // MainPivotPage.
                if (!this.Content.ToString().Contains("MainPivotPage"))
                {
                   

                    // Empties the back stack, so pressing Back on the main view leaves the app
                    // instead of returning to earlier pages such as login.
                    while (this.NavigationService.CanGoBack)
                    {
                        this.NavigationService.RemoveBackEntry();
                    }

                    mainPivotPage = new MainPivotPage();
                    this.ContentPanel.Children.Clear();
                    this.ContentPanel.Children.Add(mainPivotPage);
                }
            }
            else 
            {
                loginContent = new LoginControl();
                this.ContentPanel.Children.Clear();
                this.ContentPanel.Children.Add(loginContent);
                
            }
            // The colour is rewritten on every load: the theme accent when "IsSystemColor" is
            // true, otherwise a random colour.
            if (settings.Contains("IsSystemColor") && (bool)settings["IsSystemColor"])
            {
                settings["Color"] = ((SolidColorBrush)Application.Current.Resources["PhoneAccentBrush"]).Color;
            }
            else
            {
                settings["Color"] = UIHelper.GetRandomColor();
            }

            CreateListPageApplicationBar();
            // Detaches the handler so that later Loaded events, such as returning from the
            // settings page, do not rebuild the content again.
            this.Loaded -= new RoutedEventHandler(PhoneApplicationPage_Loaded);
        }

        /// <summary>
        /// Builds a minimized, half-transparent bar with three buttons (smaller font, larger font,
        /// colour reverse) and no menu.
        /// </summary>
        private void CreateHtmlApplicationBar()
        {
            this.ApplicationBar = new ApplicationBar();
            this.ApplicationBar.Mode = ApplicationBarMode.Minimized;
            this.ApplicationBar.Opacity = 0.5;
            this.ApplicationBar.IsVisible = true;
            this.ApplicationBar.IsMenuEnabled = false;

            ApplicationBarIconButton iconbtnFontSubtract = new ApplicationBarIconButton();
            iconbtnFontSubtract.IconUri = new Uri("/icons/appbar.minus.rest.png", UriKind.Relative);
            iconbtnFontSubtract.Text = "A-";
            iconbtnFontSubtract.Click += new EventHandler(iconbtnFontSubtract_Click);
            this.ApplicationBar.Buttons.Add(iconbtnFontSubtract);

            ApplicationBarIconButton iconbtnFontAdd = new ApplicationBarIconButton();
            iconbtnFontAdd.IconUri = new Uri("/icons/appbar.new.rest.png", UriKind.Relative);
            iconbtnFontAdd.Text = "A+";
            iconbtnFontAdd.Click += new EventHandler(iconbtnFontAdd_Click);
            this.ApplicationBar.Buttons.Add(iconbtnFontAdd);

            ApplicationBarIconButton iconbtnColorReverse = new ApplicationBarIconButton();
            iconbtnColorReverse.IconUri = new Uri("/icons/appbar.basecircle.rest.png", UriKind.Relative);
            iconbtnColorReverse.Text = "Color Reverse";
            iconbtnColorReverse.Click += new EventHandler(iconbtnColorReverse_Click);
            this.ApplicationBar.Buttons.Add(iconbtnColorReverse);

        }
        /// <summary>
        /// Builds the list-page bar with three menu entries. Their texts come from AppResource, so
        /// they follow the culture set in App.Init.
        /// </summary>
        private void CreateListPageApplicationBar()
        {
            this.ApplicationBar = new ApplicationBar();
            this.ApplicationBar.Mode = ApplicationBarMode.Default;
            this.ApplicationBar.Opacity = 0.5;
            this.ApplicationBar.IsVisible = true;
            this.ApplicationBar.IsMenuEnabled = true;


            ApplicationBarMenuItem menuSettings = new ApplicationBarMenuItem();
            menuSettings.Text = AppResource.Settings;
            menuSettings.Click += new EventHandler(btnSetting_Click);
            this.ApplicationBar.MenuItems.Add(menuSettings);

            ApplicationBarMenuItem menuAccount = new ApplicationBarMenuItem();
            menuAccount.Text = AppResource.Account;
            menuAccount.Click += new EventHandler(btnAccount_Click);
            this.ApplicationBar.MenuItems.Add(menuAccount);

            ApplicationBarMenuItem menuAbout = new ApplicationBarMenuItem();
            menuAbout.Text = AppResource.About;
            menuAbout.Click += new EventHandler(btnAbout_Click);
            this.ApplicationBar.MenuItems.Add(menuAbout);

        }

        private void btnAccount_Click(object sender, EventArgs e)
        {
            // The query value tells the LoadUserControl page which control to host.
            NavigationService.Navigate(new Uri("/LoadUserControl.xaml?UserControl=LoginControl", UriKind.Relative));
        }
        private void btnSetting_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/Setting.xaml", UriKind.Relative));
        }
        private void btnAbout_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/LoadUserControl.xaml?UserControl=About", UriKind.Relative));
        }
        private void SyncAll_Click(object sender, EventArgs e)
        {
            // Expects the second child of LayoutRoot to be the Pivot.
            Pivot pivot = LayoutRoot.Children[1] as Pivot;      //foreach (AppViewModel a in a) 的做法无法运行，因为Pivot子控件为自定义控件，子控件的DataContext无法通过for循环访问
            List<string> piname = new List<string>();
            List<string> piheader = new List<string>();
            // Pivot names and headers are copied to plain lists here, on the UI thread, because
            // the pool thread below cannot touch UI elements. A header that is not a string is
            // stored as null.
            foreach (PivotItem pi in pivot.Items)
            {
                if (pi.Name == null)
                    piname.Add("");
                else
                    piname.Add(pi.Name);
                piheader.Add(pi.Header as string);
            }

            // For each pivot item, the name is used as the tag or feed name if it is non-empty,
            // otherwise the header. The result is then passed to UIAccessForSync.
            ThreadPool.QueueUserWorkItem((t) =>
            {
                for (int i = 0; i < piheader.Count; i++)
                {
                    // A WebException for one item is caught, so the loop goes on to the next item.
                    try
                    {
                        if (piname[i] != "")
                        {
                            IEnumerable<Bridezo.Google.Reader.ReaderItem> ris = SyncHelper(piname[i]);
                            UIAccessForSync(piname[i], ris);
                        }
                        else
                        {
                            IEnumerable<Bridezo.Google.Reader.ReaderItem> ris = SyncHelper(piheader[i]);
                            UIAccessForSync(piheader[i], ris);
                        }


                    }
                    catch (WebException ex)
                    {

                    }

                }
                if (settings.Contains("OfflineMode"))
                {
                    bool offlinemode = (bool)settings["OfflineMode"];
                }


            });

        }

        private IEnumerable<Bridezo.Google.Reader.ReaderItem> SyncHelper(string tagOrFeedName)
        {
            return null;

        }

        /// <summary>
        /// Each item is inserted at index 0 in a separate UI call, so later items end up above
        /// earlier ones. For example, [x, y] shows y first and then x.
        /// </summary>
        private void UIAccessForSync(string tagname, IEnumerable<Bridezo.Google.Reader.ReaderItem> ris)
        {
            ListBox lb = null;
            // The page's list box, looked up on the UI thread that owns it.
            UIHelper.UIInvoke(() => lb = VTHelper.GetChildObject<ListBox>(LayoutRoot, ""));
            foreach (Bridezo.Google.Reader.ReaderItem ri in ris)
            {
                UIHelper.UIInvoke(() =>
                {
                    lb.Items.Insert(0, ri);
                });
            }

        }

        private void iconbtnFontAdd_Click(object sender, EventArgs e)
        {
            // Each tap adds 2 (20 becomes 22). The value is static, so it carries over to other
            // instances of this page.
            fontsize += 2;       
        }

        private void iconbtnFontSubtract_Click(object sender, EventArgs e)
        {
            fontsize -= 2;
        }

        private void iconbtnColorReverse_Click(object sender, EventArgs e)
        {
            // Swaps the text and background colours. After one tap the text is rgb(200,200,200) on
            // rgb(0,0,0), and a second tap restores the original pair.
            string tmp = fontcolorset;
            fontcolorset = bgcolorset;
            bgcolorset = tmp;
        }

        /// <summary>
        /// Runs the action on the UI thread and returns only after it has run. On the UI thread it
        /// is called directly. From another thread it is posted with BeginInvoke, and the caller
        /// waits on the event until the action completes, which means the UI thread must be free to
        /// run it.
        /// </summary>
        private void UIInvoke(Action action)
        {
            System.Windows.Threading.Dispatcher dispatcher = System.Windows.Deployment.Current.Dispatcher;
            if (dispatcher.CheckAccess())
            {
                //调用线程位于 UI线程
                action();
            }
            else
            {
                //调用线程不位于 UI线程
                ManualResetEvent resetEvent = new ManualResetEvent(false);
                resetEvent.Reset();
                dispatcher.BeginInvoke(() =>
                {
                    action();
                    resetEvent.Set();
                });
                resetEvent.WaitOne();
            }
        }



    }
}
