// Namespaces of the Rock framework that scripts import; the framework types they use stand in the global namespace.
namespace Rock.Attributes { }
namespace Rock.Actions { }
namespace Rock.Diagnostics { }
namespace Rock.Scripting { }
namespace Rock.Utility { }
namespace Rock.Logic.Networking { }
namespace Shared { }
namespace Core.Editor { }

// Static classes scripts import with 'using static'; in this version their members stand in the global helpers
// (ArrayHelper, ValidationErrors and ValidationAttributeContext, AnimatorHash).
namespace Core
{
    public static class ArrayExtensions { }
    public static class InspectorValidation { }
}

namespace Utility
{
    public static class AnimatorUtility { }
}
