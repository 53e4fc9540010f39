// Stand-in for Nemesis.TextProcessing: src/ imports the namespace(s) below but takes nothing from them, so they only need to exist;
// a namespace with no type is not written into an assembly, hence one internal marker type in each.

namespace Nemesis.TextProcessing
{
    internal static class NamespaceMarker { }
}
