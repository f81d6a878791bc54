/*
 * Stand-in of the phone's navigation, pages and shell: System.Windows.Navigation,
 * Microsoft.Phone.Controls (frame, page, panorama), Microsoft.Phone.Shell (lifetime service,
 * application bar, system tray). Navigate and GoBack run after the current handler returns.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Shell;
using WindowsPhone;

namespace System.Windows.Navigation
{
    public class NavigationEventArgs : EventArgs
    {
        /// <summary>
        /// Only Content is carried; the phone's NavigationEventArgs also gives the Uri and the
        /// NavigationMode.
        /// </summary>
        internal NavigationEventArgs(object content) { Content = content; }
        public object Content { get; }
    }
    public delegate void NavigatedEventHandler(object sender, NavigationEventArgs e);

    /// <summary>
    /// No Uri or NavigationMode here, unlike the phone's args, so a Navigating handler cannot tell
    /// where the frame is going or whether it is going back.
    /// </summary>
    public class NavigatingCancelEventArgs : CancelEventArgs { }
    public delegate void NavigatingCancelEventHandler(object sender, NavigatingCancelEventArgs e);

    public class NavigationFailedEventArgs : EventArgs
    {
        public bool Handled { get; set; }
    }
    public delegate void NavigationFailedEventHandler(object sender, NavigationFailedEventArgs e);

    // One page in the back stack, as RemoveBackEntry hands it back.
    public sealed class JournalEntry
    {
        internal JournalEntry() { }
    }

    public sealed class NavigationService
    {
        readonly Microsoft.Phone.Controls.PhoneApplicationFrame frame;
        internal NavigationService(Microsoft.Phone.Controls.PhoneApplicationFrame frame) { this.frame = frame; }

        public bool CanGoBack => frame.CanGoBack;
        public bool Navigate(Uri source) => frame.Navigate(source);
        public void GoBack() => frame.GoBack();
        public JournalEntry RemoveBackEntry() => frame.RemoveBackEntry();

        public event NavigatingCancelEventHandler Navigating
        {
            add { frame.Navigating += value; }
            remove { frame.Navigating -= value; }
        }
    }
}

namespace Microsoft.Phone.Controls
{
    public enum SupportedPageOrientation { Portrait = 1, Landscape = 2, PortraitOrLandscape = 3 }
    public enum PageOrientation { None = 0, Portrait = 1, Landscape = 2, PortraitUp = 5, PortraitDown = 9, LandscapeLeft = 18, LandscapeRight = 34 }

    public class OrientationChangedEventArgs : EventArgs
    {
        public PageOrientation Orientation { get; internal set; }
    }

    public class PhoneApplicationFrame : ContentControl
    {
        readonly Stack<KeyValuePair<PhoneApplicationPage, Uri>> backStack = new Stack<KeyValuePair<PhoneApplicationPage, Uri>>();
        Uri current;
        internal readonly NavigationService Service;

        public PhoneApplicationFrame()
        {
            Service = new NavigationService(this);
            Device.Frame = this;
        }

        public event NavigatedEventHandler Navigated;
        public event NavigatingCancelEventHandler Navigating;
        public event NavigationFailedEventHandler NavigationFailed;

        public bool CanGoBack => backStack.Count > 0;

        internal JournalEntry RemoveBackEntry()
        {
            if (!CanGoBack) return null;
            backStack.Pop();
            // The entry is blank, while the phone's JournalEntry carries the Source of the page it
            // removed.
            return new JournalEntry();
        }

        public bool Navigate(Uri source)
        {
            Device.Post(() =>
            {
                if (!RaiseNavigating()) return;
                PhoneApplicationPage page;
                try { page = XamlLoader.CreatePage(source); }
                catch (Exception)
                {
                    var failed = new NavigationFailedEventArgs();
                    NavigationFailed?.Invoke(this, failed);
                    if (failed.Handled) return;
                    throw;
                }
                if (Content is PhoneApplicationPage old) backStack.Push(new KeyValuePair<PhoneApplicationPage, Uri>(old, current));
                Show(page, source);
            });
            return true;
        }

        public void GoBack()
        {
            if (!CanGoBack) throw new InvalidOperationException("No entries in the back stack.");
            Device.Post(() =>
            {
                if (!CanGoBack || !RaiseNavigating()) return;
                var entry = backStack.Pop();
                Show(entry.Key, entry.Value);
            });
        }

        bool RaiseNavigating()
        {
            var args = new NavigatingCancelEventArgs();
            Navigating?.Invoke(this, args);
            return !args.Cancel;
        }

        void Show(PhoneApplicationPage page, Uri uri)
        {
            (Content as PhoneApplicationPage)?.OnNavigatedFrom(new NavigationEventArgs(page));
            Content = page;
            current = uri;
            page.Frame = this;
            Device.Print("[navigated] " + uri);
            page.OnNavigatedTo(new NavigationEventArgs(page));
            page.RaiseLoaded();
            Navigated?.Invoke(this, new NavigationEventArgs(page));
        }

        internal void ReturnToCurrentPage()
        {
            if (Content is PhoneApplicationPage page) page.OnNavigatedTo(new NavigationEventArgs(page));
        }

        // The hardware back key: the page may cancel it; with no page to go back to the app ends.
        internal void BackKey()
        {
            var args = new CancelEventArgs();
            (Content as PhoneApplicationPage)?.OnBackKeyPress(args);
            if (args.Cancel) return;
            if (CanGoBack) { GoBack(); return; }
            PhoneApplicationService.Current?.RaiseClosing();
            Device.Close("back key on the first page");
        }
    }

    public class TransitionFrame : PhoneApplicationFrame { }

    public class PhoneApplicationPage : ContentControl
    {
        internal PhoneApplicationFrame Frame;

        public NavigationService NavigationService => Frame?.Service;
        public ApplicationBar ApplicationBar { get; set; }
        public SupportedPageOrientation SupportedOrientations { get; set; }
        /// <summary>
        /// Nothing in this stub raises this event, while the phone raises it when the device turns.
        /// </summary>
        public event EventHandler<OrientationChangedEventArgs> OrientationChanged;

        protected internal virtual void OnNavigatedTo(NavigationEventArgs e) { }
        protected internal virtual void OnNavigatedFrom(NavigationEventArgs e) { }
        protected internal virtual void OnBackKeyPress(CancelEventArgs e) { }
    }

    [System.Windows.Markup.ContentProperty("Items")]
    public class Panorama : Control
    {
        public Panorama() { Items = new UIElementCollection(this); }

        public object Title { get; set; }
        public UIElementCollection Items { get; }
        internal override IEnumerable<UIElement> VisualChildren => Items;
    }

    public class PanoramaItem : ContentControl
    {
        public object Header { get; set; }
    }
}

namespace Microsoft.Phone.Shell
{
    public class LaunchingEventArgs : EventArgs { }
    public class ActivatedEventArgs : EventArgs { }
    public class DeactivatedEventArgs : EventArgs { }
    public class ClosingEventArgs : EventArgs { }

    public class PhoneApplicationService
    {
        public PhoneApplicationService() { Current = this; }

        public static PhoneApplicationService Current { get; internal set; }
        public IDictionary<string, object> State { get; } = new Dictionary<string, object>();

        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;
        public event EventHandler<ClosingEventArgs> Closing;

        internal void RaiseLaunching() => Launching?.Invoke(this, new LaunchingEventArgs());
        internal void RaiseActivated() => Activated?.Invoke(this, new ActivatedEventArgs());
        internal void RaiseDeactivated() => Deactivated?.Invoke(this, new DeactivatedEventArgs());
        internal void RaiseClosing() => Closing?.Invoke(this, new ClosingEventArgs());
    }

    [System.Windows.Markup.ContentProperty("Buttons")]
    public class ApplicationBar
    {
        public bool IsVisible { get; set; } = true;
        public bool IsMenuEnabled { get; set; } = true;
        public double Opacity { get; set; } = 1;
        public IList Buttons { get; } = new List<object>();
        public IList MenuItems { get; } = new List<object>();
    }

    public class ApplicationBarMenuItem
    {
        public string Text { get; set; }
        public bool IsEnabled { get; set; } = true;
        public event EventHandler Click;

        internal void RaiseClick() => Click?.Invoke(this, EventArgs.Empty);
    }

    public class ApplicationBarIconButton : ApplicationBarMenuItem
    {
        public Uri IconUri { get; set; }
    }

    public static class SystemTray
    {
        /// <summary>
        /// One global flag, while the phone keeps this per page through SystemTray.SetIsVisible.
        /// </summary>
        public static bool IsVisible { get; set; } = true;
    }
}
