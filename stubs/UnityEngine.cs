// Stand-in for the Unity engine (UnityEngine): objects, the scene hierarchy, components with the
// messages Unity sends them, sprites, textures and keyboard input, as far as the plug-in and the
// host's part use them. No renderer: a texture only keeps its pixels.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public class Object
{
    private bool destroyed;

    public virtual string name { get; set; } = string.Empty;

    public HideFlags hideFlags { get; set; }

    public static implicit operator bool(Object exists) => exists is not null && !exists.destroyed;

    /// <summary>Destroys at once, where Unity waits for the end of the frame.</summary>
    public static void Destroy(Object obj)
    {
        if (obj)
        {
            obj.destroyed = true;
            obj.OnDestroyed();
        }
    }

    internal virtual void OnDestroyed()
    {
    }
}

public sealed class GameObject : Object
{
    internal readonly List<Component> components = new();

    public GameObject(string name)
    {
        this.name = name;
        transform = new Transform { gameObject = this };
        components.Add(transform);
    }

    public Transform transform { get; }

    public bool activeSelf { get; private set; } = true;

    public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

    /// <summary>
    /// Only sets the flag, where Unity also sends OnEnable or OnDisable to enabled behaviours and
    /// Awake to components that have not had it, so a component added while inactive never gets
    /// Awake or OnEnable here.
    /// </summary>
    public void SetActive(bool value) => activeSelf = value;

    /// <summary>On an active object the new component gets Awake, then OnEnable.</summary>
    public T AddComponent<T>() where T : Component, new()
    {
        var component = new T { gameObject = this };
        components.Add(component);
        if (activeInHierarchy)
        {
            component.Send("Awake");
            if (component is Behaviour { enabled: true })
            {
                component.Send("OnEnable");
            }
        }
        return component;
    }

    public T GetComponent<T>() => GetComponents<T>().FirstOrDefault();

    public T[] GetComponents<T>() => components.OfType<T>().ToArray();

    public T GetComponentInParent<T>() => GetComponentsInParent<T>().FirstOrDefault();

    public T[] GetComponentsInParent<T>(bool includeInactive = false) => Find<T>(Ancestors(), includeInactive);

    public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

    public T[] GetComponentsInChildren<T>(bool includeInactive = false) => Find<T>(Descendants(), includeInactive);

    /// <summary>Calls the method of that name, public or not, on each component, as Unity does.</summary>
    public void SendMessage(string methodName)
    {
        foreach (var component in components.ToArray())
        {
            component.Send(methodName);
        }
    }

    internal override void OnDestroyed()
    {
        foreach (var child in transform.children.ToArray())
        {
            Destroy(child.gameObject);
        }
        foreach (var component in components.ToArray())
        {
            Destroy(component);
        }
        transform.SetParent(null);
    }

    private static T[] Find<T>(IEnumerable<GameObject> objects, bool includeInactive)
    {
        return objects.Where(found => includeInactive || found.activeInHierarchy).SelectMany(found => found.components.OfType<T>()).ToArray();
    }

    private IEnumerable<GameObject> Ancestors()
    {
        for (var current = transform; current != null; current = current.parent)
        {
            yield return current.gameObject;
        }
    }

    private IEnumerable<GameObject> Descendants()
    {
        yield return this;
        foreach (var child in transform.children.ToArray())
        {
            foreach (var descendant in child.gameObject.Descendants())
            {
                yield return descendant;
            }
        }
    }
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }

    public Transform transform => gameObject.transform;

    public override string name
    {
        get => gameObject.name;
        set => gameObject.name = value;
    }

    public T GetComponent<T>() => gameObject.GetComponent<T>();

    internal void Send(string methodName)
    {
        GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(this, null);
    }

    internal override void OnDestroyed()
    {
        gameObject.components.Remove(this);
        Send("OnDestroy");
    }
}

public class Behaviour : Component
{
    private bool isEnabled = true;

    /// <summary>A change sends OnEnable or OnDisable while the object is active.</summary>
    public bool enabled
    {
        get => isEnabled;
        set
        {
            if (isEnabled == value)
            {
                return;
            }
            isEnabled = value;
            if (gameObject.activeInHierarchy)
            {
                Send(value ? "OnEnable" : "OnDisable");
            }
        }
    }
}

public class MonoBehaviour : Behaviour
{
}

public sealed class Transform : Component
{
    internal readonly List<Transform> children = new();

