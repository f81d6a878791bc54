/*
 * Settings page with two actions, each confirmed by the user and each ending on the lock screen.
 * One clears the stored password so a new one must be entered; the other wipes the whole isolated
 * store along with the password.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.IO.IsolatedStorage;
using Microsoft.Phone.Controls;
using Microsoft.Phone;
namespace PrivatePhoto
{
    public partial class AppSettingPage : PhoneApplicationPage
    {
        private const string restWarning = "Reseting your app will result in removal of all app data stored including password. Data can not be restored. \n Do you want to continue?";
        private const string changePassword = "Change password will remove your previous password you must enter a new password. It could be any combination of 6 digits. \n Do you want to continue?";
        public AppSettingPage()
        {
            InitializeComponent();
        }
        //This method will be called to Reset the application
        private void btnResetApp_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxResult resOfMsgBox = MessageBox.Show("重置将导致应用程序包括密码在内的所有数据无法恢复  \n 您确定要继续?", "警告:", MessageBoxButton.OKCancel);
            if (resOfMsgBox == MessageBoxResult.OK)
            {
                ResetApplicationSettings();
            }
        }
        //This method will be called to remove the old password so a new one can be set
        private void btnChangePass_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxResult resOfMsgBox = MessageBox.Show("更改密码，将删除之前的密码。你需要输入新密码，可以为任意六位数. \n 您确定继续?", "警告:", MessageBoxButton.OKCancel);
            if (resOfMsgBox == MessageBoxResult.OK)
            {
                ChangePassword();
            }
        }
        private void ChangePassword()
        {
            string sVal;
            IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;
            // The password lives in application settings under the key "password". Whether or not
            // one existed, the user is sent to the lock screen.
            if (settings.TryGetValue<string>("password", out sVal))
            {
                settings.Remove("password");
                MessageBox.Show("密码删除成功. 正跳转登陆 页面");
                Navigation.GoToPage(this, ApplicationPages.LockScreen);
            }
            else
            {
                MessageBox.Show("您尚未设置密码. 正跳转登陆页面");
                Navigation.GoToPage(this, ApplicationPages.LockScreen);
            }
        }
        //This method WILL DELETE All SETTINGS and go back to the lock screen
        private void ResetApplicationSettings()
        {
            IsolatedStorageFile issiStoreFile = IsolatedStorageFile.GetUserStoreForApplication();
            // Removes the app's entire isolated store, albums included, and clears the cached
            // settings so none are saved back. The password key is then also removed through the
            // settings object before moving to the lock screen.
            issiStoreFile.Remove();
            issiStoreFile.Dispose();
            IsolatedStorageSettings.ApplicationSettings.Clear();

            RemovePassword();
            MessageBox.Show("应用程序已重设. 输入新密码以继续。");
            Navigation.GoToPage(this, ApplicationPages.LockScreen);
        }


        /// <summary>
        /// Uses the same key lookup as ChangePassword but shows nothing and does not navigate; a
        /// missing key is ignored.
        /// </summary>
        private void RemovePassword()
        {

            string sVal;
            IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;
            if (settings.TryGetValue<string>("password", out sVal))
            {
                settings.Remove("password");

            }
        }

    }
}
