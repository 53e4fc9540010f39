// The grid module iterator stands in namespace Dorvoria; the grid container uses it from the global one.
global using GridModuleIterator = Dorvoria.GridModuleIterator;
