/*
 * Wraps a phone media library Picture together with a settable thumbnail slot. Image and TempThumb
 * build a new BitmapImage from the Picture's full image or thumbnail stream on every get, so
 * Picture must be set first. Thumb is only a stored value and is not filled from Picture here.
 */
using Microsoft.Xna.Framework.Media;
using System.Windows.Media.Imaging;

namespace PrivatePhoto
{
    public class PhoneAlbumFileData
    {
        private BitmapImage _bmpThumb;
        private Picture _pic;

        public Picture Picture
        {
            get { return _pic; }
            set { _pic = value; }
        }

        public BitmapImage Thumb
        {
            get { return _bmpThumb; }
            set { _bmpThumb = value; }
        }

        public BitmapImage Image
        {
            get
            {
                BitmapImage b = new BitmapImage();
                b.CreateOptions = BitmapCreateOptions.DelayCreation;
                b.SetSource(this.Picture.GetImage());

                return b;
            }
        }

        public BitmapImage TempThumb
        {
            get
            {
                BitmapImage b = new BitmapImage();
                b.CreateOptions = BitmapCreateOptions.DelayCreation;
                b.SetSource(this.Picture.GetThumbnail());
                return b;
            }
        }
    }
}
