// The module state components name the packable state change handler so: one delegate type under both names.
global using PackableModuleStateChangedDelegate = PackableStateChangedDelegate;
