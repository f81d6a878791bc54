/*
 * Stand-in of Silverlight's XAML reader (Application.LoadComponent): builds plain objects from the
 * XAML embedded in the app. Elements map to types (the default xmlns to the stand-in's
 * System.Windows namespaces, clr-namespace to that namespace), attributes to properties or, for
 * events, to the component's handler methods; {StaticResource} looks in the page, the App, then
 * the phone's theme; {Binding Path.Sub} is read once from the data context. Layout-only attributes and
 * property elements that have no property here are skipped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using System.Xml.Linq;
using Microsoft.Phone.Controls;

namespace System.Windows.Markup
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name) { Name = name; }
        public string Name { get; }
    }
}

namespace WindowsPhone
{
    internal static class Theme
    {
        internal static readonly ResourceDictionary Resources = new ResourceDictionary
        {
            ["PhoneFontSizeSmall"] = 18.667,
            ["PhoneForegroundBrush"] = new Brush(),
            ["PhoneAccentBrush"] = new Brush(),
            ["PhoneTextNormalStyle"] = new Style(),
            ["PhoneTextTitle1Style"] = new Style(),
            ["PhoneTextLargeStyle"] = new Style(),
            ["PhoneTextSubtleStyle"] = new Style(),
        };
    }

    internal static class XamlLoader
    {
        const string Presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";
        static readonly string[] DefaultNamespaces = { "System.Windows", "System.Windows.Controls", "System.Windows.Controls.Primitives", "System.Windows.Media", "System.Windows.Media.Imaging" };

        sealed class Scope
        {
            public object Component, DataContext;
            public readonly Dictionary<string, object> Names = new Dictionary<string, object>();
        }

        // "/Pages/X.xaml?query" or "/Assembly;component/Pages/X.xaml" names the resource "Pages/X.xaml".
        static XElement Read(Assembly assembly, Uri uri)
        {
            string path = uri.OriginalString.Split('?')[0];
            int component = path.IndexOf(";component/", StringComparison.Ordinal);
            path = component >= 0 ? path.Substring(component + 11) : path.TrimStart('/');
            using (var stream = assembly.GetManifestResourceStream(path))
                return stream == null ? throw new InvalidOperationException("No XAML at " + uri) : XDocument.Load(stream).Root;
        }

        internal static void LoadComponent(object component, Uri uri)
        {
            var scope = new Scope { Component = component };
            Fill(component, Read(component.GetType().Assembly, uri), scope);
            if (component is FrameworkElement root) root.NameScope = scope.Names;
        }

        internal static PhoneApplicationPage CreatePage(Uri uri)
        {
            Assembly app = Application.Current.GetType().Assembly;
            string name = (string)Read(app, uri).Attribute(X + "Class");
            try { return (PhoneApplicationPage)Activator.CreateInstance(app.GetType(name, true)); }
            catch (TargetInvocationException ex) { ExceptionDispatchInfo.Capture(ex.InnerException).Throw(); throw; }
        }

        internal static UIElement BuildTemplate(FrameworkTemplate template, object dataContext)
        {
            var scope = new Scope { Component = template.Component, DataContext = dataContext };
            object root = Build(template.Xaml, scope);
            if (root is FrameworkElement element) element.NameScope = scope.Names;
            return (UIElement)root;
        }

        static object Build(XElement element, Scope scope)
        {
            object built = Activator.CreateInstance(Resolve(element.Name));
            Fill(built, element, scope);
            return built;
        }

        static Type Resolve(XName name)
        {
            string ns = name.NamespaceName;
            var namespaces = ns == Presentation ? DefaultNamespaces : new[] { ns.Substring(ns.IndexOf(':') + 1).Split(';')[0] };
            foreach (string candidate in namespaces)
            {
                Type type = typeof(XamlLoader).Assembly.GetType(candidate + "." + name.LocalName)
                    ?? Application.Current?.GetType().Assembly.GetType(candidate + "." + name.LocalName);
                if (type != null) return type;
            }
            throw new InvalidOperationException("Unknown XAML element " + name);
        }

        static void Fill(object target, XElement element, Scope scope)
        {
            Type type = target.GetType();
            foreach (XAttribute attribute in element.Attributes())
            {
                string name = attribute.Name.LocalName;
                if (attribute.IsNamespaceDeclaration || (attribute.Name.Namespace == X && name != "Name")) continue;
                if (name == "Name")
                {
                    // A repeated x:Name overwrites the earlier entry here, whereas the phone's
                    // XAML parser rejects a name used twice in one scope.
                    scope.Names[attribute.Value] = target;
                    if (target is FrameworkElement named) named.Name = attribute.Value;
                    continue;
                }
                // Dotted attributes, including attached properties such as Grid.Row, are dropped
                // here, while the phone's parser sets them on the element.
                if (name.Contains('.')) continue;
                EventInfo ev = type.GetEvent(name);
                if (ev != null)
                {
                    MethodInfo handler = scope.Component.GetType().GetMethod(attribute.Value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    ev.AddEventHandler(target, Delegate.CreateDelegate(ev.EventHandlerType, scope.Component, handler));
                    continue;
                }
                PropertyInfo property = type.GetProperty(name);
                if (property != null && property.CanWrite)
                    property.SetValue(target, Value(attribute.Value, property.PropertyType, scope));
            }

            foreach (XElement child in element.Elements())
            {
                if (target is FrameworkTemplate template)
                {
                    template.Xaml = child;
                    template.Component = scope.Component;
                    return;
                }
                string local = child.Name.LocalName;
                int dot = local.IndexOf('.');
                if (dot > 0)
                {
                    PropertyInfo property = type.GetProperty(local.Substring(dot + 1));
                    if (property == null) continue;
                    foreach (XElement value in child.Elements()) Assign(target, property, Build(value, scope), value);
                }
                else if (target is IList || target is IDictionary)
                    Assign(target, null, Build(child, scope), child);
                else
                    Assign(target, type.GetProperty(type.GetCustomAttribute<ContentPropertyAttribute>(true).Name), Build(child, scope), child);
            }
        }

        // Collections and dictionaries (by x:Key) take the value; any other property is set to it.
        static void Assign(object target, PropertyInfo property, object value, XElement source)
        {
            object current = property == null ? target : property.GetValue(target);
            if (current is IDictionary dictionary) dictionary[(string)source.Attribute(X + "Key")] = value;
            else if (current is IList list && !property.PropertyType.IsInstanceOfType(value)) list.Add(value);
            else property.SetValue(target, value);
        }

        static object Value(string text, Type type, Scope scope)
        {
            if (text.StartsWith("{StaticResource ", StringComparison.Ordinal))
            {
                string key = text.Substring(16).TrimEnd('}').Trim();
                object found = ((scope.Component as FrameworkElement)?.Resources[key]) ?? Application.Current.Resources[key];
                return found ?? throw new InvalidOperationException("No resource named " + key);
            }
            if (text.StartsWith("{Binding", StringComparison.Ordinal))
            {
                object source = scope.DataContext;
                string path = text.Substring(8).TrimEnd('}').Trim();
                if (path.StartsWith("Path=", StringComparison.Ordinal)) path = path.Substring(5);
                foreach (string part in path.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    // A getter that throws gives null, as a Silverlight binding does.
                    try { source = source?.GetType().GetProperty(part)?.GetValue(source); }
                    catch (TargetInvocationException) { source = null; }
                }
                return Convert(source, type);
            }
            return Convert(text, type);
        }

        internal static object Convert(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value)) return value;
            string text = value.ToString();
            if (type == typeof(string)) return text;
            if (type.IsEnum) return Enum.Parse(type, text);
            if (type == typeof(Uri)) return new Uri(text, UriKind.RelativeOrAbsolute);
            // Other types go through Convert.ChangeType with the invariant culture rather than the
            // phone's type converters. Text such as a colour name for a Brush property therefore
            // throws here, where the phone would convert it.
            return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }
}
