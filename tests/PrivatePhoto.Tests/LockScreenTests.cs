/*
 * Drives a simulated phone through PhoneSession to check the password lock screen: the first
 * launch on an empty store, setting and confirming a six-digit password, unlocking on later
 * launches, the clear and backspace keys, the forget-password email, locking again after leaving,
 * and closing with the back key. Each test owns a session in a using block, so its temporary
 * folder is deleted afterward. Digits go in one tap at a time through Dial. Answers the phone asks
 * for come from the Answers queue, so a test queues an answer before the tap that needs it.
 */
using Xunit;

namespace PrivatePhoto.Tests
{
    public class LockScreenTests
    {
        [Fact]
        public void LaunchOnAnEmptyStoreOpensTheLockScreenThroughTheStartPageInTrialMode()
        {
            using var s = new PhoneSession().Launch();
            // Only the [navigated] entries are compared, in order: the start page comes first and
            // is followed by the lock screen page.
            Assert.Equal(new[] { "[navigated] /AlbumSelection_LocalMedia.xaml", "[navigated] /Pages/LockScreenMainPage.xaml" }, s.Log.FindAll(l => l.StartsWith("[navigated]")));
            Assert.IsType<LockScreenMain>(s.Phone.Page);
            // The screen dump lists each keypad digit as a button labelled with that digit.
            foreach (char digit in "0123456789") Assert.Contains("button \"" + digit + "\"", s.Screen);
            // The forget button shows as disabled here because the store is empty and no password
            // is saved yet.
            Assert.Contains("button btnForgetPasswrod \"忘记密码\" (disabled)", s.Screen);
            Assert.True(s.App.IsTrial);
        }

        [Fact]
        public void FirstLaunchStoresTheConfirmedPasswordAndOpensTheAlbums()
        {
            using var s = new PhoneSession().Launch();
            // With no stored password, the first six digits only lead to the confirm step, and
            // nothing is saved yet.
            s.Dial("123456");
            Assert.Contains("[message box] 现在确认密码", s.Log);
            Assert.Contains("text txtBlkPassBoxHeading: 确认密码", s.Screen);
            // The ok is queued before the confirming digits so that the box they raise gets ok
            // rather than null.
            s.Answers.Enqueue("ok");
            s.Dial("123456");
            Assert.Equal("123456", s.Settings["password"]);
            Assert.IsType<AlbumSelectionFromLocalMedia>(s.Phone.Page);
        }

        [Fact]
        public void AMismatchedConfirmationIsRefusedAndTheUserStartsAgain()
        {
            using var s = new PhoneSession().Launch();
            s.Dial("123456");
            // A second entry that differs is refused, nothing is stored, and the heading returns
            // to the first-entry text.
            s.Dial("654321");
            Assert.Contains("[message box] 密码不匹配", s.Log);
            Assert.False(s.Settings.TryGetValue("password", out string _));
            Assert.Contains("text txtBlkPassBoxHeading: 输入六位数密码", s.Screen);
            s.Dial("111111");
            s.Answers.Enqueue("ok");
            s.Dial("111111");
            Assert.Equal("111111", s.Settings["password"]);
        }

        [Fact]
        public void ASecondLaunchUnlocksWithTheStoredPassword()
        {
            // Unlocked has already set the password, so this Launch opens the lock screen in its
            // enter-password form.
            using var s = new PhoneSession().Unlocked();
            s.Launch();
            Assert.Contains("text PageTitle: 输入密码", s.Screen);
            s.Dial(PhoneSession.Password);
            Assert.IsType<AlbumSelectionFromLocalMedia>(s.Phone.Page);
        }

        [Fact]
        public void AWrongPasswordIsRefusedAndTheClearAndBackKeysKeepTheDigitCount()
        {
            using var s = new PhoneSession().Unlocked();
            s.Launch();
            s.Dial("12");
            // 清除 empties the box, so the two digits tapped before it do not count toward the six.
            s.Run("tap 清除");
            // A newline is appended so the check still matches an empty box when it is the last
            // line of the screen.
            Assert.Contains("password passBox: \n", s.Screen + "\n");
            s.Dial("999");
            // After 999 and 退格 the box holds two digits, so the next four make 999999, which is
            // refused and emptied.
            s.Run("tap 退格");
            Assert.Contains("password passBox: ●●\n", s.Screen);
            s.Dial("9999");
            Assert.Contains("[message box] 密码错误", s.Log);
            Assert.Contains("password passBox: \n", s.Screen);
            // Because the refusal emptied the box, six fresh digits of the stored password unlock
            // the app.
            s.Dial(PhoneSession.Password);
            Assert.IsType<AlbumSelectionFromLocalMedia>(s.Phone.Page);
        }

        [Fact]
        public void ForgetComposesTheSupportEmailOnlyOnceAPasswordExists()
        {
            using var s = new PhoneSession().Launch();
            // With no password saved the button is disabled, and the tap is only logged as
            // refused.
            s.Run("tap 忘记密码");
            Assert.Contains("refused: 忘记密码 is disabled", s.Log);
            // Unlocked saves a password, and the extra Launch returns to the lock screen, where
            // the button is now enabled.
            s.Unlocked().Launch();
            s.Run("tap 忘记密码");
            Assert.Contains("[email] To: SupportPrivatePhoto<support@mail.example>", s.Log);
            Assert.Contains("[email] Subject: 忘记密码-", s.Log);
            Assert.Contains("[email] Body: 遗失密码，提供帮助", s.Log);
        }

        [Fact]
        public void ComingBackAfterLeavingAsksForThePasswordAgain()
        {
            using var s = new PhoneSession().Unlocked();
            // After leave the lock screen is shown again, so the password has to be entered once
            // more.
            s.Run("leave");
            Assert.IsType<LockScreenMain>(s.Phone.Page);
            s.Dial(PhoneSession.Password);
            Assert.IsType<AlbumSelectionFromLocalMedia>(s.Phone.Page);
        }

        [Fact]
        public void TheBackKeyOnTheLockScreenEndsTheApp()
        {
            using var s = new PhoneSession().Launch();
            s.Run("back");
            Assert.True(s.Phone.Closed);
            Assert.Contains("[app closed] back key on the first page", s.Log);
        }
    }
}
