/*
 * Checks how the host and modded clients share the ignore set over one custom message type. A
 * client greets with Hello. The host answers with an acknowledgement saying whether sharing is on,
 * then sends a Reset followed by one SetIgnored per ignored network id. After that, the host
 * applies toggles itself or on a modded client's request, and sends each result only to
 * connections that greeted. Collect turns every message into a "kind netId bool" string so the
 * expected sequences can be compared directly.
 */
using System;
using System.Collections.Generic;
using RoR2;
using RoR2.Networking;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

namespace AdvancedRadarScanner.Tests;

/// <summary>The test plays the remote peer, writing and reading messages as the plug-in orders them.</summary>
public class SharedIgnoreTests : PluginTest
{
    /// <summary>
    /// This must equal the plug-in's message type, since Collect asserts it on every message; the
    /// kind bytes must match the plug-in's values too.
    /// </summary>
    private const short MessageType = 19073;
    private const byte Hello = 1;
    private const byte HelloAcknowledgement = 2;
    private const byte ToggleRequest = 3;
    private const byte SetIgnored = 4;
    private const byte Reset = 5;

    [Fact]
    public void HostAnswersHelloAndSendsTheShortcutsResultToTheModdedClient()
    {
        NetworkManagerSystem.StartHost();
        var received = new List<string>();
        Send(NetworkManagerSystem.AcceptClient(Collect(received)), Hello);
        // The acknowledgement with sharing on comes first, then a Reset; neither carries a network
        // id, so both read 0.
        Assert.Equal(new[] { "2 0 True", "5 0 False" }, received);

        var chest = RevealAimedChest(networked: true);
        PressShortcut();

        Assert.Equal(new[] { false, false, false }, Shown(chest));
        Assert.Contains("已忽略雷达标记（已同步）：GoldChest", Output);
        // The third message is SetIgnored for the chest, sent to this connection because it
        // greeted.
        Assert.Equal($"4 {NetId(chest)} True", received[2]);
    }

    [Fact]
    public void OnlyAModdedClientReceivesUpdatesAndMayRequestAToggle()
    {
        NetworkManagerSystem.StartHost();
        var vanillaReceived = new List<string>();
        var vanilla = NetworkManagerSystem.AcceptClient(Collect(vanillaReceived));
        var moddedReceived = new List<string>();
        var modded = NetworkManagerSystem.AcceptClient(Collect(moddedReceived));
        Send(modded, Hello);
        var chest = Reveal(Interactable("GoldChest", networked: true));

        // A connection that never sent Hello is not counted as modded, so its toggle request is
        // dropped.
        Send(vanilla, ToggleRequest, NetId(chest));
        Assert.Equal(new[] { true, true, true }, Shown(chest));

        Send(modded, ToggleRequest, NetId(chest));
        Assert.Equal(new[] { false, false, false }, Shown(chest));
        Assert.Equal($"4 {NetId(chest)} True", moddedReceived[2]);
        // The vanilla connection receives nothing at all, not even the update caused by the modded
        // client's toggle.
        Assert.Empty(vanillaReceived);
    }

    [Fact]
    public void HelloGetsResetThenEachIgnoredId()
    {
        NetworkManagerSystem.StartHost();
        var chest = RevealAimedChest(networked: true);
        PressShortcut();

        var received = new List<string>();
        Send(NetworkManagerSystem.AcceptClient(Collect(received)), Hello);

        // Greeting after an ignore yields the Reset and then the ignored id, so a late client
        // rebuilds the full set.
        Assert.Equal(new[] { "2 0 True", "5 0 False", $"4 {NetId(chest)} True" }, received);
    }

    [Fact]
    public void NewStageSendsResetAndClears()
    {
        NetworkManagerSystem.StartHost();
        var received = new List<string>();
        Send(NetworkManagerSystem.AcceptClient(Collect(received)), Hello);
        var chest = RevealAimedChest(networked: true);
        PressShortcut();

        // Creating a new Stage broadcasts a Reset and empties the host's ignore set.
        new GameObject("Stage").AddComponent<Stage>();

        Assert.Equal("5 0 False", received[^1]);
        Assert.False(RadarIgnoreController.IsIgnored(chest.gameObject));
    }

