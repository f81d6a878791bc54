/*
 * Describes one image kept in isolated storage by its album path, file name and full image path,
 * and loads it on demand through IsolatedStorageHelper. Thumb, Image and WBMP reopen storage on
 * every call, while Thumbnail only holds whatever bitmap a caller assigns.
 */
using PrivatePhoto.Resources;
using System.IO.IsolatedStorage;
using System.IO;
using System.Windows.Media.Imaging;
using Microsoft.Xna.Framework.Media;
using Microsoft.Phone;

namespace PrivatePhoto
{
    public class PrivateAlbumImageData
    { 
        private string _name;
        private string _AlbumPath;
        private string _fullPath;
        private string _ThumbPath;

        private BitmapImage _thumb;

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string AlbumPath
        {
            get { return _AlbumPath; }
            set { _AlbumPath = value; }
        }

        public string ImagePath
        {
            get { return _fullPath; }
            set { _fullPath = value; }
        }

        public BitmapImage Thumbnail
        {
            get {
                return _thumb;
            }
            set { _thumb = value; }
        }

        public string ThumbPath
        {
            // No separator is inserted before Thumb, so AlbumPath must end with one: AlbumPath
            // "Albums/Trip/" and Name "a.jpg" give "Albums/Trip/Thumb/a.jpg".
            get { return AlbumPath + @"Thumb/" + Name; }
        }

        public BitmapImage Thumb
        {
            get
            {
                return IsolatedStorageHelper.GetBitmapImage(ThumbPath);
            }
        }

        public BitmapImage Image
        {
            get
            {
                return IsolatedStorageHelper.GetBitmapImage(ImagePath);
            }
        }

        /// <summary>
        /// Decodes the JPEG at ImagePath into an editable WriteableBitmap; opening with
        /// FileMode.Open throws if no file exists there.
        /// </summary>
        public WriteableBitmap WBMP()
        {
            using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                using (IsolatedStorageFileStream fileStream = storage.OpenFile(this.ImagePath, FileMode.Open))
                {
                    WriteableBitmap b= PictureDecoder.DecodeJpeg(fileStream);
                    fileStream.Close();

                    return b;
                }
            }
        }
    }
}
