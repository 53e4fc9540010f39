// Some scripts put JetBrains' [UsedImplicitly] and [CanBeNull] without importing JetBrains.Annotations (the package):
// the two names are made known once here for the whole game assembly.
global using UsedImplicitlyAttribute = JetBrains.Annotations.UsedImplicitlyAttribute;
global using CanBeNullAttribute = JetBrains.Annotations.CanBeNullAttribute;
