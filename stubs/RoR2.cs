// Stand-in for the game (RoR2): the scanner's revealed objects with their position indicators,
// interactables, the local user, chat, stages and the network manager's events. Where the game
// works a value out from its scene, its language table or its network, the stand-in holds what
// the host's part sets, gives a token back as it is, or plays the network in memory.
using System;
using RoR2.Networking;
using RoR2.UI;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public class ChestRevealer : MonoBehaviour
    {
        public class RevealedObject : MonoBehaviour
        {
            /// <summary>The game's scanner art: a blank sprite of 32 px at 100 pixels per unit.</summary>
            private static readonly Sprite Placeholder = Sprite.Create(
                new Texture2D(32, 32, TextureFormat.RGBA32, false),
                new Rect(0f, 0f, 32f, 32f),
                new Vector2(0.5f, 0.5f),
                100f);

            public PositionIndicator positionIndicator;

            static RevealedObject()
            {
                Placeholder.name = "ScannerPlaceholder";
            }

            /// <summary>Runs the game's part through the hooks that On.RoR2 holds.</summary>
            private void OnEnable() => On.RoR2.ChestRevealer.RevealedObject.Invoke(GameOnEnable, this);

            /// <summary>Shows a position indicator whose three view objects each show the placeholder.</summary>
            private static void GameOnEnable(RevealedObject self)
            {
                var indicator = new GameObject($"{self.name}Indicator").AddComponent<PositionIndicator>();
                indicator.insideViewObject = View(indicator, "InsideView");
                indicator.outsideViewObject = View(indicator, "OutsideView");
                indicator.alwaysVisibleObject = View(indicator, "AlwaysVisible");
                self.positionIndicator = indicator;
            }

            private static GameObject View(PositionIndicator indicator, string name)
            {
                var view = new GameObject(name);
                view.transform.SetParent(indicator.transform);
                view.AddComponent<SpriteRenderer>().sprite = Placeholder;
                return view;
            }
        }
    }

    public class PurchaseInteraction : MonoBehaviour
    {
        public string displayNameToken;
        public string contextToken;

        public string GetDisplayName() => displayNameToken;
    }

    public class GenericDisplayNameProvider : MonoBehaviour
    {
        public string displayToken;

        public string GetDisplayName() => displayToken;
    }

    public class LocalUser
    {
        public bool isUIFocused;
        public GameObject cachedBodyObject;
    }

    public static class LocalUserManager
    {
        public static LocalUser FirstLocalUser;

        public static LocalUser GetFirstLocalUser() => FirstLocalUser;
    }

    public class InteractionDriver : MonoBehaviour
    {
        public GameObject currentInteractable;
        public GameObject BestInteractableObject;

        public GameObject FindBestInteractableObject() => BestInteractableObject;
    }

    public static class Chat
    {
        public static void AddMessage(string message) => Console.WriteLine(message);
    }

    /// <summary>A stage starts when it is added to an active object.</summary>
    public class Stage : MonoBehaviour
    {
        public static event Action<Stage> onStageStartGlobal;
        public static event Action<Stage> onServerStageBegin;

        private void Awake()
        {
            if (NetworkServer.active)
            {
                onServerStageBegin?.Invoke(this);
            }
            onStageStartGlobal?.Invoke(this);
        }
    }
}

namespace RoR2.UI
{
    public class PositionIndicator : MonoBehaviour
    {
        public GameObject insideViewObject;
        public GameObject outsideViewObject;
        public GameObject alwaysVisibleObject;
    }
}

namespace RoR2.Networking
{
    /// <summary>
    /// The host's part starts a host, a client of a remote host, or lets a remote client connect;
    /// the stand-in raises the game's events as it does. A remote peer is played through its
    /// connection: what is sent to it reaches the peer delegate, and what it sends goes in
    /// through InvokeHandler.
    /// </summary>
    public static class NetworkManagerSystem
    {
        private static NetworkClient client;

        public static event Action onStartServerGlobal;
        public static event Action onStopServerGlobal;
        public static event Action<NetworkClient> onStartClientGlobal;
        public static event Action onStopClientGlobal;
        public static event Action<NetworkConnection> onClientConnectGlobal;
        public static event Action<NetworkConnection> onServerDisconnectGlobal;

        /// <summary>A server with its own local client on connection 0.</summary>
        public static NetworkClient StartHost()
        {
            var hostConnection = new NetworkConnection { handlers = NetworkServer.handlers };
            NetworkServer.connectionList.Add(hostConnection);
            NetworkServer.active = true;
            onStartServerGlobal?.Invoke();
            var localClient = StartClient((msgType, bytes) => hostConnection.InvokeHandler(msgType, new NetworkReader(bytes), 0));
            hostConnection.peer = (msgType, bytes) => localClient.connection.InvokeHandler(msgType, new NetworkReader(bytes), 0);
            return localClient;
        }

        public static NetworkClient StartClient(Action<short, byte[]> toServer)
        {
            client = new NetworkClient();
            client.connection.peer = toServer;
            onStartClientGlobal?.Invoke(client);
            client.isConnected = true;
            onClientConnectGlobal?.Invoke(client.connection);
            return client;
        }

        /// <summary>A remote client connects to the running server, taking the first free id from 1 on.</summary>
        public static NetworkConnection AcceptClient(Action<short, byte[]> toClient)
        {
            var freeId = NetworkServer.connectionList.IndexOf(null);
            var connection = new NetworkConnection
            {
                connectionId = freeId > 0 ? freeId : NetworkServer.connectionList.Count,
                handlers = NetworkServer.handlers,
                peer = toClient
            };
            if (freeId > 0)
            {
                NetworkServer.connectionList[freeId] = connection;
            }
            else
            {
                NetworkServer.connectionList.Add(connection);
            }
            return connection;
        }

        public static void DisconnectClient(NetworkConnection connection)
        {
            NetworkServer.connectionList[connection.connectionId] = null;
            onServerDisconnectGlobal?.Invoke(connection);
        }

        /// <summary>Stops the client, then the server, of whatever runs.</summary>
        public static void Stop()
        {
            if (client != null)
            {
                client.isConnected = false;
                client = null;
                onStopClientGlobal?.Invoke();
            }
            if (NetworkServer.active)
            {
                NetworkServer.active = false;
                onStopServerGlobal?.Invoke();
                NetworkServer.connectionList.Clear();
            }
        }
    }
}
