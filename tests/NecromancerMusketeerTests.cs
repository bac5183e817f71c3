// The Necromancer (dark ball, dispatch, dark trap, death ball) and the Musketeer (shot, reloads, punch, burst), as
// the player's character and as robots of the lobby (JOBS.md §10 NE-1…NE-6, §11 MU-1…MU-6).
using System.Linq;
using UnityEngine;
using Xunit;

public class NecromancerMusketeerTests
{
    static GameObject Robot(int n)
    {
        return Arena.Find("Robot" + n);
    }

    // a robot that stays where it is put (no patrol, no chase)
    static GameObject Still(int n, float x, float z)
    {
        GameObject go = Robot(n);
        go.GetComponent<AIMotion>().enabled = false;
        go.GetComponent<NavMeshAgent>().enabled = false;
        Arena.Place(go, x, z, x, z - 1);
        return go;
    }

    static int Health(GameObject go)
    {
        PlayerHealth p = go.GetComponent<PlayerHealth>();
        return p != null ? p.GetHealth() : Mathf.RoundToInt(go.GetComponent<AIHealth>().GetHealthScale() * 100);
    }

    static GameObject[] Clones(string name)
    {
        return Engine.Live().Where(g => g.name == name + "(Clone)").ToArray();
    }

    static string Log(Arena a)
    {
        return string.Join("\n", a.Log);
    }

    // a drag skill: press on the player, drag to a point, release
    static void DragSkill(Arena a, int slot, float x, float z)
    {
        a.Match.Slot(slot);
        a.Match.Press(a.Player.transform.position);
        a.Match.Drag(new Vector3(x, 0, z));
        a.Match.Release();
    }

    [Fact]
    public void NE_1_player_dark_ball_hits_the_touched_robot()
    {
        Arena a = new Arena("Necromancer", "Warrior");
        GameObject robot = Still(2, 0, 6);
        Arena.Place(a.Player, 0, 0, 0, 6);
        a.Match.Touch(robot.transform.position);
        a.Run(0.5f);
        Assert.Equal("Player1", Clones("DarkBall").Single().GetComponent<DarkBall>().GetOwner());
        a.Run(1f);
        Assert.True(Health(robot) == 90, Log(a));
        a.NoErrors();
    }

    [Fact]
    public void NE_2_player_dispatch_sends_a_new_dark_ball_from_the_live_one_to_the_point()
    {
        Arena a = new Arena("Necromancer", "Warrior", "Warrior");
        GameObject first = Still(2, 0, 12);
        GameObject second = Still(3, 8, 8);
        Arena.Place(a.Player, 0, 0, 0, 12);
        a.Match.Touch(first.transform.position);
        a.Run(0.5f);
        DragSkill(a, 0, 8, 8);
        a.Run(2f);
        Assert.True(Logged(a, "Player1: Dispatch"), Log(a));
        Assert.True(Health(second) == 90, Log(a));
        a.NoErrors();
    }

    static bool Logged(Arena a, string s) { return a.Logged(s); }

    [Fact]
    public void NE_3_player_dark_trap_hurts_and_curses_at_the_point()
    {
        Arena a = new Arena("Necromancer", "Warrior");
        GameObject robot = Still(2, 5, 5);
        Arena.Place(a.Player, 0, 0, 5, 5);
        a.Run(2f);
        DragSkill(a, 1, 5, 5);
        a.Run(1.5f);
        Assert.True(Clones("DarkTrap").Length == 1, Log(a));
        Assert.True(robot.GetComponent<AIEffect>().CheckCurse(), Log(a));
        Assert.True(Health(robot) < 100, Log(a));
        a.NoErrors();
    }

    [Fact]
    public void NE_4_player_death_ball_flies_the_dragged_way_through_two_robots()
    {
        Arena a = new Arena("Necromancer", "Warrior", "Warrior");
        GameObject near = Still(2, 0, 5);
        GameObject far = Still(3, 0, 10);
        Arena.Place(a.Player, 0, 0, 1, 0);
        a.Run(8f);
        DragSkill(a, 2, 0, 4);
        a.Run(2.5f);
        Assert.True(Health(near) == 70 && Health(far) == 70, Log(a));
        a.NoErrors();
    }

    [Fact]
    public void MU_1_player_shot_hits_the_touched_robot_and_uses_a_round()
    {
        Arena a = new Arena("Musketeer", "Warrior");
        GameObject robot = Still(2, 0, 8);
        Arena.Place(a.Player, 0, 0, 0, 8);
        a.Match.Touch(robot.transform.position);
        a.Run(0.5f);
        Assert.True(Health(robot) == 85, Log(a));
        Assert.Equal(5, a.Player.GetComponent<MusketeerReload>().GetAmmo());
        Assert.Single(Clones("GunFireImpact"));
        a.NoErrors();
    }

    [Fact]
    public void MU_2_player_reloads_after_standing_idle()
    {
        Arena a = new Arena("Musketeer", "Warrior");
        GameObject robot = Still(2, 0, 8);
        Arena.Place(a.Player, 0, 0, 0, 8);
        a.Match.Touch(robot.transform.position);
        a.Run(3f);
        Assert.True(Logged(a, "Player1: Reload"), Log(a));
        Assert.True(6 == a.Player.GetComponent<MusketeerReload>().GetAmmo(), Log(a));
    }

    [Fact]
    public void MU_3_player_punch_stuns_the_robot_in_front()
    {
        Arena a = new Arena("Musketeer", "Warrior");
        GameObject robot = Still(2, 0, 1.5f);
        Arena.Place(a.Player, 0, 0, 0, 1);
        DragSkill(a, 0, 0, 3);
        a.Run(0.5f);
        Assert.True(robot.GetComponent<AIEffect>().CheckStun(), Log(a));
        a.NoErrors();
    }

    [Fact]
    public void MU_4_player_manual_reload_fills_up_with_the_extra_rounds()
    {
        Arena a = new Arena("Musketeer", "Warrior");
        Still(2, 15, 15);
        Arena.Place(a.Player, 0, 0, 0, 1);
        a.Run(6f);
        a.Match.Slot(1);
        a.Match.Press(a.Player.transform.position);
        a.Run(0.6f);
        a.Match.Release();
        a.Run(1.2f);
        Assert.True(Logged(a, "Player1: ManualReload"), Log(a));
        Assert.True(9 == a.Player.GetComponent<MusketeerReload>().GetAmmo(), Log(a));
    }

    [Fact]
    public void MU_5_player_burst_fires_its_rounds_the_dragged_way()
    {
        Arena a = new Arena("Musketeer", "Warrior");
        GameObject robot = Still(2, 0, 8);
        Arena.Place(a.Player, 0, 0, 1, 0);
        a.Run(8f);
        a.Match.Slot(2);
        a.Match.Press(a.Player.transform.position);
        a.Match.Drag(new Vector3(0, 0, 4));
        a.Run(2f);
        a.Match.Release();
        Assert.True(Health(robot) == 60, Log(a));
        a.NoErrors();
    }
}
