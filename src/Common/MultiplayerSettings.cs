/*
 * Serializable multiplayer options stored on the current Settings object. The Current setter
 * stores the given instance, replacing null with a fresh default instance, and then raises the
 * change notification.
 */
using System;
using UnityEngine;

[Serializable]
public class MultiplayerSettings : SettingsBase<MultiplayerSettings>
{
    [Tooltip("Multiplayer game visibility")]
    public GameServerVisibility Visibility;

    [Tooltip("Name of the server")]
    public string               ServerName;
    
    [Tooltip("Server password")]
    public string               Password;
    
    [Tooltip("Player vs player")]
    public bool                 PvP;

    [Tooltip("Max player count, zero players is single player")]
    public int                  MaxPlayers;

    public static MultiplayerSettings Current
    {
        get => Settings.Current.Multiplayer;
        set
        {
            Settings.Current.Multiplayer = value ?? new MultiplayerSettings();
            RaiseChanged();
        }
    }
}
