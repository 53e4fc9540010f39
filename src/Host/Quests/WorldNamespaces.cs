// Namespaces the quest scripts import for the world and deposit types; those types stand in the global namespace.
namespace Rock.World { }
namespace Dorvoria.World.Deposits { }
