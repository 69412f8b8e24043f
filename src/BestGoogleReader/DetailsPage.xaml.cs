/*
 * Shows one feed item at a time in a WebBrowser and lets the user flick between the items of a
 * list. When the page loads it reads the list and starting index from PhoneApplicationService
 * state. It then creates the browser and renders the item by writing generated HTML to a file that
 * the browser navigates to. Flicks move the shared static index along the list. The application
 * bar buttons change the font size and night mode held statically in CreateHtmlHelper, and each
 * change re-renders the current item. The browser only exists after the Loaded handler has run,
 * and every render goes through ShowHtml.
 */
using System; 
using System.Collections.Generic; 
using System.IO; 
using System.IO.IsolatedStorage; 
using System.Windows; 
using System.Windows.Controls; 
using System.Windows.Documents; 
using System.Windows.Input; 
using System.Windows.Markup; 
using System.Windows.Media; 
using System.Windows.Navigation; 
using Microsoft.Phone.Controls; 
using Microsoft.Phone.Shell; 
using Bridezo.Google.Reader;

namespace BestGoogleReader
{
	public partial class DetailsPage : PhoneApplicationPage
	{
        public static ReaderItem ri = null;
        IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;
        private static Color bgcolorset = Color.FromArgb(255, 220, 220, 190);
        private static Color fontcolorset = Color.FromArgb(255, 88, 55, 38);
        private static Color nightbgcolorset = Color.FromArgb(255, 30, 30, 30);
        private static Color nightfontcolorset = Color.FromArgb(255, 120, 120, 120);
        private static RichTextBox rtb = null;
        private static ScrollViewer sv = null;
        SlideTransition strLeftFadeIn = new SlideTransition() { Mode = SlideTransitionMode.SlideLeftFadeIn };
        SlideTransition strLeftFadeOut = new SlideTransition() { Mode = SlideTransitionMode.SlideLeftFadeOut };
        SlideTransition strRightFadeIn = new SlideTransition() { Mode = SlideTransitionMode.SlideRightFadeIn };
        SlideTransition strRightFadeOut = new SlideTransition() { Mode = SlideTransitionMode.SlideRightFadeOut };

        ApplicationBarIconButton iconbtnColorReverse;

        /// <summary>
        /// Static, so the list and position outlive this page instance; UserControl_Loaded fills
        /// them from state and OnFlick moves index within 0..Count-1.
        /// </summary>
        public static List<ReaderItem> readerList = null;
        WebBrowser web1;
        ListBox lb;
        public static int index = 0;
		public DetailsPage()
		{
			InitializeComponent();
		}

        private void glflick1_Tap(object sender, Microsoft.Phone.Controls.GestureEventArgs e)
        {
            

        }

        private void OnFlick(object sender, FlickGestureEventArgs e)
        {
            // Compares the enum's name. web1 stays null until UserControl_Loaded has built the
            // browser, so a flick before that does nothing.
            if (e.Direction.ToString() == "Horizontal" && web1 != null)
            {
                ITransition transitionOut = null;
                ITransition transitionIn = null;

                // A fast rightward flick (positive velocity above 1000) steps back one item. At
                // index 0 nothing changes, both transitions stay null, and nothing is redrawn.
                if (e.HorizontalVelocity > 1000 && index > 0)
                {
                    index--;
                    transitionOut = strRightFadeOut.GetTransition(web1);
                    transitionIn = strRightFadeIn.GetTransition(web1);
                }
                else if (e.HorizontalVelocity < -1000 && index < readerList.Count - 1)
                {
                    index++;
                    transitionOut = strLeftFadeOut.GetTransition(web1);
                    transitionIn = strLeftFadeIn.GetTransition(web1);
                }

                // Runs even when no step happened, so ri is simply reassigned to the same item.
                ri = readerList[index];

                // Both transitions are set only when index actually moved, so slower or
                // vertical-leaning flicks leave the shown item alone.
                if (transitionIn != null && transitionOut != null)
                {
                    // New transition objects and handlers are made on every flick, so these
                    // handlers never pile up on a shared instance.
                    transitionIn.Completed += delegate
                    {
                        transitionIn.Stop();
                    };

                    // Chains the animations: the browser slides out fully, then the in-transition
                    // starts.
                    transitionOut.Completed += delegate
                    {
                        transitionOut.Stop();
                        transitionIn.Begin();
                    };

                    transitionOut.Begin();

                    // Rendering starts right after the out-slide begins rather than after it
                    // completes, so the new page loads while the old one slides away.
                    ShowHtml(ri);
                }
            }
        }



        public void iconbtnFontAdd_Click(object sender, EventArgs e)
        {
            // The size lives in a static on CreateHtmlHelper, so it carries over to later items.
            // ShowHtml writes it to settings.
            CreateHtmlHelper.fontsize = CreateHtmlHelper.fontsize + 2;
            ShowHtml(ri);
        }

        public void iconbtnFontSubtract_Click(object sender, EventArgs e)
        {
            // Each tap lowers the size by 2, for example from 16 to 14. Nothing here sets a lower
            // limit.
            CreateHtmlHelper.fontsize = CreateHtmlHelper.fontsize - 2;
            ShowHtml(ri);
        }

