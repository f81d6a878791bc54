/*
 * Page where the user types a new private album name; Done or Enter creates a folder of that name
 * through IsolatedStorageHelper, then returns to the previous page or the album list. Every
 * TextChanged strips an invalid file-name character and enables Done only while the text is
 * non-empty. If the app has just been launched or reactivated, OnNavigatedTo first redirects to
 * the lock screen and clears the app-wide flag.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using System.Windows.Shapes;
using Microsoft.Phone.Controls;
using System.IO;
using System.IO.IsolatedStorage;
using PrivatePhoto.Resources;

namespace PrivatePhoto.Pages
{
    public partial class AddNewAlbumPage : PhoneApplicationPage
    {
        /// <summary>
        /// Filled once in the constructor from Path.GetInvalidFileNameChars and read by the
        /// TextChanged filter.
        /// </summary>
        char[] invalidChars;
        
        public AddNewAlbumPage()
        {
            InitializeComponent();
            invalidChars = System.IO.Path.GetInvalidFileNameChars();
            this.Loaded+=AddNewAlbumPage_Loaded;
            txtBoxAlbName.TextChanged += new TextChangedEventHandler(txtBoxAlbName_TextChanged);
            // With AcceptsReturn off, Enter does not insert a newline, so KeyDown can treat it as
            // submit.
            txtBoxAlbName.AcceptsReturn = false;
            txtBoxAlbName.KeyDown += new KeyEventHandler(txtBoxAlbName_KeyDown);
            btnCancel.Click += new RoutedEventHandler(btnCancel_Click);
        }

        /// <summary>
        /// When there is a page to return to, goes back and sets Cancel so the default back action
        /// doesn't also run; with an empty back stack, the default behaviour proceeds.
        /// </summary>
        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            if(this.NavigationService.CanGoBack)
            {
                this.NavigationService.GoBack();
                e.Cancel = true;
            }
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // App sets IsAppReActivated on Launching and Activated. Resetting it here means that
            // coming back from the lock screen leaves the user on this page.
            if ((Application.Current as App).IsAppReActivated)
            {
                this.GoToPage(ApplicationPages.LockScreen);
                (Application.Current as App).IsAppReActivated = false;
            }

        }


        private void EnterReturn()
        {
            // The folder is named by the current text; this is reached only with non-empty text,
            // through the KeyDown length check or Done being enabled.
            IsolatedStorageHelper.CreatetLocLibFolder(txtBoxAlbName.Text);
            if (this.NavigationService.CanGoBack)
                this.NavigationService.GoBack();
            else
                this.GoToPage(ApplicationPages.PrivateAlbumsList);
        }

        private void txtBoxAlbName_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                if (txtBoxAlbName.Text.Length > 0)
                {
                    EnterReturn();
                }
                
            }
        }

        private void txtBoxAlbName_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only the first invalid character is removed per event. Assigning Text raises
            // TextChanged again, which removes the next one, so "a/b" becomes "ab". The caret is
            // moved to the end because replacing Text resets it.
            if (txtBoxAlbName.Text.IndexOfAny(invalidChars) > -1)
            {
                txtBoxAlbName.Text = txtBoxAlbName.Text.Remove(txtBoxAlbName.Text.IndexOfAny(invalidChars), 1);
                txtBoxAlbName.SelectionStart = txtBoxAlbName.Text.Length;
            }

            // Only the length is checked, so a name made only of spaces still enables Done.
            if (txtBoxAlbName.Text.Length > 0)
            {
                btnDone.IsEnabled = true;
            }
            else
            {
                btnDone.IsEnabled = false;
            }
        }

        private void AddNewAlbumPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Focusing on load opens the keyboard straight away.
            txtBoxAlbName.Focus();
        }

        /// <summary>
        /// Leaves the same way as after a successful create, but without creating a folder.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            if (this.NavigationService.CanGoBack)
                this.NavigationService.GoBack();
            else
                this.GoToPage(ApplicationPages.PrivateAlbumsList);
        }

        private void btnDone_Click(object sender, RoutedEventArgs e)
        {
            EnterReturn();
        }
    }

}
