// Scripts of another version name the global game state GameState.
global using GameState = GlobalGameState;