    public Transform parent { get; private set; }

    public void SetParent(Transform newParent)
    {
        parent?.children.Remove(this);
        parent = newParent;
        newParent?.children.Add(this);
    }

    /// <summary>True for the transform itself and for each of its descendants.</summary>
    public bool IsChildOf(Transform other)
    {
        for (var current = this; current != null; current = current.parent)
        {
            if (current == other)
            {
                return true;
            }
        }
        return false;
    }
}

public class Renderer : Component
{
    public bool enabled { get; set; } = true;
}

public sealed class SpriteRenderer : Renderer
{
    public Sprite sprite { get; set; }
}

public sealed class Sprite : Object
{
    private Rect rect;
    private float pixelsPerUnit;

    public Texture2D texture { get; private set; }

    /// <summary>The rect's size in world units.</summary>
    public Bounds bounds => new() { size = new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f) };

    /// <summary>
    /// The pivot is dropped and this Bounds has no centre, where Unity moves a sprite's bounds
    /// centre with its pivot.
    /// </summary>
    public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
    {
        return new Sprite { texture = texture, rect = rect, pixelsPerUnit = pixelsPerUnit };
    }
}

public sealed class Texture2D : Object
{
    private readonly Color32[] pixels;
    private bool readable = true;

    public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
    {
        pixels = new Color32[width * height];
    }

    public FilterMode filterMode { get; set; }

    public TextureWrapMode wrapMode { get; set; }

    public void SetPixels32(Color32[] colors)
    {
        if (!readable)
        {
            throw new InvalidOperationException($"Texture '{name}' is not readable.");
        }
        // An array shorter than width × height fills only the start of the pixels, where Unity
        // reports an error for a length that does not match.
        colors.CopyTo(pixels, 0);
    }

    public void Apply(bool updateMipmaps, bool makeNoLongerReadable) => readable = !makeNoLongerReadable;

    /// <summary>
    /// Still answers after Apply(…, true) has made the texture unreadable, where Unity throws here
    /// as SetPixels32 does.
    /// </summary>
    public Color32[] GetPixels32() => (Color32[])pixels.Clone();
}

public struct Color32
{
    public byte r;
    public byte g;
    public byte b;
    public byte a;

    public Color32(byte r, byte g, byte b, byte a)
    {
        this.r = r;
        this.g = g;
        this.b = b;
        this.a = a;
    }
}

public struct Vector2
{
    public float x;
    public float y;

    public Vector2(float x, float y)
    {
        this.x = x;
        this.y = y;
    }
}

public struct Vector3
{
    public float x;
    public float y;
    public float z;

    public Vector3(float x, float y, float z)
    {
        this.x = x;
        this.y = y;
        this.z = z;
    }
}

public struct Rect
{
    public Rect(float x, float y, float width, float height)
    {
        this.x = x;
        this.y = y;
        this.width = width;
        this.height = height;
    }

    public float x { get; }
    public float y { get; }
    public float width { get; }
    public float height { get; }
}

public struct Bounds
{
    public Vector3 size;
}

public static class Mathf
{
    public static float Max(float a, float b) => Math.Max(a, b);

    public static int Max(int a, int b) => Math.Max(a, b);

    public static int RoundToInt(float f) => (int)Math.Round(f);
}

public enum HideFlags
{
    HideAndDontSave = 61
}

public enum TextureFormat
{
    RGBA32 = 4
}

public enum FilterMode
{
    Bilinear = 1
}

public enum TextureWrapMode
{
    Clamp = 1
}

public enum KeyCode
{
    None, Backspace, Tab, Return, Escape, Space, Delete, Insert, Home, End, PageUp, PageDown,
    UpArrow, DownArrow, RightArrow, LeftArrow,
    Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
    A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
    F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
    RightShift, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt
}

/// <summary>The host's part says which keys went down in this frame and which are held.</summary>
public static class Input
{
    /// <summary>
    /// Nothing empties this between frames as Unity does, so a key stays down until the host's part
    /// clears it.
    /// </summary>
    public static readonly HashSet<KeyCode> KeysDownThisFrame = new();
    public static readonly HashSet<KeyCode> KeysHeld = new();

    public static bool GetKeyDown(KeyCode key) => KeysDownThisFrame.Contains(key);

    public static bool GetKey(KeyCode key) => KeysHeld.Contains(key) || GetKeyDown(key);
}