        public void iconbtnColorReverse_Click(object sender, EventArgs e)
        {
            // Flips the mode. The button text then names the mode that the next tap will switch
            // to.
            if (CreateHtmlHelper.Nightmode)
            {
                CreateHtmlHelper.Nightmode = false;
                iconbtnColorReverse.Text = AppResource.NightMode;
            }
            else
            {
                CreateHtmlHelper.Nightmode = true;
                iconbtnColorReverse.Text = AppResource.DayMode;
            }
            ShowHtml(ri);
        }

        private void ShowHtml(ReaderItem ri)
        {
            // An item without a Summary renders nothing and also skips storing the font size.
            if (ri != null && ri.Summary != null)
            {
                // Stored in application settings on every render, so the latest size is what gets
                // kept.
                settings["fontsize"] = CreateHtmlHelper.fontsize;
                string strHtml = CreateHtmlHelper.CreateHtmlStr(ri);
                // The item's first tag, passed through HttpFilenameReplace, names the file.
                // UserControl_Loaded builds web1.Base from the same call, so the written file and
                // the browser's base folder agree.
                string title = FileHelper.HttpFilenameReplace(ri.Tags[0], false);
                FileHelper.WriteHtmlFromReaderItem(strHtml, title);
                // Resolved against web1.Base, the isolated-storage folder set at load, so the
                // browser opens the HTML just written there.
                web1.Navigate(new Uri("default.html", UriKind.Relative));
            }
        }

        // 頁面加載時執行
        public void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The page is fixed to portrait, matching the browser's fixed 800 height.
            SupportedOrientations = SupportedPageOrientation.Portrait;
            CreateHtmlApplicationBar();

            // The navigating page must have put "readerList" and "Index" into state; the int cast
            // throws if "Index" is missing.
            readerList = PhoneApplicationService.Current.State["readerList"] as List<ReaderItem>;
            index = (int)PhoneApplicationService.Current.State["Index"];
            ri = readerList[index];
            if (ri != null)
            {
                // The browser is built in code and added to LayoutRoot, so each load adds a fresh
                // one.
                web1 = new WebBrowser();
                web1.CacheMode = new BitmapCache();
                web1.Margin = new Thickness(0, 0, 0, 0);
                web1.Height = 800;
                // Needs the "UserName" setting saved at login. The folder is UserName combined
                // with the sanitised first tag.
                web1.Base = System.IO.Path.Combine((string)settings["UserName"], FileHelper.HttpFilenameReplace(ri.Tags[0], false));
                // Flick gestures on the browser drive navigation through OnFlick.
                GestureListener gListener = GestureService.GetGestureListener(web1);
                if (readerList!=null)
                gListener.Flick += new EventHandler<FlickGestureEventArgs>(OnFlick);
                LayoutRoot.Children.Add(web1);

                ShowHtml(ri);
            }
        }

        private static RichTextBox ConvertRichTextBoxFromXAML(string xaml, RichTextBox rtb)
        {
            object oRaw = System.Windows.Markup.XamlReader.Load(xaml);

            if (oRaw is Section)
            {
                Section section = (oRaw as Section);
                rtb.Blocks.Clear();

                List<Block> blockList = new List<Block>();
                foreach (Block b in section.Blocks)
                {
                    blockList.Add(b);
                }

                section.Blocks.Clear();

                foreach (Block b in blockList)
                {
                    rtb.Blocks.Add(b);
                }
            }
            return rtb;
        }

        /// <summary>
        /// Builds a minimized, half-transparent bar with three icon buttons and no menu. The colour
        /// button's text is chosen from the current night mode.
        /// </summary>
        public void CreateHtmlApplicationBar()
        {
            ApplicationBar = new ApplicationBar();
            ApplicationBar.Mode = ApplicationBarMode.Minimized;
            ApplicationBar.Opacity = 0.5;
            ApplicationBar.IsVisible = true;
            ApplicationBar.IsMenuEnabled = false;

            ApplicationBarIconButton iconbtnFontSubtract = new ApplicationBarIconButton();
            iconbtnFontSubtract.IconUri = new Uri("/icons/appbar.minus.rest.png", UriKind.Relative);
            iconbtnFontSubtract.Text = AppResource.FontSub;
            iconbtnFontSubtract.Click += new EventHandler(iconbtnFontSubtract_Click);
            ApplicationBar.Buttons.Add(iconbtnFontSubtract);

            ApplicationBarIconButton iconbtnFontAdd = new ApplicationBarIconButton();
            iconbtnFontAdd.IconUri = new Uri("/icons/appbar.new.rest.png", UriKind.Relative);
            iconbtnFontAdd.Text = AppResource.FontAdd;
            iconbtnFontAdd.Click += new EventHandler(iconbtnFontAdd_Click);
            ApplicationBar.Buttons.Add(iconbtnFontAdd);

            iconbtnColorReverse = new ApplicationBarIconButton();
            iconbtnColorReverse.IconUri = new Uri("/icons/appbar.basecircle.rest.png", UriKind.Relative);
            iconbtnColorReverse.Text = CreateHtmlHelper.Nightmode ? AppResource.DayMode : AppResource.NightMode;
            iconbtnColorReverse.Click += new EventHandler(iconbtnColorReverse_Click);
            ApplicationBar.Buttons.Add(iconbtnColorReverse);
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
        }
	}
}
