// The module state components name the packable state ModuleState: one type under both names.
global using ModuleState = PackableState;
