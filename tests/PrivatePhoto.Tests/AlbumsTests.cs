/*
 * Scripted tests of the album list page, covering listing, opening, creating and deleting albums,
 * the trial limit and the review prompt. Each test seeds album folders, unlocks the session,
 * drives it with text commands, and checks the Screen, the Log, the Settings store and the folders
 * on disk.
 */
using System.IO;
using PrivatePhoto.Pages;
using Xunit;

namespace PrivatePhoto.Tests
{
    public class AlbumsTests
    {
        [Fact]
        public void TheListShowsEachAlbumWithItsThumbnailAndCountAndOpensIt()
        {
            // An empty album shows an icon in place of a thumbnail and a count of 0. Trip shows a
            // 160x120 thumbnail and a count of 2. Selecting row 1 opens the album page titled
            // Trip.
            using var s = new PhoneSession();
            s.AddAlbum("Empty", 0);
            s.AddAlbum("Trip", 2);
            s.Unlocked();
            Assert.Contains("row 0: image /icons/appbar.cancel.rest.png | text: Empty | text: 0", s.Screen);
            Assert.Contains("row 1: image 160x120 | text: Trip | text: 2", s.Screen);
            s.Run("select lstBoxLocalGallary 1");
            Assert.IsType<DisplayMedia_PrivateAlbum>(s.Phone.Page);
            Assert.Contains("text PageTitle: Trip", s.Screen);
        }

        [Fact]
        public void TheReviewPromptCountsDownOnceALaunchAndOpensTheStoreOnOk()
        {
            // One unlocked launch leaves the counter at 14. A launch that finds it at 0 asks for a
            // review. On cancel, the count starts again at 15 and IsAppReviewd stays false. On ok,
            // the store's review page is logged and IsAppReviewd becomes true.
            using var s = new PhoneSession().Unlocked();
            Assert.Equal(14, s.Settings["PromptReviewCounter"]);
            s.Settings["PromptReviewCounter"] = 0;
            s.Answers.Enqueue("cancel");
            s.Launch().Dial(PhoneSession.Password);
            Assert.Equal(15, s.Settings["PromptReviewCounter"]);
            Assert.Equal(false, s.Settings["IsAppReviewd"]);
            s.Settings["PromptReviewCounter"] = 0;
            s.Answers.Enqueue("ok");
            s.Launch().Dial(PhoneSession.Password);
            Assert.Contains("[store] review page of this app", s.Log);
            Assert.Equal(true, s.Settings["IsAppReviewd"]);
        }

        [Fact]
        public void AnAlbumNeedsANameAndIsCreatedByDoneOrEnter()
        {
            // Pressing Enter with an empty name keeps the add page open with 完成 disabled. Once a
            // name is typed, either Enter or 完成 creates the album folder together with its Thumb
            // subfolder. Both new albums then list a count of 0.
            using var s = new PhoneSession().Unlocked();
            s.Run("tap 添加", "key txtBoxAlbName Enter");
            Assert.IsType<AddNewAlbumPage>(s.Phone.Page);
            Assert.Contains("button btnDone \"完成\" (disabled)", s.Screen);
            s.Run("type txtBoxAlbName Trip", "key txtBoxAlbName Enter");
            Assert.True(Directory.Exists(Path.Combine(s.Album("Trip"), "Thumb")));
            s.Run("tap 添加", "type txtBoxAlbName Home", "tap 完成");
            Assert.True(Directory.Exists(Path.Combine(s.Album("Home"), "Thumb")));
            Assert.Contains("text: Home | text: 0", s.Screen);
            Assert.Contains("text: Trip | text: 0", s.Screen);
        }

        [Fact]
        public void TheTrialStopsAtTwoAlbumsAndOffersTheStore()
        {
            // With two albums already present, 添加 shows an OK/Cancel box instead of the add page.
            // The queued "ok" opens the store's detail page, and no navigation to AddNewAlbumPage
            // is logged.
            using var s = new PhoneSession();
            s.AddAlbum("Home", 0);
            s.AddAlbum("Trip", 0);
            s.Unlocked().Answers.Enqueue("ok");
            s.Run("tap 添加");
            Assert.Contains("[store] detail page of Applications YOUR_MARKETPLACE_APP_ID", s.Log);
            Assert.DoesNotContain("[navigated] /Pages/AddNewAlbumPage.xaml", s.Log);
        }

        [Fact]
        public void EditModeDeletesOnlyAConfirmedAlbumWithItsPictures()
        {
            // Edit mode hides the app bar buttons. Cancelling the box for row 0 keeps Home. Note
            // that the confirmation shows the album name in capitals, 'HOME'. The ok for row 1
            // removes Trip's folder and its picture, leaving one row. After 完成, row 0 still opens
            // Home.
            using var s = new PhoneSession();
            s.AddAlbum("Home", 1);
            s.AddAlbum("Trip", 1);
            s.Unlocked();
            s.Run("tap 编辑");
            Assert.DoesNotContain("appbar button", s.Screen);
            s.Answers.Enqueue("cancel");
            s.Run("tap btnDelete 0");
            Assert.Contains("[message box] Confirm Delete Album: 'HOME'", s.Log);
            s.Answers.Enqueue("ok");
            s.Run("tap btnDelete 1");
            Assert.True(Directory.Exists(s.Album("Home")));
            Assert.False(Directory.Exists(s.Album("Trip")));
            Assert.Contains("list lstBoxLocalGallary (1 rows)", s.Screen);
            s.Run("tap 完成", "select lstBoxLocalGallary 0");
            Assert.Contains("text PageTitle: Home", s.Screen);
        }
    }
}
