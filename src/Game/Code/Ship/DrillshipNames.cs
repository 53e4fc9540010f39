// Drillship, module and grid types that some scripts name otherwise: one type under both names.
global using ModuleState = PackableState;
global using PackableModuleStateChangedDelegate = PackableStateChangedDelegate;
global using DrillshipCrewDefinition = CrewDefinition;
// The grid placement and module iterator stand in namespace Dorvoria; the grid scripts use them from the global one.
global using GridPlacement = Dorvoria.GridPlacement;
global using GridModuleIterator = Dorvoria.GridModuleIterator;

// Namespaces the quest scripts import for the vehicle, station and loadout types; those types stand in the global namespace.
namespace Dorvoria.Vehicle { }
namespace Dorvoria.Vehicle.Module { }
namespace Dorvoria.Station { }
namespace Dorvoria.Loadout { }
