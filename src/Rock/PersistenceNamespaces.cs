// Namespaces of the Rock persistence that scripts import; the persistence types they use stand in the global namespace.
namespace Rock.Serialization { }
namespace Rock.Persistent { }
namespace Rock.Persistent.Data { }
namespace Assets.Scripts.Persistence { }

namespace Rock.Persistence
{
    /// <summary>Third version of the persistence API, imported with 'using static'; in this version its members stand in PersistenceExtensions.</summary>
    public static class Version3 { }
}
