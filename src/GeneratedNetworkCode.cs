/*
 * Serializes a NetServer.Team for network messages. The writer sends the player ids with their
 * count, then the human flags with their count, then max_humans and humans_num as packed unsigned
 * integers. The reader rebuilds the struct in that same order, because the stream carries no field
 * names and any change on one side must be matched on the other.
 */
using UnityEngine.Networking;

namespace Unity
{
    public static class GeneratedNetworkCode
    {
        public static void _WriteTeam_NetServer(NetworkWriter writer, NetServer.Team value)
        {
            // A null array is sent as count 0, so the reader gets back an empty array, never null.
            if (value.players == null)
            {
                writer.WritePackedUInt32(0u);
            }
            else
            {
                writer.WritePackedUInt32((uint)value.players.Length);
                for (int i = 0; i < value.players.Length; i++)
                    writer.Write(value.players[i]);
            }
            if (value.humans == null)
            {
                writer.WritePackedUInt32(0u);
            }
            else
            {
                writer.WritePackedUInt32((uint)value.humans.Length);
                for (int i = 0; i < value.humans.Length; i++)
                    writer.Write(value.humans[i]);
            }
            writer.WritePackedUInt32((uint)value.max_humans);
            writer.WritePackedUInt32((uint)value.humans_num);
        }

        public static NetServer.Team _ReadTeam_NetServer(NetworkReader reader)
        {
            NetServer.Team team = new NetServer.Team();
            // The array is sized from the count just read, then filled one element at a time.
            team.players = new NetworkInstanceId[reader.ReadPackedUInt32()];
            for (int i = 0; i < team.players.Length; i++)
                team.players[i] = reader.ReadNetworkId();
            team.humans = new bool[reader.ReadPackedUInt32()];
            for (int i = 0; i < team.humans.Length; i++)
                team.humans[i] = reader.ReadBoolean();
            team.max_humans = (int)reader.ReadPackedUInt32();
            team.humans_num = (int)reader.ReadPackedUInt32();
            return team;
        }
    }
}
