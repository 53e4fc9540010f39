// Stand-in for the UnityEditor namespace: twelve game scripts import it outside `#if UNITY_EDITOR` and use none of its
// types there (their editor code stays inside the #if). A namespace with no type is not written into the assembly, so
// one internal marker holds it.
namespace UnityEditor { internal static class NamespaceMarker { } }
