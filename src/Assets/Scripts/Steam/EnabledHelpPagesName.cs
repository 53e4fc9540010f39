// The help pages component and the help archive stand in namespace Dorvoria; the help system and the UI use them from the global one.
global using EnabledHelpPages = Dorvoria.EnabledHelpPages;
global using ArchiveHelp = Dorvoria.ArchiveHelp;
