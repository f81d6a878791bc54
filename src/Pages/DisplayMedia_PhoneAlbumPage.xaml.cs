/*
 * Shows the pictures of one phone media-library album as a selectable list and copies the chosen
 * ones into the app's own album folder in isolated storage. On arrival, a 20 ms DispatcherTimer
 * adds one picture and its thumbnail to lstMedSource on each tick, so the bound ListBox fills
 * gradually. Saving stops that loader and records which rows are selected. A second timer, ticking
 * every 300 ms, then writes one full image and one thumbnail per tick while a popup shows
 * progress. When every recorded row is done, it hides the popup and navigates back. In trial mode
 * the save is first checked against the app's photo limit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone;
using Microsoft.Phone.Shell;
using Microsoft.Xna.Framework.Media;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Media.Imaging;
using PrivatePhoto.Resources;
using System.Windows.Threading;

namespace PrivatePhoto
{
    public partial class DisplayMedia_PhoneAlbum : PhoneApplicationPage
    {

        #region Public Properties

        /// <summary>
        /// Must be set before navigation reaches OnNavigatedTo. When it is null, the page shows an
        /// error message, loads nothing and disables the third app bar button.
        /// </summary>
        public PictureAlbum MedLibSelAlbum { get; set; }
        public string LocAlbPathToSave { get; set; } 
        #endregion

        #region Strings

        private const string sTrialMsgForAddPic =
            "Thanks For using Private Photo trial application!!!\n" +
            "We hope you liked our app. To continue adding more pictures into your album you need to purchase the App. \n" +
            "To purchase now press 'OK' button, to purchase later press 'Cancel' button.";

        #endregion     

        #region Global Variables


        /// <summary>
        /// Bound as the list's ItemsSource, so row i of the ListBox is item i here. SaveImage
        /// relies on this when it turns selected row indices back into pictures.
        /// </summary>
        ObservableCollection<PhoneAlbumFileData> lstMedSource = new ObservableCollection<PhoneAlbumFileData>();

        /// <summary>
        /// Drives the gradual loading of the album; UpdateMediaList stops it once every picture has
        /// been added.
        /// </summary>
        DispatcherTimer dispatcherTimer;
        /// <summary>
        /// Drives the saving, one selected picture per tick. It is created once by
        /// CreateSaveImageTimer and reused on later saves.
        /// </summary>
        DispatcherTimer timer;
        PictureCollection _albMediaCollection;
        /// <summary>
        /// Index of the next album picture to load; it is only ever incremented.
        /// </summary>
        int _nMedlstCurIdxCount;
        // popup to display progress
        Popup popup;
        TextBlock currentSavedProgress;

        /// <summary>
        /// Selected row indices captured when saving starts. nSaveCurrentCounter is the position of
        /// the next one to save, so saving ends when the two counts are equal.
        /// </summary>
        List<int> lstSelectedIdx;
        string sTodayDate;
        string sLibPath;
        string sThumbPath;
        /// <summary>
        /// Starts at the number of files already in the album folder whose names contain today's
        /// date string. It is appended to each new file name and incremented after every save.
        /// </summary>
        int nFileCountForTodayDate;
        int nSaveCurrentCounter;
        #endregion

        #region Constructor

        public DisplayMedia_PhoneAlbum()
        {
            InitializeComponent();
        }

        #endregion

        #region Data Extraction

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // this is Resuming from Lock Screen.
            if ((Application.Current as App).IsAppReActivated)
            {
                // A reactivated app is sent to the lock screen first. The flag is cleared so that
                // coming back to this page does not redirect again, and the return skips loading
                // the album.
                Navigation.GoToPage(this, ApplicationPages.LockScreen);
                (Application.Current as App).IsAppReActivated = false;
                return;
            }

            if (MedLibSelAlbum != null)
            {
                PageTitle.Text = MedLibSelAlbum.Name;
                // The loader timer is started before ItemsSource is assigned. Its first tick only
                // runs after this handler returns, so no picture is added before the list is
                // bound.
                GetPicturesFromAlbum(MedLibSelAlbum);
                lstBoxMediaCollection.ItemsSource = lstMedSource;
            }
            else
            {
                MessageBox.Show("未知错误，请返回页面重选 重启再试.\n抱歉");
                (this.ApplicationBar.Buttons[2] as ApplicationBarIconButton).IsEnabled = false;
            }
        }

        /// <summary>
        /// This method return the PictureAlbum object based on the string name passed
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        private PictureAlbum GetAlbum(string name)
        {
            PictureAlbum pAlbum = null;

            foreach (MediaSource mediaSource in MediaSource.GetAvailableMediaSources())
            {
                if (mediaSource.MediaSourceType == MediaSourceType.LocalDevice)
                {
                    MediaLibrary medLib = new MediaLibrary(mediaSource);
                    PictureAlbumCollection pAlbumCollection = medLib.RootPictureAlbum.Albums;
                    foreach (var item in pAlbumCollection)
                    {
                        if (item.Name == name)
                        {
                            pAlbum = item;
                            break;
                        }
                    }
                }
            }

            return pAlbum;
        }

        private void GetPicturesFromAlbum(PictureAlbum album)
        {
            _albMediaCollection = album.Pictures;

            //Smooth Loading of the pictures 
            dispatcherTimer = new DispatcherTimer();
            dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
            // One picture per 20 ms tick means at most about 50 thumbnails a second. The UI thread
            // gets control back between pictures instead of decoding the whole album in one go.
            dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, 20);
            dispatcherTimer.Start();
        }

        private void UpdateMediaList()
        {
            // Each call adds at most one picture. For an album of 3, ticks one to three add items
            // 0, 1 and 2, and the fourth tick stops the timer. An empty album stops on the first
            // tick.
            if (_nMedlstCurIdxCount < _albMediaCollection.Count)
            {
                PhoneAlbumFileData p = new PhoneAlbumFileData();
                p.Picture = _albMediaCollection[_nMedlstCurIdxCount++];

                // The using block disposes the thumbnail stream once GetImageFromStream has
                // returned the bitmap built from it.
                using (Stream thumb = p.Picture.GetThumbnail())
                    p.Thumb = GetImageFromStream(thumb);
                lstMedSource.Add(p);
                return;
            }
            dispatcherTimer.Stop();
        }

        private BitmapImage GetImageFromStream(Stream stream)
        {
            BitmapImage b = new BitmapImage();
            b.SetSource(stream);

            return b;
        } 
        #endregion

        #region Selection 

        /// <summary>
        /// Selection is changed through each row's ListBoxItem container rather than through the
        /// list's SelectedItems. Rows that are already selected are left untouched.
        /// </summary>
        private void SelectAllItems(ListBox lst)
        {
            for (int i = 0; i < lst.Items.Count; i++)
            {
                ListBoxItem listBoxItem = lst.ItemContainerGenerator.ContainerFromIndex(i) as ListBoxItem;
                if (listBoxItem.IsSelected == false)
                {
                    listBoxItem.IsSelected = true;
                }
            }
        }

        private void UnSelectAllItems(ListBox lst)
        {
            for (int i = 0; i < lst.Items.Count; i++)
            {
                ListBoxItem listBoxItem = lst.ItemContainerGenerator.ContainerFromIndex(i) as ListBoxItem;
                if (listBoxItem.IsSelected)
                {
                    listBoxItem.IsSelected = false;
                }
            }
        } 
        #endregion

        #region Save Images 

        private void SaveImage(int idx)
        {
            // The name is today's date string, the milliseconds since midnight and the running
            // count. With a count of 4 at 45000123.5 ms, the name is the date followed by
            // _45000123.5_4.jpg, and the count becomes 5.
            string sFileName = string.Format("{0}_{1}_{2}.jpg", sTodayDate, DateTime.Now.TimeOfDay.TotalMilliseconds, nFileCountForTodayDate++);
            string sPath = string.Format("{0}{1}", sLibPath, sFileName);
            string sThumbFilePath = string.Format("{0}{1}", sThumbPath, sFileName);

            // The full picture and its thumbnail are saved under the same file name, one in the
            // album folder and one in its Thumb/ subfolder, both at quality 100.
            IsolatedStorageHelper.SaveBitmap(lstMedSource[idx].Image, sPath, 100);
            IsolatedStorageHelper.SaveBitmap(lstMedSource[idx].Thumb, sThumbFilePath, 100);
        }

        /// <summary>
        /// Walks every row's container and returns the selected row indices in ascending order; the
        /// result is empty when nothing is selected.
        /// </summary>
        private List<int> GetSelectedIndex()
        {
            List<int> selectedIndex = new List<int>();
            for (int i = 0; i < lstBoxMediaCollection.Items.Count; i++)
            {
                ListBoxItem listBoxItem = lstBoxMediaCollection.ItemContainerGenerator.ContainerFromIndex(i) as ListBoxItem;
                if (listBoxItem.IsSelected)
                {
                    selectedIndex.Add(i);
                }
            }

            return selectedIndex;
        }

        #endregion

        #region Timer Creation and UI while saving the Bitmaps

        private void CreateSaveImageTimer()
        {
            // Later saves reuse the existing timer, so the Tick handler is attached only once.
            if (timer != null) return;

            timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromMilliseconds(300);
            timer.Tick += new EventHandler(timer_Tick);
        }

        /// <summary>
        /// Each tick forces a full garbage collection before saving the next picture, between saves
        /// of large bitmaps.
        /// </summary>
        void timer_Tick(object sender, EventArgs e)
        {
            //Call GC.Collect
            GC.Collect();

            //Save Image.
            if (nSaveCurrentCounter >= lstSelectedIdx.Count)
            {
                // Stop hides the popup as well as the timer. With an empty selection this branch
                // runs on the very first tick, so the page closes without saving anything.
                Stop();
                if (NavigationService.CanGoBack) //Thread will stop or else into problem while trying to navigate
                {
                    (Application.Current as App).IsNavigationFromSaveMediaComplete = true;
                    // The App flag is set before going back, so the previous page can tell that it
                    // was reached from a finished save.
                    NavigationService.GoBack();
                }
            }
            else
            {
                // The counter is advanced before the text is built, so after the third of five
                // pictures the popup reads 3/5.
                SaveImage(lstSelectedIdx[nSaveCurrentCounter++]);
                currentSavedProgress.Text = "保存中... "
                    + nSaveCurrentCounter + @"/" + lstSelectedIdx.Count.ToString();
            }
        }

        private void StartTimer()
        {
            timer.Start();
        }

        public void Stop()
        {
            HidePopup();
            StopTimer();
        }

        private void StopTimer()
        {
            timer.Stop();
        }

        private void CreatePopUp(int n)
        {
            // The popup and its TextBlock are built once. n only sets the starting text; later
            // progress is written straight into currentSavedProgress.
            if (popup != null) return;

            popup = new Popup();

            var fFontSize = (double)Application.Current.Resources["PhoneFontSizeSmall"];
            var foregroundBrush = (Brush)Application.Current.Resources["PhoneForegroundBrush"];

            StackPanel sp = new StackPanel();
            sp.Orientation = Orientation.Vertical;
            sp.Background = (Brush)Application.Current.Resources["PhoneAccentBrush"];
            sp.Width = 480;

            currentSavedProgress = new TextBlock
            {
                Text = "保存中... 0/" + n.ToString(),
                FontSize = fFontSize,
                Foreground = foregroundBrush,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                VerticalAlignment = System.Windows.VerticalAlignment.Center
            };            

                        
                        
            sp.Children.Add(currentSavedProgress);
            // The panel is shifted 700 pixels down from the popup's origin.
            sp.RenderTransform = new CompositeTransform { TranslateY = 700, CenterX = 0, CenterY = 0 };            
           
            popup.Child = sp;
        }

        private void ShowPopup()
        {
            popup.IsOpen = true;
        }

        private void HidePopup()
        {
            popup.IsOpen = false;
        }
        
        #endregion

        #region App Bar Methods

        private void SelectAllItemButton_Click(object sender, EventArgs e)
        {
            SelectAllItems(lstBoxMediaCollection);
        }

        private void ClearAllItemButton_Click(object sender, EventArgs e)
        {
            UnSelectAllItems(lstBoxMediaCollection);
        }

        private void SaveIconButton_Click(object sender, EventArgs e)
        {
            #region Trial Code

            // The loader is stopped first, so only pictures already added to the list can be
            // selected and saved. The state lookup throws if no earlier page stored the album path
            // under this key.
            dispatcherTimer.Stop();
            sLibPath = (string)PhoneApplicationService.Current.State["CurrentSelectedLocalAlbumPath"];
            if ((Application.Current as App).IsTrial)
            {
                
                #region New Code 2

                // The album's existing files plus the current selection are compared with the
                // trial limit. Reaching the limit exactly is allowed. With a limit of 20, 15 files
                // and 8 selected, the total is 23 and the message offers 5 more.
                string[] files = IsolatedStorageHelper.GetFileNames(sLibPath + @"/*");
                int ntotal = files.Length;
                int nSelected = GetSelectedIndex().Count;

                int totalCount = ntotal + nSelected;


                if (totalCount > (Application.Current as App).TrialPhotoLimitCount)
                {
                    MessageBoxResult result = MessageBox.Show(
                        "你只能选择 " + ((App.Current as App).TrialPhotoLimitCount - ntotal)

                        + " 更多图片，在此试用模式下。谢谢使用该程序!!!\n如果喜欢. 请购买此程序以获得更多 服务 " +
                        "\n如需购买请按确定按钮，取消按取消'按钮"
                        , "试用模式限制 " + (Application.Current as App).TrialPhotoLimitCount.ToString() + @" Pics:", MessageBoxButton.OKCancel);
                    if (result == MessageBoxResult.OK)
                    {
                        LaunchAppInMarketPlace();
                    }
                }
                else
                {
                    // The short date format follows the current culture; only '/' is replaced, so
                    // it cannot act as a path separator in the file name.
                    sTodayDate = DateTime.Now.ToShortDateString().Replace('/', '_');
                    sThumbPath = sLibPath + @"Thumb/";
                    GetFileCountForTodayDate(sLibPath, sTodayDate, out nFileCountForTodayDate);
                    lstSelectedIdx = GetSelectedIndex();
                    // The selected indices are captured before the selection is cleared. Reversing
                    // the two steps would leave nothing to save.
                    lstBoxMediaCollection.SelectedIndex = -1;

                    //Code for the Save Pop Up
                    CreatePopUp(lstSelectedIdx.Count);

                    CreateSaveImageTimer();
                    StartTimer();
                    ShowPopup();

                    // The list stays disabled while the save timer runs, so the rows cannot change
                    // under the recorded indices.
                    lstBoxMediaCollection.IsEnabled = false;
                }

                #endregion
            }
            else
            {
                // Same steps as the trial branch above, without the limit check.
                sTodayDate = DateTime.Now.ToShortDateString().Replace('/', '_');
                sThumbPath = sLibPath + @"Thumb/";
                GetFileCountForTodayDate(sLibPath, sTodayDate, out nFileCountForTodayDate);
                lstSelectedIdx = GetSelectedIndex();
                lstBoxMediaCollection.SelectedIndex = -1;

                //Code for the Save Pop Up
                CreatePopUp(lstSelectedIdx.Count);

                CreateSaveImageTimer();
                StartTimer();
                ShowPopup();

                lstBoxMediaCollection.IsEnabled = false;
            }
            #endregion
        }
        
        private void LaunchAppInMarketPlace()
        {
            Microsoft.Phone.Tasks.MarketplaceDetailTask marketPlaceDetailTask = new Microsoft.Phone.Tasks.MarketplaceDetailTask();
            marketPlaceDetailTask.ContentIdentifier = "00000000-0000-0000-0000-000000000000";// Application Id comes in this parameter.
            marketPlaceDetailTask.ContentType = Microsoft.Phone.Tasks.MarketplaceContentType.Applications;
            marketPlaceDetailTask.Show();
        }

        #endregion

        #region Helper Method

        bool CheckPreviousFileExists(string sLibPath, string sFileName)
        {
            string[] files = IsolatedStorageHelper.GetFileNames(sLibPath + "*.*");
            bool flag = false;
            foreach (var f in files)
            {
                if (f.Contains(sFileName))
                {
                    flag = true;
                    break;
                }
            }

            return flag;
        }

        /// <summary>
        /// Counts the names in the folder that contain the date string anywhere. With two files
        /// from today, it gives 2, and the next file gets the suffix 2.
        /// </summary>
        void GetFileCountForTodayDate(string sLibPath, string sTodayDate, out int count)
        {
            count = 0;
            string[] files = IsolatedStorageHelper.GetFileNames(sLibPath + "*.*");
            foreach (var f in files)
            {
                if (f.Contains(sTodayDate))
                {
                    count += 1;
                }
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Each tick adds at most one picture; see UpdateMediaList.
        /// </summary>
        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            UpdateMediaList();
        }

        #endregion      
        
        
    }
}
