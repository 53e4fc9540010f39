/*
 * Holds up to three players for a task action, packed so that non-null players fill the lowest
 * slots; this makes equality independent of where the gaps were given. Serialize writes each
 * player's network identity or null. Deserialize resolves the identities back to Player components
 * and repacks them through the constructor.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace Rock.Quests
{
    public struct TaskActionPlayers : IEquatable<TaskActionPlayers>
    {
        public readonly Player Player0;
        public readonly Player Player1;
        public readonly Player Player2;

        public TaskActionPlayers(Player player0, Player player1, Player player2)
        {
            // Packing first means (null, A, B) and (A, B, null) both store A, B, null and compare
            // equal.
            Reorder(ref player0, ref player1, ref player2);
            
            Player0 = player0;
            Player1 = player1;
            Player2 = player2;
        }
        
        public override bool Equals(object obj)
        {
            return obj is TaskActionPlayers players && Equals(players);
        }
        
        public bool Equals(TaskActionPlayers other)
        {
            return 
                Player0 == other.Player0 && 
                Player1 == other.Player1 && 
                Player2 == other.Player2;
        }
        
        public override int GetHashCode()
        {
            unchecked
            {
                // Combines the three slots in order, with a null slot contributing 0; equal values
                // hash the same because Equals compares the same slots.
                var hashCode = -1650727743;
                hashCode = hashCode * -1521134295 + (Player0 == null ? 0 : Player0.GetHashCode());
                hashCode = hashCode * -1521134295 + (Player1 == null ? 0 : Player1.GetHashCode());
                hashCode = hashCode * -1521134295 + (Player2 == null ? 0 : Player2.GetHashCode());
                return hashCode;
            }
        }

        public static void Serialize(NetworkWriter writer, TaskActionPlayers data)
        {
            writer.WriteNetworkIdentity(data.Player0 != null ? data.Player0.netIdentity : null);
            writer.WriteNetworkIdentity(data.Player1 != null ? data.Player1.netIdentity : null);
            writer.WriteNetworkIdentity(data.Player2 != null ? data.Player2.netIdentity : null);
        }

        public static TaskActionPlayers Deserialize(NetworkReader reader)
        {
            var player0 = reader.ReadNetworkIdentity().TryGetComponentSafe<Player>();
            var player1 = reader.ReadNetworkIdentity().TryGetComponentSafe<Player>();
            var player2 = reader.ReadNetworkIdentity().TryGetComponentSafe<Player>();
            // Going through the constructor repacks the players, so a null entry moves the later
            // players down.
            return new TaskActionPlayers(player0, player1, player2);
        }

        public static bool operator==(TaskActionPlayers left, TaskActionPlayers right) => left.Equals(right);
        public static bool operator!=(TaskActionPlayers left, TaskActionPlayers right) => !(left == right);


        /// <summary>
        /// Shifts non-null players toward slot 0, and each branch covers one gap pattern: e.g.
        /// (null, null, C) becomes (C, null, null), (null, B, C) becomes (B, C, null) and (A, null,
        /// C) becomes (A, C, null).
        /// </summary>
        private static void Reorder(ref Player player0, ref Player player1, ref Player player2)
        {
            if (player0 == null)
            {
                if (player1 == null)
                {
                    player0 = player2;
                    player1 = null;
                    player2 = null;
                }
                else
                {
                    player0 = player1;
                    player1 = player2;
                    player2 = null;
                }
            }
            else
            {
                if (player1 == null)
                {
                    player1 = player2;
                    player2 = null;
                }
            }
        }
    }
}
