/*
 * A phone page that hosts a ListPage in ContentPanel and builds a minimized menu bar. When a list
 * item is tapped, it writes that item as an HTML file and shows it in a WebBrowser. DownloadPic
 * fetches the pictures in listpicurl on a pool thread, starting worker threads whose running count
 * is capped by m_queue under a Monitor lock. It then clears the started entries and records a
 * finish timestamp. The sync handlers read pivot names and headers on the UI thread and hand them
 * to pool threads. The back key is intercepted to slide away a visible ShowTags panel instead of
 * leaving the page.
 */
using System;
using System.Windows.Documents;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Bridezo.Google.Reader;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Xml.Linq;
using Microsoft.Phone.Tasks;
using System.Windows.Input;
using Bridezo.Google;
using System.IO.IsolatedStorage;
using MetroInMotionUtils;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Microsoft.Phone.Info;
using System.Windows;

namespace BestGoogleReader
{
    #region Class
    public partial class ShowList : PhoneApplicationPage
    {
        #region default parameter
        /// <summary>
        /// This is the most entries m_queue may hold, and so the most DownloadPicDoWork threads
        /// started and not yet dequeued.
        /// </summary>
        const int ThreadThreshold = 10;//线程数量阀值
        private static bool OfflineMode = false;//离线模式
        private static bool AutoUpdate = false;
        private string tag;
        private string Auth;
        /// <summary>
        /// These static style values are copied into CreateHtmlHelper each time ShowHtml builds a
        /// page.
        /// </summary>
        private static int fontsize = 20;
        private static string fontcolorset = "rgb(0,0,0)";//默认颜色为黑
        private static string bgcolorset = "rgb(200,200,200)";//Listbox的背景色为灰色
        /// <summary>
        /// These are application-wide settings. This page writes "Tag", "picsremove" and
        /// "unixstamp", and reads "UserName" and "OfflineMode".
        /// </summary>
        readonly IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;
        private ReaderService readerService;
        ItemFlyInAndOutAnimations _flyOutAnimation = new ItemFlyInAndOutAnimations();
        private static long unixstamp;
        #endregion

        #region  随笔 
        /// <summary>
        /// Pictures waiting to download. DownloadPic walks this list from the end and removes every
        /// entry it started.
        /// </summary>
        List<PicUrl> listpicurl = new List<PicUrl>();
        /// <summary>
        /// Holds one entry per running download and is locked on itself. Only its count matters,
        /// because each thread dequeues the oldest entry rather than its own.
        /// </summary>
        Queue<PicUrl> m_queue = new Queue<PicUrl>();
        /// <summary>
        /// The entries started by the current DownloadPic run. The same list instance is stored
        /// under settings["picsremove"].
        /// </summary>
        private List<PicUrl> picsremove;
        #endregion

        #region transtion
        private SlideTransition strLeftFadeIn = new SlideTransition() { Mode = SlideTransitionMode.SlideLeftFadeIn };
        private SlideTransition strLeftFadeOut = new SlideTransition() { Mode = SlideTransitionMode.SlideLeftFadeOut   };
        private SlideTransition strRightFadeIn = new SlideTransition() { Mode = SlideTransitionMode.SlideRightFadeIn };
        private SlideTransition strRightFadeOut = new SlideTransition() { Mode = SlideTransitionMode.SlideRightFadeOut   };
        #endregion

        /// <summary>
        /// The browser showing the tapped item. lb_Tap replaces it on every tap.
        /// </summary>
        WebBrowser web1;
        private ReaderItem readeritemhtml;
        /// <summary>
        /// 文章列表主页面 加载项和列表页面
        /// </summary>
        public ShowList()
        {
            InitializeComponent();
            // A "tag" query value is copied into settings["Tag"] so it is kept beyond this page
            // instance.
            if ((NavigationContext != null)
                    && (NavigationContext.QueryString.ContainsKey("tag")))
            {
                tag = NavigationContext.QueryString["tag"].ToString();
                settings["Tag"] = tag;
            }
            // The ListPage becomes a child of ContentPanel. Later lookups for the list box named
            // "lb" and for ListPage search this panel.
            ListPage lp = new ListPage();
            ContentPanel.Children.Add(lp);
            CreateListPageApplicationBar();
        }

        //加载动画
        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            // BeginInvoke queues the fly-in to run after the Loaded handler returns.
            Dispatcher.BeginInvoke(() =>
            {
                _flyOutAnimation.ItemFlyIn();
            });
        }

        #region 离线模式

