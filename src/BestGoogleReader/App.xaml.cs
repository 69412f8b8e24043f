/*
 * Keeps app-wide static state: the auth token, language, offline and auto-update flags, the shared
 * view model and the current reader items. It also reacts to the phone lifecycle events. On
 * launch, and on reactivation after tombstoning, Init reloads these values from isolated storage
 * and sets the thread and resource culture. Frame setup has two steps: InitializePhoneApplication
 * creates the frame, and the first Navigated event makes it the RootVisual, so the splash screen
 * stays up until the first page is ready. There are also helpers for a scheduled background task,
 * a picture-download worker that pops a shared queue, and pruning a stored picture-URL list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.IsolatedStorage;
using System.Net.NetworkInformation;
using System.Resources;
using System.Threading;
using System.Windows;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Scheduler;
using Microsoft.Phone.Shell;
using Bridezo.Google;
using Bridezo.Google.Reader;

namespace BestGoogleReader
{
    public partial class App : Application
    {
        //图片下载队列
        Queue<PicUrl> m_queue = new Queue<PicUrl>();

        public object Details
        {
            get;
            set;
        }

        public string SID
        {
            get;
            set;
        }

        /// <summary>
        /// Backing field for ViewModel, filled on first read. Being static, it lasts across page
        /// navigation but not across a tombstone, when the process is restarted.
        /// </summary>
        private static MainViewModel viewModel = null;
        /// <summary>
        /// The single name under which the background task is added, found and removed.
        /// StartPeriodicTask and StopPeriodicTask must use the same value to see each other's
        /// registration.
        /// </summary>
        static string PERIODICTASKNAME = "backagent";

        /// <summary>
        /// Global token used to open sessions, such as in DownloadPicDoWork. It stays empty until
        /// Init finds an "Auth" entry in the stored settings.
        /// </summary>
        public static string Auth = "";

        /// <summary>
        /// Default language code, replaced by Init when a stored value exists. Any value containing
        /// "EN" selects en-US; anything else selects zh-CN.
        /// </summary>
        public static string GoogleRecommendationLang = "EN";
        /// <summary>
        /// Defaults used until Init finds the matching stored setting; a tombstone resets them here
        /// before Init runs again.
        /// </summary>
        public static bool OfflineMode = false;
        public static bool AutoUpdate = false;


        /// <summary>
        /// 以该对象传入下载大图的界面
        /// </summary>
        public static object userControl
        {
            get;
            set;
        }

        public static List<ReaderItem> readerList
        {
            get;
            set;
        }

        public static ReaderItem Detailsri
        {
            get;
            set;
        }

        /// <summary>
        /// 提供对电话应用程序的根框架的轻松访问。
        /// </summary>
        /// <returns>电话应用程序的根框架。</returns>
        public PhoneApplicationFrame RootFrame { get; private set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        public App()
        {
            // 全局处理未捕获的异常。
            UnhandledException += Application_UnhandledException;

            // 标准的 Silverlight 初始化
            InitializeComponent();

            // 特定于手机的初始化
            InitializePhoneApplication();

            // 显示在调试过程中图形分析特征。
            if (Debugger.IsAttached)
            {
                // 显示当前帧速率计数器。
                Application.Current.Host.Settings.EnableFrameRateCounter = true;

                // 通过禁用检测到闲置控制控制来防止在调试时应用程序进入非活动状态。
                // 在为生产而部署的应用程序中必须禁用用户空闲检测。
                PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Disabled;
            }

        }

        public static MainViewModel ViewModel
        {
            get
            {
                // Created lazily on first access and then reused for the rest of the process.
                if (viewModel == null)
                {
                    viewModel = new MainViewModel();

                }
                return viewModel;
            }
        }
       
        /// <summary>
        /// 获取或设置状态是否应保存
        /// </summary>
        public static bool IsTombstoning { get; set; }
        /// <summary>
        /// 在程序启动时运行的代码(例如，这将在首次创建应用程序时运行，
        /// 而在用户每次启动应用程序时都不运行)。 
        /// </summary>
        /// <param name="sender">启动的源。</param>
        /// <param name="e">有关启动请求和过程的详细信息。</param>
        private void Application_Launching(object sender, LaunchingEventArgs e)
        {
            // A fresh launch starts with default statics, so the saved settings must be loaded
            // before any page reads them.
            Init();
        }

        /// <summary>
        /// 当应用程序检入前台(如切换应用程序不执行任何操作)时运行的代码
        /// </summary>
        /// <param name="sender">激活的源。</param>
        /// <param name="e">有关激活请求和过程的详细信息。</param>
        private void Application_Activated(object sender, ActivatedEventArgs e)
        {
            // 确定是否保存状态
            if (e.IsApplicationInstancePreserved)
            {
                // A preserved instance still has all its statics in memory, so nothing is
                // reloaded.
                IsTombstoning = false; //导航而不加载 (全部数据仍在 Cache 中)
            }
            else
            {
                // The process was restarted from a tombstone and the statics are back at their
                // defaults. Setting this flag and calling Init restores the settings before pages
                // use them.
                IsTombstoning = true; //导航而且加载

                Init(); //加载数据

            }
        }

        /// <summary>
        /// 图片下载线程
        /// </summary>
        /// <param name="picurl"></param>
        private void DownloadPicDoWork(Object picurl)
        {
            // If the argument is not a PicUrl this gives null, and the next line then throws
            // inside the try, where the exception is caught.
            PicUrl updatepicurl = picurl as PicUrl;
            try
            {
                // Opens a session with the current global Auth, fetches the picture's response
                // stream and writes it to the picture's local path in isolated storage. Any
                // failure here is caught, so one bad picture does not end the worker.
                FileHelper.WritePicToIsoStorage(new GoogleSession(Auth).GetPicResponseStream(updatepicurl.picurl), updatepicurl.picLocalpath);

            }
            catch (Exception)
            {

            }
            finally
            {
                // Runs whether the download succeeded or failed, removing the entry at the head of
                // the queue. The lock is needed because several worker threads share m_queue.
                lock (m_queue)
                {
                    m_queue.Dequeue();
                }
            }
        }

        /// <summary>
        /// 当应用程序检入后台上执行任何位置 (如当用户时运行按后退按钮时)
        /// 的代码
        /// </summary>
        /// <param name="sender">检入操作的源。</param>
        /// <param name="e">有关检入请求和过程的详细信息。</param>
        private void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {
            // The phone state dictionary survives a tombstone, so DetailsPage.index can be read
            // back after reactivation.
            PhoneApplicationService.Current.State["Index"] = DetailsPage.index;
        }
        /// <summary>
        /// 保存设置
        /// </summary>
        /// <param name="sender">取消操作的源。</param>
        /// <param name="e">有关取消请求和过程的详细信息。</param>
        private void Application_Closing(object sender, ClosingEventArgs e)
        {
            //保存设置
            IsolatedStorageSettings.ApplicationSettings.Save();
        }

        /// <summary>
        /// 页面导航失败时执行的代码，其中如果发生导航失败
        /// 则导航将进行并出现异常
        /// </summary>
        /// <param name="sender">事件源。</param>
        /// <param name="e">有关导航失败的详细信息。</param>
        void RootFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            // Only breaks into an attached debugger; without one the failure is left as it is.
            if (Debugger.IsAttached)
            {
                Debugger.Break();
            }

        }

        /// <summary>
        /// 当引发未处理异常时运行的代码
        /// </summary>
        /// <param name="sender">事件源。</param>
        /// <param name="e">有关引发的异常的详细信息。</param>
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            // e.Handled is not set, so after the optional debugger break the exception stays
            // unhandled.
            if (Debugger.IsAttached)
            {
                Debugger.Break();
            }
        }

        #region 电话应用程序初始化
        /// <summary>
        /// Guard flag; InitializePhoneApplication returns at once when it is true, so the frame and
        /// its handlers are created only once.
        /// </summary>
        private bool phoneApplicationInitialized = false;

        /// <summary>
        /// 使用此方法添加对电话应用程序的初始化。避免任何其他初始化。
        /// 它不会将消息传输到 InitializeComponent
        /// </summary>
        private void InitializePhoneApplication()
        {
            if (phoneApplicationInitialized)
                return;
            // 创建框架但先不将其设置为 RootVisual；这将使
            // 闪屏屏幕保持活动状态，直至应用程序准备好进行
            // 呈现。

            RootFrame = new PhoneApplicationFrame();
            // RootVisual is not set here. CompleteInitializePhoneApplication sets it when the
            // first navigation finishes, which keeps the splash screen showing until then.
            RootFrame.Navigated += CompleteInitializePhoneApplication;

            // 处理导航故障
            RootFrame.NavigationFailed += RootFrame_NavigationFailed;

            // 确保我们不会再次初始化
            phoneApplicationInitialized = true;
        }

        /// <summary>
        /// 使用此方法添加对电话应用程序的初始化。
        /// </summary>
        /// <param name="sender">源。</param>
        /// <param name="e">事件参数。</param>
        private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e)
        {
            // 设置根可视对象以允许应用程序呈现
            if (RootVisual != RootFrame)
                RootVisual = RootFrame;
            // Unsubscribes so that later navigations do not repeat this setup.
            RootFrame.Navigated -= CompleteInitializePhoneApplication;
        }

        #endregion
        /// <summary>
        /// Copies each stored setting into its static field only when the key exists, so missing
        /// keys keep their current values. It then builds a culture from the language and applies
        /// it.
        /// </summary>
        private void Init()
        {
            IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;
            if (settings.Contains("GoogleRecommendationLang"))
            {
                GoogleRecommendationLang = (string)settings["GoogleRecommendationLang"];
            }
            if (settings.Contains("OfflineMode"))
            {
                OfflineMode = (bool)settings["OfflineMode"];
            }
            if (settings.Contains("AutoUpdate"))
            {
                AutoUpdate = (bool)settings["AutoUpdate"];
            }
            //因为load时没有页面实例，无法改Auth，所以只有采用global的auth供使用
            if(settings.Contains("Auth"))
                Auth = (string)settings["Auth"];

            // For example, "EN" gives en-US and "ZH" gives zh-CN. The test is Contains, so any
            // code that includes "EN" counts as English.
            System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo(GoogleRecommendationLang.Contains("EN") ? "en-US" : "zh-CN");
            System.Threading.Thread.CurrentThread.CurrentCulture = ci;
            System.Threading.Thread.CurrentThread.CurrentUICulture = ci;
            // Setting AppResource.Culture makes later resource lookups, such as the app bar menu
            // texts, use the chosen language. Init therefore has to run before those strings are
            // read.
            AppResource.Culture = ci;

        }

 

        /// <summary>
        /// Registers a ResourceIntensiveTask under PERIODICTASKNAME. Any existing registration is
        /// removed first, because adding a name that is already registered throws.
        /// </summary>
        private void StartPeriodicTask()
        {
            ResourceIntensiveTask expensiveTask = new ResourceIntensiveTask(PERIODICTASKNAME);
            expensiveTask.Description = "启动PeriodicTask";

            //If agent is already running, recurring task cannot be scheduled. 
            //So, remove existing agent and then start new agent.
            if (ScheduledActionService.Find(PERIODICTASKNAME) != null)
            {
                StopPeriodicTask();
            }
            try
            {
                //Add the task to the service  
                ScheduledActionService.Add(expensiveTask);
            }
            catch (InvalidOperationException exception)
            {
                // Only the disabled-by-user message produces a notice. Other
                // InvalidOperationExceptions are caught without action, and LaunchForTest below
                // still runs.
                if (exception.Message.Contains("BNS Error: The action is disabled"))
                {
                    MessageBox.Show("Background agents for this application have been disabled by the user.");
                }

            }
            //This launches your background agent for testing purpose. For real, scenario launch Agent from propoer interface/event.
            ScheduledActionService.LaunchForTest(PERIODICTASKNAME, TimeSpan.FromSeconds(0));
        }

        /// <summary>
        /// 停止 PeriodicTask
        /// </summary>
        private void StopPeriodicTask()
        {
            // Checks with Find first so that Remove is only called for a name that is registered.
            if (ScheduledActionService.Find(PERIODICTASKNAME) != null)
            {
                //Remove the the task to the service  
                ScheduledActionService.Remove(PERIODICTASKNAME);
            }
        }

        /// <summary>
        /// 没用到PicResource.lock  因为入口方法是UI thread进入，操作picsremove和listpicurl是Sgle thrd模式操作，不会有并行安全问题。
        ///</summary>
        private void RemoveListPicUrl()
        {
            // Subtracts the stored "picsremove" list from the stored "listpicurl" list, then
            // clears "picsremove". For example, listpicurl [a, b, c] with picsremove [b] ends as
            // [a, c] and []. Nothing changes unless both keys exist and are non-null.
            IsolatedStorageSettings isets = IsolatedStorageSettings.ApplicationSettings;
            if (isets.Contains("picsremove") && isets.Contains("listpicurl") && isets["picsremove"] != null && isets["listpicurl"] != null)
            {
                // Both lists are copied before editing, and the results are assigned back to the
                // same keys. The changes reach disk only when the settings are saved, as in
                // Application_Closing.
                List<PicUrl> listpicurl = new List<PicUrl>((List<PicUrl>)isets["listpicurl"]);
                List<PicUrl> picsremove = new List<PicUrl>((List<PicUrl>)isets["picsremove"]);
                if (picsremove != null && picsremove.Count > 0)
                {
                    foreach (PicUrl item in picsremove)
                    {
                        // List.Remove drops only the first element equal to the item. A value
                        // listed twice in listpicurl needs two matching entries in picsremove to
                        // disappear completely.
                        listpicurl.Remove(item);
                    }
                    picsremove.RemoveRange(0, picsremove.Count);
                }
                isets["picsremove"] = picsremove;
                isets["listpicurl"] = listpicurl;
            }
        }
    }
}
