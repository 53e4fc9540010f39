// The Rock framework keeps its collection readers in System.Collections.Generic (the game names them so), but most
// scripts use them without importing it: the import is made once here for the whole game assembly.
global using System.Collections.Generic;

// Namespaces the scripts import from the Rock framework; the types of this version stand in the global namespace.
namespace Rock.Collections { }
namespace Rock.Mathematics { }
namespace Rock.Arrays { }
namespace Rock.IO { }
namespace Rock.Lexer { }
