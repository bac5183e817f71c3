// One match as the start runs it: the lobby, the game, the typed input of the local player, and a log of what
// happens to every character (health, effects, deaths, kills, gold, actions, what appears).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Networking;

public class Match
{
    /// <summary>
    /// Receives every log line; each line of the match goes out through it and nothing is kept
    /// here.
    /// </summary>
    readonly Action<string> print;
    /// <summary>
    /// Each character's State string from the last frame; Step prints only when the new string
    /// differs from this one.
    /// </summary>
    readonly Dictionary<GameObject, string> last = new Dictionary<GameObject, string>();
    /// <summary>
    /// Objects already reported, so Step announces each networked object only once, when it first
    /// appears.
    /// </summary>
    readonly HashSet<GameObject> seen = new HashSet<GameObject>();
    /// <summary>
    /// Last pointer position in world coordinates; Drag interpolates from it and Release lifts it
    /// there.
    /// </summary>
    Vector3 pointer;

    public Match(Action<string> print)
    {
        this.print = print;
    }

    // the local player's character
    public GameObject Player { get; private set; }

    // hosts the lobby, adds the robots, picks the character, lets a second device join if asked and starts the game;
    // a refusal, or null
    public string Start(string character, IEnumerable<string> robots, string address, int seed, bool join = false)
    {
        Scenes.Host(address, seed);
        print("Hosting a lobby at " + address);
        // A refused character returns at once, before any robot is added.
        string refusal = Scenes.PickCharacter(character);
        if (refusal != null)
        {
            return refusal;
        }
        foreach (string robot in robots)
        {
            refusal = Scenes.AddRobot(robot);
            if (refusal != null)
            {
                return refusal;
            }
            print("Added a robot: " + robot);
        }
        NetworkClient host = NetworkManager.singleton.client;
        if (join)
        {
            string label;
            NetworkLobbyPlayer joined = Scenes.Join(out label);
            print("A second device hears the host and presses its join button: " + label);
            // Slots count from zero, so slot 0 prints Player1.
            print(joined != null ? "Player" + (joined.slot + 1) + " joins the lobby and is ready" : "The lobby refuses the join");
        }
        // Hooked before Ready so that states entered once the game starts reach OnState.
        Animator.stateEntered = OnState;
        // Everything alive in the lobby counts as seen, so Step reports only objects created after
        // this point.
        seen.UnionWith(Engine.Live());
        Scenes.Ready();
        // The local character is the last player controller on the host's connection.
        Player = host.connection.playerControllers.Last();
        print("The match begins in the game scene");
        foreach (GameObject go in Characters())
        {
            seen.Add(go);
            // A baseline for each character, so the first Step prints only real changes.
            last[go] = State(go);
            print(string.Format("  {0} ({1}) at {2}", go.name, Kind(go), Ground(go.transform.position)));
        }
        Step();
        return null;
    }

    public IEnumerable<GameObject> Characters()
    {
        // A character is any live object with either health component; Health and State expect the
        // player set or the AI set of components.
        return Engine.Live().Where(g => g.GetComponent<PlayerHealth>() != null || g.GetComponent<AIHealth>() != null);
    }

    static string Kind(GameObject go)
    {
        RuntimeAnimatorController c = go.GetComponent<Animator>()?.runtimeAnimatorController;
        // For example, a controller named "Mage" on an object with AIHealth gives "Mage robot";
        // with no animator the result starts with a space, " player".
        return (c == null ? "" : c.name) + (go.GetComponent<AIHealth>() != null ? " robot" : " player");
    }

    static string Ground(Vector3 p)
    {
        // Only x and z are kept, in invariant culture: (3.04, 0, -1.96) gives "(3.0, -2.0)".
        return string.Format(CultureInfo.InvariantCulture, "({0:F1}, {1:F1})", p.x, p.z);
    }

    void OnState(Animator animator, string state)
    {
        // Idle and Move are skipped, so only action states such as Die reach the log.
        if (state != "Idle" && state != "Move")
        {
            print(string.Format("{0:F2}s {1}: {2}", Time.time, animator.name, state));
        }
    }

    static object Field(Component c, string name)
    {
        // A null component gives null, so State can try the player component and then the AI one;
        // private fields are read by name.
        FieldInfo f = c?.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
        return f == null ? null : f.GetValue(c);
    }

    // a character's health, as its health bar shows it
    public static int Health(GameObject go)
    {
        PlayerHealth p = go.GetComponent<PlayerHealth>();
        if (p != null)
        {
            return p.GetHealth();
        }
        AIHealth a = go.GetComponent<AIHealth>();
        // Robots give health as a scale, for example 0.37 × 100 = 37; Math.Round rounds an exact
        // half to the even number.
        return (int)Math.Round(a.GetHealthScale() * a.maxHealth);
    }

