// The LAN lobby: the AI button, the robots' dropdowns, the robots spawned in the game scene, a join through a
// found host (JOBS.md §19, NW-1…NW-5).
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Xunit;

public class LobbyTests
{
    static NetworkLobbyManagerEx Host()
    {
        // Scenes.Host is called with the host name "localhost", which the join label checks later.
        Scenes.Host("localhost", 1);
        return Scenes.LobbyManager;
    }

    static GameObject[] Panels()
    {
        return Engine.Live().Where(g => g.name == "LobbyAIPanel(Clone)").ToArray();
    }

    [Fact]
    public void NW_1_the_host_lobby_player_wires_the_AI_button()
    {
        NetworkLobbyManagerEx lobby = Host();
        // At this point the host's own lobby player is the only one.
        Assert.Equal(1, lobby.GetLobbyPlayerCount());
        // Exactly one click listener must be wired to the AI button.
        Assert.Equal(1, lobby.aiButton.GetComponent<Button>().onClick.ListenerCount);
    }

    [Fact]
    public void NW_2_the_AI_button_adds_a_robot_panel_until_the_lobby_is_full()
    {
        NetworkLobbyManagerEx lobby = Host();
        lobby.aiButton.GetComponent<Button>().Press();
        GameObject panel = Panels().Single();
        // The first robot panel is named Robot2 and takes colour 1 and row 1, and the button moves
        // down to row 2.
        Assert.Equal("Robot2", panel.GetComponentInChildren<Text>().text);
        Assert.Equal(Scenes.Colors[1], panel.GetComponent<Image>().color);
        Assert.Equal(lobby.lobbyPlayerPanelTransforms[1].position, panel.transform.position);
        Assert.Equal(lobby.lobbyPlayerPanelTransforms[2].position.y, lobby.aiButton.transform.position.y);
        // AddRobot returns null on success and a message on refusal. Four more robots bring the
        // lobby to 6, the host plus five robots, and the next one is refused.
        for (int i = 0; i < 4; ++i)
        {
            Assert.Null(Scenes.AddRobot("Warrior"));
        }
        Assert.Equal(6, lobby.GetLobbyPlayerCount());
        Assert.False(lobby.aiButton.GetComponent<Button>().IsInteractable());
        Assert.Equal("The lobby is full", Scenes.AddRobot("Warrior"));
    }

    [Fact]
    public void NW_3_a_robot_dropdown_sets_its_character_slot()
    {
        NetworkLobbyManagerEx lobby = Host();
        lobby.aiButton.GetComponent<Button>().Press();
        Panels().Single().GetComponentInChildren<Dropdown>().value = 3;
        // The first robot's choice is written to the fields ending in 1 of the NetworkAIManager on
        // lobbySlots[0].
        NetworkAIManager manager = lobby.lobbySlots[0].GetComponent<NetworkAIManager>();
        Assert.Equal(3, manager.NetworkaiCharacterEnum1);
        Assert.True(manager.NetworkisAISlot1);
    }

    // the respawn point a character stands at (it has moved one frame since)
    static int Nearest(GameObject go)
    {
        Vector3 p = go.transform.position;
        // Respawn point indices are sorted by distance from the character and the nearest is
        // taken. The 0.5-unit check allows for the single frame it has moved.
        int best = Enumerable.Range(0, Scenes.RespawnPoints.Length).OrderBy(i => (Scenes.RespawnPoints[i] - p).magnitude).First();
        Assert.InRange((Scenes.RespawnPoints[best] - p).magnitude, 0, 0.5f);
        return best;
    }

    [Fact]
    public void NW_4_robots_spawn_at_free_respawn_points_with_their_names_and_colours()
    {
        Arena arena = new Arena("Warrior", "Warrior", "Warrior");
        GameObject robot2 = Arena.Find("Robot2"), robot3 = Arena.Find("Robot3");
        int[] points = new[] { arena.Player, robot2, robot3 }.Select(Nearest).ToArray();
        // Three different points show that no two characters share a respawn point.
        Assert.Equal(3, points.Distinct().Count());
        Color color = robot3.GetComponent<AISetup>().GetAIColor();
        // Only r, g and b are compared, so the alpha of the robot's colour is ignored.
        Assert.Equal(Scenes.Colors[2], new Color(color.r, color.g, color.b));
        Assert.True(arena.Logged("Robot3 (Warrior robot)"));
    }

    [Fact]
    public void NW_5_a_client_joins_through_the_host_it_found()
    {
        NetworkLobbyManagerEx lobby = Host();
        string label;
        // Join returns the joined lobby player, which is already ready to begin, together with the
        // label of the found host.
        Assert.True(Scenes.Join(out label).readyToBegin);
        Assert.Equal("Join the game at localhost", label);
        Assert.Equal(2, lobby.GetLobbyPlayerCount());
        Scenes.Ready();
        // The joining client's Player2 spawns at respawn point 1.
        Assert.Equal(1, Nearest(Arena.Find("Player2")));
    }

    [Fact]
    public void NW_5_a_join_where_no_host_listens_does_not_connect()
    {
        NetworkLobbyManagerEx lobby = Host();
        // With no host listening at "elsewhere", only the host's slot stays filled.
        lobby.GetComponent<NetworkDiscoveryEx>().Join("elsewhere");
        Assert.Single(lobby.lobbySlots, s => s != null);
    }

    [Fact]
    public void NW_5_a_full_lobby_refuses_a_join()
    {
        NetworkLobbyManagerEx lobby = Host();
        // Five robots fill the lobby, so Join returns null and no slot is added.
        for (int i = 0; i < 5; ++i)
        {
            Assert.Null(Scenes.AddRobot("Warrior"));
        }
        string label;
        Assert.Null(Scenes.Join(out label));
        Assert.Single(lobby.lobbySlots, s => s != null);
    }
}
