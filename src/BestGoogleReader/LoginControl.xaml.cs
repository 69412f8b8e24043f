/*
 * Signs the user in from an email and password form. A submit with a password of at least four
 * characters starts an asynchronous ClientLogin request. The callback either shows the returned
 * error or pulls the Auth and SID tokens from the response. On success it saves the credentials
 * and token to settings and App, then navigates on depending on where the control is hosted.
 */
using System;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Bridezo.Google;

namespace BestGoogleReader
{
    public partial class LoginControl : UserControl
    {
        static string _auth;
        IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;
        
        public LoginControl()
        {
            InitializeComponent();
        }
        

        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            txtStatus.Visibility = System.Windows.Visibility.Visible;
            string account = txtEmail.Text;
            string passwd = txtPasswd.Password;
            // A password under four characters, such as "abc", is rejected before any request is
            // sent.
            if (txtPasswd.Password.Length < 4)
            {
                txtStatus.Text = AppResource.TooShorter;
                return;
            }

            // 解鎖
            ClientLogin.PostCallback passwordAuthCallback = new ClientLogin.PostCallback(GetLoginAuth_Callback);
            // The callback gets the raw response text, or text starting with "ErrorMessage:" when
            // the request failed.
            ClientLogin.PostRequest("reader", account, passwd, "YOUR_CLIENT_SOURCE", passwordAuthCallback);
            // The button stays disabled until the callback either re-enables it on error or
            // navigates away.
            btnApply.IsEnabled = false;
            performanceProgressBar1.IsIndeterminate = true;
            txtStatus.Text = AppResource.LoginPleaseWait;
        }

        private void GetLoginAuth_Callback(string responseData)
        {
            // 13 is the length of "ErrorMessage:", so only the message after the prefix is shown.
            if( responseData.StartsWith("ErrorMessage:"))
            {
                // The callback may arrive off the UI thread, so control updates are marshalled
                // through the Dispatcher.
                Dispatcher.BeginInvoke(() =>
                {
                    txtStatus.Visibility = System.Windows.Visibility.Visible;
                    txtStatus.Text = responseData.Substring(13);
                    performanceProgressBar1.IsIndeterminate = false;
                    btnApply.IsEnabled = true;
                });
                return;
            }
            string SID = "";
            try
            {
                // Each token runs up to the next whitespace. Result throws when its match failed,
                // which is how a missing key reaches the catch.
                _auth = new Regex("Auth=(?<auth>\\S+)").Match(responseData).Result("${auth}");
                SID = new Regex("SID=(?<sid>\\S+)").Match(responseData).Result("${sid}");
            }
            catch (Exception)
            {
                // No Auth or SID in the answer: a failed sign-in, not a token to save.
                GetLoginAuth_Callback("ErrorMessage:" + AppResource.LoginFailed);
                return;
            }

            // Reads and writes controls, so it also runs on the UI thread.
            Dispatcher.BeginInvoke(() =>
            {
                // navigate to mainpage
                settings["UserName"] = txtEmail.Text.Trim();
                // Saved trimmed so UserControl_Loaded can prefill both fields next time.
                settings["Passwd"] = txtPasswd.Password.Trim();
                settings["Auth"] = _auth;
                settings.Save();
                
                App app = Application.Current as App;
                // Auth is static on App, while SID is set on the running App instance.
                App.Auth = _auth;
                app.SID = SID;

                performanceProgressBar1.IsIndeterminate = false;
                // Walks up the visual tree. If a LoadUserControl hosts this form (the Account
                // menu), the frame goes to StartPage. Otherwise the form sits inside MainPage and
                // swaps its own content for the main pivot.
                LoadUserControl loadControl = VTHelper.GetParentObject<LoadUserControl>(this, "");
                if (loadControl != null)
                {
                    PhoneApplicationFrame frame = Application.Current.RootVisual as PhoneApplicationFrame;
                    frame.Navigate(new Uri("/StartPage.xaml", UriKind.RelativeOrAbsolute));
                }
                else
                {
                    this.Content = new MainPivotPage();
                }
            });
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // When "UserName" is present, "Passwd" is read too and is expected to exist, since
            // both are saved together.
            if (settings.Count >= 1)
            {
                if (settings.Contains("UserName"))
                {
                    txtEmail.Text = (string)settings["UserName"];
                    txtPasswd.Password = (string)settings["Passwd"];
                }
            }
        }
    }
}
