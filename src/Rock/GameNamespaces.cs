// Namespaces that scripts of other versions of the game import; the types they use from them stand in the global namespace.
namespace Rock.Animation { }
namespace Rock.Animations { }
namespace Rock.Physics { }
namespace Rock.Unity.Hud { }
namespace Dorvoria.Unity.Assets { }
namespace Dorvoria.Unity.Quests.Runtime { }
namespace Dorvoria.Unity.Settings { }
