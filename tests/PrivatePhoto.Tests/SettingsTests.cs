/*
 * Covers the settings page reached by tapping 设置 after unlocking: changing the password, resetting
 * the app with and without confirmation, and the actions that open the store and the mailer.
 * Answers for the boxes these taps raise are queued first, and the state is checked through the
 * store folders, Settings and the current page.
 */
using System.IO;
using Xunit;

namespace PrivatePhoto.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void ChangingThePasswordAsksForANewOneThatLaterLaunchesUse()
        {
            using var s = new PhoneSession().Unlocked();
            s.Run("tap 设置");
            // The ok answers the box that 更改密码 shows, after which the set-password page opens.
            s.Answers.Enqueue("ok");
            s.Run("tap 更改密码");
            Assert.Contains("[message box] 密码已经移除，跳转登陆 页面", s.Log);
            Assert.Contains("text PageTitle: 设置密码", s.Screen);
            s.Dial("222222");
            s.Answers.Enqueue("ok");
            s.Dial("222222");
            // A fresh launch accepts the new password, so the change was stored.
            s.Launch().Dial("222222");
            Assert.IsType<AlbumSelectionFromLocalMedia>(s.Phone.Page);
        }

        [Fact]
        public void ResetWipesAlbumsAndPasswordOnlyWhenConfirmed()
        {
            using var s = new PhoneSession();
            s.AddAlbum("Trip", 1);
            s.Unlocked().Run("tap 设置");
            // With cancel the album stays, and only the later ok removes albums and password.
            s.Answers.Enqueue("cancel");
            s.Run("tap 重置应用程序");
            Assert.True(Directory.Exists(s.Album("Trip")));
            s.Answers.Enqueue("ok");
            s.Run("tap 重置应用程序");
            Assert.False(Directory.Exists(s.Album("Trip")));
            Assert.False(s.Settings.TryGetValue("password", out string _));
            Assert.IsType<LockScreenMain>(s.Phone.Page);
            // After the reset the lock screen acts like a first launch, so the password is set and
            // confirmed again.
            s.Dial("222222");
            s.Answers.Enqueue("ok");
            s.Dial("222222");
            s.Run("back");
            // The albums list now has no rows because the reset removed Trip.
            Assert.Contains("list lstBoxLocalGallary (0 rows)", s.Screen);
        }

        [Fact]
        public void ReviewAndTheThreeEmailsReachTheStoreAndTheMailer()
        {
            using var s = new PhoneSession().Unlocked();
            s.Run("tap 设置");
            foreach (string button in new[] { "评价应用", "联系我", "报告错误", "功能建议" })
            {
                s.Run("tap " + button);
                // The password is dialled after each button so the app is unlocked again before
                // the next one is tapped.
                s.Dial(PhoneSession.Password);
            }
            Assert.Contains("[store] review page of this app", s.Log);
            Assert.Contains("[email] To: App Developer<developer@privatephoto.example>", s.Log);
            Assert.Contains("[email] Subject: PrivatePhoto Bug Submission-", s.Log);
            Assert.Contains("[email] Subject: PrivatePhoto Feature Request-", s.Log);
        }
    }
}
