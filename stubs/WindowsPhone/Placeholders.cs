/*
 * Stand-ins for namespaces that src/ only imports: each holds one placeholder type so that its
 * using directive compiles. Nothing in src/ calls them.
 */
namespace System.Windows.Ink { public class Stroke { } }
namespace System.Windows.Media.Animation { public class Storyboard { } }
namespace System.Windows.Shapes { public class Rectangle { } }
namespace System.Windows.Documents { public class Run { } }
namespace System.Windows.Resources { public class StreamResourceInfo { } }
namespace Microsoft.Xna.Framework { public static class FrameworkDispatcher { } }
