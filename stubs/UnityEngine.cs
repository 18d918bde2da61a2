// A plain stand-in for the Unity engine: only the parts that the plug-in and the game's stand-in use.
using System.Numerics;
using System.Reflection;

namespace UnityEngine;

public class Object
{
    public string name;

    // The engine destroys a component by calling its OnDestroy, which may be private.
    public static void Destroy(Object obj) => Send(obj, "OnDestroy");

    internal static void Send(Object obj, string message) =>
        obj.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(obj, null);
}

public class GameObject : Object
{
    // Stands in for transform.position.
    public Vector3 position;

    public GameObject(string name) => this.name = name;

    // The engine calls a new component's Awake, which may be private.
    public T AddComponent<T>() where T : Component, new()
    {
        var component = new T { gameObject = this };
        Send(component, "Awake");
        return component;
    }
}

public class Component : Object
{
    public GameObject gameObject;
}

public class MonoBehaviour : Component
{
}

public class Animator
{
    private readonly Dictionary<string, bool> bools = new();

    public bool GetBool(string name) => bools.GetValueOrDefault(name);

    public void SetBool(string name, bool value) => bools[name] = value;
}

public static class Time
{
    // The host sets the time between frames.
    public static float deltaTime = 0.02f;
}
