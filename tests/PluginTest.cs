using System;
using System.IO;
using System.Linq;
using BepInEx;
using RoR2;
using RoR2.Networking;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AdvancedRadarScanner.Tests;

/// <summary>
/// Loads the plug-in as the host does, with a player whose body holds an interaction driver, and
/// unloads it after the test. The plug-in keeps static state, so tests run one at a time.
/// </summary>
public abstract class PluginTest : IDisposable
{
    private readonly string configFolder = Directory.CreateTempSubdirectory().FullName;
    private readonly StringWriter console = new();
    private readonly TextWriter originalConsole = Console.Out;

    protected PluginTest()
    {
        Console.SetOut(console);
        var body = new GameObject("Body");
        Driver = body.AddComponent<InteractionDriver>();
        User = new LocalUser { cachedBodyObject = body };
        LocalUserManager.FirstLocalUser = User;
        Load(string.Empty);
    }

    protected GameObject Manager { get; private set; } = null!;

    protected InteractionDriver Driver { get; }

    protected LocalUser User { get; }

    /// <summary>What the plug-in logged and wrote to the chat.</summary>
    protected string Output => console.ToString();

    /// <summary>Unloads the plug-in, if loaded, and loads it again with this config file.</summary>
    protected void Load(string config)
    {
        if (Manager)
        {
            UnityEngine.Object.Destroy(Manager);
        }
        File.WriteAllText(Path.Combine(configFolder, Plugin.PluginGuid + ".cfg"), config);
        Paths.ConfigPath = configFolder;
        Manager = new GameObject("BepInEx_Manager");
        Manager.AddComponent<Plugin>();
    }

    protected static GameObject Interactable(string name, bool networked = false)
    {
        var target = new GameObject(name);
        if (networked)
        {
            target.AddComponent<NetworkIdentity>();
        }
        return target;
    }

    protected static ChestRevealer.RevealedObject Reveal(GameObject target) => target.AddComponent<ChestRevealer.RevealedObject>();

    /// <summary>A revealed gold chest that the player aims at.</summary>
    protected ChestRevealer.RevealedObject RevealAimedChest(bool networked = false)
    {
        var revealed = Reveal(Interactable("GoldChest", networked));
        Driver.currentInteractable = revealed.gameObject;
        return revealed;
    }

    protected static SpriteRenderer[] Renderers(ChestRevealer.RevealedObject revealed)
    {
        return revealed.positionIndicator.gameObject.GetComponentsInChildren<SpriteRenderer>(true);
    }

    protected static bool[] Shown(ChestRevealer.RevealedObject revealed) => Renderers(revealed).Select(renderer => renderer.enabled).ToArray();

    /// <summary>One frame in which the default shortcut F goes down.</summary>
    protected void PressShortcut()
    {
        Input.KeysDownThisFrame.Add(KeyCode.F);
        Manager.SendMessage("Update");
        Input.KeysDownThisFrame.Clear();
    }

    public void Dispose()
    {
        NetworkManagerSystem.Stop();
        UnityEngine.Object.Destroy(Manager);
        LocalUserManager.FirstLocalUser = null;
        Console.SetOut(originalConsole);
        Directory.Delete(configFolder, true);
    }
}