        #region 下载图片
        /// <summary>
        /// Starts a thread per picture in listpicurl, newest index first, never letting more than
        /// ThreadThreshold run together, then removes the started entries and refreshes the status on
        /// the UI thread.
        /// </summary>
        private void DownloadPic()
        {
            picsremove = new List<PicUrl>();
            // All waiting for free slots happens on a pool thread, so the UI thread never blocks.
            ThreadPool.QueueUserWorkItem((t) =>
                {
                    // The walk goes from the last index down. With three pictures it visits 2, 1,
                    // 0, and each picture's count is set to its own index.
                    for (int i = listpicurl.Count - 1; i >= 0; i--)
                    {
                        picsremove.Add(listpicurl[i]);
                        settings["picsremove"] = picsremove;
                        // This loop spins until a slot is free. With 12 pictures, the first 10
                        // start at once, and the 11th retries every millisecond until some
                        // thread's finally block dequeues.
                        while (true)
                        {
                            bool lockTaken = false;
                            try
                            {
                                // The ref overload sets lockTaken only once the lock is held, so
                                // the finally block releases only a lock it actually took.
                                Monitor.Enter(m_queue, ref lockTaken);
                                if (m_queue.Count < ThreadThreshold)
                                {
                                    m_queue.Enqueue(listpicurl[i]);
                                    Thread thread = new Thread(DownloadPicDoWork);
                                    // The count is set before Start so the worker thread sees it.
                                    listpicurl[i].count = i;
                                    thread.Start(listpicurl[i]);
                                    break;
                                }
                            }
                            finally
                            {
                                if (lockTaken) Monitor.Exit(m_queue);
                            }
                            Thread.Sleep(1);
                        }
                    }
                    // Removal waits until after the loop because the loop reads listpicurl by
                    // position. Removing entries mid-walk would shift the indexes.
                    foreach (var p in picsremove)
                    {
                        listpicurl.Remove(p);
                    }
                    if (picsremove.Count > 0)
                    {
                        // Clearing this list also empties the instance stored under
                        // settings["picsremove"].
                        picsremove.RemoveRange(0, picsremove.Count);
                    }
                    // The loop ends once the last thread has started, not finished, so downloads
                    // may still be running when the status updates after this pause.
                    Thread.Sleep(500);
                    // UpdateItemsStatus touches the progress bar, so it is sent to the UI thread.
                    UIHelper.UIInvoke(() => { UpdateItemsStatus(); });
                });
        }

