/*
 * Loads the settings, hooks the scanner's revealed-object marker so each newly enabled marker is
 * passed to RadarMarkerCustomizer, and polls a shortcut each frame to hide or restore markers for
 * the aimed interactable. Ignoring is local, through a marker component on the object, or shared
 * by network id when host and client both enable sharing. A client greets the host on connect and
 * on each stage; the host remembers greeting connections, answers with its setting and a snapshot,
 * applies toggle requests and pushes every change to them. Both sides forget shared ids at stage
 * start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RoR2;
using RoR2.UI;
using UnityEngine;
using UnityEngine.Networking;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using On;
using R2API.Utils;

namespace AdvancedRadarScanner;

/// <summary>
/// The attributes declare a hard R2API dependency and require every player to run the same mod
/// version while needing no extra sync.
/// </summary>
[BepInPlugin(PluginGuid, PluginName, PluginVersion)]
[BepInDependency("com.bepis.r2api", BepInDependency.DependencyFlags.HardDependency)]
[NetworkCompatibility(R2API.Utils.CompatibilityLevel.NoNeedForSync, R2API.Utils.VersionStrictness.EveryoneNeedSameModVersion)]
public sealed class Plugin : BaseUnityPlugin
{
    public const string PluginGuid = "com.norlelio.AdvancedRadarScanner";
    public const string PluginName = "Advanced Radar Scanner";
    public const string PluginVersion = "0.3.17";

    /// <summary>
    /// Static so the other static types can read settings and log; each is assigned once in Awake
    /// and is null before it runs.
    /// </summary>
    internal static ManualLogSource Log { get; private set; } = null!;
    internal static ConfigEntry<bool> EnableLegendaryChest { get; private set; } = null!;
    internal static ConfigEntry<bool> EnableMultishop { get; private set; } = null!;
    internal static ConfigEntry<bool> EnableScrapper { get; private set; } = null!;
    internal static ConfigEntry<bool> EnableEquipmentBarrel { get; private set; } = null!;
    internal static ConfigEntry<bool> EnableVoidCradle { get; private set; } = null!;
    internal static ConfigEntry<bool> EnableRadioScanner { get; private set; } = null!;
    internal static ConfigEntry<bool> EnableLunar { get; private set; } = null!;
    internal static ConfigEntry<KeyboardShortcut> ToggleIgnoreShortcut { get; private set; } = null!;
    /// <summary>
    /// Sharing needs this on both host and client: when it is false the host refuses requests and
    /// reports sharing as off in its acknowledgement, and the client then falls back to local
    /// ignoring.
    /// </summary>
    internal static ConfigEntry<bool> ShareIgnoredMarkers { get; private set; } = null!;
    internal static ConfigEntry<bool> DebugLogging { get; private set; } = null!;

    private void Awake()
    {
        Log = Logger;
        EnableLegendaryChest = Config.Bind("Icons", "LegendaryChest", true, "Replace the Radar Scanner icon for legendary/gold chests.");
        EnableMultishop = Config.Bind("Icons", "Multishop", true, "Replace the Radar Scanner icon for multishop terminals.");
        EnableScrapper = Config.Bind("Icons", "Scrapper", true, "Replace the Radar Scanner icon for item scrappers.");
        EnableEquipmentBarrel = Config.Bind("Icons", "EquipmentBarrel", true, "Replace the Radar Scanner icon for equipment barrels.");
        EnableVoidCradle = Config.Bind("Icons", "VoidCradle", true, "Replace the Radar Scanner icon for void cradles.");
        EnableRadioScanner = Config.Bind("Icons", "RadioScanner", true, "Replace the Radar Scanner icon for Radar Scanner interactables.");
        EnableLunar = Config.Bind("Icons", "Lunar", true, "Replace the Radar Scanner icon for Lunar interactables.");
        ToggleIgnoreShortcut = Config.Bind(
            "Ignore",
            "ToggleShortcut",
            new KeyboardShortcut(KeyCode.F),
            "While aiming at an interactable, toggle whether Radar Scanner markers are hidden for it.");
        ShareIgnoredMarkers = Config.Bind(
            "Ignore",
            "ShareWithModdedClients",
            true,
            "When the host also enables this, synchronize ignored scanner markers only with clients that have this mod enabled.");
        DebugLogging = Config.Bind("Diagnostics", "LogClassifications", false, "Log every scanner target and its selected advanced icon.");

        // The factory and controller are set up before the hook is attached, so no marker reaches
        // the customizer before they are initialized.
        RuntimeIconFactory.Initialize();
        RadarIgnoreController.Initialize();
        On.RoR2.ChestRevealer.RevealedObject.OnEnable += RevealedObjectOnEnable;
        Log.LogInfo($"{PluginName} {PluginVersion} loaded.");
    }

    /// <summary>
    /// Runs every frame; a failure in Tick is logged here so it does not escape Update.
    /// </summary>
    private void Update()
    {
        try
        {
            RadarIgnoreController.Tick();
        }
        catch (Exception exception)
        {
            Log.LogError($"Failed to toggle a scanner ignore marker: {exception}");
        }
    }

    private static void RevealedObjectOnEnable(On.RoR2.ChestRevealer.RevealedObject.orig_OnEnable orig, ChestRevealer.RevealedObject self)
    {
        // The original OnEnable runs first; if customizing then throws, the error is logged and
        // the marker keeps the state the original left it in.
        orig(self);
        try
        {
            RadarMarkerCustomizer.TryCustomize(self);
        }
        catch (Exception exception)
        {
            Log.LogError($"Failed to customize scanner marker for {self.gameObject.name}: {exception}");
        }
    }

    private void OnDestroy()
    {
        // Undoes Awake in reverse order, so no hook calls into the controller or factory after
        // they are torn down.
        On.RoR2.ChestRevealer.RevealedObject.OnEnable -= RevealedObjectOnEnable;
        RadarIgnoreController.Dispose();
        RuntimeIconFactory.Dispose();
    }
}

/// <summary>
/// Holds all ignore state in static fields shared by the host and client paths; within a host
/// process both paths use the same SharedIgnoredIds set.
/// </summary>
internal static class RadarIgnoreController
{
    /// <summary>
    /// One message id carries every message kind of this protocol, for both server and client
    /// handlers.
    /// </summary>
    private const short SharedIgnoreMessageType = 19073;

    /// <summary>
    /// Hello and ToggleRequest travel from client to host; HelloAcknowledgement, SetIgnored and
    /// Reset travel from host to client. The byte values are part of the wire format.
    /// </summary>
    private enum MessageKind : byte
    {
        Hello = 1,
        HelloAcknowledgement = 2,
        ToggleRequest = 3,
        SetIgnored = 4,
        Reset = 5,
    }

    /// <summary>
    /// The wire layout is one kind byte, the network id, then one bool; Serialize and Deserialize
    /// must keep the same order. Fields a kind does not use are sent as default values.
    /// </summary>
    private sealed class SharedIgnoreMessage : MessageBase
    {
        internal MessageKind Kind;
        internal NetworkInstanceId NetId;
        internal bool Value;

        internal SharedIgnoreMessage()
        {
        }

        internal SharedIgnoreMessage(MessageKind kind, NetworkInstanceId netId, bool value)
        {
            Kind = kind;
            NetId = netId;
            Value = value;
        }

        public override void Deserialize(NetworkReader reader)
        {
            Kind = (MessageKind)reader.ReadByte();
            NetId = reader.ReadNetworkId();
            Value = reader.ReadBoolean();
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write((byte)Kind);
            writer.Write(NetId);
            writer.Write(Value);
        }
    }

    /// <summary>
    /// Host side: connection ids that sent Hello, used as indexes into NetworkServer.connections
    /// when broadcasting.
    /// </summary>
    private static readonly HashSet<int> ModdedConnectionIds = new();
    /// <summary>
    /// Network ids hidden for everyone; authoritative on the host, mirrored on clients from
    /// SetIgnored and Reset messages.
    /// </summary>
    private static readonly HashSet<NetworkInstanceId> SharedIgnoredIds = new();
    private static NetworkClient client;
    /// <summary>
    /// Client side: true once the host acknowledged with sharing on, or when this process is itself
    /// the host with sharing on.
    /// </summary>
    private static bool serverSupportsSharedIgnore;

    internal static void Initialize()
    {
        RoR2.Networking.NetworkManagerSystem.onStartServerGlobal += OnStartServer;
        RoR2.Networking.NetworkManagerSystem.onStopServerGlobal += OnStopServer;
        RoR2.Networking.NetworkManagerSystem.onStartClientGlobal += OnStartClient;
        RoR2.Networking.NetworkManagerSystem.onStopClientGlobal += OnStopClient;
        RoR2.Networking.NetworkManagerSystem.onClientConnectGlobal += OnClientConnect;
        RoR2.Networking.NetworkManagerSystem.onServerDisconnectGlobal += OnServerDisconnect;
        Stage.onServerStageBegin += OnServerStageBegin;
        Stage.onStageStartGlobal += OnStageStart;
    }

    /// <summary>
    /// Reverses Initialize and drops every connection, id and flag, so a later Initialize starts
    /// empty.
    /// </summary>
    internal static void Dispose()
    {
        RoR2.Networking.NetworkManagerSystem.onStartServerGlobal -= OnStartServer;
        RoR2.Networking.NetworkManagerSystem.onStopServerGlobal -= OnStopServer;
        RoR2.Networking.NetworkManagerSystem.onStartClientGlobal -= OnStartClient;
        RoR2.Networking.NetworkManagerSystem.onStopClientGlobal -= OnStopClient;
        RoR2.Networking.NetworkManagerSystem.onClientConnectGlobal -= OnClientConnect;
        RoR2.Networking.NetworkManagerSystem.onServerDisconnectGlobal -= OnServerDisconnect;
        Stage.onServerStageBegin -= OnServerStageBegin;
        Stage.onStageStartGlobal -= OnStageStart;
        if (NetworkServer.active)
        {
            NetworkServer.UnregisterHandler(SharedIgnoreMessageType);
        }
        client?.UnregisterHandler(SharedIgnoreMessageType);
        client = null;
        serverSupportsSharedIgnore = false;
        ModdedConnectionIds.Clear();
        SharedIgnoredIds.Clear();
    }

    internal static void Tick()
    {
        if (!Plugin.ToggleIgnoreShortcut.Value.IsDown())
        {
            return;
        }

        // Skips when chat or a menu has focus or the player has no body, since there is nothing to
        // aim with.
        var user = LocalUserManager.GetFirstLocalUser();
        if (user == null || user.isUIFocused || !user.cachedBodyObject)
        {
            return;
        }

        var driver = user.cachedBodyObject.GetComponent<InteractionDriver>();
        if (!driver)
        {
            return;
        }

        // The interactable currently under focus is preferred; the best nearby one is only a
        // fallback.
        var target = driver.currentInteractable;
        if (!target)
        {
            target = driver.FindBestInteractableObject();
        }
        if (!target)
        {
            RoR2.Chat.AddMessage("<color=#F5D76E>[Advanced Radar Scanner]</color> 没有选中可交互物。");
            return;
        }

        var label = GetDisplayName(target);
        // Shared ignoring needs a non-zero network id on the object, a parent or a child, plus
        // sharing available; otherwise the toggle stays local.
        if (TryGetNetworkId(target, out var sharedNetId) && CanUseSharedIgnore())
        {
            // A local marker left from earlier is switched off so that only the shared set decides
            // this object.
            var localMarker = FindMarker(target);
            if (localMarker)
            {
                localMarker.enabled = false;
            }

            if (NetworkServer.active)
            {
                // The host toggles directly and reports the new state.
                RoR2.Chat.AddMessage(FormatToggleMessage(ToggleOnServer(sharedNetId), label, true));
            }
            else if (client != null && client.isConnected)
            {
                // The host applies its authoritative result and sends it back.
                SendToServer(MessageKind.ToggleRequest, sharedNetId);
                // The chat note only confirms the request; the outcome arrives later as a
                // SetIgnored message.
                RoR2.Chat.AddMessage($"<color=#F5D76E>[Advanced Radar Scanner]</color> 已请求共享雷达标记：{label}");
            }
            return;
        }

        ToggleLocally(target, label);
    }

    /// <summary>
    /// True when either a local marker is enabled or the object's network id is in the shared set.
    /// </summary>
    internal static bool IsIgnored(GameObject target)
    {
        return IsLocallyIgnored(target) || TryGetNetworkId(target, out var netId) && SharedIgnoredIds.Contains(netId);
    }

    /// <summary>
    /// The host needs only its own setting; a client also needs the host's acknowledgement.
    /// </summary>
    private static bool CanUseSharedIgnore()
    {
        return Plugin.ShareIgnoredMarkers.Value && (NetworkServer.active || serverSupportsSharedIgnore);
    }

    /// <summary>
    /// Flips the local marker: an enabled marker is disabled, otherwise one is found or added and
    /// then enabled. The component stays after un-ignoring, so the next toggle reuses it.
    /// </summary>
    private static void ToggleLocally(GameObject target, string displayName)
    {
        var marker = FindMarker(target);
        if (marker && marker.enabled)
        {
            marker.enabled = false;
            RadarMarkerCustomizer.RefreshIgnoreVisibility(target, false);
            RoR2.Chat.AddMessage(FormatToggleMessage(false, displayName, false));
            return;
        }

        if (!marker)
        {
            marker = target.AddComponent<RadarIgnoreMarker>();
        }
        marker.enabled = true;
        RadarMarkerCustomizer.RefreshIgnoreVisibility(target, true);
        RoR2.Chat.AddMessage(FormatToggleMessage(true, displayName, false));
    }

    /// <summary>
    /// Returns the new state: an id not in the set becomes ignored, and one already in it is
    /// restored.
    /// </summary>
    private static bool ToggleOnServer(NetworkInstanceId netId)
    {
        var isIgnored = !SharedIgnoredIds.Contains(netId);
        SetIgnoredOnServer(netId, isIgnored);
        return isIgnored;
    }

    private static void SetIgnoredOnServer(NetworkInstanceId netId, bool isIgnored)
    {
        if (isIgnored)
        {
            SharedIgnoredIds.Add(netId);
        }
        else
        {
            SharedIgnoredIds.Remove(netId);
        }
        RadarMarkerCustomizer.RefreshSharedIgnoreVisibility(netId, isIgnored);

        // Only connections that sent Hello get the change; ids outside the current list and slots
        // left null are skipped instead of throwing.
        foreach (var connectionId in ModdedConnectionIds)
        {
            if (connectionId < 0 || connectionId >= NetworkServer.connections.Count)
            {
                continue;
            }
            var connection = NetworkServer.connections[connectionId];
            if (connection != null)
            {
                SendToClient(connection, MessageKind.SetIgnored, netId, isIgnored);
            }
        }
    }

    private static void OnStartServer()
    {
        // A new server session starts with no known modded clients and no shared ids.
        ModdedConnectionIds.Clear();
        SharedIgnoredIds.Clear();
        NetworkServer.RegisterHandler(SharedIgnoreMessageType, OnServerMessage);
    }

    private static void OnStopServer()
    {
        NetworkServer.UnregisterHandler(SharedIgnoreMessageType);
        ModdedConnectionIds.Clear();
        SharedIgnoredIds.Clear();
    }

    private static void OnStartClient(NetworkClient newClient)
    {
        client = newClient;
        client.RegisterHandler(SharedIgnoreMessageType, OnClientMessage);
        // If the host is in this same process, the server-side component has
        // already registered the shared-ignore handler for the connection.
        serverSupportsSharedIgnore = NetworkServer.active && Plugin.ShareIgnoredMarkers.Value;
    }

    private static void OnStopClient()
    {
        client?.UnregisterHandler(SharedIgnoreMessageType);
        client = null;
        serverSupportsSharedIgnore = false;
        SharedIgnoredIds.Clear();
    }

    private static void OnClientConnect(NetworkConnection _)
    {
        // Only a connected pure client with sharing on greets the host; the host's own local
        // client returns here because NetworkServer is active, and its support flag was already
        // set in OnStartClient.
        if (NetworkServer.active || !Plugin.ShareIgnoredMarkers.Value || client == null || !client.isConnected)
        {
            return;
        }

        SendToServer(MessageKind.Hello);
    }

    private static void OnServerDisconnect(NetworkConnection connection)
    {
        // Drops the id so later broadcasts no longer target that connection slot.
        ModdedConnectionIds.Remove(connection.connectionId);
    }

    private static void OnServerStageBegin(Stage _)
    {
        // The host clears its set for the new stage and tells each greeted client to do the same.
        SharedIgnoredIds.Clear();
        foreach (var connectionId in ModdedConnectionIds)
        {
            if (connectionId < 0 || connectionId >= NetworkServer.connections.Count)
            {
                continue;
            }
            var connection = NetworkServer.connections[connectionId];
            if (connection != null)
            {
                SendToClient(connection, MessageKind.Reset);
            }
        }
    }

    /// <summary>
    /// Clients also clear on stage start, in case the Reset message arrives late or never, then
    /// greet the host again: a client that joined mid-stage got the host's ids before its stage
    /// started.
    /// </summary>
    private static void OnStageStart(Stage _)
    {
        if (!NetworkServer.active)
        {
            SharedIgnoredIds.Clear();
            // The parameter is unused, so null is passed; the guards there still decide whether a
            // Hello is sent.
            OnClientConnect(null!);
        }
    }

    private static void OnServerMessage(NetworkMessage message)
    {
        var data = new SharedIgnoreMessage();
        data.Deserialize(message.reader);
        switch (data.Kind)
        {
            case MessageKind.Hello:
                // A HashSet, so the repeated Hello sent on each stage start adds nothing; every
                // Hello still gets an acknowledgement and, with sharing on, a fresh snapshot.
                ModdedConnectionIds.Add(message.conn.connectionId);
                SendToClient(message.conn, MessageKind.HelloAcknowledgement, value: Plugin.ShareIgnoredMarkers.Value);
                if (Plugin.ShareIgnoredMarkers.Value)
                {
                    SendSnapshot(message.conn);
                }
                break;
            case MessageKind.ToggleRequest:
                // Requests are dropped when the host has sharing off or the sender never sent
                // Hello.
                if (!Plugin.ShareIgnoredMarkers.Value || !ModdedConnectionIds.Contains(message.conn.connectionId))
                {
                    break;
                }
                var netId = data.NetId;
                // Zero is rejected, matching TryGetNetworkId, which treats it as no usable id.
                if (netId.Value != 0)
                {
                    ToggleOnServer(netId);
                }
                break;
        }
    }

    private static void OnClientMessage(NetworkMessage message)
    {
        var data = new SharedIgnoreMessage();
        data.Deserialize(message.reader);
        switch (data.Kind)
        {
            case MessageKind.HelloAcknowledgement:
                // The host's acknowledgement carries its own sharing setting.
                serverSupportsSharedIgnore = data.Value;
                break;
            case MessageKind.SetIgnored:
                if (data.Value)
                {
                    SharedIgnoredIds.Add(data.NetId);
                }
                else
                {
                    SharedIgnoredIds.Remove(data.NetId);
                }
                RadarMarkerCustomizer.RefreshSharedIgnoreVisibility(data.NetId, data.Value);
                break;
            case MessageKind.Reset:
                SharedIgnoredIds.Clear();
                break;
        }
    }

    private static void SendSnapshot(NetworkConnection connection)
    {
        // Reset goes first so the client drops ids from before this snapshot; then each current id
        // follows as SetIgnored with true.
        SendToClient(connection, MessageKind.Reset);
        foreach (var netId in SharedIgnoredIds)
        {
            SendToClient(connection, MessageKind.SetIgnored, netId, true);
        }
    }

    private static void SendToServer(MessageKind kind, NetworkInstanceId netId = default)
    {
        // Without a client, as before OnStartClient or after OnStopClient, nothing is sent.
        if (client == null)
        {
            return;
        }
        client.Send(SharedIgnoreMessageType, new SharedIgnoreMessage(kind, netId, false));
    }

    private static void SendToClient(NetworkConnection connection, MessageKind kind, NetworkInstanceId netId = default, bool value = false)
    {
        connection.Send(SharedIgnoreMessageType, new SharedIgnoreMessage(kind, netId, value));
    }

    private static bool TryGetNetworkId(GameObject target, out NetworkInstanceId netId)
    {
        // Looks at the object and its parents first, then its children; an id of zero is treated
        // as not networked.
        var identity = target.GetComponentInParent<NetworkIdentity>();
        if (!identity)
        {
            identity = target.GetComponentInChildren<NetworkIdentity>(true);
        }
        if (identity && identity.netId.Value != 0)
        {
            netId = identity.netId;
            return true;
        }

        netId = default;
        return false;
    }

    private static RadarIgnoreMarker FindMarker(GameObject target)
    {
        // Parents, including the object itself, take precedence over children, so a marker placed
        // on a child is still found when aiming at a parent.
        var marker = target.GetComponentInParent<RadarIgnoreMarker>();
        return marker ? marker : target.GetComponentInChildren<RadarIgnoreMarker>(true);
    }

    private static bool IsLocallyIgnored(GameObject target)
    {
        var marker = FindMarker(target);
        return marker && marker.enabled;
    }

    private static string GetDisplayName(GameObject target)
    {
        // Prefers a purchase name, then a generic display name, from the object, its parents or
        // its children, and falls back to the object's name.
        var purchase = target.GetComponentInParent<PurchaseInteraction>();
        if (!purchase)
        {
            purchase = target.GetComponentInChildren<PurchaseInteraction>(true);
        }
        if (purchase)
        {
            return purchase.GetDisplayName();
        }

        var provider = target.GetComponentInParent<GenericDisplayNameProvider>();
        if (!provider)
        {
            provider = target.GetComponentInChildren<GenericDisplayNameProvider>(true);
        }
        return provider ? provider.GetDisplayName() : target.name;
    }

    private static string FormatToggleMessage(bool isIgnored, string displayName, bool shared)
    {
        // The shared flag selects the scope tag, so the host's own toggles are reported as
        // synchronized.
        var state = isIgnored ? "忽略" : "恢复";
        var scope = shared ? "（已同步）" : "（仅本地）";
        return $"<color=#F5D76E>[Advanced Radar Scanner]</color> 已{state}雷达标记{scope}：{displayName}";
    }
}

/// <summary>
/// Empty marker component: its presence and enabled flag alone record a local ignore.
/// </summary>
internal sealed class RadarIgnoreMarker : MonoBehaviour
{
}
