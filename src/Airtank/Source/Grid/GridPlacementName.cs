// The grid placement stands in namespace Dorvoria; the grid scripts use it from the global one.
global using GridPlacement = Dorvoria.GridPlacement;
