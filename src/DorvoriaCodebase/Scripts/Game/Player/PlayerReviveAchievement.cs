/*
 * On each RespawnEvent whose reviver is the local player, bumps the revive counter and advances
 * the resurrection achievement with the previous and new counts.
 */
using Rock;
using UnityEngine;

public class PlayerReviveAchievement : EventHandlerBehaviour<RespawnEvent>
{
    protected override void OnEvent(RespawnEvent respawnEvent)
    {
        if (respawnEvent.Reviver == Player.LocalIdentity)
        {
            int newValue = Achievements.PlayersResurrected.Increment();
            Achievements.ResurrectPlayers.AutoProgress(newValue - 1, newValue, 5);
        }
    }
}
