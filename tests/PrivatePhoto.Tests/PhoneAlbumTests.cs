/*
 * Checks importing pictures from the phone's picture library into a private store album.
 * InPhoneAlbums prepares each session: it adds an empty folder beside the copied sample library,
 * creates an album Trip with a given number of pictures, then unlocks, selects row 0 of the albums
 * list and taps 添加 to reach the phone album list. In that list Camera Roll is row 0 and the empty
 * folder is row 1. The tests use it to save pictures, to be refused an empty album and to reach
 * the trial limit.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace PrivatePhoto.Tests
{
    public class PhoneAlbumTests
    {
        static PhoneSession InPhoneAlbums(int privatePictures)
        {
            var s = new PhoneSession();
            // This empty folder gives the phone album list an entry that has no pictures.
            Directory.CreateDirectory(Path.Combine(s.Pictures, "Empty"));
            s.AddAlbum("Trip", privatePictures);
            s.Unlocked().Run("select lstBoxLocalGallary 0", "tap 添加");
            return s;
        }

        [Fact]
        public void SelectedPhonePicturesAreSavedIntoThePrivateAlbum()
        {
            using var s = InPhoneAlbums(0);
            Assert.Contains("row 0: image 99x74 | text: Camera Roll", s.Screen);
            s.Run("select GallaryListBox 0");
            Assert.IsType<DisplayMedia_PhoneAlbum>(s.Phone.Page);
            s.Run("tap select all");
            // Camera Roll holds three sample pictures, so select all marks three rows.
            Assert.Equal(3, s.Screen.Split('\n').Count(l => l.EndsWith("[selected]")));
            s.Run("tap clear", "select lstBoxMediaCollection 0", "select lstBoxMediaCollection 1", "tap save");
            Assert.IsType<AlbumSelectionClass>(s.Phone.Page);
            string[] saved = PhoneSession.Files(s.Album("Trip"));
            Assert.Equal(2, saved.Length);
            // Each saved picture has a file with the same name in Thumb.
            Assert.Equal(saved, PhoneSession.Files(Path.Combine(s.Album("Trip"), "Thumb")));
            s.Run("back");
            // Back shows the album's two pictures, one with a landscape size and one with a
            // portrait size.
            Assert.Contains("row 0: image 160x120", s.Screen);
            Assert.Contains("row 1: image 120x160", s.Screen);
        }

        [Fact]
        public void AnAlbumWithoutPicturesIsRefused()
        {
            using var s = InPhoneAlbums(0);
            s.Run("select GallaryListBox 1");
            Assert.Contains("[message box] 所选相簿无图片", s.Log);
            Assert.IsType<AlbumSelectionClass>(s.Phone.Page);
        }

        [Fact]
        public void TheTrialRefusesMoreThanNinePicturesAndOffersTheStore()
        {
            // Eight pictures already in Trip plus three selected goes past nine, so only 1 more is
            // allowed.
            using var s = InPhoneAlbums(8);
            s.Run("select GallaryListBox 0", "tap select all");
            // The queued ok accepts the box, and the store detail page is opened.
            s.Answers.Enqueue("ok");
            s.Run("tap save");
            Assert.Contains(s.Log, l => l.StartsWith("[message box] 试用模式限制 9 Pics: 你只能选择 1 更多图片"));
            Assert.Contains("[store] detail page of Applications 00000000-0000-0000-0000-000000000000", s.Log);
            // GetFiles counts only top-level files, so eight means nothing new was saved outside
            // Thumb.
            Assert.Equal(8, Directory.GetFiles(s.Album("Trip")).Length);
        }
    }
}
