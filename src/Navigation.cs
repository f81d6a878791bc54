/*
 * Extension methods on PhoneApplicationPage that map each ApplicationPages value to a relative
 * XAML URI and navigate the calling page's NavigationService there. There are two overloads: one
 * navigates plainly, the other appends "?path=" followed by a caller-supplied string. Both use the
 * same page-to-URI table, so a page added to one switch must also be added to the other. An enum
 * value with no case leaves the caller where it is. Pages call them as this.GoToPage(...) from
 * event handlers and OnNavigatedTo, when the page's NavigationService is available.
 */
using System;
using System.Windows;
using System.IO.IsolatedStorage;
using Microsoft.Xna.Framework.Media;
using System.Windows.Resources;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Xna.Framework;

namespace PrivatePhoto
{
    /// <summary>
    /// Static, non-generic class so GoToPage can be declared as an extension method on
    /// PhoneApplicationPage.
    /// </summary>
    public static class Navigation
    {
        /// <summary>
        /// Navigates with no query string; for example, GoToPage(ApplicationPages.LockScreen) opens
        /// /Pages/LockScreenMainPage.xaml.
        /// </summary>
        public static void GoToPage(this PhoneApplicationPage phoneApplicationPage, ApplicationPages applicationPage)
        {
            
            // Each case issues exactly one Navigate call; there is no default branch, so an
            // unlisted value does nothing.
            switch (applicationPage)
            {
                case ApplicationPages.LockScreen:
                    phoneApplicationPage.NavigationService.Navigate(new Uri("/Pages/LockScreenMainPage.xaml", UriKind.Relative));
                    break;
                case ApplicationPages.AddNewAlbum:
                    phoneApplicationPage.NavigationService.Navigate(new Uri("/Pages/AddNewAlbumPage.xaml", UriKind.Relative));
                    break;
                case ApplicationPages.PrivateAlbumsList:
                    // The two album list pages are addressed at the application root and not under
                    // /Pages, so their URIs have no /Pages prefix.
                    phoneApplicationPage.NavigationService.Navigate(new Uri("/AlbumSelection_LocalMedia.xaml", UriKind.Relative));
                    break;
                case ApplicationPages.PrivateAlbumContentDisplay:
                    phoneApplicationPage.NavigationService.Navigate(new Uri("/Pages/DisplayMedia_PrivateAlbumPage.xaml", UriKind.Relative));
                    break;
                case ApplicationPages.PhoneAlbumList:
                    phoneApplicationPage.NavigationService.Navigate(new Uri("/AlbumSelectionFromMedLib.xaml", UriKind.Relative));
                    break;
                case ApplicationPages.PhoneAlbumContentDisplay:
                    phoneApplicationPage.NavigationService.Navigate(new Uri("/Pages/DisplayMedia_PhoneAlbumPage.xaml", UriKind.Relative));
                    break;
                case ApplicationPages.ApplicationSetting:
                    phoneApplicationPage.NavigationService.Navigate(new Uri("/Pages/ApplicationSettingPagePage.xaml", UriKind.Relative));
                    break;

            }
        }

        /// <summary>
        /// The parameter is appended as-is with no escaping. For example, "Trip" with
        /// PrivateAlbumContentDisplay yields /Pages/DisplayMedia_PrivateAlbumPage.xaml?path=Trip,
        /// and the value reaches the target under the query key path.
        /// </summary>
        public static void GoToPage(this PhoneApplicationPage phoneApplicationPage, ApplicationPages applicationPage, string parameter)
        {

            // This is the same mapping as the parameterless overload, with the query string added
            // in each case.
            switch (applicationPage)
            {
                case ApplicationPages.LockScreen:
                    phoneApplicationPage.NavigationService.Navigate(new Uri("/Pages/LockScreenMainPage.xaml" + "?path=" + parameter, UriKind.Relative));
                    break;
                case ApplicationPages.AddNewAlbum:
                    phoneApplicationPage.NavigationService.Navigate(new Uri("/Pages/AddNewAlbumPage.xaml" + "?path=" + parameter, UriKind.Relative));
                    break;
                case ApplicationPages.PrivateAlbumsList:
                    phoneApplicationPage.NavigationService.Navigate(new Uri("/AlbumSelection_LocalMedia.xaml" + "?path=" + parameter, UriKind.Relative));
                    break;
                case ApplicationPages.PrivateAlbumContentDisplay:
                    phoneApplicationPage.NavigationService.Navigate(new Uri("/Pages/DisplayMedia_PrivateAlbumPage.xaml" + "?path=" + parameter, UriKind.Relative));
                    break;
                case ApplicationPages.PhoneAlbumList:
                    phoneApplicationPage.NavigationService.Navigate(new Uri("/AlbumSelectionFromMedLib.xaml" + "?path=" + parameter, UriKind.Relative));
                    break;
                case ApplicationPages.PhoneAlbumContentDisplay:
                    phoneApplicationPage.NavigationService.Navigate(new Uri("/Pages/DisplayMedia_PhoneAlbumPage.xaml" + "?path=" + parameter, UriKind.Relative));
                    break;
                case ApplicationPages.ApplicationSetting:
                    phoneApplicationPage.NavigationService.Navigate(new Uri("/Pages/ApplicationSettingPagePage.xaml" + "?path=" + parameter, UriKind.Relative));
                    break;

            }
        }

    }

}
