// The host's part: loads the plug-in as BepInEx does and plays the game around it with the
// stand-ins of stubs/. Each argument NAME or NAME:TOKEN becomes a networked interactable that the
// scanner reveals; the player aims at the first and presses F twice. The game hosts, and a remote
// client with the plug-in connects and says Hello.
using System;
using System.IO;
using System.Linq;
using AdvancedRadarScanner;
using BepInEx;
using RoR2;
using RoR2.Networking;
using UnityEngine;
using UnityEngine.Networking;

const short SharedIgnoreMessageType = 19073;
string[] kinds = { "?", "Hello", "HelloAcknowledgement", "ToggleRequest", "SetIgnored", "Reset" };

Paths.ConfigPath = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
var manager = new GameObject("BepInEx_Manager");
manager.AddComponent<Plugin>();

NetworkManagerSystem.StartHost();
var remoteClient = NetworkManagerSystem.AcceptClient((_, bytes) =>
{
    var reader = new NetworkReader(bytes);
    var kind = reader.ReadByte();
    Console.WriteLine($"remote client receives {kinds[kind < kinds.Length ? kind : 0]}: net id {reader.ReadNetworkId().Value}, value {reader.ReadBoolean()}");
});
var hello = new NetworkWriter();
hello.Write((byte)1);
hello.Write(new NetworkInstanceId(0));
hello.Write(false);
remoteClient.InvokeHandler(SharedIgnoreMessageType, new NetworkReader(hello.ToArray()), 0);

var body = new GameObject("PlayerBody");
var driver = body.AddComponent<InteractionDriver>();
LocalUserManager.FirstLocalUser = new LocalUser { cachedBodyObject = body };

var revealedObjects = args.Select(argument =>
{
    var parts = argument.Split(':', 2);
    var interactable = new GameObject(parts[0]);
    interactable.AddComponent<NetworkIdentity>();
    interactable.AddComponent<PurchaseInteraction>().displayNameToken = parts.Length > 1 ? parts[1] : parts[0];
    return interactable.AddComponent<ChestRevealer.RevealedObject>();
}).ToList();
revealedObjects.ForEach(PrintIndicator);

if (revealedObjects.Count > 0)
{
    driver.currentInteractable = revealedObjects[0].gameObject;
    for (var press = 0; press < 2; press++)
    {
        Input.KeysDownThisFrame.Add(KeyCode.F);
        manager.SendMessage("Update");
        Input.KeysDownThisFrame.Clear();
        PrintIndicator(revealedObjects[0]);
    }
}

NetworkManagerSystem.Stop();
UnityEngine.Object.Destroy(manager);

static void PrintIndicator(ChestRevealer.RevealedObject revealed)
{
    Console.WriteLine($"{revealed.name}:");
    foreach (var renderer in revealed.positionIndicator.gameObject.GetComponentsInChildren<SpriteRenderer>(true))
    {
        var size = renderer.sprite.bounds.size;
        Console.WriteLine($"  {renderer.name}: {renderer.sprite.name} ({size.x:0.###} x {size.y:0.###} units), {(renderer.enabled ? "shown" : "hidden")}");
    }
}
