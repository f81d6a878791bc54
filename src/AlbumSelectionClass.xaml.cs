/*
 * Lists the picture albums of the phone's local media library in a list box and opens the album
 * display page when the user picks an album that holds pictures. Each visit to the page rebuilds
 * the list and clears any selection. Picking an item stores its album in selPicAlbum.
 * OnNavigatedFrom then passes that album to the DisplayMedia_PhoneAlbum page, so the album must be
 * stored before navigation leaves. After reactivation the page shows the lock screen instead of
 * loading albums.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

using Microsoft.Phone.Controls;

using Microsoft.Xna.Framework.Media;

namespace PrivatePhoto
{
    public partial class AlbumSelectionClass : PhoneApplicationPage
    {
        MediaLibrary medLib;
        PictureAlbumCollection allAlbums;
        ObservableCollection<MediaLibraryAlbum> libCollection;
        PictureAlbum selPicAlbum;

        // Constructor
        public AlbumSelectionClass()
        {
            InitializeComponent();

            GallaryListBox.SelectionChanged += new SelectionChangedEventHandler(GallaryListBox_SelectionChanged);

            Loaded += new RoutedEventHandler(AlbumSelectionClass_Loaded);
        }

        void AlbumSelectionClass_Loaded(object sender, RoutedEventArgs e)
        {
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // After reactivation the lock screen comes first, and clearing the flag lets the next
            // visit load albums normally.
            if ((App.Current as App).IsAppReActivated)
            {
                Navigation.GoToPage(this, ApplicationPages.LockScreen);
                (App.Current as App).IsAppReActivated = false;
                return;
            }


            // The list is rebuilt on every visit, and ItemsSource is pointed at this new
            // collection, which SelectionChanged then indexes into by position.
            libCollection = GetAlbumsList();
            if (null != libCollection)
            {
                GallaryListBox.ItemsSource = libCollection;
            }

            if (GallaryListBox.Items.Count > 0)
            {
                // Clearing a leftover selection lets the same album be picked again; setting -1
                // raises SelectionChanged, which ignores negative indexes.
                if (GallaryListBox.SelectedIndex >= 0)
                {
                    GallaryListBox.SelectedIndex = -1;
                }
            }
        }

        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs args)
        {
            if (args.Content is DisplayMedia_PhoneAlbum)
            {
                (args.Content as DisplayMedia_PhoneAlbum).MedLibSelAlbum = selPicAlbum;
            }

            base.OnNavigatedFrom(args);
        }

        private ObservableCollection<MediaLibraryAlbum> GetAlbumsList()
        {
            ObservableCollection<MediaLibraryAlbum> lib = new ObservableCollection<MediaLibraryAlbum>();
            MediaLibraryAlbum MedLibAlbum;

            foreach (MediaSource mediaSource in MediaSource.GetAvailableMediaSources())
            {
                if (mediaSource.MediaSourceType == MediaSourceType.LocalDevice)
                {
                    medLib = new MediaLibrary(mediaSource);
                    allAlbums = medLib.RootPictureAlbum.Albums;


                    foreach (PictureAlbum pictAlbum in allAlbums)
                    {
                        MedLibAlbum = new MediaLibraryAlbum();
                        MedLibAlbum.PicAlbum = pictAlbum;
                        lib.Add(MedLibAlbum);
                    }

                }
            }
            return lib;
        }

        private void GallaryListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (GallaryListBox.SelectedIndex >= 0)
            {
                // An empty album is refused with a message and the selection is reset, so
                // selPicAlbum keeps its earlier value and no navigation happens.
                if (libCollection[GallaryListBox.SelectedIndex].PicAlbum.Pictures.Count > 0)
                {
                    selPicAlbum = libCollection[GallaryListBox.SelectedIndex].PicAlbum;
                    Navigation.GoToPage(this, ApplicationPages.PhoneAlbumContentDisplay);
                }
                else
                {
                    MessageBox.Show("所选相簿无图片");
                    GallaryListBox.SelectedIndex = -1;
                }

            }


        }
    }
}
