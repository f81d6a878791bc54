/*
 * Shows the pictures of one album kept in isolated storage, whose folder path comes from the phone
 * application state under "CurrentSelectedLocalAlbumPath". On arrival the page reads the folder's
 * file names, and a zero-interval dispatcher timer adds one item per tick to the observable
 * collection bound to lstBoxPictures. Tapping an item opens a popup viewer in which the two app
 * bar buttons step backward and forward. Outside the viewer, those same buttons add pictures from
 * the phone or from the camera, subject to a trial limit. Edit and export modes switch the list to
 * multiple selection and swap its SelectionChanged handler. Delete removes files at once, while
 * export saves the selected pictures to the media library one per timer tick.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using System.ComponentModel;

using System.Collections.ObjectModel;
using System.Collections.Generic;
using PrivatePhoto.Resources;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Tasks;
using Microsoft.Phone.Shell;
using System.IO;
using System.Linq;
using System.IO.IsolatedStorage;
using Microsoft.Xna.Framework.Media;
using System.Windows.Threading;
using Microsoft.Phone;
using Microsoft.Devices;


namespace PrivatePhoto.Pages
{
    public partial class DisplayMedia_PrivateAlbum : PhoneApplicationPage
    {
        /// <summary>
        /// Bound to lstBoxPictures; its order is the index space used by nCurrentDisplayImageIdx
        /// and SetDislayImage, so removing items shifts the viewer's indices.
        /// </summary>
        ObservableCollection<PrivateAlbumImageData> locAlbPicCollection = new ObservableCollection<PrivateAlbumImageData>();

        /// <summary>
        /// Drives incremental loading in dispatcherTimer_Tick.
        /// </summary>
        DispatcherTimer dispatcherTimer;
        /// <summary>
        /// Next position in sFiles to turn into a list item.
        /// </summary>
        private int _nLocMedlstCurIdxCount = 0;

        /// <summary>
        /// Copy of sFiles.Length taken when loading starts; the tick handler stops once the
        /// position reaches it.
        /// </summary>
        private int _nFileCount = 0;
        private string[] sFiles;

        /// <summary>
        /// Album name shown as the page title, restored whenever edit or export mode ends.
        /// </summary>
        private string sPageTitle;

        private string sEditPageTitle = "编辑文件";
        private string sExportPageTitle = "导出文件";

        /// <summary>
        /// Album folder path; file names are appended to it directly, so it is expected to end with
        /// "/".
        /// </summary>
        private string sCurrentLibraryPath;

        const string sTrialMessageForAddPic = "Thanks For using Private Photo trial application!!!\nWe hope you liked our app. To continue adding more pictures into your album you need to purchase. \nTo purchase now press 'OK' button, to purchase later press 'Cancel' button.";

        /// <summary>
        /// Index into locAlbPicCollection of the picture shown in the popup; the previous and next
        /// buttons decrement or increment it before calling SetDislayImage.
        /// </summary>
        private int nCurrentDisplayImageIdx;
        /// <summary>
        /// True while the sub app bar's action button means export rather than delete;
        /// btnDelete_Click branches on it.
        /// </summary>
        private bool IsExportSelected;
        /// <summary>
        /// Export timer, separate from the loading timer; CreateSaveImageTimer replaces it on each
        /// export.
        /// </summary>
        private DispatcherTimer timer;
        /// <summary>
        /// Progress popup, built on the first export and reused afterwards.
        /// </summary>
        Popup popup;

        /// <summary>
        /// Next position in lstBoxPictures.SelectedItems to export.
        /// </summary>
        int nExportSelectedImageIdx;

        /// <summary>
        /// Progress text inside the popup, rewritten on each export tick.
        /// </summary>
        TextBlock currentSavedProgress;

        public DisplayMedia_PrivateAlbum()
        {
            InitializeComponent();
            // The page starts in view mode, so the viewer handler is attached here; edit and
            // export modes swap it for lstBoxPictures_SelectionChangedForEdit, and
            // btnEditCancel_Click and ResetPageSettting swap it back.
            lstBoxPictures.SelectionChanged += lstBoxPictures_SelectionChangedImageView;
        }

        /// <summary>
        /// When the viewer is open, Back closes it and cancels navigation; otherwise the default
        /// back behaviour applies.
        /// </summary>
        protected override void OnBackKeyPress(CancelEventArgs e)
        {
            if (popupImageViewer.IsOpen)
            {
                DisablePopup();
                e.Cancel = true;
            }
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // A reactivated app is sent to the lock screen, and the flag is cleared so a later
            // arrival loads the album normally.
            if ((Application.Current as App).IsAppReActivated)
            {
                Navigation.GoToPage(this, ApplicationPages.LockScreen);
                (Application.Current as App).IsAppReActivated = false;
            }
            else
            {
                if (PhoneApplicationService.Current.State.ContainsKey("CurrentSelectedLocalAlbumPath"))
                {
                    sCurrentLibraryPath = (string)PhoneApplicationService.Current.State["CurrentSelectedLocalAlbumPath"];

                    // Drops the trailing separator, then keeps the last segment; for example
                    // "Albums/Trip/" gives "Albums/Trip" and then the title "Trip".
                    string lPath = sCurrentLibraryPath.Substring(0, (sCurrentLibraryPath.Length - 1));
                    sPageTitle = lPath.Substring(lPath.LastIndexOf("/") + 1);
                    PageTitle.Text = sPageTitle;
                    // The binding is set before loading starts, so each item the timer adds
                    // appears as soon as it is added.
                    lstBoxPictures.ItemsSource = locAlbPicCollection;

                    LoadPicFromLocAlb(sCurrentLibraryPath);

                }
                else
                {
                    // Without a stored path the page loads nothing and only shows the message.
                    MessageBox.Show("错误，返回主页重新 开始\n 抱歉");
                }
            }
        }

        /// <summary>
        /// Reads the matching file names, resets the counters and the collection, then starts a
        /// zero-interval timer so that items are added one per dispatcher pass instead of all in
        /// one call.
        /// </summary>
        private void LoadPicFromLocAlb(string path)
        {
            sFiles = IsolatedStorageHelper.GetFileNames(path + "*.*");

            _nFileCount = sFiles.Length;
            _nLocMedlstCurIdxCount = 0;
            locAlbPicCollection.Clear();
            dispatcherTimer = new DispatcherTimer();
            dispatcherTimer.Tick += dispatcherTimer_Tick;
            dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, 0);
            dispatcherTimer.Start();
        }

        /// <summary>
        /// Appends one item per tick; with three files, ticks one to three add sFiles[0] to
        /// sFiles[2], and tick four stops the timer.
        /// </summary>
        void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            if (_nLocMedlstCurIdxCount < _nFileCount)
            {
                PrivateAlbumImageData data = new PrivateAlbumImageData() { Name = sFiles[_nLocMedlstCurIdxCount++], AlbumPath = sCurrentLibraryPath };
                // The full image path is the album path followed by the bare file name.
                data.ImagePath = data.AlbumPath + data.Name;
                locAlbPicCollection.Add(data);
            }
            else
            {
                dispatcherTimer.Stop();
            }
        }



        /// <summary>
        /// Builds a bitmap for every file matching path + "*" when the directory exists; when it
        /// does not, the method returns null rather than an empty collection.
        /// </summary>
        private ObservableCollection<BitmapImage> GetPicturesCollection(string path)
        {
            ObservableCollection<BitmapImage> images = new ObservableCollection<BitmapImage>();
            using (IsolatedStorageFile libraryFile = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (libraryFile.DirectoryExists(path))
                {

                    string[] fileNames = libraryFile.GetFileNames(path + "*");

                    for (int i = 0; i < fileNames.Count(); i++)
                    {
                        images.Add(IsolatedStorageHelper.GetBitmapImage(path + fileNames[i]));
                    }
                }
                else
                {
                    images = null;
                }
            }
            return images;
        }


        /// <summary>
        /// Applies a style from the application resources to each item container; containers that
        /// have not been generated come back null and are skipped, and a missing style changes
        /// nothing.
        /// </summary>
        private void ListBox_SetNewStyle(string sStyle)
        {
            Style style = Application.Current.Resources[sStyle] as Style;

            ListBoxItem lbi;
            if (style != null)
            {
                for (int i = 0; i < lstBoxPictures.Items.Count; i++)
                {
                    lbi = (ListBoxItem)lstBoxPictures.ItemContainerGenerator.ContainerFromIndex(i);
                    if (lbi == null)
                        continue;
                    lbi.Style = style;
                }

            }

        }



        /// <summary>
        /// The calls must run in this order: ShowPopup needs the popup that CreatePopUp_Export
        /// builds, and StartExportTimer needs the timer that CreateSaveImageTimer creates.
        /// </summary>
        private void ExportSelectedFiles()
        {

            CreatePopUp_Export(lstBoxPictures.SelectedItems.Count);
            ShowPopup();
            CreateSaveImageTimer();
            StartExportTimer();
        }

        /// <summary>
        /// For each selected item, collects both its image path and its thumbnail path and removes
        /// it from the bound collection, then deletes all the collected files in one call. The loop
        /// runs over a copied list rather than the live SelectedItems.
        /// </summary>
        private void DeleteSelectedFiles()
        {
            List<PrivateAlbumImageData> ListSelectedItems = GetSelectedItemsList();
            List<string> delFilePathsList = new List<string>();

            foreach (PrivateAlbumImageData item in ListSelectedItems)
            {
                delFilePathsList.Add(item.ImagePath);
                delFilePathsList.Add(item.ThumbPath);
                locAlbPicCollection.Remove(item);

            }
            IsolatedStorageHelper.DeleteFiles(delFilePathsList);
        }

        /// <summary>
        /// Copies SelectedItems into a new list; an entry that is not a PrivateAlbumImageData
        /// becomes null through the as cast.
        /// </summary>
        List<PrivateAlbumImageData> GetSelectedItemsList()
        {
            List<PrivateAlbumImageData> arr = new List<PrivateAlbumImageData>();
            for (int i = 0; i < lstBoxPictures.SelectedItems.Count; i++)
            {
                arr.Add(lstBoxPictures.SelectedItems[i] as PrivateAlbumImageData);
            }

            return arr;
        }

        #region App Bar Icon Button Menus

        /// <summary>
        /// Button one means "add" in list view and "previous" in the viewer, where EnablePopup
        /// swaps its icon. In trial mode, once the album holds TrialPhotoLimitCount or more
        /// pictures, a purchase prompt appears, and OK opens the store page; otherwise the page
        /// goes to the phone album list.
        /// </summary>
        private void ApplicationBarIconButton1_Click(Object sender, EventArgs e)
        {
            if (!popupImageViewer.IsOpen)
            {
                if ((Application.Current as App).IsTrial && locAlbPicCollection.Count >=(Application.Current as App).TrialPhotoLimitCount)
                {
                    MessageBoxResult result = MessageBox.Show("感谢你的使用!!\nWe hope you liked our app. To continue adding more pictures into your album you need to purchase. \nTo purchase now press 'OK' button, to purchase later press 'Cancel' button.", "Trial Mode Limitation " + (Application.Current as App).TrialPhotoLimitCount + " Pics:", MessageBoxButton.OKCancel);
                    if (result == MessageBoxResult.OK)
                    {
                        LaunchAppInMarketPlace();
                    }
                }
                else
                {
                    Navigation.GoToPage(this, ApplicationPages.PhoneAlbumList);
                }
            }
            else
            {
                // The index is decremented before the call; SetDislayImage adjusts it when it
                // falls out of range.
                SetDislayImage(--nCurrentDisplayImageIdx);
            }

        }

        /// <summary>
        /// Opens the store detail page for the application through the platform task.
        /// </summary>
        void LaunchAppInMarketPlace()
        {
            MarketplaceDetailTask marketplaceDetailTask = new MarketplaceDetailTask();


            marketplaceDetailTask.ContentIdentifier = "00000000-0000-0000-0000-000000000000";
            marketplaceDetailTask.ContentType = MarketplaceContentType.Applications;
            marketplaceDetailTask.Show();

        }

        /// <summary>
        /// Button two means "camera" in list view and "next" in the viewer, with the same trial
        /// check as button one.
        /// </summary>
        private void ApplicationBarIconButton2_Click(Object sender, EventArgs e)
        {
            if (!popupImageViewer.IsOpen)
            {
                if ((Application.Current as App).IsTrial && locAlbPicCollection.Count >= (Application.Current as App).TrialPhotoLimitCount)
                {
                    MessageBoxResult result = MessageBox.Show("感谢使用!!!\nWe hope you liked our app. To continue adding more pictures into your album you need to purchase. \nTo purchase now press 'OK' button, to purchase later press 'Cancel' button.", "Trial Mode Limitation " + (Application.Current as App).TrialPhotoLimitCount + " Pics:", MessageBoxButton.OKCancel);
                    if (result == MessageBoxResult.OK)
                    {
                        LaunchAppInMarketPlace();
                    }
                }
                else
                {
                    LaunchCameraTask();
                }
            }
            else
            {
                SetDislayImage(++nCurrentDisplayImageIdx);
            }
        }

        /// <summary>
        /// Clears the selection before switching to multiple selection, swaps the main app bar for
        /// the sub app bar, restyles the containers, and swaps handlers so that taps select items
        /// instead of opening the viewer.
        /// </summary>
        private void ApplicationBarMenuItemEdit_Click(Object sender, EventArgs e)
        {

            lstBoxPictures.SelectedIndex = -1;
            lstBoxPictures.SelectionMode = SelectionMode.Multiple;

            ApplicationBar.IsVisible = false;
            grdSubAppBar.Visibility = Visibility.Visible;
            PageTitle.Text = sEditPageTitle;

            ListBox_SetNewStyle("DisplayPrivateAlbumEditStyle");
            lstBoxPictures.SelectionChanged -= lstBoxPictures_SelectionChangedImageView;
            lstBoxPictures.SelectionChanged += lstBoxPictures_SelectionChangedForEdit;
        }

        /// <summary>
        /// Same as edit mode, except that it sets IsExportSelected and relabels btnDelete, so the
        /// same button starts an export.
        /// </summary>
        private void ApplicationBarMenuItemExport_Click(Object sender, EventArgs e)
        {
            lstBoxPictures.SelectedIndex = -1;
            lstBoxPictures.SelectionMode = SelectionMode.Multiple;

            ApplicationBar.IsVisible = false;
            IsExportSelected = true;


            btnDelete.Content = "导出";
            grdSubAppBar.Visibility = Visibility.Visible;

            PageTitle.Text = sExportPageTitle;

            ListBox_SetNewStyle("DisplayPrivateAlbumEditStyle");
            lstBoxPictures.SelectionChanged -= lstBoxPictures_SelectionChangedImageView;
            lstBoxPictures.SelectionChanged += lstBoxPictures_SelectionChangedForEdit;
        }
        #endregion

        #region ListBoxPicture SubAppbar Buttons
        /// <summary>
        /// Leaves either mode by restoring the app bar, title, single selection, normal style and
        /// view handler; the button label is reset only when export was active.
        /// </summary>
        private void btnEditCancel_Click(object sender, RoutedEventArgs e)
        {
            ApplicationBar.IsVisible = true;
            if (IsExportSelected)
            {
                btnDelete.Content = "删除";
                IsExportSelected = false;
            }
            grdSubAppBar.Visibility = Visibility.Collapsed;
            PageTitle.Text = sPageTitle;

            // The selection is cleared while the edit handler is still attached, so this change
            // disables btnDelete instead of opening the viewer.
            lstBoxPictures.SelectedIndex = -1;
            lstBoxPictures.SelectionMode = SelectionMode.Single;
            ListBox_SetNewStyle("DisplayPrivateAlbumNormalStyle");
            lstBoxPictures.SelectionChanged -= lstBoxPictures_SelectionChangedForEdit;
            lstBoxPictures.SelectionChanged += lstBoxPictures_SelectionChangedImageView;


        }

        /// <summary>
        /// Export runs across timer ticks, so btnMainCancel stays disabled until timer_Tick calls
        /// ResetPageSettting. Delete finishes here and resets the page at once.
        /// </summary>
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (IsExportSelected)
            {
                ExportSelectedFiles();
                btnMainCancel.IsEnabled = false;
            }
            else
            {
                DeleteSelectedFiles();
                ResetPageSettting();
            }

        }

        /// <summary>
        /// Like btnEditCancel_Click, but it also re-enables btnMainCancel and resets the button
        /// label and export flag unconditionally.
        /// </summary>
        private void ResetPageSettting()
        {
            btnDelete.Content = "删除";
            IsExportSelected = false;
            btnMainCancel.IsEnabled = true;
            ApplicationBar.IsVisible = true;
            grdSubAppBar.Visibility = Visibility.Collapsed;
            PageTitle.Text = sPageTitle;

            lstBoxPictures.SelectedIndex = -1;
            lstBoxPictures.SelectionMode = SelectionMode.Single;
            ListBox_SetNewStyle("DisplayPrivateAlbumNormalStyle");
            lstBoxPictures.SelectionChanged -= lstBoxPictures_SelectionChangedForEdit;
            lstBoxPictures.SelectionChanged += lstBoxPictures_SelectionChangedImageView;
        }

        /// <summary>
        /// The action button is enabled only while at least one item is selected.
        /// </summary>
        private void lstBoxPictures_SelectionChangedForEdit(object sender, SelectionChangedEventArgs e)
        {
            if (lstBoxPictures.SelectedItems.Count > 0)
            {
                btnDelete.IsEnabled = true;
            }
            else
            {
                btnDelete.IsEnabled = false;
            }
        }
        #endregion

        /// <summary>
        /// Any non-empty selection opens the viewer at the selected index. DisablePopup later sets
        /// SelectedIndex to -1, which fires this handler with nothing selected, so nothing happens
        /// and the same item can be tapped again.
        /// </summary>
        private void lstBoxPictures_SelectionChangedImageView(object sender, SelectionChangedEventArgs e)
        {
            if (lstBoxPictures.SelectedItems.Count > 0)
            {
                SetUpPopup(lstBoxPictures.SelectedIndex);
            }
        }

        private void SetUpPopup(int nSelectedIdx)
        {
            nCurrentDisplayImageIdx = nSelectedIdx;
            EnablePopup();
            SetDislayImage(nCurrentDisplayImageIdx);
        }

        /// <summary>
        /// Makes the app bar invisible through opacity 0 while its buttons stay usable as previous
        /// and next, hides the system tray, allows landscape while the viewer is open, and
        /// subscribes to orientation changes.
        /// </summary>
        private void EnablePopup()
        {
            ApplicationBar.Opacity = 0;
            ApplicationBar.IsMenuEnabled = false;
            (ApplicationBar.Buttons[0] as ApplicationBarIconButton).IconUri = new Uri("/icons/appbar.back.rest.png", UriKind.Relative);
            (ApplicationBar.Buttons[1] as ApplicationBarIconButton).IconUri = new Uri("/icons/appbar.next.rest.png", UriKind.Relative);

            SystemTray.IsVisible = false;
            popupImageViewer.IsOpen = true;
            SetOrientation_PortraitOrLandscape();
            OrientationChanged += DisplayMedia_PrivateAlbum_OrientationChanged;
        }

        /// <summary>
        /// Restores the add and camera icons and releases the displayed image. It also re-enables
        /// both buttons, because SetDislayImage may have disabled one at an end, and returns the
        /// page to portrait.
        /// </summary>
        private void DisablePopup()
        {
            ApplicationBar.Opacity = 1;
            ApplicationBar.IsMenuEnabled = true;
            (ApplicationBar.Buttons[0] as ApplicationBarIconButton).IconUri = new Uri("/icons/appbar.add.rest.png", UriKind.Relative);
            (ApplicationBar.Buttons[1] as ApplicationBarIconButton).IconUri = new Uri("/icons/appbar.feature.camera.rest.png", UriKind.Relative);

            ImageViewerFromPopUp.Source = null;
            SystemTray.IsVisible = true;
            popupImageViewer.IsOpen = false;

            (ApplicationBar.Buttons[0] as ApplicationBarIconButton).IsEnabled = true;
            (ApplicationBar.Buttons[1] as ApplicationBarIconButton).IsEnabled = true;
            lstBoxPictures.SelectedIndex = -1;
            SetOrientation_Portrait();
        }

        /// <summary>
        /// For an index in range, disables "previous" at the first item and "next" at the last,
        /// vibrating for 200 ms at either end, then shows that item's Image. With three items,
        /// index 0 disables previous, index 2 disables next, and index 1 enables both; a one-item
        /// album disables both.
        /// </summary>
        private void SetDislayImage(int idx)
        {
            if (idx >= 0)
            {
                if (idx < locAlbPicCollection.Count)
                {
                    if (idx == 0)
                    {
                        (ApplicationBar.Buttons[0] as ApplicationBarIconButton).IsEnabled = false;
                        VibrateController.Default.Start(TimeSpan.FromMilliseconds(200));
                    }
                    else
                    {
                        (ApplicationBar.Buttons[0] as ApplicationBarIconButton).IsEnabled = true;
                    }

                    if (idx == (locAlbPicCollection.Count - 1))
                    {
                        (ApplicationBar.Buttons[1] as ApplicationBarIconButton).IsEnabled = false;
                        VibrateController.Default.Start(TimeSpan.FromMilliseconds(200));
                    }
                    else
                    {
                        (ApplicationBar.Buttons[1] as ApplicationBarIconButton).IsEnabled = true;
                    }

                    ImageViewerFromPopUp.Source = locAlbPicCollection[idx].Image;
                }
                else
                {
                    // An index past the end leaves the image unchanged and steps the counter back;
                    // with three items, index 3 sets nCurrentDisplayImageIdx back to 2.
                    nCurrentDisplayImageIdx--;
                }
            }
            else
            {
                // A negative index leaves the image unchanged and sets the counter to -1, so the
                // next "next" press shows item 0.
                nCurrentDisplayImageIdx = -1;
            }
        }

        private void SetOrientation_PortraitOrLandscape()
        {
            SupportedOrientations = SupportedPageOrientation.PortraitOrLandscape;
        }

        private void SetOrientation_Portrait()
        {
            SupportedOrientations = SupportedPageOrientation.Portrait;
        }

        /// <summary>
        /// Resizes the popup from page resources for the new orientation; a missing key leaves that
        /// dimension as it was. Every orientation whose name is neither PortraitUp nor PortraitDown
        /// uses the landscape sizes.
        /// </summary>
        void DisplayMedia_PrivateAlbum_OrientationChanged(object sender, OrientationChangedEventArgs e)
        {
            if (e.Orientation.ToString() == "PortraitUp" || e.Orientation.ToString() == "PortraitDown")
            {
                if (Resources["PopupWidth_Portrait"] != null)
                    popupImageViewer.Width = (double)Resources["PopupWidth_Portrait"];
                if (Resources["PopupHeight_Portrait"] != null)
                    popupImageViewer.Height = (double)Resources["PopupHeight_Portrait"];
            }
            else
            {
                if (Resources["PopupWidth_Landscape"] != null)
                    popupImageViewer.Width = (double)Resources["PopupWidth_Landscape"];
                if (Resources["PopupHeight_Landscape"] != null)
                    popupImageViewer.Height = (double)Resources["PopupHeight_Landscape"];
            }
        }

        /// <summary>
        /// Opens the stored file at the item's ImagePath and writes it to the phone's media library
        /// under the item's Name.
        /// </summary>
        private void SaveImage(PrivateAlbumImageData data)
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {

                using (var stream = store.OpenFile(data.ImagePath, FileMode.Open))
                {
                    using (var media = new Microsoft.Xna.Framework.Media.MediaLibrary())
                        media.SavePicture(data.Name, stream);

                }
            }
        }


        /// <summary>
        /// Creates the export timer with a 300 ms interval but does not start it.
        /// </summary>
        void CreateSaveImageTimer()
        {
            timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromMilliseconds(300);
            timer.Tick += timer_Tick;

        }

        /// <summary>
        /// Each tick exports one selected item and updates the "n/total" text. With three selected,
        /// ticks one to three save items and show 1/3, 2/3 and 3/3; tick four hides the popup,
        /// stops the timer and resets the page, which also clears the selection.
        /// </summary>
        void timer_Tick(object sender, EventArgs e)
        {
            System.GC.Collect();
            if (nExportSelectedImageIdx < lstBoxPictures.SelectedItems.Count)
            {
                SaveImage(lstBoxPictures.SelectedItems[nExportSelectedImageIdx++] as PrivateAlbumImageData);
                currentSavedProgress.Text = "保存中... " + nExportSelectedImageIdx + "/" + lstBoxPictures.SelectedItems.Count;
            }
            else
            {
                Stop();
                ResetPageSettting();
            }

        }

        /// <summary>
        /// Resets the position so each export starts from the first selected item.
        /// </summary>
        void StartExportTimer()
        {
            nExportSelectedImageIdx = 0;

            timer.Start();
        }


        /// <summary>
        /// Hides the progress popup, then stops the timer; both must already have been created.
        /// </summary>
        public void Stop()
        {
            HidePopup();

            StopTimer();
        }

        void StopTimer()
        {
            timer.Stop();
        }

        /// <summary>
        /// On the first call, builds a 480-wide horizontal panel in the accent colour, holding the
        /// progress text and shifted 700 units down. Later calls only reset the existing text for
        /// the new count and return.
        /// </summary>
        private void CreatePopUp_Export(int n)
        {
            if (popup != null)
            {
                currentSavedProgress.Text = "Saving... 0/" + n;
                return;
            }
            popup = new Popup();

            double shortSize = (double)Application.Current.Resources["PhoneFontSizeSmall"];
            Brush brush = (Brush)Application.Current.Resources["PhoneForegroundBrush"];

            StackPanel layout;
            layout = new StackPanel()
            {
                Orientation = System.Windows.Controls.Orientation.Horizontal,
                Background = (Brush)Application.Current.Resources["PhoneAccentBrush"],
                Width = 480
            };
            // The assignment inside the Add call stores the text block in currentSavedProgress for
            // timer_Tick to update.
            layout.Children.Add(currentSavedProgress = new TextBlock()
            {
                Text = "保存中... 0/" + n,
                FontSize = shortSize,
                Foreground = brush,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center

            });
            layout.RenderTransform = new CompositeTransform()
            {
                TranslateY = 700.0,
                CenterX = 0,
                CenterY = 0
            };

            popup.Child = layout;
        }

        private void ShowPopup()
        {
            popup.IsOpen = true;
        }

        private void HidePopup()
        {
            popup.IsOpen = false;
        }

        /// <summary>
        /// Holds the capture task while one is pending; LaunchCameraTask starts a task only when
        /// this is null, and ctask_Completed sets it back to null.
        /// </summary>
        CameraCaptureTask ctask;


        private void LaunchCameraTask()
        {
            if (ctask == null)
            {
                ctask = new CameraCaptureTask();
                ctask.Completed += new EventHandler<PhotoResult>(ctask_Completed);
                ctask.Show();
            }
        }

        /// <summary>
        /// Saves the photo only when the task returns OK with a stream. It clears IsAppReActivated,
        /// so the flag does not send the next OnNavigatedTo to the lock screen, and releases the
        /// task.
        /// </summary>
        private void ctask_Completed(object sender, PhotoResult e)
        {
            if (e.TaskResult == TaskResult.OK)
            {
                if (e.ChosenPhoto != null)
                {
                    SaveImage(e.ChosenPhoto);
                }
            }
            if ((Application.Current as App).IsAppReActivated)
            {
                (Application.Current as App).IsAppReActivated = false;
            }
            ctask = null;

        }

        /// <summary>
        /// Writes the same stream twice under one file name: once to the album folder with the
        /// argument 100, and once to its Thumb folder with the argument 5.
        /// </summary>
        private void SaveImage(Stream stream)
        {
            string sImagePath, sThumbPath;

            GetNewImageFilePath(out sImagePath, out sThumbPath);

            IsolatedStorageHelper.SaveImageStream(stream, sImagePath, 100);
            IsolatedStorageHelper.SaveImageStream(stream, sThumbPath, 5);

        }

        /// <summary>
        /// The file name follows "{date}_{milliseconds}_{count}.jpg", where date is the short date
        /// string with '/' turned into '_'. The milliseconds come from the current time of day, and
        /// count is the number of album files whose names contain that date. The thumbnail path
        /// uses the same name under the album's "Thumb/" folder.
        /// </summary>
        private void GetNewImageFilePath(out string sImageFilePath, out string sThumbFilePath)
        {
            int nTodayTotalFileCount = 0;
            string curLibThumbPath = sCurrentLibraryPath + "Thumb" + "/";

            string sTodayDate = DateTime.Now.ToShortDateString().Replace('/', '_');

            GetFileCountForTodayDate(sCurrentLibraryPath, sTodayDate, out nTodayTotalFileCount);

            string sFileName = string.Format("{0}_{1}_{2}.jpg", sTodayDate, DateTime.Now.TimeOfDay.TotalMilliseconds.ToString(), nTodayTotalFileCount);

            sImageFilePath = string.Format("{0}{1}", sCurrentLibraryPath, sFileName);
            sThumbFilePath = string.Format("{0}{1}", curLibThumbPath, sFileName);
        }

        /// <summary>
        /// Counts album file names that contain the date text anywhere in the name, not only as a
        /// prefix.
        /// </summary>
        private void GetFileCountForTodayDate(string sLibPath, string sTodayDate, out int count)
        {
            count = 0;
            string[] arryItems = IsolatedStorageHelper.GetFileNames(sLibPath + "*.*");

            foreach (string item in arryItems)
            {
                if (item.Contains(sTodayDate))
                {
                    count++;
                }
            }

        }
    }
}
