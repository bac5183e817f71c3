// Builds in code what the prefabs would hold: objects, colliders, the game's components with their inspector
// values, blank placeholders for the art, and the animator tables.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Networking;

public static class Prefab
{
    static readonly Assembly game = typeof(NetworkLobbyPlayerEx).Assembly;

    // the game's class of that name, or null when its file is not in the build
    public static Type GameType(string name)
    {
        return game.GetType(name);
    }

    public static GameObject Child(GameObject parent, string name, Vector3 localPosition)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        go.transform.localPosition = localPosition;
        return go;
    }

    public static SphereCollider Sphere(GameObject go, float radius, bool trigger)
    {
        SphereCollider c = go.AddComponent<SphereCollider>();
        c.radius = radius;
        c.isTrigger = trigger;
        return c;
    }

    public static CapsuleCollider Capsule(GameObject go, float radius, float height)
    {
        CapsuleCollider c = go.AddComponent<CapsuleCollider>();
        c.radius = radius;
        c.height = height;
        c.center = new Vector3(0, height / 2, 0);
        return c;
    }

    public static Rigidbody Body(GameObject go, bool gravity)
    {
        Rigidbody rb = go.AddComponent<Rigidbody>();
        rb.useGravity = gravity;
        rb.freezeRotation = true;
        return rb;
    }

    // a trigger child with a script, as the spot and detect spheres are (it does not block rays)
    public static GameObject Trigger(GameObject parent, string type, float radius)
    {
        GameObject go = Child(parent, type, Vector3.up);
        go.layer = LayerMask.NameToLayer("Ignore Raycast");
        Sphere(go, radius, true);
        Add(go, type, null);
        return go;
    }

    // adds the game's component by name and sets its inspector values from the fields of `values`
    public static Component Add(GameObject go, string type, object values)
    {
        Type t = GameType(type);
        if (t == null)
        {
            throw new MissingCharacterException(type);
        }
        Component c = go.AddComponent(t);
        Set(c, values);
        Placeholders(c);
        return c;
    }

    public static void Set(object target, object values)
    {
        if (values == null)
        {
            return;
        }
        foreach (PropertyInfo p in values.GetType().GetProperties())
        {
            object v = p.GetValue(values);
            FieldInfo f = target.GetType().GetField(p.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (f != null)
            {
                f.SetValue(target, Convert(v, f.FieldType));
                continue;
            }
            PropertyInfo q = target.GetType().GetProperty(p.Name);
            if (q == null)
            {
                throw new ArgumentException(target.GetType().Name + " has no " + p.Name);
            }
            q.SetValue(target, Convert(v, q.PropertyType));
        }
    }

    static object Convert(object v, Type to)
    {
        if (v == null || to.IsInstanceOfType(v))
        {
            return v;
        }
        if (to.IsArray && v is Array)
        {
            Array src = (Array)v;
            Array a = Array.CreateInstance(to.GetElementType(), src.Length);
            for (int i = 0; i < src.Length; ++i)
            {
                a.SetValue(Convert(src.GetValue(i), to.GetElementType()), i);
            }
            return a;
        }
        if (to.IsEnum)
        {
            return Enum.ToObject(to, v);
        }
        if (v is GameObject && typeof(Component).IsAssignableFrom(to))
        {
            return ((GameObject)v).GetComponent(to);
        }
        return System.Convert.ChangeType(v, to);
    }

    // the art is not part of the game's scripts: each sound, material, effect and point that a component
    // leaves empty gets a blank placeholder named after its field
    static void Placeholders(Component c)
    {
        foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
        {
            if (f.GetValue(c) != null && !(f.GetValue(c) is Array && ((Array)f.GetValue(c)).Length == 0))
            {
                continue;
            }
            Type t = f.FieldType;
            if (t == typeof(AudioClip))
            {
                f.SetValue(c, new AudioClip(f.Name));
            }
            else if (t == typeof(AudioClip[]))
            {
                f.SetValue(c, new[] { new AudioClip(f.Name) });
            }
            else if (t == typeof(Material))
            {
                f.SetValue(c, new Material(f.Name));
            }
            else if (t == typeof(Material[]))
            {
                f.SetValue(c, new[] { new Material(f.Name) });
            }
            else if (t == typeof(ParticleSystem))
            {
                f.SetValue(c, Child(c.gameObject, f.Name, Vector3.up).AddComponent<ParticleSystem>());
            }
            else if (t == typeof(ParticleSystem[]))
            {
                f.SetValue(c, new[] { Child(c.gameObject, f.Name, Vector3.up).AddComponent<ParticleSystem>() });
            }
            else if (t == typeof(UnityEngine.UI.Image))
            {
                f.SetValue(c, Child(c.gameObject, f.Name, Vector3.up * 2.5f).AddComponent<UnityEngine.UI.Image>());
            }
            else if (t == typeof(Transform))
            {
                f.SetValue(c, Child(c.gameObject, f.Name, new Vector3(0, 1, 0.8f)).transform);
            }
            else if (t == typeof(Renderer) || t == typeof(MeshRenderer) || t == typeof(SkinnedMeshRenderer))
            {
                f.SetValue(c, Child(c.gameObject, f.Name, Vector3.up).AddComponent(t));
            }
        }
    }

    // a networked object of the game: a prefab that the server spawns
    public static GameObject Networked(string name, string tag)
    {
        GameObject go = Engine.CreatePrefab(name);
        go.tag = tag;
        go.AddComponent<NetworkIdentity>();
        return go;
    }

    // the parts every character has: body, physics, network, animator with its table, sound
    public static GameObject Character(string name, RuntimeAnimatorController controller)
    {
        GameObject go = Networked(name, "Player");
        Capsule(go, 0.5f, 2);
        Body(go, true);
        go.AddComponent<Animator>().runtimeAnimatorController = controller;
        go.AddComponent<NetworkAnimator>();
        go.AddComponent<AudioSource>();
        return go;
    }

    // an animator table with Idle, Move (bool IsMoving) and Die (trigger IsDying, from any state)
    public static RuntimeAnimatorController Animator(string name)
    {
        RuntimeAnimatorController c = new RuntimeAnimatorController(name);
        c.AddState("Move", 0);
        c.AddBool("IsMoving", "Move", "Idle");
        c.AddState("Die", 0);
        c.AddTrigger("IsDying", "Die", "Any");
        return c;
    }

    // the coin a character drops when it dies
    public static GameObject Coin()
    {
        GameObject coin = Networked("Coin", "Untagged");
        Sphere(coin, 0.5f, true).enabled = false;
        Add(coin, "Coin", null);
        return coin;
    }

    // a player's character: the parts every player prefab has, then the character's own scripts
    public static GameObject Player(string name, RuntimeAnimatorController controller)
    {
        GameObject go = Character(name, controller);
        Add(go, "PlayerEffect", new { regularColor = Color.green, trembleColor = Color.yellow, venomousColor = new Color(0.5f, 0, 0.5f), frozenColor = Color.cyan, crampColor = Color.magenta, curseColor = Color.black, bleedingColor = Color.red });
        Add(go, "PlayerMotion", new { moveSpeed = 5f });
        Add(go, "PlayerSkill", new { arcane = Child(go, "Arcane", Vector3.up * 2.5f) });
        Add(go, "PlayerHealth", new { maxHealth = 100, coinPrefab = Coin(), coinGold = 10 });
        Add(go, "PlayerScore", null);
        return go;
    }

    // a robot: the parts every robot prefab has, then the character's own scripts and trigger spheres
    public static GameObject Robot(string name, RuntimeAnimatorController controller)
    {
        GameObject go = Character(name, controller);
        NavMeshAgent agent = go.AddComponent<NavMeshAgent>();
        agent.speed = 4;
        agent.stoppingDistance = 0.5f;
        Add(go, "AIMotion", null);
        Add(go, "AIEffect", null);
        Add(go, "AIHealth", new { maxHealth = 100, coinPrefab = Coin(), coinGold = 10 });
        Add(go, "AIScore", null);
        Add(go, "AISkill", new { arcane = Child(go, "Arcane", Vector3.up * 2.5f) });
        Add(go, "AISetup", new { colorRenderer = Child(go, "Ring", Vector3.zero).AddComponent<MeshRenderer>() });
        return go;
    }

    // a state entered by a trigger from Idle or Move, lasting `length` seconds, with its animation events
    public static void Action(RuntimeAnimatorController c, string trigger, string state, float length, params object[] events)
    {
        c.AddState(state, length, events);
        c.AddTrigger(trigger, state);
    }
}

// a character whose scripts are not all in the build yet
public class MissingCharacterException : Exception
{
    public MissingCharacterException(string type) : base(type + " is not in the build yet") { }
}
