// Stand-in for Unity's networking (UnityEngine.Networking), in memory and in one process: a
// message is written with its own Serialize and its bytes handed to the peer at the other end of
// the connection; bytes from a peer reach the handler registered for their message type.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;

namespace UnityEngine.Networking;

public delegate void NetworkMessageDelegate(NetworkMessage netMsg);

public struct NetworkInstanceId
{
    public NetworkInstanceId(uint value) => Value = value;

    public uint Value { get; }
}

public abstract class MessageBase
{
    public virtual void Deserialize(NetworkReader reader)
    {
    }

    public virtual void Serialize(NetworkWriter writer)
    {
    }
}

public class NetworkMessage
{
    public NetworkConnection conn;
    public NetworkReader reader;
}

public class NetworkWriter
{
    private readonly MemoryStream stream = new();

    public void Write(byte value) => stream.WriteByte(value);

    public void Write(bool value) => stream.WriteByte(value ? (byte)1 : (byte)0);

    public void Write(NetworkInstanceId value) => stream.Write(BitConverter.GetBytes(value.Value), 0, sizeof(uint));

    public byte[] ToArray() => stream.ToArray();
}

public class NetworkReader
{
    private readonly BinaryReader reader;

    public NetworkReader(byte[] buffer) => reader = new BinaryReader(new MemoryStream(buffer));

    public byte ReadByte() => reader.ReadByte();

    public bool ReadBoolean() => reader.ReadBoolean();

    public NetworkInstanceId ReadNetworkId() => new(reader.ReadUInt32());
}

public class NetworkConnection
{
    public int connectionId;

    /// <summary>The handlers of this end: the server's, or its client's.</summary>
    internal Dictionary<short, NetworkMessageDelegate> handlers = new();

    /// <summary>Takes the bytes of each message sent on this connection to the other end.</summary>
    public Action<short, byte[]> peer = delegate { };

    public bool Send(short msgType, MessageBase msg)
    {
        var writer = new NetworkWriter();
        msg.Serialize(writer);
        peer(msgType, writer.ToArray());
        return true;
    }

    /// <summary>Hands a message that arrived on this connection to the handler for its type.</summary>
    public bool InvokeHandler(short msgType, NetworkReader reader, int channelId)
    {
        if (!handlers.TryGetValue(msgType, out var handler))
        {
            return false;
        }
        handler(new NetworkMessage { conn = this, reader = reader });
        return true;
    }
}

public static class NetworkServer
{
    internal static readonly Dictionary<short, NetworkMessageDelegate> handlers = new();
    internal static readonly List<NetworkConnection> connectionList = new();

    public static bool active { get; internal set; }

    /// <summary>Indexed by connection id; a dropped connection leaves null in its place.</summary>
    public static ReadOnlyCollection<NetworkConnection> connections => connectionList.AsReadOnly();

    public static void RegisterHandler(short msgType, NetworkMessageDelegate handler) => handlers[msgType] = handler;

    public static void UnregisterHandler(short msgType) => handlers.Remove(msgType);
}

public class NetworkClient
{
    public NetworkConnection connection { get; } = new();

    public bool isConnected { get; internal set; }

    public void RegisterHandler(short msgType, NetworkMessageDelegate handler) => connection.handlers[msgType] = handler;

    public void UnregisterHandler(short msgType) => connection.handlers.Remove(msgType);

    public bool Send(short msgType, MessageBase msg) => connection.Send(msgType, msg);
}

/// <summary>The object is spawned when this is added: it takes the next network id.</summary>
public sealed class NetworkIdentity : MonoBehaviour
{
    private static uint lastNetId;

    public NetworkInstanceId netId { get; private set; }

    private void Awake()
    {
        netId = new NetworkInstanceId(++lastNetId);
        ClientScene.objects[netId] = gameObject;
    }
}

public static class ClientScene
{
    internal static readonly Dictionary<NetworkInstanceId, GameObject> objects = new();

    public static GameObject FindLocalObject(NetworkInstanceId netId)
    {
        return objects.TryGetValue(netId, out var found) && found ? found : null;
    }
}
