/*
 * Holds the player whose spectator position this preview object shows.
 */
using UnityEngine;

public class PlayerSpectatorPreview : MonoBehaviour
{
    private Player m_player;

    public Player Player
    {
        get => m_player;
        set => m_player = value;
    }
}
