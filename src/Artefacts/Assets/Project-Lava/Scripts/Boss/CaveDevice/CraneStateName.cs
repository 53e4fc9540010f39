// Another version names the cave crane states CraneState.
global using CraneState = CaveCrane.State;
