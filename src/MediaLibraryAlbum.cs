/*
 * Wraps a PictureAlbum so a list item can bind to it and show a thumbnail of the album.
 */
using System.IO;
using Microsoft.Xna.Framework.Media;
using System.Windows.Media.Imaging;

namespace PrivatePhoto
{
    public class MediaLibraryAlbum
    {
        private PictureAlbum album;
        public PictureAlbum PicAlbum
        {
            get { return album; }
            set { album = value; }
        }

        public BitmapImage FolderThumbnail
        {
            get
            {
                // Uses the first picture's thumbnail, disposing the stream once SetSource has read
                // it. An empty album gets a fixed cancel icon. A new image is built on every read.
                if (album.Pictures.Count > 0)
                {
                    BitmapImage bitMap = new BitmapImage();
                    using (Stream thumb = album.Pictures[0].GetThumbnail())
                        bitMap.SetSource(thumb);
                    return bitMap;
                }
                else
                {
                    var uri = new System.Uri("/icons/appbar.cancel.rest.png", System.UriKind.Relative);
                    BitmapImage bitMap = new BitmapImage(uri);
                    return bitMap;
                }
            }
        }
    }
}