        private void DownloadPicDoWork(object picurl)
        {
            try
            {

                PicUrl pic = picurl as PicUrl;
                UIHelper.UIInvoke(() =>
                {
                });
                // Any exception from the fetch or the write is caught below. The picture is not
                // retried because DownloadPic removes every started entry from listpicurl.
                Stream s = new GoogleSession(Auth).GetPicResponseStream(pic.picurl);
                FileHelper.WritePicToIsoStorage(s, pic.picLocalpath);
            }
            catch (Exception)
            {
                UIHelper.UIInvoke(() =>
                {
                });
            }
            finally
            {
                // Dequeue in finally frees a slot whether the download worked or threw; otherwise
                // DownloadPic would wait forever once ThreadThreshold failures had built up.
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(m_queue, ref lockTaken);
                    m_queue.Dequeue();
                }
                finally
                {
                    if (lockTaken)
                        Monitor.Exit(m_queue);
                }
            }
        }

        #endregion

        #endregion 离线模式

        #region Event
        /// <summary>
        /// Builds a minimized, half-transparent bar with three menu items: settings, account and
        /// about. Each item navigates to another page.
        /// </summary>
        private void CreateListPageApplicationBar()
        {
            // Initialize the application bar.
            ApplicationBar = new ApplicationBar();
            ApplicationBar.Mode = ApplicationBarMode.Minimized;
            ApplicationBar.Opacity = .5;
            ApplicationBar.IsVisible = true;
            ApplicationBar.IsMenuEnabled = true;

            //#setting
            ApplicationBarMenuItem menuItem = new ApplicationBarMenuItem();
            menuItem.Text = AppResource.Settings;
            menuItem.Click += new EventHandler(btnSetting_Click);
            ApplicationBar.MenuItems.Add(menuItem);

            //# my account
            ApplicationBarMenuItem menuItem2 = new ApplicationBarMenuItem();
            menuItem2.Text = AppResource.Account;
            menuItem2.Click += new EventHandler(btnAccount_Click);
            ApplicationBar.MenuItems.Add(menuItem2);

            // About Button
            ApplicationBarMenuItem menuItem3 = new ApplicationBarMenuItem();
            menuItem3.Text = AppResource.About;
            menuItem3.Click += new EventHandler(btnAbout_Click);
            ApplicationBar.MenuItems.Add(menuItem3);

        }
        /// <summary>
        /// Account
        /// </summary>
        void btnAccount_Click(object sender, EventArgs e)
        {
            // LoadUserControl.xaml receives the name of the control to show through its
            // UserControl query value.
            NavigationService.Navigate(new Uri("/LoadUserControl.xaml?UserControl=LoginControl", UriKind.Relative));
        }
        /// <summary>
        /// Setting
        /// </summary>
        void btnSetting_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/Setting.xaml", UriKind.Relative));
        }
        /// <summary>
        /// About
        /// </summary>
        void btnAbout_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/LoadUserControl.xaml?UserControl=About", UriKind.Relative));
        }

        #region sync
        /// <summary>
        /// Sync
        /// </summary>
        private void Sync_Click(object sender, EventArgs e)
        {
            // The pivot is taken as LayoutRoot's second child. Its selected item's Name is used,
            // or its Header when Name is empty, and both are read here because controls cannot be
            // touched from the pool thread.
            Pivot pivot = LayoutRoot.Children[1] as Pivot;
            PivotItem item = pivot.SelectedItem as PivotItem;
            string piname = item.Name;
            string piheader = (string)item.Header;
            // Only WebException is caught in the worker; any other exception is not handled here.
            ThreadPool.QueueUserWorkItem(t =>
            {
                try
                {
                    if (piname != "")
                    {
                        IEnumerable<ReaderItem> ris = SyncHelper(piname);
                        UIAccessForSync(piname, ris);
                    }
                    else
                    {
                        IEnumerable<ReaderItem> ris = SyncHelper(piheader);
                        UIAccessForSync(piheader, ris);
                    }
                }
                catch (WebException) { }
                if (settings.Contains("OfflineMode"))
                {
                    bool offlineMode = (bool)settings["OfflineMode"];
                }
            });
        }
        /// <summary>
        /// Sync All
        /// </summary>
        private void SyncAll_Click(object sender, EventArgs e)
        {
            // The two lists are filled in step, so index i refers to the same pivot item in both.
            // A null Name is stored as "" so that the worker falls back to the header.
            Pivot pivot = LayoutRoot.Children[1] as Pivot;
            List<string> piname = new List<string>();
            List<string> piheader = new List<string>();
            foreach (PivotItem item in pivot.Items)
            {
                if (item.Name == null)
                {
                    piname.Add("");
                }
                else
                {
                    piname.Add(item.Name);
                }
                piheader.Add((string)item.Header);
            }
            ThreadPool.QueueUserWorkItem(t =>
            {
                for (int i = 0; i < piheader.Count; i++)
                {
                    // Each item has its own try block, so a WebException for one item does not
                    // stop the others.
                    try
                    {
                        if (piname[i] != "")
                        {
                            IEnumerable<ReaderItem> ris = SyncHelper(piname[i]);
                            UIAccessForSync(piname[i], ris);
                        }
                        else
                        {
                            IEnumerable<ReaderItem> ris = SyncHelper(piheader[i]);
                            UIAccessForSync(piheader[i], ris);
                        }
                    }
                    catch (WebException) { }
                }
                if (settings.Contains("OfflineMode"))
                {
                    bool offlineMode = (bool)settings["OfflineMode"];
                }
            });
        }

        private IEnumerable<ReaderItem> SyncHelper(string tagOrFeedName)
        {
            return null;//自动更新已被弃用
        }

        /// <summary>
        /// Runs on a worker thread. The list box is found and changed only through
        /// UIHelper.UIInvoke. Each item is inserted at index 0, so for ris A, B, C applied in order
        /// the list starts C, B, A.
        /// </summary>
        private void UIAccessForSync(string tagname, IEnumerable<ReaderItem> ris)
        {
            System.Windows.Controls.ListBox lb = null;
            // The hosted ListPage's list box, looked up on the UI thread that owns it.
            UIHelper.UIInvoke(() => lb = VTHelper.GetChildObject<System.Windows.Controls.ListBox>(ContentPanel, "lb"));
            foreach (ReaderItem ri in ris)
            {
                Action insert_listbox = () =>
                    {
                        lb.Items.Insert(0, ri);
                    };
                UIHelper.UIInvoke(insert_listbox);

            }
        }

        #endregion sync

        #region 离线模式
        /// <summary>
        /// 更新界面
        /// </summary>
        private void UpdateItemsStatus()
        {
            // Stops the indeterminate progress animation and stores the finish time, in Unix
            // seconds, under settings["unixstamp"].
            performanceProgressBar1.IsIndeterminate = false;
            settings["unixstamp"] = unix_timestamp();
        }

        public long unix_timestamp()
        {
            long unixTimestamp;
            DateTime dateValue = DateTime.UtcNow;
            // The UTC ticks elapsed since 1970-01-01 are divided by TicksPerSecond. Integer
            // division drops the fraction, so 1.7 seconds of ticks becomes 1.
            unixTimestamp = dateValue.Ticks - new DateTime(1970, 1, 1, 0, 0, 0).Ticks;
            unixTimestamp = unixTimestamp / TimeSpan.TicksPerSecond;
            return unixTimestamp;
        }
        #endregion
        /// <summary>
        /// tap an item
        /// </summary>
        private void lb_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Nothing happens unless the sender is a ListBox whose selected item is a ReaderItem.
            if (sender is System.Windows.Controls.ListBox)
            {
                System.Windows.Controls.ListBox lb = sender as System.Windows.Controls.ListBox;
                if (lb.SelectedItem is ReaderItem)
                {
                    ReaderItem ri = lb.SelectedItem as ReaderItem;
                    if (ri != null)
                    {
                        // A new browser control replaces the previous tap's on every tap; the page
                        // shows the HTML file written by ShowHtml.
                        if (web1 != null)
                        {
                            // The previous browser is taken out first so only one stays in
                            // ContentPanel.
                            ContentPanel.Children.Remove(web1);
                        }
                        web1 = new WebBrowser();
                        web1.CacheMode = new BitmapCache();
                        Microsoft.Phone.Controls.GestureListener myGestureListener = GestureService.GetGestureListener(web1);
                        myGestureListener.Flick += new EventHandler<FlickGestureEventArgs>(OnFlick);
                        // The base folder combines the stored UserName with the item's first tag,
                        // made filename-safe. settings["UserName"] must exist and ri.Tags must
                        // have at least one entry. ShowHtml writes into this same folder.
                        web1.Base = System.IO.Path.Combine((string)settings["UserName"], FileHelper.HttpFilenameReplace(ri.Tags[0], false));
                        ContentPanel.Children.Add(web1);
                        readeritemhtml = ri;
                        ShowHtml(ri);
                    }
                }
            }
        }
        /// <summary>
        /// Does nothing when the item or its Summary is null. Otherwise it sets the
        /// CreateHtmlHelper style statics before building the HTML, passes the result through
        /// CheckStr, and writes it into the folder named after the first tag. It then navigates
        /// web1, which lb_Tap must already have set, to the relative "default.html", resolved
        /// against web1.Base.
        /// </summary>
        private void ShowHtml(ReaderItem ri)
        {
            if (ri != null && ri.Summary != null)
            {
                CreateHtmlHelper.fontsize = fontsize;
                CreateHtmlHelper.bgcolorset = bgcolorset;
                CreateHtmlHelper.fontcolorset = fontcolorset;
                string htm = CreateHtmlHelper.CheckStr(CreateHtmlHelper.CreateHtmlStr(ri));
                FileHelper.WriteHtmlFromReaderItem(htm, FileHelper.HttpFilenameReplace(ri.Tags[0], false));
                web1.Navigate(new Uri("default.html", UriKind.Relative));
            }
        }
        private void OnFlick(object sender, FlickGestureEventArgs e)
        {
        }
        #endregion Event

        #region Backkeypress Event

        private void PhoneApplicationPage_BackKeyPress(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // An empty name is passed, so the lookup in ContentPanel presumably returns a ShowTags
            // by type. A null result leaves the back key to behave as usual.
            ShowTags taglist = VTHelper.GetChildObject<ShowTags>(ContentPanel, "");
            if (taglist != null && taglist.Visibility == Visibility.Visible)          
            {
                var transitionDownFadeOut = new SlideTransition { Mode = SlideTransitionMode.SlideDownFadeOut }.GetTransition(taglist);
                // The panel is collapsed and ListPage re-enabled only after the slide finishes, so
                // the animation stays visible.
                transitionDownFadeOut.Completed += (p, x) =>
                {
                    transitionDownFadeOut.Stop();
                    ListPage listpage = VTHelper.GetChildObject<ListPage>(ContentPanel, "");

                    taglist.Visibility = Visibility.Collapsed;
                    listpage.IsEnabled = true;
                };
                transitionDownFadeOut.Begin();
                // Cancel is set before the animation ends, because the page reads it as soon as
                // this handler returns. This keeps the page from navigating back.
                e.Cancel = true;
            }
        }
        #endregion


    }
}
#endregion
