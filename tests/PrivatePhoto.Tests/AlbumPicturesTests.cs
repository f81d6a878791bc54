/*
 * Scripted tests of the album page: InAlbum seeds a session with one album, "Trip", holding a
 * given number of pictures, unlocks it and opens that album from the list. Each test then drives
 * the page with text commands through Run and checks three things: the rendered Screen text, the
 * Log of device output such as vibration, store and message-box lines, and the album's files on
 * disk. Values put in Answers beforehand act as the replies to later prompts, such as the camera's
 * file path or an OK/Cancel box.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace PrivatePhoto.Tests
{
    public class AlbumPicturesTests
    {
        /// <summary>
        /// Trip is the only album, so row 0 of the album list is always the album this helper
        /// opens. The session is returned for the test to dispose.
        /// </summary>
        static PhoneSession InAlbum(int pictures)
        {
            var s = new PhoneSession();
            s.AddAlbum("Trip", pictures);
            s.Unlocked().Run("select lstBoxLocalGallary 0");
            return s;
        }

        [Fact]
        public void TheViewerStepsThroughThePicturesAndVibratesAtEitherEnd()
        {
            // With two pictures, each one sits at an end of the sequence. Opening the first
            // therefore logs exactly one 200 ms vibration. In the viewer, the tap on 拍照 moves on
            // to the second and last picture, which disables that button and vibrates a second
            // time. Back closes the popup and re-enables every app bar item.
            using var s = InAlbum(2);
            s.Run("select lstBoxPictures 0");
            Assert.Contains("popup:\n    image 160x120", s.Screen);
            Assert.Contains("appbar button 添加 (disabled)", s.Screen);
            Assert.Single(s.Log, "[vibrate] 200 ms");
            s.Run("tap 拍照");
            Assert.Contains("appbar button 拍照 (disabled)", s.Screen);
            Assert.Equal(2, s.Log.Count(l => l == "[vibrate] 200 ms"));
            s.Run("back");
            Assert.DoesNotContain("popup:", s.Screen);
            Assert.Contains("appbar menu 编辑", s.Screen);
            Assert.DoesNotContain("(disabled)", s.Screen);
        }

        [Fact]
        public void TheCameraSavesThePictureAndItsThumbnail()
        {
            // The empty album makes the file counts exact. The queued "cancel" makes the camera
            // report Cancel, so nothing is written. The beach.jpg path then yields one picture and
            // a same-named thumbnail in Thumb. Row 0 shows it at 240x160, which tells it apart
            // from seeded pictures, drawn at 160x120.
            using var s = InAlbum(0);
            s.Answers.Enqueue("cancel");
            s.Run("tap 拍照");
            Assert.Empty(PhoneSession.Files(s.Album("Trip")));
            s.Answers.Enqueue(Path.Combine(s.Pictures, "Holiday", "beach.jpg"));
            s.Run("tap 拍照");
            Assert.Single(PhoneSession.Files(s.Album("Trip")));
            Assert.Equal(PhoneSession.Files(s.Album("Trip")), PhoneSession.Files(Path.Combine(s.Album("Trip"), "Thumb")));
            Assert.Contains("row 0: image 240x160", s.Screen);
        }

        [Fact]
        public void APhotoIsShownAlsoWhereItsNameSortsBeforeTheShownPictures()
        {
            // WP_0001.jpg is copied into the album and its Thumb folder before the page opens, so
            // the list starts with one 160x120 row. After a photo is taken, the 240x160 row must
            // appear at row 0, with the older picture pushed down to row 1.
            using var s = new PhoneSession();
            s.AddAlbum("Trip", 0);
            foreach (string folder in new[] { s.Album("Trip"), Path.Combine(s.Album("Trip"), "Thumb") })
                File.Copy(Path.Combine(s.Pictures, "Camera Roll", "WP_0001.jpg"), Path.Combine(folder, "WP_0001.jpg"));
            s.Unlocked().Run("select lstBoxLocalGallary 0");
            s.Answers.Enqueue(Path.Combine(s.Pictures, "Holiday", "beach.jpg"));
            s.Run("tap 拍照");
            Assert.Contains("row 0: image 240x160", s.Screen);
            Assert.Contains("row 1: image 160x120", s.Screen);
        }

        [Fact]
        public void TheTrialOffersTheStoreInsteadOfTheCameraAtNinePictures()
        {
            // Nine pictures are enough to reach the trial limit, because the licence in this
            // session always reports a trial. Tapping 拍照 therefore brings an OK/Cancel box, and
            // the queued "ok" opens the store's detail page. The camera prompt never appears in
            // the Log.
            using var s = InAlbum(9);
            s.Answers.Enqueue("ok");
            s.Run("tap 拍照");
            Assert.Contains("[store] detail page of Applications 00000000-0000-0000-0000-000000000000", s.Log);
            Assert.DoesNotContain("[camera] photo file path (or cancel)?", s.Log);
        }

        [Fact]
        public void EditModeDeletesTheSelectedPicturesAndThumbnails()
        {
            // Entering export mode and cancelling it first checks that edit mode still opens
            // cleanly afterwards. The delete button stays disabled until a row is selected.
            // Selecting rows 0 and 2 of three leaves only the middle picture, 2.jpg, in both
            // folders. The final photo shows the list still grows once delete has run.
            using var s = InAlbum(3);
            s.Run("tap 导出", "tap 取消", "tap 编辑");
            Assert.Contains("text PageTitle: 编辑文件", s.Screen);
            Assert.Contains("button btnDelete \"删除\" (disabled)", s.Screen);
            s.Run("select lstBoxPictures 0", "select lstBoxPictures 2", "tap 删除");
            Assert.Equal(new[] { "2.jpg" }, PhoneSession.Files(s.Album("Trip")));
            Assert.Equal(new[] { "2.jpg" }, PhoneSession.Files(Path.Combine(s.Album("Trip"), "Thumb")));
            Assert.Contains("text PageTitle: Trip", s.Screen);
            Assert.Contains("list lstBoxPictures (1 rows)", s.Screen);
            s.Answers.Enqueue(Path.Combine(s.Pictures, "Holiday", "beach.jpg"));
            s.Run("tap 拍照");
            Assert.Contains("list lstBoxPictures (2 rows)", s.Screen);
        }

        [Fact]
        public void ExportWritesTheSelectedPicturesToThePhoneLibrary()
        {
            // In export mode, btnDelete performs the export. With two pictures, row 1 is 2.jpg, so
            // exactly that file lands in Saved Pictures. The page then returns to its normal title
            // and app bar with no popup.
            using var s = InAlbum(2);
            s.Run("tap 导出", "select lstBoxPictures 1", "tap btnDelete");
            Assert.Equal(new[] { "2.jpg" }, PhoneSession.Files(Path.Combine(s.Pictures, "Saved Pictures")));
            Assert.Contains("appbar menu 导出", s.Screen);
            Assert.Contains("text PageTitle: Trip", s.Screen);
            Assert.DoesNotContain("popup:", s.Screen);
        }
    }
}
