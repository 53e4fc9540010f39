/*
 * Holds the list of game settings profiles as a single config asset.
 */
using UnityEngine;

public class GameProfilesConfig : ScriptableObject
{
    public GameSettingsProfile[] Profiles;
}
