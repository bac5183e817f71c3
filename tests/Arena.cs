// What the tests share: a match started through the start's own lobby and scenes, and small helpers to read it.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Tests run one at a time (the assembly attribute above) because GameObject.Find, Engine and the
/// physics contacts are static and shared by every match.
/// </summary>
public class Arena
{
    public readonly List<string> Log = new List<string>();
    public readonly Match Match;

    // hosts a lobby, adds the robots, picks the player's character and starts the game
    public Arena(string character, params string[] robots)
    {
        Match = new Match(Log.Add);
        // Start gives null when the match is up. Any other value fails the test and is shown as
        // the message.
        Assert.Null(Match.Start(character, robots, "localhost", 1));
    }

    public GameObject Player { get { return Match.Player; } }

    public static GameObject Find(string name)
    {
        return GameObject.Find(name);
    }

    // puts a character at a ground point, facing another point
    public static void Place(GameObject go, float x, float z, float faceX, float faceZ)
    {
        go.transform.position = new Vector3(x, 0, z);
        go.transform.rotation = Quaternion.LookRotation(new Vector3(faceX - x, 0, faceZ - z));
    }

    // a private field of a game component, as the inspector shows it
    public static T Field<T>(Component c, string name)
    {
        // A private field declared on a base class is not found, and a name that matches no field
        // throws NullReferenceException. The same holds for Set.
        return (T)c.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(c);
    }

    public static void Set(Component c, string name, object value)
    {
        c.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(c, value);
    }

    // a component's [Command] method called as its local player's client calls it
    public static void Command(Component c, string name, params object[] args)
    {
        // Only non-public methods are found. An exception thrown by the command arrives wrapped in
        // TargetInvocationException.
        c.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(c, args);
    }

    // whether a character's animator is in a state
    public static bool In(GameObject go, string state)
    {
        return go.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName(state);
    }

    // a hold skill: the slot, then a press on the player held for some seconds
    public void Hold(int slot, float seconds)
    {
        Match.Slot(slot);
        Match.Press(Player.transform.position);
        Run(seconds);
        Match.Release();
    }

    public void Run(float seconds)
    {
        Match.Run(seconds);
    }

    public bool Logged(string text)
    {
        return Log.Any(l => l.Contains(text));
    }

    public void NoErrors()
    {
        Assert.Empty(Engine.Errors);
    }
}
