/*
 * Holds one album's bound data: its display name, store path, file count and thumbnail. Path is
 * stored in prefixed form, and Thumb reads isolated storage on every access to find an image for
 * the album.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using Microsoft.Xna.Framework.Media;
using System.Windows.Media.Imaging;
using PrivatePhoto.Resources;
using System.IO;
using System.IO.IsolatedStorage;
namespace PrivatePhoto
{
    public class LocalMediaAlbum
    {
        private string _name;
        private string _localPath;
        private string _ThumbPath;
        BitmapImage folderThumbnail;
        private int _ImageCount;
        public String Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }
        public string Path
        {
            get
            {
                return this._localPath;
            }
            set
            {
                // Stores the given directory name wrapped as "LocalMediaLibrary/<name>/", so
                // "Trip" becomes "LocalMediaLibrary/Trip/" and reading Path gives that prefixed
                // form.
                this._localPath = "LocalMediaLibrary/" + value + "/";
            }
        }
        public int Count
        {
            get
            {
                return this._ImageCount;
            }
            set
            {
                this._ImageCount = value;
            }
        }
        public BitmapImage Thumbnail
        {
            get
            {
                return folderThumbnail;
            }
            set
            {
                folderThumbnail = value;
            }
        }
        public string ThumbPath
        {
            get
            {
                return this._ThumbPath;
            }
            set
            {
                this._ThumbPath = value;
            }
        }
        public BitmapImage Thumb
        {
            get
            {
                using (IsolatedStorageFile fileStore = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // The first .jpg directly in the album folder only supplies a name. The image
                    // itself is loaded from the Thumb subfolder under that name, for example
                    // "LocalMediaLibrary/Trip/Thumb/1.jpg". An album with no .jpg gets the cancel
                    // icon from the app package, and any failure while loading yields null.
                    string[] thumbnails = fileStore.GetFileNames(Path + "*.jpg");
                    try
                    {
                        if (thumbnails.Length > 0)
                        {
                            return IsolatedStorageHelper.GetBitmapImage(Path + "Thumb/" + thumbnails[0]);
                        }
                        else
                        {
                            BitmapImage bmap = new BitmapImage();
                            Uri folderThumbnailUri = new Uri("/icons/appbar.cancel.rest.png", UriKind.Relative);
                            bmap.UriSource = folderThumbnailUri;
                            return bmap;
                        }
                    }
                    catch
                    {

                        return null;
                    }
                }
            }
        }
    }
}
