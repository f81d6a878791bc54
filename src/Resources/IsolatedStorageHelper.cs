/*
 * Static helpers over the application's isolated storage that save bitmaps as JPEG files, load
 * them back, create and list album folders, and delete files or whole albums. Every method opens
 * the user store and disposes it before returning, so no state is shared between calls. Album
 * folders sit under App.PrivateAlbumRoot with a Thumb subfolder for thumbnails, which
 * CreatetLocLibFolder makes and DeleteAlbum removes. The directory, listing and delete methods
 * catch all exceptions and return null or do nothing, while the save and load methods let storage
 * errors reach the caller.
 */
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows.Media.Imaging;
using System.Windows;
using System.Windows.Resources;

namespace PrivatePhoto.Resources
{
    public static class IsolatedStorageHelper
    {

        #region SaveImages

        //Save image from Stream 
        public static void SaveImageStream(Stream imageStream, string isoPath, int quality)
        {
            using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // The source is decoded here and then re-encoded as JPEG at its own pixel size, so
                // an 800x600 picture saved with quality 85 becomes an 800x600 JPEG at that
                // quality.
                BitmapImage bitmap = new BitmapImage();
                bitmap.CreateOptions = BitmapCreateOptions.DelayCreation;
                bitmap.SetSource(imageStream);


                // FileMode.Create replaces any existing file at isoPath, and the folder holding it
                // must already exist.
                using (IsolatedStorageFileStream fileStream = storage.OpenFile(isoPath, FileMode.Create))
                {
                    if (bitmap != null && fileStream != null)
                    {
                        WriteableBitmap wb = new WriteableBitmap(bitmap);
                        wb.SaveJpeg(fileStream, bitmap.PixelWidth, bitmap.PixelHeight, 0, quality);
                    }
                    fileStream.Close();
                }
            }
        }