    // what the log follows of a character: health, effects, kills and gold
    static string State(GameObject go)
    {
        List<string> parts = new List<string> { Health(go) + " health" };
        PlayerEffect pe = go.GetComponent<PlayerEffect>();
        AIEffect ae = go.GetComponent<AIEffect>();
        // Each check uses PlayerEffect when present and AIEffect otherwise, so every character
        // needs one of the two.
        if (pe != null ? pe.CheckDead() : ae.CheckDead())
        {
            parts.Add("dead");
        }
        if (pe != null ? pe.CheckStun() : ae.CheckStun())
        {
            parts.Add("stunned");
        }
        if (pe != null ? pe.CheckTremble() : ae.CheckTremble())
        {
            parts.Add("trembling");
        }
        if (pe != null ? pe.CheckFrozen() : ae.CheckFrozen())
        {
            parts.Add("frozen");
        }
        if (pe != null ? pe.CheckCramp() : ae.CheckCramp())
        {
            parts.Add("cramped");
        }
        if (pe != null ? pe.CheckCurse() : ae.CheckCurse())
        {
            parts.Add("cursed");
        }
        // If neither component has the field, the chain falls back to false.
        if ((bool)(Field(pe, "isVenomous") ?? Field(ae, "isVenomous") ?? false))
        {
            parts.Add("venomous");
        }
        if ((bool)(Field(pe, "isBleeding") ?? Field(ae, "isBleeding") ?? false))
        {
            parts.Add("bleeding");
        }
        // The cast lets ?? join the two score types; a missing field prints as an empty value, as
        // in " kills".
        Component score = (Component)go.GetComponent<PlayerScore>() ?? go.GetComponent<AIScore>();
        parts.Add(Field(score, "kills") + " kills");
        parts.Add(Field(score, "gold") + " gold");
        // For example "100 health, stunned, 2 kills, 30 gold".
        return string.Join(", ", parts);
    }

    // runs one frame and prints what changed
    public void Step()
    {
        Engine.Step();
        foreach (GameObject go in Characters().ToList())
        {
            string now = State(go);
            string was;
            // A character without an earlier entry is only recorded here, not printed.
            if (last.TryGetValue(go, out was) && was != now)
            {
                print(string.Format("{0:F2}s {1}: {2}", Time.time, go.name, now));
            }
            last[go] = now;
        }
        // Only root objects with a NetworkIdentity count, so child objects never show up as
        // appearing.
        foreach (GameObject go in Engine.Live().Where(g => g.transform.parent == null && g.GetComponent<NetworkIdentity>() != null && !seen.Contains(g)).ToList())
        {
            seen.Add(go);
            print(string.Format("{0:F2}s {1} appears at {2}", Time.time, go.name, Ground(go.transform.position)));
        }
        // errors holds how many engine errors were already printed; Skip prints only the newer
        // ones.
        foreach (string e in Engine.Errors.Skip(errors))
        {
            print("error: " + e);
        }
        errors = Engine.Errors.Count;
    }

    int errors;

    public void Run(float seconds)
    {
        // The frame count is seconds divided by the fixed step and rounded, for example 1 s at
        // 0.02 s gives 50 Steps.
        for (int i = 0; i < Math.Round(seconds / Time.fixedDeltaTime); ++i)
        {
            Step();
        }
    }

    public void Press(Vector3 point)
    {
        pointer = point;
        // World x and z become the screen x and y of the input.
        Input.Press(new Vector3(point.x, point.z, 0));
        Step();
    }

    public void Drag(Vector3 point)
    {
        Vector3 from = pointer;
        // Ten frames at 10%, 20% … 100% of the way; dragging from (0,0,0) to (5,0,0) moves the
        // pointer 0.5 per frame.
        for (int i = 1; i <= 10; ++i)
        {
            pointer = Vector3.Lerp(from, point, i / 10f);
            Input.Move(new Vector3(pointer.x, pointer.z, 0));
            Step();
        }
    }

    public void Release()
    {
        Input.Release(new Vector3(pointer.x, pointer.z, 0));
        Step();
    }

    public void Touch(Vector3 point)
    {
        Press(point);
        Release();
    }

    public void Slot(int slot)
    {
        // No range check here; Command allows only slots 0, 1 and 2.
        Player.GetComponent<PlayerSkill>().skillSlot = slot;
    }

    public void Status()
    {
        foreach (GameObject go in Characters())
        {
            print(string.Format("{0} ({1}) at {2}: {3}", go.name, Kind(go), Ground(go.transform.position), State(go)));
        }
    }

    // one typed command; an error message, or null
    public string Command(string[] w)
    {
        try
        {
            // An empty command makes w[0] throw, which reports "Missing numbers".
            switch (w[0])
            {
                case "touch": Touch(Point(w)); break;
                case "press": Press(Point(w)); break;
                case "drag": Drag(Point(w)); break;
                case "release": Release(); break;
                // Hold and wait both run frames; hold differs only in that a press is usually
                // still down.
                case "hold": Run(Number(w, 1)); break;
                case "wait": Run(Number(w, 1)); break;
                case "slot":
                    // The text is checked before parsing, so "3" or "x" get the slot message
                    // rather than a format error.
                    if (!new[] { "0", "1", "2" }.Contains(w[1]))
                    {
                        return "No skill slot " + w[1] + " (slot 0, 1 or 2)";
                    }
                    Slot(int.Parse(w[1]));
                    break;
                case "status": Status(); break;
                case "help": return "touch x z | press x z | drag x z | hold s | release | slot n | wait s | status | quit";
                default: return "Unknown command " + w[0] + " (help lists them)";
            }
        }
        catch (FormatException)
        {
            // A word that float.Parse rejects, such as "touch a 2", ends here.
            return "Numbers expected: " + string.Join(" ", w);
        }
        catch (IndexOutOfRangeException)
        {
            return "Missing numbers: " + string.Join(" ", w);
        }
        return null;
    }

    static float Number(string[] w, int i)
    {
        // Invariant culture, so "1.5" parses the same in every locale.
        return float.Parse(w[i], CultureInfo.InvariantCulture);
    }

    static Vector3 Point(string[] w)
    {
        // The typed x and z become a ground point with y = 0.
        return new Vector3(Number(w, 1), 0, Number(w, 2));
    }
}
