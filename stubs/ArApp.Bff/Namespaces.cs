// Stand-in for the maker's BFF model: namespaces the app imports but takes no type from; each needs one type to exist.
namespace ArApp.Bff.Model.Containers { internal static class NamespaceMarker { } }
namespace ArApp.Bff.Model.Request { internal static class NamespaceMarker { } }
namespace ArApp.Bff.Model.Response.Training { internal static class NamespaceMarker { } }
namespace ArApp.Bff.Model.Tip.Request { internal static class NamespaceMarker { } }
namespace ArApp.Bff.Model.Tip.Response { internal static class NamespaceMarker { } }
