/*
 * Spawns the player prefab at the spawn point's position and rotation on Start, marks the game
 * running and raises OnStart, after which Player returns the spawned instance.
 */
using System;
using UnityEngine;

public class SingleplayerGame : MonoBehaviour
{
    /// <summary>
    /// Subscribers must register before Start runs to receive it.
    /// </summary>
    public event Action OnStart;
    public bool IsRunning { get; private set; }
    
    [SerializeField, NotNull]
    private GameObject m_playerPrefab;
    [SerializeField, NotNull]
    private Transform m_spawnPoint;

    public GameObject PlayerPrefab => m_playerPrefab;
    public GameObject Player => m_player;
    
    private GameObject m_player;
    
    private int m_previousCount;
    private int m_destroyedCount;

    private void Start()
    {
        m_player = Instantiate(m_playerPrefab, m_spawnPoint.position, m_spawnPoint.rotation);
        IsRunning = true;
        OnStart.Raise();
    }
}
