// Builds in code what the lobby scene and the game scene would hold, starts the host and goes through the
// lobby as a person would: the AI button, the robots' dropdowns, the own character, ready.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public static class Scenes
{
    // the characters in the order of the lobby's dropdowns
    public static readonly string[] CharacterNames = { "Warrior", "Werewolf", "Huntress", "Mage", "Wizard", "Winter", "Demon", "Necromancer", "Musketeer", "Archer", "Assassin", "Alchemist", "Cultist", "Gargoyle", "Joker", "Orge" };

    public static readonly Color[] Colors = { new Color(0.9f, 0.2f, 0.2f), new Color(0.2f, 0.4f, 0.9f), new Color(0.2f, 0.8f, 0.3f), new Color(0.9f, 0.8f, 0.2f), new Color(0.7f, 0.3f, 0.9f), new Color(0.9f, 0.5f, 0.1f) };

    public static readonly Vector3[] RespawnPoints = { new Vector3(-12, 0, -12), new Vector3(12, 0, 12), new Vector3(12, 0, -12), new Vector3(-12, 0, 12), new Vector3(0, 0, -16), new Vector3(0, 0, 16) };

    public const float ArenaSize = 40;

    public static NetworkLobbyManagerEx LobbyManager { get; private set; }

    // the prefabs of one run: the player and robot version of each character that is in the build
    static readonly Dictionary<string, GameObject> players = new Dictionary<string, GameObject>();
    static readonly Dictionary<string, GameObject> robots = new Dictionary<string, GameObject>();

    // builds a character's prefab: a class named <Character>Prefabs with Player() and Robot()
    public static GameObject BuildCharacter(string character, bool robot)
    {
        // A name without an assembly is looked up only in the calling assembly and mscorlib, so
        // the <Character>Prefabs classes must live in this one.
        Type t = Type.GetType(character + "Prefabs");
        MethodInfo m = t == null ? null : t.GetMethod(robot ? "Robot" : "Player");
        if (m == null)
        {
            return null;
        }
        try
        {
            return (GameObject)m.Invoke(null, null);
        }
        catch (TargetInvocationException e) when (e.InnerException is MissingCharacterException)
        {
            return null;
        }
    }

    // why a character can't be chosen, or null when it can
    public static string Refusal(string character, bool robot)
    {
        if (!CharacterNames.Contains(character))
        {
            return "There is no character " + character + " (" + string.Join(", ", CharacterNames) + ")";
        }
        // The dictionaries are filled by Host, so before a run is hosted every character is
        // refused.
        if ((robot ? robots : players).ContainsKey(character))
        {
            return null;
        }
        // This is the case where a Prefabs class offers Robot() but no Player().
        if (!robot && Type.GetType(character + "Prefabs")?.GetMethod("Player") == null && Type.GetType(character + "Prefabs")?.GetMethod("Robot") != null)
        {
            return character + " is a robot only";
        }
        return character + (robot ? " as a robot" : "") + " is not in the game yet: its scripts are not all in the build";
    }

    // a new run: builds the lobby scene and hosts it at the address that points at this machine
    public static void Host(string address, int seed)
    {
        // Engine and random state are reset before the prefabs are built, because building may
        // draw from both. The prefabs must exist before LoadScene, since BuildLobby copies them
        // into the manager's arrays.
        Engine.Reset();
        // Every UnityEngine.Random draw, including the robots' rolls, comes from this seeded
        // sequence.
        UnityEngine.Random.InitState(seed);
        players.Clear();
        robots.Clear();
        foreach (string c in CharacterNames)
        {
            GameObject p = BuildCharacter(c, false), r = BuildCharacter(c, true);
            if (p != null)
            {
                players[c] = p;
            }
            if (r != null)
            {
                robots[c] = r;
            }
        }
        // The builder is set before LoadScene because loading calls it. LobbyManager only exists
        // once BuildLobby has run, so its address is set afterwards.
        Engine.sceneBuilder = Build;
        Engine.LoadScene("Lobby");
        LobbyManager.networkAddress = address;
        LobbyManager.StartHost();
        NetworkDiscoveryEx discovery = LobbyManager.GetComponent<NetworkDiscoveryEx>();
        discovery.Initialize();
        discovery.StartAsServer();
    }

    /// <summary>
    /// Every scene other than "Lobby" gets the arena.
    /// </summary>
    static void Build(string scene)
    {
        if (scene == "Lobby")
        {
            BuildLobby();
        }
        else
        {
            BuildGame();
        }
    }

    static GameObject Ui(string name, Transform parent, Vector3 position, params Type[] types)
    {
        GameObject go = new GameObject(name, new[] { typeof(RectTransform) }.Concat(types).ToArray());
        if (parent != null)
        {
            go.transform.SetParent(parent, false);
        }
        go.transform.localPosition = position;
        return go;
    }

    static GameObject Labelled(string name, Transform parent, Vector3 position, string text, params Type[] types)
    {
        GameObject go = Ui(name, parent, position, types);
        Ui("Text", go.transform, Vector3.zero, typeof(Text)).GetComponent<Text>().text = text;
        return go;
    }

    static Dropdown Characters(GameObject go, bool robot)
    {
        Dropdown d = go.GetComponent<Dropdown>();
        d.options = CharacterNames.Select(n => new Dropdown.OptionData(n)).ToList();
        // Robot dropdowns accept no clicks; AddRobot sets their value from code instead.
        d.interactable = !robot;
        return d;
    }

    static void BuildLobby()
    {
        new GameObject("Main Camera", typeof(Camera));
        GameObject canvas = Ui("Canvas", null, Vector3.zero);
        // Six panels, one per lobby seat to match maxPlayers, at y = 300, 200, ..., -200.
        Transform[] panels = Enumerable.Range(0, 6).Select(i => Ui("LobbyPlayerPanel" + (i + 1), canvas.transform, new Vector3(0, 300 - i * 100, 0)).transform).ToArray();
        GameObject aiButton = Labelled("AIButton", canvas.transform, panels[1].position, "Add AI", typeof(Button));
        Characters(Ui("CharacterDropdown", panels[0], Vector3.zero, typeof(Dropdown)), false);
        Labelled("ReadyButton", canvas.transform, new Vector3(0, -400, 0), "Ready", typeof(Button));

        GameObject aiPanel = Engine.CreatePrefab("LobbyAIPanel", typeof(RectTransform), typeof(Image));
        Labelled("Label", aiPanel.transform, Vector3.zero, "");
        Characters(Ui("Dropdown", aiPanel.transform, new Vector3(100, 0, 0), typeof(Dropdown)), true);

        GameObject lobbyPlayer = Engine.CreatePrefab("LobbyPlayer", typeof(NetworkIdentity));
        lobbyPlayer.AddComponent<NetworkLobbyPlayerEx>().colors = Colors;
        Prefab.Add(lobbyPlayer, "NetworkAIManager", null);

        GameObject joinButton = Engine.CreatePrefab("JoinButton", typeof(RectTransform), typeof(JoinButton));
        Labelled("Label", joinButton.transform, Vector3.zero, "");

        GameObject manager = new GameObject("LobbyManager");
        LobbyManager = manager.AddComponent<NetworkLobbyManagerEx>();
        LobbyManager.maxPlayers = 6;
        LobbyManager.lobbyPlayerPrefab = lobbyPlayer.GetComponent<NetworkLobbyPlayerEx>();
        LobbyManager.lobbyScene = "Lobby";
        LobbyManager.playScene = "Game";
        LobbyManager.aiButton = aiButton;
        LobbyManager.lobbyAIPanel = aiPanel;
        LobbyManager.lobbyPlayerPanelTransforms = panels;
        // Both arrays are indexed like CharacterNames, so a dropdown index selects the prefab
        // directly. Characters not in the build hold null.
        LobbyManager.aiCharacters = CharacterNames.Select(n => robots.ContainsKey(n) ? robots[n] : null).ToArray();
        LobbyManager.playerCharacters = CharacterNames.Select(n => players.ContainsKey(n) ? players[n] : null).ToArray();
        NetworkDiscoveryEx discovery = manager.AddComponent<NetworkDiscoveryEx>();
        discovery.joinButton = joinButton;
        discovery.joinButtonTransform = Ui("JoinButtonPlace", canvas.transform, new Vector3(0, -300, 0)).transform;
    }

    static void BuildGame()
    {
        new GameObject("Main Camera", typeof(Camera));
        GameObject ground = new GameObject("Ground");
        ground.layer = LayerMask.NameToLayer("Ground");
        BoxCollider box = ground.AddComponent<BoxCollider>();
        box.size = new Vector3(ArenaSize, 1, ArenaSize);
        // The box is one unit thick and centred half a unit down, so its top face lies at y = 0.
        box.center = new Vector3(0, -0.5f, 0);
        for (int i = 0; i < 4; ++i)
        {
            GameObject wall = new GameObject("Wall");
            BoxCollider w = wall.AddComponent<BoxCollider>();
            bool x = i < 2;
            float side = i % 2 == 0 ? 1 : -1;
            // Walls are centred at ±20.5 and one unit thick, so their inner faces sit on the arena
            // edge at ±20. They are 3 high from the ground, and 42 long so they close the corners.
            w.center = x ? new Vector3(side * (ArenaSize / 2 + 0.5f), 1.5f, 0) : new Vector3(0, 1.5f, side * (ArenaSize / 2 + 0.5f));
            w.size = x ? new Vector3(1, 3, ArenaSize + 2) : new Vector3(ArenaSize + 2, 3, 1);
        }
        foreach (Vector3 p in RespawnPoints)
        {
            GameObject r = new GameObject("Respawn");
            r.tag = "Respawn";
            r.transform.position = p;
            // Each spawn faces the arena centre; no respawn point is the origin, so the look
            // direction is never zero.
            r.transform.rotation = Quaternion.LookRotation(-p);
        }
    }

    static Button FindButton(string name)
    {
        // Throws when no object of that name exists.
        return GameObject.Find(name).GetComponent<Button>();
    }

    // the host presses the AI button and picks the robot's character in its dropdown
    public static string AddRobot(string character)
    {
        string refusal = Refusal(character, true);
        if (refusal != null)
        {
            return refusal;
        }
        Button button = LobbyManager.aiButton.GetComponent<Button>();
        // The AI button stops being interactable once the lobby is full.
        if (!button.IsInteractable())
        {
            return "The lobby is full";
        }
        button.Press();
        // Instantiated panels are named "LobbyAIPanel(Clone)". The last such dropdown is taken to
        // be the one the press just added.
        Dropdown dropdown = GameObject.FindObjectsOfType<Dropdown>().Last(d => d.gameObject.transform.parent.name == "LobbyAIPanel(Clone)");
        dropdown.value = Array.IndexOf(CharacterNames, character);
        return null;
    }

    public static string PickCharacter(string character)
    {
        string refusal = Refusal(character, false);
        if (refusal == null)
        {
            GameObject.Find("CharacterDropdown").GetComponent<Dropdown>().value = Array.IndexOf(CharacterNames, character);
        }
        return refusal;
    }

    // ready: the lobby loads the game scene and spawns the players and robots
    public static void Ready()
    {
        FindButton("ReadyButton").Press();
    }

    // a second device on the LAN listens for the host's broadcast and presses the join button that appears; when the
    // lobby takes it, its lobby player is readied as that device's ready button would; the lobby player, or null
    public static NetworkLobbyPlayer Join(out string label)
    {
        // Engine.Step lets the host's broadcast reach the client, so the join button exists before
        // it is looked up.
        LobbyManager.GetComponent<NetworkDiscoveryEx>().StartAsClient();
        Engine.Step();
        JoinButton button = GameObject.FindObjectOfType<JoinButton>();
        label = button.GetComponentInChildren<Text>().text;
        // Slots are snapshotted before the press, so the new lobby player is whatever is added by
        // the join.
        NetworkLobbyPlayer[] slots = LobbyManager.lobbySlots.ToArray();
        button.Press();
        NetworkLobbyPlayer joined = LobbyManager.lobbySlots.Except(slots).FirstOrDefault();
        // Joined is null when the lobby did not take the client; nothing is readied then.
        joined?.SendReadyToBeginMessage();
        return joined;
    }
}
