/*
 * Shows one reader list, which can be recommendations, a feed or a tag. The list is chosen by the
 * title and tag left in the phone application state and is filled first from the isolated-storage
 * cache, then from the reader service. DoShowList clears the ListBox and queues DoWork on the
 * thread pool. DoWork sends every list change through UIHelper.UIInvoke, which blocks the worker
 * until the UI thread has run the change. Fetched items are saved, inserted at the top, and the
 * top one gets the Id "IsFirstOne", which ListTemplateSelector maps to TopStyle. In offline mode,
 * pictures download on extra threads, and UpdateItemsStatus then stores a new stamp.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Windows.Input;
using Microsoft.Phone.Shell;
using Bridezo.Google.Reader;
using Bridezo.Google;
using System.Net;
using System.Windows.Resources;
using MetroInMotionUtils;

namespace BestGoogleReader
{
    /// <summary>
    /// 显示列表的公共页面
    /// </summary>
    public partial class ListPage : UserControl
    {
        /// <summary>
        /// This is the most picture downloads DownloadPic lets run at once, counted by the entries
        /// in m_queue.
        /// </summary>
        private const int ThreadThreshold = 10;
        private ItemFlyInAndOutAnimations _flyOutAnimation = new ItemFlyInAndOutAnimations();
        private IsolatedStorageSettings settings = System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings;
        /// <summary>
        /// Collects the picture URLs returned when items are saved. Entries stay here across passes
        /// until DownloadPic hands them to download threads.
        /// </summary>
        private List<PicUrl> listpicurl = new List<PicUrl>();
        /// <summary>
        /// Used as a counter of downloads in flight and locked on itself. DownloadPic enqueues one
        /// entry before it starts each thread, and DownloadPicDoWork dequeues one entry in its
        /// finally block.
        /// </summary>
        Queue<PicUrl> m_queue = new Queue<PicUrl>();
        private ReaderService readerService;
        /// <summary>
        /// This list's stamp, read in InitListPage; 0 when the settings hold no stamp for it.
        /// </summary>
        private long unixstamp;
        /// <summary>
        /// Set once the auto-update refresh has been queued, so it runs once per page.
        /// </summary>
        private bool autoUpdated;
        /// <summary>
        /// Holds the pictures handed out during the current DownloadPic pass. Each DownloadPic call
        /// replaces it with a new list.
        /// </summary>
        private List<PicUrl> picsremove;

        private string title;
        private string suburl;

        public ListPage()
        {
            InitializeComponent();
            InitListPage();
        }

        /// <summary>
        /// Must run on the UI thread because it writes txtTitle. All fields are set before
        /// DoShowList, since the worker reads them.
        /// </summary>
        public void InitListPage()
        {
            txtTitle.Text = (string)PhoneApplicationService.Current.State["title"];
            txtTitle.Tag = PhoneApplicationService.Current.State["tag"];
            title = txtTitle.Text;
            if (txtTitle.Tag != null)
            {
                suburl = (string)txtTitle.Tag;
            }
            // With no title, the stamp key is the tag plus "unixstamp"; otherwise it is the title
            // plus that suffix, so a title "News" reads "Newsunixstamp". UpdateItemsStatus writes
            // the same keys.
            if (title == null)
            {
                if (settings.Contains(txtTitle.Tag + "unixstamp"))
                    unixstamp = (long)settings[txtTitle.Tag + "unixstamp"];
            }
            else
            {
                if (settings.Contains(title + "unixstamp"))
                    unixstamp = (long)settings[title + "unixstamp"];
            }
            // Expects the settings to hold "UserName". The same value names the cache folder in
            // ReadIsoStorageHelper.
            readerService = new ReaderService((string)settings["UserName"]);
            MetroInMotion.SetTilt(txtTitle, 4.0);

            DoShowList();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Running through the dispatcher starts the fly-in on a later UI turn instead of
            // inside the Loaded handler.
            Dispatcher.BeginInvoke(() =>
            {
                _flyOutAnimation.ItemFlyIn();
            });
        }

        private void DoShowList()
        {
            // Clearing happens on the UI thread before the worker is queued, so the worker's
            // inserts always start from an empty list.
            lb.Items.Clear();
            ThreadPool.QueueUserWorkItem(new WaitCallback(DoWork));
        }

        /// <summary>
        /// 线程回调方法
        /// </summary>
        /// <param name="t"></param>
        private void DoWork(object t)
        {
            IEnumerable<ReaderItem> readeritems = null;
            UIHelper.UIInvoke(new Action(() =>
                              performanceProgressBar1.IsIndeterminate = true));

            // This first cache read asks for 20 items. The second read below passes -1, and
            // FileHelper gives each count its meaning.
            ReadIsoStorageHelper(out readeritems, 20);
            List<ReaderItem> ris = null;
            UIHelper.UIInvoke(new Action(
                () =>
                {
                    if (readeritems != null)
                    {
                        // ris copies the first read before the next line reassigns readeritems.
                        // That reassignment is still visible to the worker after UIInvoke returns.
                        ris = new List<ReaderItem>(readeritems);
                        //把之前缓存的读过的文件去掉，不在UI面板上显示
                        ReadIsoStorageHelper(out readeritems, -1);
                        var aftercache = new List<ReaderItem>(readeritems);
                        // Inserting each item at index 0 reverses the order. In the other branch,
                        // items share aftercache[0]'s date are skipped, then that item goes on top
                        // with the marker. For example, dates A, B, C with aftercache[0] at B give
                        // C, A, and then the marked B row above them.
                        if (aftercache.Count == 0)
                        {
                            for (int i = 0; i < ris.Count; i++)
                            {
                                lb.Items.Insert(0, ris[i]);
                            }
                        }
                        else
                        {
                            for (int i = 0; i < ris.Count; i++)
                            {
                                if (ris[i].PublishDate != aftercache[0].PublishDate)
                                {
                                    lb.Items.Insert(0, ris[i]);
                                }
                            }
                            aftercache[0].Id = "IsFirstOne";
                            lb.Items.Insert(0, aftercache[0]);
                        }
                    }
                }));
            try
            {
                // readeritems now holds the second cache read, or null if the first read gave
                // nothing. With a cache and a stamp above 1, the stamp goes out as "ot" together
                // with "r"="o". Otherwise a plain fetch is made, which asks for 20 items in the
                // recommendations case.
                if (readeritems != null && unixstamp > 1)
                {
                    // The source follows the same order as in ReadIsoStorageHelper: no title or a
                    // recommendations title, then a feed when suburl is set, then a tag.
                    if (title == null || title.Contains(AppResource.GoogleRecommendation))
                        readeritems = readerService.GetPopTopicItems(App.GoogleRecommendationLang, new GoogleParameter("ot", unixstamp + ""), new GoogleParameter("r", "o"));
                    else if (suburl != null)
                        readeritems = readerService.GetFeedContent(suburl, new GoogleParameter("ot", unixstamp + ""), new GoogleParameter("r", "o"));
                    else
                        readeritems = readerService.GetTagItems(title, new GoogleParameter("ot", unixstamp + ""), new GoogleParameter("r", "o"));
                }
                else
                {
                    if (title == null || title.Contains(AppResource.GoogleRecommendation))
                        readeritems = readerService.GetPopTopicItems(App.GoogleRecommendationLang, 20);
                    else if (suburl != null)
                        readeritems = readerService.GetFeedContent(suburl);
                    else
                        readeritems = readerService.GetTagItems(title);
                }
            }
            catch (WebException exception)
            {
                // Only a WebException is caught here. It stops the progress bar and ends the pass
                // without saving a new stamp, so the cached rows remain.
                UIHelper.UIInvoke(new Action(() =>
                    performanceProgressBar1.IsIndeterminate = false));
                return;
            }
            ris = new List<ReaderItem>(readeritems);
            // Sorting oldest first means that inserting each item at index 0 leaves the newest on
            // top. Dates 1, 3, 2 sort to 1, 2, 3 and display as 3, 2, 1.
            ris.Sort((p1, p2) => Comparer<DateTimeOffset>.Default.Compare(p1.PublishDate, p2.PublishDate));
            UIHelper.UIInvoke(new Action(
               () =>
               {
                   // Before new items go on top, the old marker row (if the cache gave one) loses
                   // its special style by being taken out and reinserted, which makes the selector
                   // pick the template again.
                   if (ris.Count > 0 && unixstamp > 1 && lb.Items.Count > 0)
                   {
                       //把缓存的原本FirstOne索引的元素恢复为普通样式
                       ReaderItem ri_first = lb.Items[0] as ReaderItem;
                       lb.Items.RemoveAt(0);
                       ri_first.Id = "0";
                       lb.Items.Insert(0, ri_first);
                   }
               }));
            foreach (ReaderItem ri in ris)
            {
                // An item with no tags gets the folder name for recommendations or for its feed,
                // so it is saved where ReadIsoStorageHelper will read it. A tag list adds no tag.
                if (ri.Tags.Count == 0)
                {
                    if (title == null || title.Contains(AppResource.GoogleRecommendation))
                    {
                        ri.Tags.Add(AppResource.GoogleRecommendation);
                    }
                    else if (suburl != null)
                    {
                        // "suburl[title" matches the folder name ReadIsoStorageHelper reads for a
                        // feed.
                        ri.Tags.Add(suburl + "[" + title);
                    }
                }
                //保存到隔离存储; 离线模式下返回的图片由 DownloadPic 下载
                List<PicUrl> pics = FileHelper.SaveXmlToIsoStorage(ri, App.OfflineMode);
                // A null return adds nothing. The URLs wait here until DownloadPic runs in offline
                // mode.
                if (pics != null)
                    listpicurl.AddRange(pics);
                // Each item gets its own blocking UI call, so the list grows one row at a time
                // while the worker waits.
                UIHelper.UIInvoke(new Action(
                   () =>
                   {
                       //插入到列表第一行
                       lb.Items.Insert(0, ri);
                   }));
            }
            UIHelper.UIInvoke(new Action(
               () =>
               {
                   //列表的第一行要加一特殊的标识
                   if (ris.Count > 0 && unixstamp > 1)
                   {
                       // This uses the same test as the block that cleared the old marker, so the
                       // marker moves from the former top row to the newest fetched item. Removing
                       // and reinserting the row makes its template be chosen again.
                       ReaderItem ri_first = lb.Items[0] as ReaderItem;
                       lb.Items.RemoveAt(0);
                       ri_first.Id = "IsFirstOne";
                       lb.Items.Insert(0, ri_first);
                   }
               }));
            if (App.OfflineMode)
            {
                // DownloadPic only queues its own worker and returns at once.
                DownloadPic();
            }
            UIHelper.UIInvoke(new Action(
           () =>
           {
               //自动刷新开启，刷新
               if (App.AutoUpdate && !autoUpdated)
               {
                   // SyncAll_Click calls DoShowList, which queues DoWork again; only the first pass
                   // starts another, or each pass would start the next.
                   autoUpdated = true;
                   SyncAll_Click(null, null);
               }
               // Runs at the end of every pass, including the first pass that just queued another
               // refresh.
               UpdateItemsStatus();
           }));
        }

        #region helper方法出来的

        /// <summary>
        /// Must run on the UI thread. When items arrived and the stamp is above 1, it takes the top
        /// row out and sets its Id to "IsFirstOne" or "0". Putting the row back in makes the
        /// selector choose its template again.
        /// </summary>
        private void ChangeTheFirstOneStyle(List<ReaderItem> ris, bool IsFirstOne)
        {
            if (ris.Count > 0 && unixstamp > 1)
            {
                ReaderItem ri_first = lb.Items[0] as ReaderItem;
                lb.Items.RemoveAt(0);
                if (IsFirstOne)
                {
                    ri_first.Id = "IsFirstOne";
                }
                else
                {
                    ri_first.Id = "0";
                }
                lb.Items.Insert(0, ri_first);
            }
        }
        private void ReadIsoStorageHelper(out IEnumerable<ReaderItem> readeritems, int count)
        {
            if (title == null || title.Contains(AppResource.GoogleRecommendation))
            {
                readeritems = FileHelper.ReadIsoStorage("\\" + (string)settings["UserName"]
                + "\\" + AppResource.GoogleRecommendation + "\\", count);
            }
            else if (suburl != null)
            {
                readeritems = FileHelper.ReadIsoStorage("\\" + (string)settings["UserName"]
                + "\\" + suburl + "[" + title + "\\", count);
            }
            else
            {
                readeritems = FileHelper.ReadIsoStorage("\\" + (string)settings["UserName"]
                + "\\" + title + "\\", count);
            }
        }

        private void DownloadPic()
        {
            // This runs on the calling thread, before the worker starts, so each pass begins with
            // an empty handed-out list.
            picsremove = new List<PicUrl>();

            ThreadPool.QueueUserWorkItem((t) =>
            {
                // Walks from the end; each picture gets its own thread once fewer than ThreadThreshold
                // are in flight, polling every millisecond until a slot frees.
                for (int i = listpicurl.Count - 1; i >= 0; i--)
                {
                    // The growing list is also written to settings under "picsremove". It is
                    // stored only when UpdateItemsStatus later calls settings.Save.
                    picsremove.Add(listpicurl[i]);

                    settings["picsremove"] = picsremove;

                    while (true)
                    {
                        lock (m_queue)
                        {
                            if (m_queue.Count < ThreadThreshold)
                            {
                                m_queue.Enqueue(listpicurl[i]);
                                Thread t1 = new Thread(new ParameterizedThreadStart(DownloadPicDoWork));
                                // count receives the picture's index in listpicurl just before its
                                // thread starts.
                                listpicurl[i].count = i;
                                t1.Start(listpicurl[i]);
                                break;
                            }
                        }
                        System.Threading.Thread.Sleep(1);
                    }
                }
                // This runs once every picture has been handed to a thread, and does not wait for
                // the downloads to finish. Handed-out pictures leave listpicurl, so a later pass
                // does not start them again.
                foreach (var item in picsremove)
                {
                    listpicurl.Remove(item);
                }

                if (picsremove.Count > 0)
                    picsremove.RemoveRange(0, picsremove.Count);

                Thread.Sleep(500);
                UIHelper.UIInvoke(new Action(() =>
                {

                    UpdateItemsStatus();
                }));
            });
        }

        /// <summary>
        /// Each call runs on its own thread with a new session built from App.Auth. Any exception
        /// is swallowed. The finally block always frees one slot in m_queue, so a failed download
        /// never holds up the loop in DownloadPic.
        /// </summary>
        private void DownloadPicDoWork(object picurl)
        {
            PicUrl url = picurl as PicUrl;
            try
            {
                UIHelper.UIInvoke(new Action(() =>
                {
                }));
                var google = new Bridezo.Google.GoogleSession(App.Auth);
                System.IO.Stream picstream = google.GetPicResponseStream(url.picurl);
                FileHelper.WritePicToIsoStorage(picstream, url.picLocalpath);
            }
            catch (Exception ex)
            {
                UIHelper.UIInvoke(new Action(() =>
                {
                }));

            }

            finally
            {
                lock (m_queue)
                {
                    m_queue.Dequeue();
                }
            }
        }

        /// <summary>
        /// Must run on the UI thread because it reads txtTitle. The stamp is seconds from
        /// UIHelper.unix_timestamp(DateTime.Now), saved under the key InitListPage reads. The next
        /// DoWork pass sends it as "ot".
        /// </summary>
        private void UpdateItemsStatus()
        {
            performanceProgressBar1.IsIndeterminate = false;

            if (title == null)
                settings[txtTitle.Tag + "unixstamp"] =
                    UIHelper.unix_timestamp(DateTime.Now);
            else
                settings[txtTitle.Text + "unixstamp"] =
                    UIHelper.unix_timestamp(DateTime.Now);
            settings.Save();
        }
        #endregion

        /// <summary>
        /// Marks the tapped item read by adding "IsReaded" and saving it. The marked row is saved
        /// with Id "0", so the stored copy carries no marker, and then "IsFirstOne" is restored for
        /// the row on screen. After the title flies out, the whole list and the selected index go
        /// into the application state for DetailsPage.
        /// </summary>
        private void lb_Tap(object sender, GestureEventArgs e)
        {
            var lb = sender as ListBox;
            if (lb != null)
            {
                var ri = lb.SelectedItem as ReaderItem;
                if (ri != null)
                {
                    //表示已读过了
                    ri.Tags.Add("IsReaded");
                    //保存之前改为0.存储在隔离存储
                    if (ri.Id == "IsFirstOne")
                    {
                        ri.Id = "0";
                        FileHelper.SaveXmlToIsoStorage(ri, App.OfflineMode);
                        ri.Id = "IsFirstOne";

                    }
                    else
                    {
                        FileHelper.SaveXmlToIsoStorage(ri, App.OfflineMode);
                    }
                    FrameworkElement container = lb.ItemContainerGenerator.ContainerFromItem(lb.SelectedItem) as FrameworkElement;
                    TextBlock txtItemTitle = VTHelper.GetChildObject<TextBlock>(container, "txtItemTitle");
                    Grid MainGrid = VTHelper.GetChildObject<Grid>(container, "");
                    // The row is dimmed to half opacity to show it has been read, even before
                    // navigation starts.
                    MainGrid.Opacity = 0.5;
                    if (txtItemTitle != null)
                        _flyOutAnimation.ItemFlyOut(txtItemTitle, () =>
                         {
                             var frame = Application.Current.RootVisual as Microsoft.Phone.Controls.PhoneApplicationFrame;
                             PhoneApplicationService.Current.State["readerList"] = lb.Items.Cast<ReaderItem>().ToList();
                             PhoneApplicationService.Current.State["Index"] = lb.SelectedIndex;
                             frame.Navigate(new Uri("/DetailsPage.xaml", UriKind.Relative));
                         });
                }
            }


        }

        /// <summary>
        /// Disables this list and shows the ShowTags panel in the parent ShowList's ContentPanel.
        /// It reuses an existing panel, or adds a new one if none is there.
        /// </summary>
        private void txtTitle_Tap(object sender, GestureEventArgs e)
        {
            var sl = VTHelper.GetParentObject<ShowList>(this, "");
            var st = VTHelper.GetChildObject<ShowTags>(sl.ContentPanel, "");
            IsEnabled = false;
            if (st != null)
            {
                st.Visibility = Visibility.Visible;
            }
            else
            {
                st = new ShowTags();
                sl.ContentPanel.Children.Add(st);
            }
        }

        /// <summary>
        /// DoWork calls this with null arguments, which are not read. It simply starts a new pass.
        /// </summary>
        private void SyncAll_Click(object sender, EventArgs e)
        {
            DoShowList();

        }

        private IEnumerable<ReaderItem> SyncHelper(string tagOrFeedName)
        {
            return null;
        }

        /// <summary>
        /// Each item is inserted at index 0 in its own UI call, so the last item of ris ends up on
        /// top.
        /// </summary>
        private void UIAccessForSync(string tagname, IEnumerable<ReaderItem> ris)
        {
            ListBox lb = this.lb;
            foreach (ReaderItem ri in ris)
            {
                UIHelper.UIInvoke(new Action(
                  () =>
                  {
                      //插入到列表第一行
                      lb.Items.Insert(0, ri);
                  }));
            }
        }

    }

    /// <summary>
    /// Only a ReaderItem whose Id is "IsFirstOne" gets TopStyle; null and all other content get
    /// Normal. The choice is made only when Content changes, so changing an Id on a row already
    /// shown does not restyle it, which is why rows are taken out and put back in.
    /// </summary>
    public class ListTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// 不替代元素的索引为0
        /// </summary>
        public DataTemplate TopStyle { get; set; } //已经存储的文件中第一个读过的
        public DataTemplate Normal { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            ReaderItem ri = item as ReaderItem;
            if (ri != null && ri.Id == "IsFirstOne")
            {
                return TopStyle;
            }
            else
                return Normal;
        }
    }
}
