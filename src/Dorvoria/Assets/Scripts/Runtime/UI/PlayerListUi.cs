/*
 * Rebuilds the player list every frame. On the server it reads the values of Player.AllPlayers,
 * and on a client it reads Player.Players. It sorts them with the host first, then hands them to
 * TemplateCollection.Ensure, which keeps one PlayerListItemUi per player under m_container.
 * m_players is a reused buffer, filled again inside the Temporary scope each frame.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class PlayerListUi : MonoBehaviour, IComparer<Player>
{
    #region Fields
    [NotNull, SerializeField]
    private GameObject m_container;
    [NotNull, SerializeField]
    private PlayerListItemUi m_itemTemplate;
    private List<Player> m_players = new List<Player>(16);
    #endregion

    #region MonoBehaviour
    private void Update()
    {
        using (var _ = m_players.Temporary())
        {
            if (NetworkServer.active)
            {
                foreach (var kv in Player.AllPlayers)
                    m_players.Add(kv.Value);
            }
            else
            {
                foreach (var player in Player.Players)
                    m_players.Add(player);
            }
            // Uses this class's own comparer, defined below.
            m_players.Sort(this);
            TemplateCollection.Ensure(m_container, m_itemTemplate, this, m_players.GetEnumerator(), HideFlags.DontSave);
        }
    }
    #endregion

    #region Sorting
    int IComparer<Player>.Compare(Player x, Player y)
    {
        // The host sorts before everyone else, and two host entries compare equal.
        if (x.gameObject == Player.Host) return y.gameObject == Player.Host ? 0 : -1;
        if (y.gameObject == Player.Host) return 1;
        // Negating puts players found in Player.Players first. For x in the set and y not in it,
        // true.CompareTo(false) is 1, which negates to -1, so x comes first. On a client every
        // entry comes from Player.Players, so only the host rule orders them.
        return -Player.Players.Contains(x).CompareTo(Player.Players.Contains(y));
    }
    #endregion
}
