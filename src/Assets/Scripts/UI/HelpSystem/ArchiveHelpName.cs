// The archive help stands in namespace Dorvoria; the help system, its UI handler and the photo tool use it from the global one.
global using ArchiveHelp = Dorvoria.ArchiveHelp;
