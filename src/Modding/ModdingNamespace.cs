// Namespace the quest behaviours import from the Rock framework's modding part; its types stand in the global namespace.
namespace Rock.Modding { }