        /// <summary>
        /// Does the same JPEG re-encoding as SaveImageStream, but from an already decoded
        /// BitmapImage. The file is created before bmp is checked, so a null bmp leaves an empty
        /// file at isoPath.
        /// </summary>
        public static void SaveBitmap(BitmapImage bmp, string isoPath, int quality)
        {
            using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                using (IsolatedStorageFileStream fileStream = storage.OpenFile(isoPath, FileMode.Create))
                {
                    if (bmp != null && fileStream != null)
                    {
                        WriteableBitmap wb = new WriteableBitmap(bmp);
                        wb.SaveJpeg(fileStream, bmp.PixelWidth, bmp.PixelHeight, 0, quality);
                    }
                    fileStream.Close();
                }
            }


        }

        #endregion

        #region Load File

        /// <summary>
        /// Opens the file at isoPath and hands its stream to a new BitmapImage; a missing file
        /// makes OpenFile throw, since nothing here catches it. Each call yields a new bitmap, with
        /// no caching.
        /// </summary>
        public static BitmapImage GetBitmapImage(string isoPath)
        {
            BitmapImage b = null;
            using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                using (IsolatedStorageFileStream fileStream = storage.OpenFile(isoPath, FileMode.Open))
                {
                    if (fileStream != null)
                    {
                        b = new BitmapImage();
                        b.CreateOptions = BitmapCreateOptions.DelayCreation;
                        b.SetSource(fileStream);
                    }
                    fileStream.Close();
                }
            }

            return b;
        } 
        #endregion

        #region Create Directory

        /// <summary>
        /// Creates path only if it is absent; any failure is caught and ignored, so callers get no
        /// sign that the folder is missing.
        /// </summary>
        public static void CreateDirectory(string path)
        {
            using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                try
                {
                    if (!storage.DirectoryExists(path))
                    {
                        storage.CreateDirectory(path);
                    }
                }
                catch
                {
                    //Error handling
                }
            }
        }

        /// <summary>
        /// Builds the album folder from App.PrivateAlbumRoot: for example, root "Private" and
        /// folderName "Trip" give Private\Trip and Private\Trip\Thumb.
        /// </summary>
        public static void CreatetLocLibFolder(string folderName)
        {
            using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                string LibPath = (Application.Current as App).PrivateAlbumRoot + "\\" + folderName;
                string ThumbPath = LibPath + @"\Thumb";
                try
                {
                    // The Thumb subfolder is created only together with a new album folder, so an
                    // existing album without Thumb is left as it is.
                    if (!storage.DirectoryExists(LibPath))
                    {
                        storage.CreateDirectory(LibPath);
                        storage.CreateDirectory(ThumbPath);
                    }
                }
                catch 
                {
                    //Error handling
                }
            }
        }

        #endregion

        #region Get Directory
        
        /// <summary>
        /// Returns the folder names matching path as a search pattern, or null on any error, so
        /// callers must tell null apart from an empty array.
        /// </summary>
        public static string[] GetDirectories(string path)
        {
            using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                try
                {
                    return storage.GetDirectoryNames(path);
                }
                catch
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Works like the overload above, but lists folders at the store root.
        /// </summary>
        public static string[] GetDirectories()
        {
            using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                try
                {
                    return storage.GetDirectoryNames();
                }
                catch
                {
                    return null;
                }
            }
        }        
        #endregion

        #region Get FileNames
        /// <summary>
        /// Lists file names matching path, returning null instead of throwing when the search
        /// fails.
        /// </summary>
        public static string[] GetFileNames(string path)
        {
            using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                try
                {
                    return storage.GetFileNames(path);
                }
                catch
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Lists files at the store root only, with null on failure.
        /// </summary>
        public static string[] GetFileNames()
        {
            using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                try
                {
                    return storage.GetFileNames();
                }
                catch
                {
                    return null;
                }
            }
        }
        #endregion

        #region Delete Directories/Albums

        /// <summary>
        /// DeleteDirectory only removes empty folders, so the album files go first, then the Thumb
        /// files, then Thumb itself, and the album folder last.
        /// </summary>
        public static void DeleteAlbum(string albumName)
        {
            using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                try
                {
                    string albumPath = (Application.Current as App).PrivateAlbumRoot + @"/" + albumName;
                    if (storage.DirectoryExists(albumPath))
                    {
                        // Names come back without their folder, so each is joined to albumPath
                        // again before deletion.
                        string[] files = storage.GetFileNames(albumPath + @"/*.*");
                        if (files.Length > 0)
                        {
                            foreach (var f in files)
                            {
                                storage.DeleteFile(albumPath + "/" + f);
                            }
                        }
                        files = storage.GetFileNames(albumPath + @"/Thumb/*.*");
                        if (files.Length > 0)
                        {
                            foreach (var f in files)
                            {
                                storage.DeleteFile(albumPath + @"/Thumb/" + f);
                            }
                        }
                        storage.DeleteDirectory(albumPath + @"/Thumb");
                        storage.DeleteDirectory(albumPath);
                    }
                }
                catch 
                { 
                    //Error Handling 
                }
            }
        } 
        #endregion

        #region Delete Files

        /// <summary>
        /// A missing file is skipped silently, and any deletion error is swallowed.
        /// </summary>
        public static void DeleteFiles(string file)
        {
            using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                try
                {
                    if (storage.FileExists(file))
                    {
                        storage.DeleteFile(file);
                    }
                }
                catch
                {
                    //Error Handling
                }
            }

        }

        /// <summary>
        /// One try wraps the whole loop, so the first failing delete stops the rest, leaving
        /// earlier files deleted and later ones in place; a null list is also caught.
        /// </summary>
        public static void DeleteFiles(List<string> files)
        {
            using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                try
                {
                    foreach (string f in files)
                    {
                        if (storage.FileExists(f))
                        {
                            storage.DeleteFile(f);
                        }
                    }
                }
                catch
                {
                    //Error Handling
                }
            }
        }
        #endregion
    }
}