    [Fact]
    public void DisconnectedClientIsDroppedFromTheModdedSet()
    {
        NetworkManagerSystem.StartHost();
        var modded = NetworkManagerSystem.AcceptClient((_, _) => { });
        Send(modded, Hello);
        NetworkManagerSystem.DisconnectClient(modded);
        var received = new List<string>();
        var next = NetworkManagerSystem.AcceptClient(Collect(received));
        var chest = RevealAimedChest(networked: true);

        PressShortcut();

        // The new connection reuses the dropped one's id, so an empty list proves the disconnect
        // removed that id from the modded set.
        Assert.Equal(modded.connectionId, next.connectionId);
        Assert.Empty(received);
    }

    [Fact]
    public void HostWithSharingOffAnswersFalseAndTogglesLocally()
    {
        // With sharing off, the acknowledgement says False, no Reset follows, and the shortcut
        // works locally.
        Load("[Ignore]\nShareWithModdedClients = false\n");
        NetworkManagerSystem.StartHost();
        var received = new List<string>();
        Send(NetworkManagerSystem.AcceptClient(Collect(received)), Hello);
        var chest = RevealAimedChest(networked: true);

        PressShortcut();

        Assert.Equal(new[] { "2 0 False" }, received);
        Assert.Contains("已忽略雷达标记（仅本地）：GoldChest", Output);
        Assert.Equal(new[] { false, false, false }, Shown(chest));
    }

    [Fact]
    public void ClientGreetsRequestsAndAppliesWhatTheHostSends()
    {
        var sent = new List<string>();
        var client = NetworkManagerSystem.StartClient(Collect(sent));
        // Starting the client sends Hello at once.
        Assert.Equal(new[] { "1 0 False" }, sent);
        Send(client.connection, HelloAcknowledgement, value: true);
        var chest = RevealAimedChest(networked: true);

        PressShortcut();
        // After a True acknowledgement, the shortcut sends a ToggleRequest instead of hiding the
        // marker locally, so the markers stay on until the host answers.
        Assert.Equal($"3 {NetId(chest)} False", sent[1]);
        Assert.Contains("已请求共享雷达标记：GoldChest", Output);
        Assert.Equal(new[] { true, true, true }, Shown(chest));

        Send(client.connection, SetIgnored, NetId(chest), true);
        Assert.Equal(new[] { false, false, false }, Shown(chest));

        // A Reset from the host clears the client's set.
        Send(client.connection, Reset);
        Assert.False(RadarIgnoreController.IsIgnored(chest.gameObject));

        new GameObject("Stage").AddComponent<Stage>();
        // A new stage makes the client send Hello again.
        Assert.Equal("1 0 False", sent[^1]);
    }

    private static uint NetId(ChestRevealer.RevealedObject revealed) => revealed.GetComponent<NetworkIdentity>().netId.Value;

    /// <summary>Reads each message in the plug-in's order: kind byte, network id, bool.</summary>
    private static Action<short, byte[]> Collect(List<string> received)
    {
        return (msgType, bytes) =>
        {
            Assert.Equal(MessageType, msgType);
            var reader = new NetworkReader(bytes);
            received.Add($"{reader.ReadByte()} {reader.ReadNetworkId().Value} {reader.ReadBoolean()}");
        };
    }

    /// <summary>
    /// Writes the kind, id and bool in the same order Collect reads them, then calls the
    /// connection's handler directly as if the message had arrived.
    /// </summary>
    private static void Send(NetworkConnection connection, byte kind, uint netId = 0, bool value = false)
    {
        var writer = new NetworkWriter();
        writer.Write(kind);
        writer.Write(new NetworkInstanceId(netId));
        writer.Write(value);
        connection.InvokeHandler(MessageType, new NetworkReader(writer.ToArray()), 0);
    }
}
