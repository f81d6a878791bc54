/*
 * The stand-in phone that runs the app: it launches it, carries out one user command at a time
 * (show, tap, select, type, key, back, leave) and prints the screen. The command line and the
 * tests drive the app through this same object.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using WindowsPhone;

namespace PhoneHost
{
    public sealed class Phone
    {
        readonly string store, pictures;
        readonly Func<string> nextLine;
        readonly Action<string> print;

        // nextLine answers message boxes and the camera; print receives every host event.
        public Phone(string store, string pictures, Func<string> nextLine, Action<string> print)
        {
            this.store = Path.GetFullPath(store);
            this.pictures = Path.GetFullPath(pictures);
            this.nextLine = nextLine;
            this.print = print;
        }

        public Application App => Application.Current;
        public PhoneApplicationPage Page => Device.Frame?.Content as PhoneApplicationPage;
        public bool Closed => Device.Closed;

        // Launch: the App's constructor, Launching, then the manifest's start page.
        public void Launch()
        {
            Assembly app = Assembly.Load("PrivatePhoto");
            Device.Reset(store, pictures, nextLine, print);
            print("[launched]");
            Device.Invoke(() =>
            {
                Activator.CreateInstance(app.GetTypes().First(t => t.IsSubclassOf(typeof(Application))));
                PhoneApplicationService.Current?.RaiseLaunching();
                using (var manifest = app.GetManifestResourceStream("Properties/WMAppManifest.xml"))
                {
                    var task = XDocument.Load(manifest).Descendants().First(e => e.Name.LocalName == "DefaultTask");
                    Device.Frame.Navigate(new Uri("/" + (string)task.Attribute("NavigationPage"), UriKind.Relative));
                }
            });
            Device.RunUntilIdle();
        }

        public void Run(string line)
        {
            string[] words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return;
            if (Closed) { print("[app closed] no app is running"); return; }
            string rest = string.Join(" ", words.Skip(1));
            int n = 0;
            bool counted = words.Length > 2 && int.TryParse(words.Last(), out n);
            string name = counted ? string.Join(" ", words.Skip(1).Take(words.Length - 2)) : rest;
            switch (words[0])
            {
                case "show": print(Screen()); break;
                case "tap": Tap(name, counted ? n : 0); break;
                case "select": Select(words.ElementAtOrDefault(1), int.TryParse(words.ElementAtOrDefault(2), out n) ? n : -1); break;
                case "type": Type(words.ElementAtOrDefault(1), string.Join(" ", words.Skip(2))); break;
                case "key": Key(words.ElementAtOrDefault(1), words.ElementAtOrDefault(2)); break;
                case "back": Do(() => Device.Frame.BackKey()); break;
                case "leave": Do(() => Device.LeaveAndReturn(null)); break;
                default: print("unknown command: " + words[0] + " (show, tap, select, type, key, back, leave)"); break;
            }
        }

        void Do(Action action)
        {
            Device.Invoke(action);
            Device.RunUntilIdle();
        }

        /// <summary>
        /// Unlike a finger on a real screen, which hits whatever lies under it, a target here is
        /// found by name or text. Visible page buttons come first, then app bar buttons and, if the
        /// menu is enabled, menu items. index picks among the matches, so "tap Save 1" takes the
        /// second.
        /// </summary>
        void Tap(string name, int index)
        {
            var bar = Page?.ApplicationBar;
            var targets = Visible().OfType<Button>().Where(b => b.Name == name || b.Content as string == name)
                .Select(b => new { Enabled = b.IsEnabled, Click = (Action)b.RaiseClick }).ToList();
            if (bar != null && bar.IsVisible)
            {
                var items = bar.Buttons.Cast<ApplicationBarMenuItem>().Concat(bar.IsMenuEnabled ? bar.MenuItems.Cast<ApplicationBarMenuItem>() : new ApplicationBarMenuItem[0]);
                targets.AddRange(items.Where(i => i.Text == name).Select(i => new { Enabled = i.IsEnabled, Click = (Action)i.RaiseClick }));
            }
            if (index >= targets.Count) print("refused: no button " + name + (index > 0 ? " " + index : ""));
            else if (!targets[index].Enabled) print("refused: " + name + " is disabled");
            else Do(targets[index].Click);
        }

        void Select(string list, int row)
        {
            var box = Find<ListBox>(list);
            if (box == null || row < 0 || row >= box.Items.Count) print("refused: no row " + row + " in " + list);
            else if (!box.IsEnabled) print("refused: " + list + " is disabled");
            else Do(() => box.Tap(row));
        }

        // One character at a time, each TextChanged handled before the next.
        void Type(string name, string text)
        {
            var box = Find<TextBox>(name);
            if (box == null) { print("refused: no text box " + name); return; }
            foreach (char c in text) Do(() => box.Text += c);
        }

        void Key(string name, string key)
        {
            var box = Find<TextBox>(name);
            if (box == null || !Enum.TryParse(key, out Key pressed)) print("refused: key " + key + " on " + name);
            else Do(() => box.RaiseKeyDown(pressed));
        }

        T Find<T>(string name) where T : FrameworkElement => Visible().OfType<T>().FirstOrDefault(e => e.Name == name);

        // The page's tree and the open popups (wherever they sit), without collapsed parts.
        IEnumerable<UIElement> Visible()
        {
            var roots = new List<UIElement>();
            if (Page != null) roots.Add(Page);
            roots.AddRange(Device.OpenPopups);
            return roots.SelectMany(Walk);
        }

        static IEnumerable<UIElement> Walk(UIElement element)
        {
            if (element.Visibility == Visibility.Collapsed) yield break;
            yield return element;
            foreach (var child in element.VisualChildren.Where(c => !(c is Popup)))
                foreach (var e in Walk(child)) yield return e;
        }

        /// <summary>
        /// Lists every element that is not collapsed, whatever its position. Unlike the phone's
        /// display, render transforms, offsets past the screen edge and scrolling are ignored, so a
        /// panel moved off screen is still shown.
        /// </summary>
        public string Screen()
        {
            var screen = new StringBuilder();
            if (Page == null) return "(no page)";
            screen.AppendLine("page " + Page.GetType().Name);
            Describe(Page, screen, "  ");
            foreach (var popup in Device.OpenPopups.ToList())
            {
                screen.AppendLine("  popup:");
                Describe(popup, screen, "    ");
            }
            var bar = Page.ApplicationBar;
            if (bar != null && bar.IsVisible)
            {
                foreach (ApplicationBarMenuItem b in bar.Buttons) screen.AppendLine("  appbar button " + b.Text + (b.IsEnabled ? "" : " (disabled)"));
                if (bar.IsMenuEnabled)
                    foreach (ApplicationBarMenuItem m in bar.MenuItems) screen.AppendLine("  appbar menu " + m.Text);
            }
            return screen.ToString().TrimEnd();
        }

        static void Describe(UIElement element, StringBuilder screen, string indent)
        {
            foreach (var child in element.VisualChildren)
            {
                if (child.Visibility == Visibility.Collapsed || child is Popup) continue;
                if (child is ListBox list)
                {
                    screen.AppendLine(indent + "list " + list.Name + " (" + list.Items.Count + " rows)" + (list.IsEnabled ? "" : " (disabled)"));
                    int row = 0;
                    foreach (ListBoxItem item in list.VisualChildren)
                    {
                        var parts = Walk(item).Select(Line).Where(l => l != null);
                        screen.AppendLine(indent + "  row " + row++ + ": " + string.Join(" | ", parts) + (item.IsSelected ? "  [selected]" : ""));
                    }
                    continue;
                }
                string line = Line(child);
                if (line != null) screen.AppendLine(indent + line);
                Describe(child, screen, indent);
            }
        }

        static string Line(UIElement element)
        {
            string name = (element as FrameworkElement)?.Name;
            name = string.IsNullOrEmpty(name) ? "" : " " + name;
            switch (element)
            {
                case TextBlock t: return "text" + name + ": " + t.Text;
                case TextBox t: return "box" + name + ": \"" + t.Text + "\"";
                case PasswordBox p: return "password" + name + ": " + new string('●', p.Password.Length);
                case Button b: return "button" + name + " \"" + b.Content + "\"" + (b.IsEnabled ? "" : " (disabled)");
                case Image i:
                    var source = i.Source as BitmapImage;
                    return "image " + (i.Source is BitmapSource s && s.PixelWidth > 0 ? s.PixelWidth + "x" + s.PixelHeight : source?.UriSource?.ToString() ?? "(none)");
                case Panorama p: return "panorama " + p.Title;
                case PanoramaItem p: return "section " + p.Header;
                default: return null;
            }
        }
    }
}
