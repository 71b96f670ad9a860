// Stand-in for the Carpa framework: namespaces that src/ imports but takes no type from. A namespace
// exists only with a type in it, so each holds one empty marker class.
namespace Carpa { internal static class NamespaceMarker { } }
namespace Carpa.Web { internal static class NamespaceMarker { } }
namespace Carpa.Data { internal static class NamespaceMarker { } }
namespace Carpa.Dialog { internal static class NamespaceMarker { } }
namespace Carpa.Web.JavaScript { internal static class NamespaceMarker { } }
namespace Carpa.Common.Configuration { internal static class NamespaceMarker { } }
