/*
 * PIN lock page with an on-screen dialer that both sets up and checks a six-digit password kept in
 * IsolatedStorageSettings under "password". CheckSettings, run in the constructor, picks the mode:
 * a stored value means verify, none means first-launch setup. Digit buttons append to passBox and
 * raise passCount up to passLimit. The PasswordChanged handler acts once the count reaches the
 * limit. In setup, it captures the first entry and clears the box for a confirmation entry, then
 * saves a matching confirmation. In verify mode, a match leaves the page.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using System.Windows.Navigation;
using System.IO.IsolatedStorage;
using Microsoft.Phone.Tasks;
using Microsoft.Devices;
using System.ComponentModel;

namespace PrivatePhoto
{
    public partial class LockScreenMain : PhoneApplicationPage
    {
        /// <summary>
        /// The number of digits in a PIN; the digit buttons stop appending once passCount reaches
        /// it.
        /// </summary>
        readonly uint passLimit = 6;

        /// <summary>
        /// Holds the first setup entry, or the latest entry in verify mode.
        /// </summary>
        private string _password = "";
        /// <summary>
        /// Holds the second, confirming entry during setup.
        /// </summary>
        private string _confirmPassword = "";
        /// <summary>
        /// The stored password loaded by CheckSettings, compared against in verify mode.
        /// </summary>
        private string passwordFromSetttins = "";
        readonly private string _passHeading = "输入六位数密码";
        readonly private string _passConfirmHeading = "确认密码";
        /// <summary>
        /// Counts dialer digits. The digit, Back and ClearAll buttons keep it in step with the
        /// length of passBox.Password.
        /// </summary>
        private uint passCount = 0;

        /// <summary>
        /// True when no password is stored, which selects the two-entry setup flow.
        /// </summary>
        private bool IsFirstLaunch = true;
        private bool IsConfirmPassword = false;
        /// <summary>
        /// Flipped at the end of every PasswordChanged, including those raised by clearing the box,
        /// so it tracks the parity of events seen so far.
        /// </summary>
        private bool IsTextChangedTriggerTwice = false;

        private const string successfullSavePasswrodWarning = "Password saved successfully! \nIf you forget your password it can not be recovered and you need to reinstall this application in order to access it again. Your all data will be erased for your safety concerns";
        private const string restWarning = "This will reseting your app and that will result in loss of all application data stored. Data can not be restored. \nDo you want to continue?";

        /// <summary>
        /// The handler is wired and CheckSettings is run here, so the mode and title are set before
        /// the page is first shown.
        /// </summary>
        public LockScreenMain()
        {
            InitializeComponent();

            passBox.PasswordChanged += new RoutedEventHandler(passBox_PasswordChanged);
            
            CheckSettings();
            this.Loaded += LockScreenMain_Loaded;
        }

        /// <summary>
        /// Empties the back stack without cancelling, so the back press leaves the app instead of
        /// returning to the page that asked for the PIN.
        /// </summary>
        protected override void OnBackKeyPress(CancelEventArgs e)
        {
            while (NavigationService.CanGoBack)
                NavigationService.RemoveBackEntry();
        }

        private void LockScreenMain_Loaded(object sender, RoutedEventArgs e)
        {
            // Subscribed in Loaded because NavigationService is not yet available in the
            // constructor.
            NavigationService.Navigating += NavigationService_Navigating;
        }

        private void NavigationService_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            // Hides the dialer during any navigation away; OnNavigatedTo makes it visible again.
            grdDialer.Opacity = 0;
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            grdDialer.Opacity = 1;
        }

        void SaveSettings()
        {
            IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;
            // Writes the confirmed first entry; Save persists it immediately.
            settings["password"] = _password;
            settings.Save();
        }

        void CheckSettings()
        {
            IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;
            string storedPassword;
            // The presence of the key alone selects verify mode over setup.
            if(settings.TryGetValue("password", out storedPassword))
            {
                IsFirstLaunch = false;
                passwordFromSetttins = storedPassword;
                PageTitle.Text = "输入密码";
            }
            else
            {
                IsFirstLaunch = true;
                // Forgot is disabled in setup, since there is no password yet.
                btnForgetPasswrod.IsEnabled = false;
            }
            
        }

        private void ResetPassword()
        {
            IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;
            settings["password"] = _password;
            settings.Remove("password");
        }

        #region PasswordBox Event handler

        private void passBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // first time app launced
            if (passCount == passLimit && !IsConfirmPassword && IsFirstLaunch)
            {
               MessageBox.Show("现在确认密码");
                txtBlkPassBoxHeading.Text = _passConfirmHeading;
                _password = passBox.Password;
                passBox.Password = "";
                passCount = 0;
                IsConfirmPassword = true;
            }

            // when on confirm window
            if ((passCount >= passLimit) && IsConfirmPassword)
            {
                _confirmPassword = passBox.Password;
                passBox.Password = "";
                passCount = 0;
                if (VerifyPasswords())
                {
                    SaveSettings();
                    MessageBoxResult result = MessageBox.Show("密码保存成功 \n" +
                        "如果您忘记了密码，不能恢复，你需要重新安装此应用程序，以便再次访问它。为了您的安全关切，您的所有数据都将被 " +
                        "删除。", "警告", MessageBoxButton.OKCancel);
                    // After saving, return to the page that redirected here, or fall back to the
                    // album list.
                    if (this.NavigationService.CanGoBack)
                        this.NavigationService.GoBack();
                    else
                        this.GoToPage(ApplicationPages.PrivateAlbumsList);
                }
                else
                {
                    MessageBox.Show("密码不匹配");
                    // IsFirstLaunch is still true, so the next six digits restart setup; for
                    // example, 123456 followed by 123457 lands here.
                    IsConfirmPassword = false;
                    txtBlkPassBoxHeading.Text = _passHeading;
                }
                    
            }

            // Verify mode: the sixth digit compares the entry with the stored password.
            if (passCount == passLimit && !IsConfirmPassword && !IsFirstLaunch)
            {
                _password = passBox.Password;
                if (_password == passwordFromSetttins)
                {
                    if (this.NavigationService.CanGoBack)
                        this.NavigationService.GoBack();
                    else if (!IsTextChangedTriggerTwice)
                    {
                        MessageBox.Show("不能返回");
                        this.GoToPage(ApplicationPages.PrivateAlbumsList);
                    }
                }
                else
                {
                    MessageBox.Show("密码错误");
                    // A wrong PIN resets the count and the box, so the user retypes from empty.
                    passCount = 0;
                    passBox.Password = "";
                    IsConfirmPassword = false;
                    txtBlkPassBoxHeading.Text = _passHeading;
                }
            }
            IsTextChangedTriggerTwice = !IsTextChangedTriggerTwice;
        }

        /// <summary>
        /// Plain ordinal string equality of the two setup entries.
        /// </summary>
        private bool VerifyPasswords()
        {
            if (_password != _confirmPassword)
            {
                return false;
            }
            return true;
        }

        private void txtPassword_GotFocus(object sender, RoutedEventArgs e)
        {
            // The dialer is shown only while the password field has focus and is collapsed again
            // on LostFocus.
            grdDialer.Visibility = System.Windows.Visibility.Visible;
        }

        private void txtPassword_LostFocus(object sender, RoutedEventArgs e)
        {
            grdDialer.Visibility = System.Windows.Visibility.Collapsed;
        }

        #endregion

        #region Dialer keys

        private void btnDialer_1_Click(object sender, RoutedEventArgs e)
        {
            if (passCount < passLimit)
            {
                // Appending an int to a string uses its text form, so += 1 adds "1". The other
                // digit buttons differ only in the digit.
                passBox.Password += 1;
                passCount++;
            }
        }

        private void btnDialer_2_Click(object sender, RoutedEventArgs e)
        {
            if (passCount < passLimit)
            {
                passBox.Password += 2;
                passCount++;
            }
        }

        private void btnDialer_3_Click(object sender, RoutedEventArgs e)
        {
            if (passCount < passLimit)
            {
                passBox.Password += 3;
                passCount++;
            }
        }

        private void btnDialer_4_Click(object sender, RoutedEventArgs e)
        {
            if (passCount < passLimit)
            {
                passBox.Password += 4;
                passCount++;
            }
        }

        private void btnDialer_5_Click(object sender, RoutedEventArgs e)
        {
            if (passCount < passLimit)
            {
                passBox.Password += 5;
                passCount++;
            }
        }

        private void btnDialer_6_Click(object sender, RoutedEventArgs e)
        {
            if (passCount < passLimit)
            {
                passBox.Password += 6;
                passCount++;
            }
        }

        private void btnDialer_7_Click(object sender, RoutedEventArgs e)
        {
            if (passCount < passLimit)
            {
                passBox.Password += 7;
                passCount++;
            }
        }

        private void btnDialer_8_Click(object sender, RoutedEventArgs e)
        {
            if (passCount < passLimit)
            {
                passBox.Password += 8;
                passCount++;
            }
        }

        private void btnDialer_9_Click(object sender, RoutedEventArgs e)
        {
            if (passCount < passLimit)
            {
                passBox.Password += 9;
                passCount++;
            }
        }

        private void btnDialer_ClearAll_Click(object sender, RoutedEventArgs e)
        {
            // Empties the box and the counter together so they stay in step.
            passBox.Password = "";
            passCount = 0;
        }

        private void btnDialer_0_Click(object sender, RoutedEventArgs e)
        {
            if (passCount < passLimit)
            {
                passBox.Password += 0;
                passCount++;
            }
        }

        private void btnDialer_Back_Click(object sender, RoutedEventArgs e)
        {
            int passLength = passBox.Password.Length;
            // Returning on an empty box keeps passCount from dropping below zero here.
            if (passLength == 0)
                return;
            passBox.Password = passBox.Password.Substring(0, passLength - 1);
            passCount--;
        }

        #endregion

        private void txtBox_KeyUp(object sender, KeyEventArgs e)
        {
        }

        private void ForgetButton_Click(object sender, RoutedEventArgs e)
        {
            // Only opens an email draft; no page state or stored password changes.
            ComposeEmail();
        }

        private void ResetApplicationSettings()
        {

            // Removes the whole isolated store, then the password key, then returns the page to
            // setup mode. Any exception skips the remaining steps silently.
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                try
                {
                    store.Remove();
                    RemovePassword();
                    MessageBox.Show("应用程序以重置，请输入新密码以继续");
                    ResetThisPage();
                    // Re-reading settings after removal puts the page into first-launch setup.
                    CheckSettings();
                }
                catch (Exception)
                {
                }
            }

        }


        private void RemovePassword()
        {
            IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;
            try
            {
                string value;
                // The key is removed only if present; errors are ignored.
                if (settings.TryGetValue("password", out value))
                {
                    settings.Remove("password");
                }
            }
            catch (Exception)
            {
            }
        }


        private void ResetThisPage()
        {
            passCount = 0;
            _password = "";
            _confirmPassword = "";
            passwordFromSetttins = "";
            IsConfirmPassword = false;
            // IsFirstLaunch true means the next six digits start a new setup.
            IsFirstLaunch = true;
            IsTextChangedTriggerTwice = false;
            PageTitle.Text = "login setup";
            
        }


        private void ComposeEmail()
        {
            EmailComposeTask emailComposeTask = new EmailComposeTask();

            emailComposeTask.To = "SupportPrivatePhoto<support@mail.example>";
            emailComposeTask.Subject = "忘记密码-";
            emailComposeTask.Body = "遗失密码，提供帮助";

            // Show hands the prepared message to the system mail composer; the user sends it from
            // there.
            emailComposeTask.Show();
        }

    }
}
