// Namespace the quest tasks import for the essential modules' types; those types stand in the global namespace.
namespace Dorvoria.Essential { }
