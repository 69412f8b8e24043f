/*
 * Settings page that ties toggle switches and language radio buttons to isolated-storage
 * application settings and offers a cache clear. On load it builds the app bar, restores the
 * toggles from stored values, selects a language from the resource culture, and records that
 * selection in transient page state. Lang_Choose compares against that record to detect a real
 * language switch. The handlers write to the in-memory settings dictionary, and the Save button
 * calls Save to persist them.
 */
using System;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.Threading;
using System.Globalization;


namespace BestGoogleReader
{
    public partial class Setting : PhoneApplicationPage
    {
        IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;

        public Setting() // 应用程序设置
        {
         

            InitializeComponent();
        }
        private void tsOfflineMode_Checked(object sender, RoutedEventArgs e) //离线阅读
        {

            // The nullable bool from IsChecked is stored as is; the load handler casts it back to
            // bool.
            settings["OfflineMode"] = tsOfflineMode.IsChecked;
        }

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e) //页面初始化
        {
            CreateSettingApplicationBar();

            if (settings.Contains("OfflineMode"))
            {
                tsOfflineMode.IsChecked = (bool)settings["OfflineMode"];
            }

            if (settings.Contains("IsSystemColor"))
            {
                tsSystemColor.IsChecked = (bool)settings["IsSystemColor"];
            }


            // Any culture name containing zh-CN selects the Chinese button; every other culture,
            // en-US included, selects English.
            if (AppResource.Culture.ToString().Contains("zh-CN"))
                radioButton2.IsChecked = true;
            else
                radioButton1.IsChecked = true;

            // Kept so Lang_Choose can tell whether the user actually changed the language rather
            // than re-checking the same button.
            PhoneApplicationService.Current.State["radio2checked"] = radioButton2.IsChecked.Value;

        }

        private void btnClearLocalStorage_Click(object sender, RoutedEventArgs e) //清理缓存
        {
            FileHelper.ClearIsoStorage();
        }

        private void tsSystemColor_Checked(object sender, RoutedEventArgs e) //系统色或自定义色改变
        {

            settings["IsSystemColor"] = tsSystemColor.IsChecked;

        }


        
        private void Lang_Choose(object sender, RoutedEventArgs e)
        {

            if (PhoneApplicationService.Current.State.ContainsKey("radio2checked"))
            {


                bool radio2checked = (bool)PhoneApplicationService.Current.State["radio2checked"];

                // On a switch, the recommendation text from the still-active culture is kept under
                // OldGoogleRecommendation before the culture changes below.
                if (radio2checked != radioButton2.IsChecked)
                {
                    settings["OldGoogleRecommendation"] = AppResource.GoogleRecommendation;
                }


            }



            if (radioButton1 != null && radioButton1.IsChecked == true)
            {

                Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");

                settings["GoogleRecommendationLang"] = "EN";


            }
            else if (radioButton2 != null && radioButton2.IsChecked == true)
            {

                Thread.CurrentThread.CurrentCulture = new CultureInfo("zh-CN");

                Thread.CurrentThread.CurrentUICulture = new CultureInfo("zh-CN");
                settings["GoogleRecommendationLang"] = "CN";

            }


            // Rebuilds the resource culture from the thread culture just set, for example zh-CN,
            // so AppResource lookups return strings in the chosen language.
            AppResource.Culture = new CultureInfo(CultureInfo.CurrentCulture.Name);


            // Updates the record so the next switch is compared with this choice, not the one from
            // page load.
            PhoneApplicationService.Current.State["radio2checked"] = radioButton2.IsChecked.Value;



        }


        public void CreateSettingApplicationBar() //创建菜单项
        { 
            // A new bar replaces any earlier one on each Loaded, so the Save button is never added
            // twice.
            ApplicationBar = new ApplicationBar();
       
            ApplicationBar.Mode = ApplicationBarMode.Default;
            ApplicationBar.Opacity = 0.5;
            ApplicationBar.IsVisible = true;
            ApplicationBar.IsMenuEnabled = false;

            ApplicationBarIconButton iconbtnSave = new ApplicationBarIconButton();
            iconbtnSave.IconUri = new Uri("/icons/appbar.save.rest.png", UriKind.Relative);
            iconbtnSave.Text = AppResource.Save;
            iconbtnSave.Click += new EventHandler(iconbtnSave_Click);
            ApplicationBar.Buttons.Add(iconbtnSave);
        }

        private void iconbtnSave_Click(object sender, EventArgs e)//创建菜单项Save - 保存设置
        {
            // Persists every value the handlers wrote, including the language code and the old
            // recommendation text.
            settings.Save();
        }
    }
}
