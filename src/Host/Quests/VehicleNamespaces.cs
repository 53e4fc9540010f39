// Namespaces the quest tasks import for the vehicle, station and loadout types; those types stand in the global namespace.
namespace Dorvoria.Vehicle { }
namespace Dorvoria.Vehicle.Module { }
namespace Dorvoria.Station { }
namespace Dorvoria.Loadout { }
