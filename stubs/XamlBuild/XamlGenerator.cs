/*
 * Stand-in of the build step that the phone SDK's XAML build did: for each .xaml with an
 * x:Class it generates, at build time, the partial class with a field for each x:Name and an
 * InitializeComponent() that calls Application.LoadComponent(this, uri) and finds the fields.
 */
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Microsoft.CodeAnalysis;

namespace XamlBuild
{
    [Generator]
    public sealed class XamlGenerator : IIncrementalGenerator
    {
        static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";
        static readonly string[] DefaultNamespaces = { "System.Windows", "System.Windows.Controls", "System.Windows.Controls.Primitives", "System.Windows.Media", "System.Windows.Media.Imaging" };

        public void Initialize(IncrementalGeneratorInitializationContext context)
        {
            var files = context.AdditionalTextsProvider.Where(f => f.Path.EndsWith(".xaml"));
            var folder = context.AnalyzerConfigOptionsProvider.Select((o, _) =>
                o.GlobalOptions.TryGetValue("build_property.MSBuildProjectDirectory", out string dir) ? dir : "");
            context.RegisterSourceOutput(files.Combine(folder).Combine(context.CompilationProvider), (output, input) =>
            {
                var file = input.Left.Left;
                XElement root = XDocument.Parse(file.GetText().ToString()).Root;
                string cls = (string)root.Attribute(X + "Class");
                if (cls == null) return;
                string path = file.Path.Substring(input.Left.Right.Length).Replace('\\', '/').TrimStart('/');
                var named = root.Descendants()
                    .Where(e => (e.Attribute(X + "Name") ?? e.Attribute("Name")) != null && !e.Ancestors().Any(a => a.Name.LocalName.EndsWith("Template")))
                    .Select(e => new
                    {
                        Name = (string)(e.Attribute(X + "Name") ?? e.Attribute("Name")),
                        Type = TypeOf(e.Name, input.Right),
                        Modifier = (string)e.Attribute(X + "FieldModifier") ?? "internal",
                    }).ToList();

                int dot = cls.LastIndexOf('.');
                var code = new StringBuilder();
                code.AppendLine("namespace " + cls.Substring(0, dot)).AppendLine("{");
                code.AppendLine("    partial class " + cls.Substring(dot + 1)).AppendLine("    {");
                foreach (var n in named) code.AppendLine($"        {n.Modifier} {n.Type} {n.Name};");
                // The generated method has no loaded flag, so a second call loads the XAML again.
                // The phone SDK's generated InitializeComponent returns at once after its first
                // call.
                code.AppendLine("        public void InitializeComponent()").AppendLine("        {");
                code.AppendLine($"            global::System.Windows.Application.LoadComponent(this, new global::System.Uri(\"/{input.Right.AssemblyName};component/{path}\", global::System.UriKind.Relative));");
                foreach (var n in named) code.AppendLine($"            this.{n.Name} = ({n.Type})this.FindName(\"{n.Name}\");");
                code.AppendLine("        }").AppendLine("    }").AppendLine("}");
                output.AddSource(cls + ".g.cs", code.ToString());
            });
        }

        // The default xmlns stands for the phone's System.Windows namespaces, clr-namespace for its own.
        static string TypeOf(XName name, Compilation compilation)
        {
            string ns = name.NamespaceName;
            var namespaces = ns.StartsWith("clr-namespace:") ? new[] { ns.Substring(14).Split(';')[0] } : DefaultNamespaces;
            var type = namespaces.Select(n => compilation.GetTypeByMetadataName(n + "." + name.LocalName)).FirstOrDefault(t => t != null);
            return type == null ? "object" : "global::" + type.ToDisplayString();
        }
    }
}
