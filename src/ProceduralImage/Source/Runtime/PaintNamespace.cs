// Namespace the prefab stripper imports for the paint pattern types; those types stand in the global namespace.
namespace Rock.Paint { }
