// The Winter's and the Demon's jobs (JOBS.md §8 and §9) run from the start, then the rules they rest on.
using System.Linq;
using UnityEngine;
using Xunit;

public class WinterDemonTests
{
    Arena arena;

    // a match with the player's character and the robots, the player at the origin facing +z
    GameObject Start(string character, params string[] robots)
    {
        arena = new Arena(character, robots);
        Arena.Place(arena.Player, 0, 0, 0, 1);
        return arena.Player;
    }

    // a robot that stands still and spots no one
    static GameObject Still(string name, float x, float z)
    {
        GameObject robot = Arena.Find(name);
        robot.GetComponent<AIMotion>().enabled = false;
        for (int i = 0; i < robot.transform.childCount; ++i)
        {
            if (robot.transform.GetChild(i).name.EndsWith("Spot"))
            {
                robot.transform.GetChild(i).gameObject.SetActive(false);
            }
        }
        Arena.Place(robot, x, z, 0, 0);
        return robot;
    }

    // a robot with its skill slot, placed facing the point
    static GameObject Robot(string name, int slot, float x, float z)
    {
        GameObject robot = Arena.Find(name);
        robot.GetComponent<AISkill>().skillSlot = slot;
        Arena.Place(robot, x, z, 0, 0);
        return robot;
    }

    static int Health(GameObject go)
    {
        PlayerHealth p = go.GetComponent<PlayerHealth>();
        return p != null ? p.GetHealth() : (int)System.Math.Round(go.GetComponent<AIHealth>().GetHealthScale() * 100);
    }

    static bool Frozen(GameObject go)
    {
        PlayerEffect p = go.GetComponent<PlayerEffect>();
        return p != null ? p.CheckFrozen() : go.GetComponent<AIEffect>().CheckFrozen();
    }

    // the player's skill in a slot, ready to cast
    void Ready(int slot)
    {
        arena.Match.Slot(slot);
        Component controller = arena.Player.GetComponent<WinterController>() ?? (Component)arena.Player.GetComponent<DemonController>();
        Arena.Set(controller, "skillTimer", 100f);
    }

    // press on the player, drag to a point and release
    void DragSkill(float x, float z)
    {
        arena.Match.Press(arena.Player.transform.position);
        arena.Match.Drag(new Vector3(x, 0, z));
        arena.Match.Release();
    }

    // press on the player and hold
    void HoldSkill(float seconds)
    {
        arena.Match.Press(arena.Player.transform.position);
        arena.Run(seconds);
        arena.Match.Release();
    }

    static GameObject Clone(string name)
    {
        return Engine.Live().FirstOrDefault(g => g.name == name + "(Clone)");
    }

    // ---- Winter (§8)

    [Fact]
    public void WI_1_player_melee_hits_the_robot_in_front()
    {
        Start("Winter", "Winter", "Demon");
        GameObject front = Still("Robot2", 0, 2), side = Still("Robot3", 2, -1);
        arena.Match.Touch(front.transform.position);
        arena.Run(1);
        Assert.Equal(85, Health(front));
        Assert.Equal(100, Health(side));
        arena.NoErrors();
    }

    [Fact]
    public void WI_2_player_ice_spike_flies_to_the_robot_and_freezes_it()
    {
        Start("Winter", "Demon");
        GameObject target = Still("Robot2", 0, 8);
        Ready(0);
        DragSkill(0, 4);
        arena.Run(1.5f);
        Assert.True(arena.Logged("IceSpike(Clone) appears"));
        Assert.Equal(80, Health(target));
        Assert.True(Frozen(target));
        arena.NoErrors();
    }

    [Fact]
    public void WI_4_player_ice_barrier_rises_at_the_dragged_point()
    {
        Start("Winter", "Demon");
        Still("Robot2", 10, 10);
        Ready(1);
        DragSkill(0, 4);
        arena.Run(1);
        GameObject barrier = Clone("IceBarrier");
        Assert.NotNull(barrier);
        Assert.Equal(new Vector3(0, 0, 4), barrier.transform.position);
        arena.NoErrors();
    }

    [Fact]
    public void WI_5_player_ice_nova_hurts_and_freezes_who_is_near()
    {
        Start("Winter", "Winter", "Demon");
        GameObject near = Still("Robot2", 3, 0), far = Still("Robot3", -7, 0);
        Ready(2);
        HoldSkill(0.6f);
        arena.Run(1);
        Assert.Equal(85, Health(near));
        Assert.True(Frozen(near));
        Assert.Equal(100, Health(far));
        arena.NoErrors();
    }

    // ---- Demon (§9)

    [Fact]
    public void DE_1_player_melee_hits_the_robot_in_front()
    {
        Start("Demon", "Winter");
        GameObject front = Still("Robot2", 0, 2);
        arena.Match.Touch(front.transform.position);
        arena.Run(1);
        Assert.Equal(80, Health(front));
        arena.NoErrors();
    }

    [Fact]
    public void DE_2_player_fire_nova_hurts_and_pushes_the_robots_away()
    {
        Start("Demon", "Winter", "Demon");
        GameObject east = Still("Robot2", 3, 0), west = Still("Robot3", -3, 0);
        Ready(0);
        HoldSkill(0.6f);
        arena.Run(0.5f);
        Assert.Equal(85, Health(east));
        Assert.Equal(85, Health(west));
        Assert.True(east.transform.position.x > 3.1f, "east " + east.transform.position);
        Assert.True(west.transform.position.x < -3.1f, "west " + west.transform.position);
        Assert.Equal(new Vector3(0, 0, 0), arena.Player.transform.position);
        arena.NoErrors();
    }
}
