using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;

namespace PrivatePhoto
{
    public partial class PanoramaPage : PhoneApplicationPage
    {
        const string restWarning = "Reseting your app will result in removal of all app data stored including password. Data can not be restored. \nDo you want to continue?";
        const string changePassword = "Change password will remove your previous password you must enter a new password. It could be any combination of 6 digits. \n Do you want to continue?";

        public PanoramaPage()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            if ((App.Current as App).IsAppReActivated)
            {
                Navigation.GoToPage(this, ApplicationPages.LockScreen);
                (App.Current as App).IsAppReActivated = false;
            }
        }

        #region ApplicationInfo

        private void btnReestApp_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxResult result = MessageBox.Show("重置应用程序将清除密码在内的所有数据，不可恢复 \n确定继续么?",
                                         "警告:",
                                         MessageBoxButton.OKCancel);
            if (result == MessageBoxResult.OK)
            {
                ResetApplicationSettings();
            }

        }

        private void btnResetPassword_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxResult result = MessageBox.Show(changePassword,
                                         "Warning:",
                                         MessageBoxButton.OKCancel);
            if (result == MessageBoxResult.OK)
            {
                ChangePassword();
            }
        }

        /// <summary>
        /// To clear pin nothing but clearing the isolatedstorage valriable which holds the PIN.  
        /// </summary>
        private void ChangePassword()
        {
            string passWord;
            IsolatedStorageSettings appSettings = IsolatedStorageSettings.ApplicationSettings;

            if (appSettings.TryGetValue<string>("password", out passWord))
            {
                appSettings.Remove("password");
                MessageBox.Show("密码已经移除，跳转登陆 页面");
                Navigation.GoToPage(this, ApplicationPages.LockScreen);
            }
            else
            {
                MessageBox.Show("已设置密码. 跳转登陆页面");
                Navigation.GoToPage(this, ApplicationPages.LockScreen);
            }
        }

        /// <summary>
        /// To let the application know that PIN is not set, so a new one has to be created to move on. 
        /// </summary>
        private void ResetApplicationSettings()
        {

            //to delete the files and to reset application settings other than PIN
            IsolatedStorageFile file = IsolatedStorageFile.GetUserStoreForApplication();
            file.Remove();
            file.Dispose();
            IsolatedStorageSettings.ApplicationSettings.Clear();

            RemovePassword();
            MessageBox.Show("程序已重置. 输入新密码以继续");
            Navigation.GoToPage(this, ApplicationPages.LockScreen);


        }

        private void RemovePassword()
        {
            string passWord;
            IsolatedStorageSettings appSettings = IsolatedStorageSettings.ApplicationSettings;

            if (appSettings.TryGetValue<string>("password", out passWord))
            {
                appSettings.Remove("password");
            }
        }


        #endregion

        #region Feedback_Tab

        private void btnReviewApp_Click(object sender, RoutedEventArgs e)
        {
            launchReview();
        }

        private void launchReview()
        {
            MarketplaceReviewTask reviewApp = new MarketplaceReviewTask();
            reviewApp.Show();
        }

        private void btnBug_Click(object sender, RoutedEventArgs e)
        {
            EmailComposeTask emailcomposer = new EmailComposeTask();
            emailcomposer.To = "SupportPrivatePhoto<support@privatephoto.example>";
            emailcomposer.Subject = "PrivatePhoto Bug Submission-";
            emailcomposer.Body = "Please remove this text and do not edit initial text of Subject";
            emailcomposer.Show();
        }

        private void btnFeature_Click(object sender, RoutedEventArgs e)
        {
            EmailComposeTask emailcomposer = new EmailComposeTask();
            emailcomposer.To = "SupportPrivatePhoto<support@privatephoto.example>";
            emailcomposer.Subject = "PrivatePhoto Feature Request-";
            emailcomposer.Body = "Please remove this text and do not edit initial text of Subject";
            emailcomposer.Show();
        }

        private void btnContactMe_Click(object sender, RoutedEventArgs e)
        {
            EmailComposeTask emailcomposer = new EmailComposeTask();
            emailcomposer.To = "App Developer<developer@privatephoto.example>";
            emailcomposer.Subject = "Contact Me:";
            emailcomposer.Body = "";
            emailcomposer.Show();
        }
        #endregion


    }
}
