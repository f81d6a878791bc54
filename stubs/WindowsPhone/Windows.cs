/*
 * Stand-in of Silverlight's System.Windows for the phone: the application object, the element
 * base classes, styles, templates, resources and message boxes. Only what src/ calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Windows.Media;
using WindowsPhone;

namespace System.Windows
{
    public class Application
    {
        public Application() { Current = this; }

        public static Application Current { get; internal set; }
        // The phone's theme resources stand behind the App's own, as on the phone.
        public ResourceDictionary Resources { get; } = new ResourceDictionary { Fallback = Theme.Resources };
        public UIElement RootVisual { get; set; }
        public IList ApplicationLifetimeObjects { get; } = new List<object>();
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        internal void RaiseUnhandledException(ApplicationUnhandledExceptionEventArgs e) => UnhandledException?.Invoke(this, e);

        public static void LoadComponent(object component, Uri resourceLocator) => XamlLoader.LoadComponent(component, resourceLocator);
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception ex) { ExceptionObject = ex; }
        public Exception ExceptionObject { get; }
        public bool Handled { get; set; }
    }

    public enum MessageBoxButton { OK, OKCancel }
    public enum MessageBoxResult { None = 0, OK = 1, Cancel = 2 }

    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText) => Show(messageBoxText, "", MessageBoxButton.OK);

        // Modal as on the phone: an OK-only box is answered at once, OK/Cancel takes the next answer.
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            Device.Print("[message box] " + (caption == "" ? "" : caption + " ") + messageBoxText);
            if (button == MessageBoxButton.OK) return MessageBoxResult.OK;
            string answer = Device.Ask("[OK / Cancel]?");
            return string.Equals(answer?.Trim(), "ok", StringComparison.OrdinalIgnoreCase) ? MessageBoxResult.OK : MessageBoxResult.Cancel;
        }
    }

    public enum Visibility { Visible, Collapsed }
    public enum HorizontalAlignment { Left, Center, Right, Stretch }
    public enum VerticalAlignment { Top, Center, Bottom, Stretch }

    public class RoutedEventArgs : EventArgs { }
    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class DependencyObject { }

    public class UIElement : DependencyObject
    {
        public Visibility Visibility { get; set; }
        public double Opacity { get; set; } = 1;
        public Transform RenderTransform { get; set; }

        internal virtual IEnumerable<UIElement> VisualChildren => Enumerable.Empty<UIElement>();
    }

    public class FrameworkElement : UIElement
    {
        Style style;

        public string Name { get; set; }
        public DependencyObject Parent { get; internal set; }
        public double Width { get; set; } = double.NaN;
        public double Height { get; set; } = double.NaN;
        public HorizontalAlignment HorizontalAlignment { get; set; }
        public VerticalAlignment VerticalAlignment { get; set; }
        public ResourceDictionary Resources { get; } = new ResourceDictionary();
        public event RoutedEventHandler Loaded;

        public Style Style
        {
            get { return style; }
            // Setting Style here writes each setter's value straight onto the element's property,
            // replacing any value set before. On the phone, a value set on the element itself
            // outranks its style's setters.
            set { style = value; value?.ApplyTo(this); }
        }

        // The names of the XAML (or template) whose root this element is.
        internal Dictionary<string, object> NameScope;

        public object FindName(string name)
        {
            for (DependencyObject e = this; e is FrameworkElement f; e = f.Parent)
                if (f.NameScope != null)
                    return f.NameScope.TryGetValue(name, out object found) ? found : null;
            return null;
        }

        internal void RaiseLoaded() => Loaded?.Invoke(this, new RoutedEventArgs());
    }

    public class ResourceDictionary : Dictionary<object, object>
    {
        internal ResourceDictionary Fallback;

        public new object this[object key]
        {
            get { return TryGetValue(key, out object value) ? value : Fallback?[key]; }
            set { base[key] = value; }
        }
    }

    [Markup.ContentProperty("Setters")]
    public class Style
    {
        public List<Setter> Setters { get; } = new List<Setter>();

        internal void ApplyTo(FrameworkElement element)
        {
            foreach (Setter setter in Setters)
            {
                var property = element.GetType().GetProperty(setter.Property);
                property?.SetValue(element, XamlLoader.Convert(setter.Value, property.PropertyType));
            }
        }
    }

    [Markup.ContentProperty("Value")]
    public class Setter
    {
        public string Property { get; set; }
        public object Value { get; set; }
    }

    // A template keeps its XAML and builds a fresh tree each time it is used.
    public abstract class FrameworkTemplate
    {
        internal XElement Xaml;
        internal object Component;

        internal UIElement LoadContent(object dataContext) => Xaml == null ? null : XamlLoader.BuildTemplate(this, dataContext);
    }

    public class DataTemplate : FrameworkTemplate { }
}

namespace System.Windows.Input
{
    /// <summary>
    /// Only None and Enter exist in this stub, whereas the phone's Key enumeration names every key.
    /// </summary>
    public enum Key { None, Enter }

    public class KeyEventArgs : RoutedEventArgs
    {
        internal KeyEventArgs(Key key) { Key = key; }
        public Key Key { get; }
    }

    public delegate void KeyEventHandler(object sender, KeyEventArgs e);
}

namespace System.Windows.Threading
{
    public class DispatcherTimer
    {
        internal TimeSpan Due;

        public TimeSpan Interval { get; set; }
        public event EventHandler Tick;

        public void Start() => Device.Start(this);
        public void Stop() => Device.Timers.Remove(this);

        internal void RaiseTick() => Tick?.Invoke(this, EventArgs.Empty);
    }
}
