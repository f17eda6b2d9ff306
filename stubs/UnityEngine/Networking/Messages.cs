// Stand-in for Unity's networking (UNET): ids, buffers, messages, connections, attributes.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine.Networking
{
    public struct NetworkInstanceId
    {
        readonly uint m_Value;
        public NetworkInstanceId(uint value) { m_Value = value; }
        public uint Value => m_Value;
        public override bool Equals(object o) => o is NetworkInstanceId n && n.m_Value == m_Value;
        public override int GetHashCode() => (int)m_Value;
        public static bool operator ==(NetworkInstanceId a, NetworkInstanceId b) => a.m_Value == b.m_Value;
        public static bool operator !=(NetworkInstanceId a, NetworkInstanceId b) => a.m_Value != b.m_Value;
        public override string ToString() => m_Value.ToString();
    }

    public class NetworkWriter
    {
        byte[] m_Buf = new byte[64];
        int m_Pos;

        public byte[] ToArray() { var a = new byte[m_Pos]; Buffer.BlockCopy(m_Buf, 0, a, 0, m_Pos); return a; }

        void Put(ulong v, int n)
        {
            if (m_Pos + n > m_Buf.Length) Array.Resize(ref m_Buf, Math.Max(m_Buf.Length * 2, m_Pos + n));
            for (int i = 0; i < n; i++) m_Buf[m_Pos++] = (byte)(v >> (8 * i));
        }
        public void Write(byte value) => Put(value, 1);
        public void Write(short value) => Put((ushort)value, 2);
        public void Write(ushort value) => Put(value, 2);
        public void Write(int value) => Put((uint)value, 4);
        public void Write(uint value) => Put(value, 4);
        public void Write(float value) => Put((uint)BitConverter.SingleToInt32Bits(value), 4);
        public void Write(bool value) => Put(value ? 1u : 0u, 1);
        public void Write(Vector3 value) { Write(value.x); Write(value.y); Write(value.z); }
        public void Write(NetworkInstanceId value) => WritePackedUInt32(value.Value);
        /// <summary>
        /// The string length is not checked here. Unity throws when the UTF-8 byte count reaches
        /// its maximum string length.
        /// </summary>
        public void Write(string value) => WriteBytesFull(Encoding.UTF8.GetBytes(value ?? ""));
        public void WriteBytesFull(byte[] buffer)
        {
            // A buffer over 65535 bytes has its length cast to a ushort while every byte is still
            // written; 65536 bytes gives a length of 0. Unity logs an error and writes nothing for
            // such a buffer.
            Write((ushort)(buffer == null ? 0 : buffer.Length));
            if (buffer != null) foreach (var b in buffer) Put(b, 1);
        }

        public void WritePackedUInt32(uint value)
        {
            if (value <= 240) Put(value, 1);
            else if (value <= 2287) { Put((value - 240) / 256 + 241, 1); Put((value - 240) % 256, 1); }
            else if (value <= 67823) { Put(249, 1); Put((value - 2288) / 256, 1); Put((value - 2288) % 256, 1); }
            else if (value <= 16777215) { Put(250, 1); Put(value, 3); }
            else { Put(251, 1); Put(value, 4); }
        }
    }

    public class NetworkReader
    {
        readonly byte[] m_Buf;
        int m_Pos;

        public NetworkReader(byte[] buffer) { m_Buf = buffer ?? new byte[0]; }
        public NetworkReader(NetworkWriter writer) : this(writer.ToArray()) { }
        public int Length => m_Buf.Length;

        ulong Get(int n)
        {
            if (m_Pos + n > m_Buf.Length) throw new IndexOutOfRangeException("NetworkReader:ReadByte out of range:" + m_Pos + "/" + m_Buf.Length);
            ulong v = 0;
            for (int i = 0; i < n; i++) v |= (ulong)m_Buf[m_Pos++] << (8 * i);
            return v;
        }
        public byte ReadByte() => (byte)Get(1);
        public short ReadInt16() => (short)Get(2);
        public ushort ReadUInt16() => (ushort)Get(2);
        public float ReadSingle() => BitConverter.Int32BitsToSingle((int)Get(4));
        public bool ReadBoolean() => Get(1) == 1;
        public Vector3 ReadVector3() => new Vector3(ReadSingle(), ReadSingle(), ReadSingle());
        public NetworkInstanceId ReadNetworkId() => new NetworkInstanceId(ReadPackedUInt32());
        public string ReadString() => Encoding.UTF8.GetString(ReadBytesAndSize());
        public byte[] ReadBytes(int count)
        {
            var a = new byte[count];
            for (int i = 0; i < count; i++) a[i] = ReadByte();
            return a;
        }
        public byte[] ReadBytesAndSize() => ReadBytes(ReadUInt16());

        public uint ReadPackedUInt32()
        {
            uint a0 = ReadByte();
            if (a0 < 241) return a0;
            if (a0 <= 248) return 240 + 256 * (a0 - 241) + ReadByte();
            if (a0 == 249) return 2288 + 256 * (uint)ReadByte() + ReadByte();
            return (uint)Get(a0 == 250 ? 3 : 4);
        }
    }

    public abstract class MessageBase
    {
        public virtual void Deserialize(NetworkReader reader) { }
        public virtual void Serialize(NetworkWriter writer) { }
    }

    public delegate void NetworkMessageDelegate(NetworkMessage netMsg);

    public class NetworkMessage
    {
        public short msgType;
        public NetworkConnection conn;
        public NetworkReader reader;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SyncVarAttribute : Attribute { public string hook; }
    [AttributeUsage(AttributeTargets.Method)]
    public class CommandAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)]
    public class ClientRpcAttribute : Attribute { }

    public class NetworkCRC
    {
        /// <summary>
        /// This does nothing here. Unity records the behaviour's name and channel in the table it
        /// compares when a client connects.
        /// </summary>
        public static void RegisterBehaviour(string name, int channel) { }
    }

    public class NetworkConnection
    {
        public int connectionId = -1;
        public string address;
        public bool isReady;
        readonly List<PlayerController> m_Players = new();
        public List<PlayerController> playerControllers => m_Players;

        internal Func<short, byte[], bool> sender;
        internal Link link;
        internal bool Send(short msgType, byte[] data) => sender != null && sender(msgType, data);
    }

    public class PlayerController
    {
        public short playerControllerId = -1;
        public NetworkIdentity unetView;
        public GameObject gameObject;
    }
}

namespace UnityEngine.Networking.NetworkSystem
{
    public class AddPlayerMessage : MessageBase
    {
        public short playerControllerId;
        public byte[] msgData;

        public override void Serialize(NetworkWriter writer) { writer.Write((ushort)playerControllerId); writer.WriteBytesFull(msgData); }
        public override void Deserialize(NetworkReader reader) { playerControllerId = (short)reader.ReadUInt16(); msgData = reader.ReadBytesAndSize(); }
    }
}

namespace UnityEngine.Networking.Types
{
    public enum NetworkID : ulong { Invalid = ulong.MaxValue }

    public class NetworkAccessToken
    {
        /// <summary>
        /// The string is ignored. Unity parses it into the token's bytes.
        /// </summary>
        public NetworkAccessToken(string strArray) { }
    }
}
