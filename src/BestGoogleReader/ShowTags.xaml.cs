using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace BestGoogleReader
{
    /// <summary>
    /// 标签面板: ListPage 点击标题时显示在列表之上, 列出用户的标签, 点击打开该标签的列表.
    /// </summary>
    public partial class ShowTags : UserControl
    {
        IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;

        public ShowTags()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The tags are the folders under the UserName folder, as WhatsNew finds them; a
        /// subscription folder "url[title" shows its title and keeps its url in Tag.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            lbTags.Items.Clear();
            List<string> directories = FileHelper.GetDirectories((string)settings["UserName"]);
            if (directories == null)
                return;
            foreach (string directory in directories)
            {
                string[] array = directory.Split('[');
                TextBlock textBlock = new TextBlock();
                textBlock.Style = (Style)Application.Current.Resources["PhoneTextLargeStyle"];
                textBlock.Text = array.Length > 1 ? array[1] : directory;
                textBlock.Tag = array.Length > 1 ? array[0] : null;
                lbTags.Items.Add(textBlock);
            }
        }

        /// <summary>
        /// Opens the tapped list as WhatsNew.result_Tap does.
        /// </summary>
        private void lbTags_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            TextBlock textBlock = lbTags.SelectedItem as TextBlock;
            if (textBlock != null)
            {
                PhoneApplicationService.Current.State["title"] = textBlock.Text;
                PhoneApplicationService.Current.State["tag"] = textBlock.Tag;
                (Application.Current.RootVisual as PhoneApplicationFrame).Navigate(new Uri("/ShowList.xaml", UriKind.Relative));
            }
        }
    }
}
