/*
 * Stand-in of the phone's imaging: System.Windows.Media(.Imaging), Microsoft.Phone.PictureDecoder
 * and XNA's MediaLibrary. Pictures are decoded and encoded through SkiaSharp; the phone's
 * picture library is the folder the host names, each subfolder an album.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using SkiaSharp;
using WindowsPhone;

namespace WindowsPhone
{
    internal static class Codec
    {
        // Reads the whole stream from its start, as the phone's decoders do.
        internal static SKBitmap Decode(Stream stream)
        {
            if (stream.CanSeek) stream.Position = 0;
            var bytes = new MemoryStream();
            stream.CopyTo(bytes);
            return SKBitmap.Decode(bytes.ToArray()) ?? throw new InvalidOperationException("The picture could not be decoded.");
        }

        internal static byte[] Jpeg(SKBitmap bitmap, int width, int height, int quality)
        {
            var sized = bitmap.Width == width && bitmap.Height == height ? bitmap
                : bitmap.Resize(new SKImageInfo(width, height), new SKSamplingOptions(SKFilterMode.Linear));
            using (SKData data = sized.Encode(SKEncodedImageFormat.Jpeg, quality)) return data.ToArray();
        }
    }
}

namespace System.Windows.Media
{
    public class Brush { }
    public class Transform { }

    public class CompositeTransform : Transform
    {
        public double TranslateY { get; set; }
        public double CenterX { get; set; }
        public double CenterY { get; set; }
    }

    public class ImageSource { }

    public static class VisualTreeHelper
    {
        public static DependencyObject GetChild(DependencyObject reference, int childIndex) => ((UIElement)reference).VisualChildren.ElementAt(childIndex);
    }
}

namespace System.Windows.Media.Imaging
{
    public enum BitmapCreateOptions { None, DelayCreation, IgnoreImageCache, BackgroundCreation }

    public abstract class BitmapSource : ImageSource
    {
        internal SKBitmap Bitmap;

        public int PixelWidth => Bitmap?.Width ?? 0;
        public int PixelHeight => Bitmap?.Height ?? 0;

        public void SetSource(Stream streamSource) => Bitmap = Codec.Decode(streamSource);
    }

    // Made from a Uri it only keeps the Uri.
    public class BitmapImage : BitmapSource
    {
        public BitmapImage() { }
        public BitmapImage(Uri uriSource) { UriSource = uriSource; }

        public Uri UriSource { get; set; }
        public BitmapCreateOptions CreateOptions { get; set; }
    }

    public class WriteableBitmap : BitmapSource
    {
        public WriteableBitmap(BitmapSource source) { Bitmap = source.Bitmap?.Copy(); }
        internal WriteableBitmap(SKBitmap bitmap) { Bitmap = bitmap; }
    }

    public static class Extensions
    {
        public static void SaveJpeg(this WriteableBitmap bitmap, Stream targetStream, int targetWidth, int targetHeight, int orientation, int quality)
        {
            byte[] jpeg = Codec.Jpeg(bitmap.Bitmap, targetWidth, targetHeight, quality);
            targetStream.Write(jpeg, 0, jpeg.Length);
        }
    }
}

namespace Microsoft.Phone
{
    public static class PictureDecoder
    {
        public static WriteableBitmap DecodeJpeg(Stream source) => new WriteableBitmap(Codec.Decode(source));
    }
}

namespace Microsoft.Xna.Framework.Media
{
    public enum MediaSourceType { LocalDevice, WindowsMediaConnect }

    public sealed class MediaSource
    {
        public MediaSourceType MediaSourceType => MediaSourceType.LocalDevice;

        public static IList<MediaSource> GetAvailableMediaSources() => new[] { new MediaSource() };
    }

    public sealed class MediaLibrary : IDisposable
    {
        public MediaLibrary() { }
        /// <summary>
        /// The source argument is ignored, so every library reads the same host folder.
        /// </summary>
        public MediaLibrary(MediaSource mediaSource) { }

        public PictureAlbum RootPictureAlbum => new PictureAlbum(Device.PicturesFolder);
        /// <summary>
        /// Only files inside the album folders are listed, so pictures lying directly in the
        /// picture folder are left out, while the phone's Pictures lists every picture on the
        /// device.
        /// </summary>
        public PictureCollection Pictures => new PictureCollection(RootPictureAlbum.Albums.SelectMany(a => a.Pictures).ToList());

        public Picture SavePicture(string name, Stream source)
        {
            string folder = Path.Combine(Device.PicturesFolder, "Saved Pictures");
            Directory.CreateDirectory(folder);
            using (var file = File.Create(Path.Combine(folder, name))) source.CopyTo(file);
            Device.Print("[pictures] saved Saved Pictures/" + name);
            return new Picture(Path.Combine(folder, name));
        }

        /// <summary>
        /// This does nothing, as the library holds no handle here.
        /// </summary>
        public void Dispose() { }
    }

    public sealed class PictureAlbum
    {
        readonly string folder;
        internal PictureAlbum(string folder) { this.folder = folder; }

        public string Name => Path.GetFileName(folder);

        public PictureAlbumCollection Albums => new PictureAlbumCollection(
            Directory.GetDirectories(folder).OrderBy(d => d, StringComparer.Ordinal).Select(d => new PictureAlbum(d)).ToList());

        public PictureCollection Pictures => new PictureCollection(Directory.GetFiles(folder)
            .Where(f => f.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) || f.EndsWith(".png", StringComparison.OrdinalIgnoreCase))
            .OrderBy(f => f, StringComparer.Ordinal).Select(f => new Picture(f)).ToList());
    }

    public sealed class PictureAlbumCollection : ReadOnlyCollection<PictureAlbum>
    {
        internal PictureAlbumCollection(IList<PictureAlbum> albums) : base(albums) { }
    }

    public sealed class PictureCollection : ReadOnlyCollection<Picture>
    {
        internal PictureCollection(IList<Picture> pictures) : base(pictures) { }
    }

    public sealed class Picture
    {
        readonly string file;
        internal Picture(string file) { this.file = file; }

        public Stream GetImage() => new MemoryStream(File.ReadAllBytes(file));

        // A JPEG scaled down to fit 99 x 99 pixels.
        public Stream GetThumbnail()
        {
            using (var stream = GetImage())
            {
                SKBitmap bitmap = Codec.Decode(stream);
                double scale = Math.Min(1, 99.0 / Math.Max(bitmap.Width, bitmap.Height));
                int width = Math.Max(1, (int)(bitmap.Width * scale)), height = Math.Max(1, (int)(bitmap.Height * scale));
                return new MemoryStream(Codec.Jpeg(bitmap, width, height, 90));
            }
        }
    }
}
