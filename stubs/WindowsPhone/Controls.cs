/*
 * Stand-in of Silverlight's controls for the phone: they hold their state and raise their events
 * as the phone does (text and password changes after the current handler returns, selection
 * changes at once and only on a real change). Only what src/ and its XAML call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using WindowsPhone;

namespace System.Windows.Controls
{
    public enum Orientation { Vertical, Horizontal }
    public enum SelectionMode { Single, Multiple, Extended }

    public class UIElementCollection : Collection<UIElement>
    {
        readonly FrameworkElement owner;
        internal UIElementCollection(FrameworkElement owner) { this.owner = owner; }

        protected override void InsertItem(int index, UIElement item)
        {
            if (item is FrameworkElement f) f.Parent = owner;
            base.InsertItem(index, item);
        }
    }

    public class ControlTemplate : FrameworkTemplate { }

    public class Control : FrameworkElement
    {
        ControlTemplate applied;
        internal UIElement TemplateRoot;

        /// <summary>
        /// In this stub a control's IsEnabled is only its own flag. In Silverlight, a control
        /// inside a disabled parent control also reports IsEnabled false.
        /// </summary>
        public bool IsEnabled { get; set; } = true;
        public ControlTemplate Template { get; set; }

        public bool ApplyTemplate()
        {
            if (Template == applied) return false;
            applied = Template;
            TemplateRoot = Template?.LoadContent(TemplateDataContext);
            if (TemplateRoot is FrameworkElement root) root.Parent = this;
            return true;
        }

        /// <summary>
        /// Always reports success in this stub and moves no focus. Silverlight's Focus returns
        /// false when the control cannot take focus.
        /// </summary>
        public bool Focus() => true;

        internal virtual object TemplateDataContext => null;

        internal override IEnumerable<UIElement> VisualChildren
        {
            get { ApplyTemplate(); return TemplateRoot == null ? ContentChildren : new[] { TemplateRoot }; }
        }

        internal virtual IEnumerable<UIElement> ContentChildren => Enumerable.Empty<UIElement>();
    }

    [Markup.ContentProperty("Content")]
    public class ContentControl : Control
    {
        object content;

        public object Content
        {
            get { return content; }
            set { content = value; if (value is FrameworkElement f) f.Parent = this; }
        }

        internal override object TemplateDataContext => Content;
        internal override IEnumerable<UIElement> ContentChildren => Content is UIElement e ? new[] { e } : base.ContentChildren;
    }

    public class Button : ContentControl
    {
        public event RoutedEventHandler Click;

        internal void RaiseClick() => Click?.Invoke(this, new RoutedEventArgs());
    }

    [Markup.ContentProperty("Children")]
    public class Panel : FrameworkElement
    {
        public Panel() { Children = new UIElementCollection(this); }

        public UIElementCollection Children { get; }
        internal override IEnumerable<UIElement> VisualChildren => Children;
    }

    public class Grid : Panel { }

    public class StackPanel : Panel
    {
        public Orientation Orientation { get; set; }
        public Brush Background { get; set; }
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; } = "";
        public double FontSize { get; set; }
        public Brush Foreground { get; set; }
    }

    public class Image : FrameworkElement
    {
        public ImageSource Source { get; set; }
    }

    public class TextChangedEventArgs : RoutedEventArgs { }
    public delegate void TextChangedEventHandler(object sender, TextChangedEventArgs e);

    public class TextBox : Control
    {
        string text = "";

        public string Text
        {
            get { return text; }
            set
            {
                if ((value ?? "") == text) return;
                text = value ?? "";
                Device.Post(() => TextChanged?.Invoke(this, new TextChangedEventArgs()));
            }
        }

        public bool AcceptsReturn { get; set; }
        public int SelectionStart { get; set; }
        public event TextChangedEventHandler TextChanged;
        public event KeyEventHandler KeyDown;

        internal void RaiseKeyDown(Key key) => KeyDown?.Invoke(this, new KeyEventArgs(key));
    }

    public class PasswordBox : Control
    {
        string password = "";

        public string Password
        {
            get { return password; }
            set
            {
                if ((value ?? "") == password) return;
                password = value ?? "";
                Device.Post(() => PasswordChanged?.Invoke(this, new RoutedEventArgs()));
            }
        }

        public event RoutedEventHandler PasswordChanged;
    }

    public class SelectionChangedEventArgs : RoutedEventArgs { }
    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    public sealed class ItemContainerGenerator
    {
        readonly List<ListBoxItem> containers;
        internal ItemContainerGenerator(List<ListBoxItem> containers) { this.containers = containers; }

        /// <summary>
        /// Every item gets its container the moment it is added, so any index in range gives a
        /// container here. On the phone, a virtualizing ListBox only has containers for realized
        /// rows, and ContainerFromIndex gives null for the others.
        /// </summary>
        public DependencyObject ContainerFromIndex(int index) => index >= 0 && index < containers.Count ? containers[index] : null;
    }

    public class ListBoxItem : ContentControl
    {
        UIElement itemVisual;
        internal ListBox Owner;

        public bool IsSelected
        {
            get { return Owner != null && Owner.SelectedItems.Contains(Content); }
            set { Owner?.Select(Content, value); }
        }

        // Without a template of its own the container shows its item through the list's ItemTemplate.
        internal override IEnumerable<UIElement> ContentChildren
        {
            get
            {
                if (itemVisual == null && Owner?.ItemTemplate != null)
                {
                    itemVisual = Owner.ItemTemplate.LoadContent(Content);
                    if (itemVisual is FrameworkElement f) f.Parent = this;
                }
                return itemVisual != null ? new[] { itemVisual } : base.ContentChildren;
            }
        }
    }

    // One ListBoxItem container per item of ItemsSource, following ObservableCollection changes.
    public class ListBox : Control
    {
        IEnumerable source;
        readonly List<ListBoxItem> containers = new List<ListBoxItem>();
        readonly List<object> selected = new List<object>();

        public ListBox() { ItemContainerGenerator = new ItemContainerGenerator(containers); }

        public List<object> Items { get; } = new List<object>();
        public DataTemplate ItemTemplate { get; set; }
        public Style ItemContainerStyle { get; set; }
        public ItemContainerGenerator ItemContainerGenerator { get; }
        public SelectionMode SelectionMode { get; set; }
        public IList SelectedItems => selected;
        public event SelectionChangedEventHandler SelectionChanged;

        public IEnumerable ItemsSource
        {
            get { return source; }
            set
            {
                if (source is INotifyCollectionChanged old) old.CollectionChanged -= SourceChanged;
                source = value;
                if (source is INotifyCollectionChanged now) now.CollectionChanged += SourceChanged;
                Reload();
            }
        }

        public int SelectedIndex
        {
            get { return selected.Count == 0 ? -1 : Items.IndexOf(selected[0]); }
            set { SetSelection(value >= 0 && value < Items.Count ? new List<object> { Items[value] } : new List<object>()); }
        }

        internal override IEnumerable<UIElement> VisualChildren => containers;

        // A tap on row index: a multi-select list toggles it, a single-select list selects it.
        internal void Tap(int index)
        {
            object item = Items[index];
            if (SelectionMode == SelectionMode.Single) SelectedIndex = index;
            else Select(item, !selected.Contains(item));
        }

        internal void Select(object item, bool on)
        {
            if (on == selected.Contains(item) || !Items.Contains(item)) return;
            var next = on ? (SelectionMode == SelectionMode.Single ? new List<object>() : new List<object>(selected)) : selected.Where(s => s != item).ToList();
            if (on) next.Add(item);
            SetSelection(next);
        }

        void SetSelection(List<object> next)
        {
            if (next.Count == selected.Count && next.All(selected.Contains)) return;
            selected.Clear();
            selected.AddRange(next);
            SelectionChanged?.Invoke(this, new SelectionChangedEventArgs());
        }

        void Reload()
        {
            Items.Clear();
            containers.Clear();
            foreach (object item in source ?? new object[0]) Insert(Items.Count, item);
            SetSelection(new List<object>());
        }

        void Insert(int index, object item)
        {
            Items.Insert(index, item);
            var container = new ListBoxItem { Owner = this, Content = item, Parent = this };
            if (ItemContainerStyle != null) container.Style = ItemContainerStyle;
            containers.Insert(index, container);
        }

        void SourceChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                for (int i = 0; i < e.NewItems.Count; i++) Insert(e.NewStartingIndex + i, e.NewItems[i]);
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (object item in e.OldItems)
                {
                    Items.RemoveAt(e.OldStartingIndex);
                    containers.RemoveAt(e.OldStartingIndex);
                    if (selected.Contains(item)) SetSelection(selected.Where(s => s != item).ToList());
                }
            }
            else Reload();
        }
    }
}

namespace System.Windows.Controls.Primitives
{
    // An open popup shows whether or not it sits in a page's tree, as on the phone.
    [Markup.ContentProperty("Child")]
    public class Popup : FrameworkElement
    {
        UIElement child;

        public UIElement Child
        {
            get { return child; }
            set { child = value; if (value is FrameworkElement f) f.Parent = this; }
        }

        public bool IsOpen
        {
            get { return Device.OpenPopups.Contains(this); }
            set { Device.OpenPopups.Remove(this); if (value) Device.OpenPopups.Add(this); }
        }

        internal override IEnumerable<UIElement> VisualChildren => child != null ? new[] { child } : Enumerable.Empty<UIElement>();
    }
}
