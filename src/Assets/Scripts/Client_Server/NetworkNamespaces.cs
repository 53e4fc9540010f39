// Namespaces that network scripts import; the network calls and serializers they use stand in the global namespace.
namespace Rock.Networking { }
