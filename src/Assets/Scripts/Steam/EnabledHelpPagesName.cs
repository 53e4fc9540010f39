// The help pages component stands in namespace Dorvoria; the help system and the UI use it from the global one.
global using EnabledHelpPages = Dorvoria.EnabledHelpPages;
