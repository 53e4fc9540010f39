// The quest framework's types stand in Rock.Quests (Task, the task action data, DorvoriaQuestContext...), which most
// scripts use without importing it: the import is made once here for the whole game assembly.
global using Rock.Quests;

namespace Rock.Quests { }

// Older scripts import the framework under its earlier name Reactor; the types they take from it stand in Rock.Quests
// and the global namespace (its NetworkServer is the engine's, in UnityEngine.Networking).
namespace Reactor.Quests { }
namespace Reactor.Localization.Text { }
