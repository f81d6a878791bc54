/*
 * Lists the private albums kept as subdirectories of the app's album root in isolated storage, and
 * lets the user open, add or delete them. Each visit to the page rebuilds the album collection
 * from the directory listing and binds it to the list box, so a tapped item's list index is also
 * its index in that collection. Edit mode unhooks the tap handler, swaps item styles to show
 * delete buttons and wires them, and Done reverses both steps. Once per launch the page counts
 * down a stored counter and may ask for a store review.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using Microsoft.Phone.Controls;
using Microsoft.Devices;
using System.IO;
using Microsoft.Phone.Tasks;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework.Media;
using System.IO.IsolatedStorage;
using Microsoft.Phone.Shell;
using PrivatePhoto.Resources;
namespace PrivatePhoto
{
    public partial class AlbumSelectionFromLocalMedia : PhoneApplicationPage
    {

        public bool IsNevigateFromHome { get; set; }
        /// <summary>
        /// After each reload this is the list box's ItemsSource, so removing an item from it also
        /// removes the row, and a selected index points at the same album.
        /// </summary>
        ObservableCollection<LocalMediaAlbum> localMediaObCollection = new ObservableCollection<LocalMediaAlbum>();

        private const string sTrialMessageForAddAlbum = "Thanks For using Private Photo trial application!!!\nWe hope you liked our app. To continue adding more albums you need to purchase this App. \nTo purchase now press 'OK' button, to purchase later press 'Cancel' button.";
        private const string sReviewTaskMessage = "We hope you are enjoying our App!!! We would appreciate your reviews on this App to help us improve this app. Press 'OK' to review now or press 'Cancel' to review later. You can also select review from setting page to log reviews about appliation later.\n Thanks!!!";
        // Constructor
        public AlbumSelectionFromLocalMedia()
        {
            InitializeComponent();
            // Subscribed here once. Edit mode removes this handler and Done adds it back, so a
            // plain tap opens an album only outside edit mode.
            lstBoxLocalGallary.SelectionChanged += new SelectionChangedEventHandler(lstBoxLocalGallary_SelectionChanged);
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // A reactivated app sends the user back through the lock screen instead of showing
            // albums. The flag is cleared so the next navigation here loads the list normally.
            if (((App)Application.Current).IsAppReActivated)
            {
                Navigation.GoToPage(this, ApplicationPages.LockScreen);
                ((App)Application.Current).IsAppReActivated = false;
            }
            else
                GetLocalAlbumsInfo();


        }
        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            //To avoid accidental exit from app we will override back key press for this page
        }
        /// <summary>
        /// This method will be used to get all sub directries contents in LocalMediaLibrary and 
        /// it will add all albums in to a Local Media observable collection one by one and binds
        /// to the listbox ItemSource
        /// </summary>
        private void GetLocalAlbumsInfo()
        {

            // A fresh collection is built on every visit so that albums added or deleted on other
            // pages appear.
            localMediaObCollection = new ObservableCollection<LocalMediaAlbum>();
            string[] strArray;
            using (IsolatedStorageFile strFileStore = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // Creating the root on first use keeps the directory listing below from failing
                // when nothing has been stored yet.
                if (!strFileStore.DirectoryExists(((App)Application.Current).PrivateAlbumRoot))
                {
                    IsolatedStorageHelper.CreateDirectory(((App)Application.Current).PrivateAlbumRoot);
                }
                // Each subdirectory of the root is one album, and its directory name serves as
                // both display name and path key.
                strArray = strFileStore.GetDirectoryNames(((App)Application.Current).PrivateAlbumRoot + "/*");
                for (int i = 0; i < strArray.Count(); i++)
                {
                    string sAlbumName = strArray[i];
                    // Count is the number of files directly in the album directory; subdirectories
                    // are not counted.
                    int nCount = strFileStore.GetFileNames(((App)Application.Current).PrivateAlbumRoot + "/" + sAlbumName + "/*").Count();
                    var names = strFileStore.GetFileNames(((App)Application.Current).PrivateAlbumRoot + "/" + sAlbumName + "/*");
                    if (nCount >= 0)
                    {
                        // ThumbPath names the album's first file, e.g. root/Trip/1.jpg, or only the
                        // folder when the album is empty. Path goes through the LocalMediaAlbum
                        // setter, which turns "Trip" into "LocalMediaLibrary/Trip/".
                        localMediaObCollection.Add(new LocalMediaAlbum()
                        {
                            Name = sAlbumName,
                            Path = sAlbumName,
                            ThumbPath = ((App)Application.Current).PrivateAlbumRoot + "/" + sAlbumName + "/" + names.FirstOrDefault(),
                            Count = nCount
                        });
                    }

                }
                lstBoxLocalGallary.ItemsSource = localMediaObCollection;
            }
            // IsAppLaunched is cleared inside the prompt method, so the review check runs at most
            // once per launch even though this page reloads on every visit.
            if (((App)Application.Current).IsAppLaunched)
            {
                PromptForReviewIfRequired();
            }
        }

        /// <summary>
        /// Uses two stored settings. The first run only writes them (not reviewed, counter at the
        /// reset value). On later runs the method returns at once if the app is marked reviewed.
        /// Otherwise a positive counter is decremented and saved, and at zero or below the counter
        /// is reset and the prompt is shown. With a reset value of 3, launches two to four count 3
        /// down to 0 and launch five prompts. OK marks the app reviewed so the prompt never
        /// returns, while Cancel only restarts the countdown.
        /// </summary>
        private void PromptForReviewIfRequired()
        {
            ((App)Application.Current).IsAppLaunched = false;
            IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;
            bool isAppReviewed = false;
            if (settings.TryGetValue<bool>("IsAppReviewd", out isAppReviewed))
            {
                if (isAppReviewed == true)
                    return;
                int nPromptCounter;
                // If the reviewed flag exists but the counter does not, nothing is changed or
                // shown.
                if (settings.TryGetValue<int>("PromptReviewCounter", out nPromptCounter))
                {
                    if (nPromptCounter <= 0)
                    {
                        settings["PromptReviewCounter"] = ((App)Application.Current).ReviewCounterResetValue;
                        MessageBoxResult resOfMsgBox = MessageBox.Show(sReviewTaskMessage, "Review Private Photo:", MessageBoxButton.OKCancel);
                        if (resOfMsgBox == MessageBoxResult.OK)
                        {
                            settings["IsAppReviewd"] = true;
                            launchReview();
                        }
                    }
                    else
                    {
                        nPromptCounter--;
                        settings["PromptReviewCounter"] = nPromptCounter;
                    }
                }
            }
            else
            {
                settings["IsAppReviewd"] = false;
                settings["PromptReviewCounter"] = ((App)Application.Current).ReviewCounterResetValue;
            }
        }

        private void launchReview()
        {
            MarketplaceReviewTask review = new MarketplaceReviewTask();
            review.Show();
        }



        private void GetAlbumThumb(string path)
        {
            using (IsolatedStorageFile strFileStore = IsolatedStorageFile.GetUserStoreForApplication())
            {
                string name = strFileStore.GetFileNames(path + ("*")).FirstOrDefault();


            }
        }

        /// <summary>
        /// This method will get the media images from media library and save them as thumbnails
        /// to isolated storage
        /// </summary>
        private void FillLocalMedia()
        {

            // For a library of N pictures, the outer loop creates directories 1 to N under the
            // album root, and the inner loop writes thumbnails of all N pictures into each one,
            // named 1.jpg to N.jpg. With 3 pictures that gives 3 directories of 3 files each.
            using (IsolatedStorageFile strFileStore = IsolatedStorageFile.GetUserStoreForApplication())
            {
                MediaLibrary media = new MediaLibrary();
                for (int create = 1; create <= media.Pictures.Count; create++)
                {
                    strFileStore.CreateDirectory(((App)Application.Current).PrivateAlbumRoot + "/" + create);
                    for (int i = 1; i <= media.Pictures.Count; i++)
                    {
                        Stream thumb = media.Pictures[i - 1].GetThumbnail();
                        string savePath = ((App)Application.Current).PrivateAlbumRoot + "/" + create + "/" + i + ".jpg";
                        IsolatedStorageHelper.SaveImageStream(thumb, savePath, 100);
                    }
                }
            }
        }


        /// <summary>
        /// This method will update list box with edit or disply style to get appearence of delete button
        /// and other styles
        /// </summary>
        /// <param name="sStyle"></param>
        private void ListBox_SetNewStyle(string sStyle)
        {
            // The style is looked up by key in application resources; an unknown key leaves every
            // item as it is.
            Style style = Application.Current.Resources[sStyle] as Style;

            if (style != null)
            {
                for (int i = 0; i < lstBoxLocalGallary.Items.Count; i++)
                {
                    // Styles are set on each generated ListBoxItem container rather than on the
                    // list; an item scrolled out of view has no container and is skipped.
                    // ApplyTemplate builds the new template at once so the delete button exists
                    // before its handler is wired.
                    ListBoxItem lbi = (ListBoxItem)this.lstBoxLocalGallary.ItemContainerGenerator.ContainerFromIndex(i);
                    if (lbi == null)
                        continue;
                    lbi.Style = style;
                    lbi.ApplyTemplate();
                    if (sStyle == "EditDisplayAlbumListboxItemStyle_Button")
                        AddEventsToTemplatedChild(lbi);
                }
            }
        }
        /// <summary>
        /// This method adds delete button click events
        /// </summary>
        /// <param name="lbi"></param>
        private void AddEventsToTemplatedChild(ListBoxItem lbi)
        {
            // The template's root must be a Grid holding a button named btnDelete; FindName
            // searches the template's name scope through that root.
            lbi.ApplyTemplate();
            Grid grd = VisualTreeHelper.GetChild(lbi, 0) as Grid;
            (grd.FindName("btnDelete") as Button).Click += new RoutedEventHandler(btnDeleteAlbum_Click);

        }
        /// <summary>
        /// Deletes the album related media contents from Isolated storage
        /// </summary>
        /// <param name="sAlb"></param>
        private void RemoveAlbum(string sAlb)
        {

            // Albums are matched by Name, which equals the directory name. The loop stops right
            // after removing an item because changing an ObservableCollection during foreach makes
            // the enumerator throw on its next step. Removal updates the bound list, and the
            // directory is deleted even if no item matched.
            foreach (LocalMediaAlbum lma in localMediaObCollection)
            {
                if (lma.Name == sAlb)
                {
                    localMediaObCollection.Remove(lma);
                    break;
                }

            }
            IsolatedStorageHelper.DeleteAlbum(sAlb);
        }
        /// <summary>
        /// Album Selection changed event which will open album content page with appropriate
        /// album title
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void lstBoxLocalGallary_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            // A selection change to no item gives -1 and is ignored.
            if (lstBoxLocalGallary.SelectedIndex >= 0)
            {
                // The album path is kept in the phone's page state and on App, and is also passed
                // to the content page through navigation.
                PhoneApplicationService.Current.State["CurrentSelectedLocalAlbumPath"] = localMediaObCollection[lstBoxLocalGallary.SelectedIndex].Path;
                ((App)Application.Current).CurrSelectedLocMedLib = localMediaObCollection[lstBoxLocalGallary.SelectedIndex].Path;
                Navigation.GoToPage(this, ApplicationPages.PrivateAlbumContentDisplay, localMediaObCollection[lstBoxLocalGallary.SelectedIndex].Path);
            }
        }



        //This method will be used to create new album
        private void AddAlbumApplicationBarIcon_Click(object sender, EventArgs e)
        {
            // In trial mode the current album count is checked against the limit. With a limit of
            // 5, an album can still be added when 4 exist, but at 5 the purchase message appears
            // instead and OK opens the store page.
            if (((App)Application.Current).IsTrial == true)
            {
                if (((App)Application.Current).IsTrial == true && localMediaObCollection.Count >= ((App)Application.Current).TrialAlbumLimitCount)
                {
                    MessageBoxResult resOfMsgBox = MessageBox.Show("感谢您的使用!!\nWe hope you liked our app. To continue adding more albums you need to purchase this App. \nTo purchase now press 'OK' button, to purchase later press 'Cancel' button.", "Trial Mode Limit " + ((App)Application.Current).TrialAlbumLimitCount + " albums:", MessageBoxButton.OKCancel);
                    if (resOfMsgBox == MessageBoxResult.OK)
                        LaunchAppInMarketPlace();
                }
                else
                {
                    Navigation.GoToPage(this, ApplicationPages.AddNewAlbum);
                }
            }
            else
            {
                Navigation.GoToPage(this, ApplicationPages.AddNewAlbum);
            }
        }

        private void LaunchAppInMarketPlace()
        {
            // Opens the store detail page for the application named by ContentIdentifier.
            MarketplaceDetailTask mdt = new MarketplaceDetailTask();
            mdt.ContentIdentifier = "YOUR_MARKETPLACE_APP_ID";
            mdt.ContentType = MarketplaceContentType.Applications;
            mdt.Show();
        }

        private void EditAlbumsIconButton_Click(object sender, EventArgs e)
        {
            // Removing with a new delegate works because delegates for the same method and
            // instance compare equal. Without this step, tapping an item to delete it would also
            // open the album.
            lstBoxLocalGallary.SelectionChanged -= new SelectionChangedEventHandler(lstBoxLocalGallary_SelectionChanged);
            ListBox_SetNewStyle("EditDisplayAlbumListboxItemStyle_Button");
            // The page's own Done bar replaces the application bar while editing.
            grdSubAppBar.Visibility = Visibility.Visible;
            ApplicationBar.IsVisible = false;
        }

        private void btnEditDone_Click(object sender, RoutedEventArgs e)
        {
            ListBox_SetNewStyle("DisplayAlbumsListboxItemStyle");
            lstBoxLocalGallary.SelectionChanged += new SelectionChangedEventHandler(lstBoxLocalGallary_SelectionChanged);
            grdSubAppBar.Visibility = Visibility.Collapsed;
            ApplicationBar.IsVisible = true;
        }

        private void btnDeleteAlbum_Click(object sender, RoutedEventArgs e)
        {
            // The delete button's parent Grid also holds the album name TextBlock. That shown name
            // is what identifies the album to remove, and the upper-casing only affects the
            // confirmation text.
            Button btn = sender as Button;
            Grid grd = btn.Parent as Grid;
            TextBlock txtAlbm = grd.FindName("txtBlkLocAlbumName") as TextBlock;
            MessageBoxResult resOfMsgBox = MessageBox.Show("Album: '" + txtAlbm.Text.ToUpper() + "'", "Confirm Delete", MessageBoxButton.OKCancel);
            if (resOfMsgBox == MessageBoxResult.OK)
            {
                RemoveAlbum(txtAlbm.Text);
            }
        }

        //This method will be used to go to setting page
        private void SettingApplicationBarIcon_Click(object sender, EventArgs e)
        {
            Navigation.GoToPage(this, ApplicationPages.ApplicationSetting);
        }




    }
}
