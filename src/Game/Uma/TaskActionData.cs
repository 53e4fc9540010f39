/*
 * Describes one task action shown for a quest: its description, up to four arguments, the players
 * involved, a marker and progress. DescriptionEquals compares description and arguments.
 * IsDuplicate also compares players and near-equal marker positions. Serialize writes a header
 * byte of bit fields, then the task, its arguments and players when requested, then the marker,
 * and always the progress. Deserialize reads the same layout and reports whether the task and
 * marker parts were present, so the caller can update only what changed.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace Rock.Quests
{
    public struct TaskActionData
    {
        public TaskDescription TaskDescription;
        public TaskActionArgument Arg0;
        public TaskActionArgument Arg1;
        public TaskActionArgument Arg2;
        public TaskActionArgument Arg3;
        public TaskActionPlayers Players;
        public UnityEngine.Object DebugSource;
        
        public TaskMarkerData Marker;
        public Progress Progress;
        
        public string Name => TaskDescription ? TaskDescription.Name : null;
        public string ShortName => TaskDescription ? TaskDescription.ShortName : null;
        public string Description => TaskDescription ? TaskDescription.Description : null;


        public static bool DescriptionEquals(in TaskActionData first, in TaskActionData second)
        {
            return 
                first.TaskDescription == second.TaskDescription &&
                first.Arg0 == second.Arg0 &&
                first.Arg1 == second.Arg1 &&
                first.Arg2 == second.Arg2 &&
                first.Arg3 == second.Arg3;
        }

        public static bool IsDuplicate(in TaskActionData first, in TaskActionData second)
        {
            return 
                DescriptionEquals(in first, in second) &&
                first.Players == second.Players &&
                first.Marker.Position.NearEqual(second.Marker.Position);
        }
        
        /// <summary>
        /// Returns a copy of the slot; the ref helper below is what lets Deserialize assign into
        /// the fields in place.
        /// </summary>
        public TaskActionArgument GetArgument(int index) => GetArgument(ref this, index);
        
        
        /// <summary>
        /// Returning by ref lets callers read or assign an argument slot by index; an index outside
        /// 0..3 throws.
        /// </summary>
        private static ref TaskActionArgument GetArgument(ref TaskActionData data, int index)
        {
            switch (index)
            {
                case 0: return ref data.Arg0;
                case 1: return ref data.Arg1;
                case 2: return ref data.Arg2;
                case 3: return ref data.Arg3;
                default: throw new ArgumentOutOfRangeException(nameof(index));
            }
        }

        /// <summary>
        /// Counts up to the last non-default slot, so gaps stay inside the count; e.g. with Arg0
        /// and Arg2 set it gives 3, and Arg1 is sent as an empty value.
        /// </summary>
        private int GetValidArgumentCount()
        {
            if (Arg3 != default)
            {
                return 4;
            }

            if (Arg2 != default)
            {
                return 3;
            }
            
            if (Arg1 != default)
            {
                return 2;
            }

            if (Arg0 != default)
            {
                return 1;
            }
            
            return 0;
        }

        public void RecalculateMarkerPosition(GameObject player)
        {
            if (Marker.Marker != null)
            {
                // An empty marker id is passed when there is no description.
                Marker.Position = TaskMarkerData.CalculatePosition(Marker.Marker.transform, TaskDescription ? TaskDescription.MarkerId : string.Empty, player.transform.position);
            }
        }

        public void Serialize(NetworkWriter writer, bool sendTask, bool sendMarker)
        {
            var argumentCount = sendTask ? GetValidArgumentCount() : -1; // -1 means task is not present, 0 means no argument
            var playersPresent = Players.Player0 != null;
            // Island level is clamped to -1..2 before the marker flags are packed into 3 bits.
            var markerFlags = new TaskMarkerFlags(Marker.Visible, Marker.Surface, Mathf.Clamp(Marker.IslandLevel, -1, 2));
            
            // Header byte, in write order: 1 bit marker sent, 3 bits marker flags, 3 bits argument
            // count plus one, 1 bit players present, 8 bits in all.
            var buffer = new SmallBitFieldBuffer();
            buffer.Write(sendMarker);
            buffer.Write(markerFlags.Compress(), 3);
            // The count ranges from -1 to 4, so the stored value is 0..5 and fits in 3 bits.
            buffer.Write(argumentCount + 1, 3); // 0 means no task is present
            buffer.Write(playersPresent);
            writer.WriteByte((byte) buffer.BitField.Bits);

            if (sendTask)
            {
                writer.SerializeDefinition(TaskDescription);

                for (var i = 0; i < argumentCount; i++)
                {
                    GetArgument(i).Serialize(writer);
                }

                if (playersPresent)
                {
                    TaskActionPlayers.Serialize(writer, Players);
                }
            }

            // Identity and position are written only for a visible marker; for an invisible one
            // the flags alone tell the reader to reset Marker to default.
            if (sendMarker && Marker.Visible)
            {
                writer.WriteNetworkIdentity(Marker.Marker);
                writer.WriteVector3(Marker.Position);
            }
            
            // Progress is written on every call, whatever the flags say.
            writer.SerializeProgress(Progress);
        }

        public void Deserialize(NetworkReader reader, out bool taskChanged, out bool markerChanged)
        {
            // Fields must be read in exactly the order Serialize wrote them.
            var buffer = new SmallBitFieldBuffer(reader.ReadByte());
            
            markerChanged = buffer.Read();
            var markerFlags = TaskMarkerFlags.Decompress(buffer.Read(3));

            var argumentCount = buffer.Read(3) - 1;
            var playersPresent = buffer.Read();

            taskChanged = argumentCount >= 0;
            if (taskChanged)
            {
                TaskDescription = (TaskDescription) reader.DeserializeDefinition();

                // All four slots are cleared first, since only the first argumentCount are read
                // and stale values would otherwise remain.
                Arg0 = Arg1 = Arg2 = Arg3 = default;

                for (var i = 0; i < argumentCount; ++i)
                {
                    GetArgument(ref this, i).Deserialize(reader);
                }

                // Players missing from the stream reset to default, not to the previous value.
                Players = playersPresent ? TaskActionPlayers.Deserialize(reader) : default;
            }

            if (markerChanged)
            {
                if (markerFlags.Visible)
                {
                    var marker = reader.ReadNetworkIdentity();
                    var position = reader.ReadVector3();
                    Marker = new TaskMarkerData(marker, position, markerFlags.Surface, markerFlags.IslandLevel);
                }
                else
                {
                    // A sent but invisible marker clears the stored marker data.
                    Marker = default;
                }
            }

            Progress = reader.DeserializeProgress();
        }
    }
}
