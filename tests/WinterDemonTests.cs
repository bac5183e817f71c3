// The Winter's and the Demon's jobs (JOBS.md §8 and §9) run from the start, then the rules they rest on.
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

public class WinterDemonTests
{
    /// <summary>
    /// The match under test, built anew by Start in every fact; xUnit makes a fresh instance of the
    /// class for each test, so no arena carries over from one test to the next.
    /// </summary>
    Arena arena;

    // a match with the player's character and the robots, the player at the origin facing +z
    void Start(string character, params string[] robots)
    {
        // The tests below address the robots as Robot2, Robot3 and Robot4, in the order they are
        // listed here, and address the player as Player1 in the log lines.
        arena = new Arena(character, robots);
        // The last two arguments set the facing; here (0, 1) is +z. Other tests pass (0, -1) to
        // face the player toward -z, or (6, 0) to face it toward +x.
        Arena.Place(arena.Player, 0, 0, 0, 1);
    }

    // a robot that stands still and spots no one
    static GameObject Still(string name, float x, float z)
    {
        GameObject robot = Arena.Find(name);
        // With its motion and agent off and its spot trigger off, the robot never moves or picks a
        // target. Its health therefore changes only from what the test aims at it.
        robot.GetComponent<AIMotion>().enabled = false;
        robot.GetComponent<NavMeshAgent>().enabled = false;
        Off(robot, "Spot");
        Arena.Place(robot, x, z, 0, 0);
        return robot;
    }

    // turns off the robot's trigger child of that kind (its spot, or its detect-attack to keep it from hitting)
    static GameObject Off(GameObject robot, string kind)
    {
        // Only direct children are searched. Every child whose name ends with the kind is turned
        // off, not just the first one found.
        for (int i = 0; i < robot.transform.childCount; ++i)
        {
            if (robot.transform.GetChild(i).name.EndsWith(kind))
            {
                robot.transform.GetChild(i).gameObject.SetActive(false);
            }
        }
        // The robot is returned so that calls can be chained, as in Off(Robot(...),
        // "DetectAttack").
        return robot;
    }

    // a robot with its skill slot that casts whenever its checker allows (or never), placed facing the origin
    static GameObject Robot(string name, int slot, float x, float z, int probability = 10)
    {
        GameObject robot = Arena.Find(name);
        // The slot numbers match the player's: 0 is ice spike or fire nova, 1 is ice barrier or
        // fire path, and 2 is ice nova or meteor, as the tests below use them.
        robot.GetComponent<AISkill>().skillSlot = slot;
        // Any component with a castSkillProbability field gets the value, so each skill checker
        // the character carries is set without being named. The default of 10 is used where a test
        // wants the cast, and Melee passes 0 so the robot never casts.
        foreach (MonoBehaviour b in robot.GetComponents<MonoBehaviour>().Where(b => b.GetType().GetField("castSkillProbability") != null))
        {
            Arena.Set(b, "castSkillProbability", probability);
        }
        // Unlike Still, this leaves the robot's motion, agent and spot on, so it can find, chase
        // and hit.
        Arena.Place(robot, x, z, 0, 0);
        return robot;
    }

    /// <summary>
    /// Players carry PlayerEffect and robots fall through to AIEffect. An object with neither would
    /// throw on the second call.
    /// </summary>
    static bool Frozen(GameObject go)
    {
        PlayerEffect p = go.GetComponent<PlayerEffect>();
        return p != null ? p.CheckFrozen() : go.GetComponent<AIEffect>().CheckFrozen();
    }

    // the player's skill in a slot, ready to cast
    void Ready(int slot)
    {
        // The field is named by a string. If it is renamed in either controller, this helper
        // breaks when the tests run, not when they compile.
        arena.Match.Slot(slot);
        // Whichever controller the player's character has is used. The cast gives both sides of ??
        // the same type.
        Component controller = arena.Player.GetComponent<WinterController>() ?? (Component)arena.Player.GetComponent<DemonController>();
        Arena.Set(controller, "skillTimer", 100f);
    }

    // press on the player, drag to a point and release
    void DragSkill(float x, float z)
    {
        // The press starts on the player, and the drag point sets where the skill is aimed.
        arena.Match.Press(arena.Player.transform.position);
        arena.Match.Drag(new Vector3(x, 0, z));
        arena.Match.Release();
    }

    // press on the player and hold
    void HoldSkill(float seconds)
    {
        arena.Match.Press(arena.Player.transform.position);
        // The simulation advances while the press is held, so the hold time is measured in arena
        // time.
        arena.Run(seconds);
        arena.Match.Release();
    }

    static GameObject Clone(string name)
    {
        // Unity appends "(Clone)" to instantiated objects. FirstOrDefault gives null when none is
        // live, which lets the tests check that a clone was destroyed.
        return Engine.Live().FirstOrDefault(g => g.name == name + "(Clone)");
    }

    // a robot that never casts its skills (it only spots, chases and hits)
    static GameObject Melee(string name, float x, float z)
    {
        return Robot(name, 0, x, z, 0);
    }

    // ---- Winter (§8)

    [Fact]
    public void WI_1_player_melee_hits_the_robot_in_front()
    {
        Start("Winter", "Winter", "Demon");
        // The front robot is 2 ahead on +z. The side robot at (2, -1) is beside and slightly
        // behind, so only the front robot should lose health: 100 to 85, a hit of 15.
        GameObject front = Still("Robot2", 0, 2), side = Still("Robot3", 2, -1);
        arena.Match.Touch(front.transform.position);
        arena.Run(1);
        Assert.Equal(85, Match.Health(front));
        Assert.Equal(100, Match.Health(side));
        arena.NoErrors();
    }

    [Fact]
    public void Winter_hit_command_spares_a_robot_behind_or_out_of_reach()
    {
        Start("Winter", "Winter", "Demon");
        GameObject behind = Still("Robot2", 0, -2), far = Still("Robot3", 0, 8);
        // The server command is called directly with a target name, skipping input. Range and
        // facing must therefore be checked inside the command itself for both robots to stay at
        // 100.
        Arena.Command(arena.Player.GetComponent<WinterAttack>(), "CmdWinterHit", "Robot2");
        Arena.Command(arena.Player.GetComponent<WinterAttack>(), "CmdWinterHit", "Robot3");
        Assert.Equal(100, Match.Health(behind));
        Assert.Equal(100, Match.Health(far));
        arena.NoErrors();
    }

    [Fact]
    public void WI_2_player_ice_spike_flies_to_the_robot_and_freezes_it()
    {
        Start("Winter", "Demon");
        // The target at z 8 lies past the dragged point at z 4. The spike still reaches it, so the
        // drag sets the direction of flight and does not limit its range.
        GameObject target = Still("Robot2", 0, 8);
        Ready(0);
        DragSkill(0, 4);
        arena.Run(1.5f);
        Assert.True(arena.Logged("IceSpike(Clone) appears"));
        Assert.Equal(80, Match.Health(target));
        Assert.True(Frozen(target));
        arena.NoErrors();
    }

    [Fact]
    public void WI_3_ice_spike_kills_once_and_credits_its_owner()
    {
        Start("Winter", "Demon");
        GameObject target = Still("Robot2", 0, 8);
        // The robot is left at 10 health, so the spike's 20 kills it. The asserts then expect it
        // dead, not frozen, the kill counted once for the player, and the spike gone.
        target.GetComponent<AIHealth>().TakeDamage(90);
        Ready(0);
        DragSkill(0, 4);
        arena.Run(1.5f);
        Assert.True(target.GetComponent<AIEffect>().CheckDead());
        Assert.False(Frozen(target));
        Assert.Equal(1, Arena.Field<int>(arena.Player.GetComponent<PlayerScore>(), "kills"));
        Assert.Null(Clone("IceSpike"));
        arena.NoErrors();
    }

    [Fact]
    public void WI_4_player_ice_barrier_rises_at_the_dragged_point()
    {
        Start("Winter", "Demon");
        // The robot is parked far away at (10, 10) so that it neither touches the barrier nor
        // draws the cast.
        Still("Robot2", 10, 10);
        Ready(1);
        DragSkill(0, 4);
        arena.Run(1);
        GameObject barrier = Clone("IceBarrier");
        Assert.NotNull(barrier);
        // Assert.Equal compares with Vector3.Equals, which is exact, unlike Unity's == operator
        // with its tolerance. The position must therefore match to the float.
        Assert.Equal(new Vector3(0, 0, 4), barrier.transform.position);
        Assert.Equal(arena.Player.transform.rotation, barrier.transform.rotation);
        arena.NoErrors();
    }

    [Fact]
    public void WI_5_player_ice_nova_hurts_and_freezes_who_is_near()
    {
        Start("Winter", "Winter", "Demon");
        // The near robot at 3 is hit and the far one at 7 is not, so the nova's radius lies
        // between 3 and 7.
        GameObject near = Still("Robot2", 3, 0), far = Still("Robot3", -7, 0);
        Ready(2);
        HoldSkill(0.6f);
        arena.Run(1);
        Assert.Equal(85, Match.Health(near));
        Assert.True(Frozen(near));
        Assert.Equal(100, Match.Health(far));
        arena.NoErrors();
    }

    [Fact]
    public void WI_6_robot_spots_chases_and_hits_the_player()
    {
        Start("Winter", "Winter");
        // The robot starts 8 away on +x. After 3 seconds it must be within 2.5 of the player and
        // have hit at least once (100 to 85 or below).
        GameObject robot = Melee("Robot2", 8, 0);
        arena.Run(3);
        Assert.True(Vector3.Distance(robot.transform.position, Vector3.zero) < 2.5f);
        Assert.True(arena.Logged("Robot2: Attack"));
        Assert.True(Match.Health(arena.Player) <= 85);
        arena.NoErrors();
    }

    [Fact]
    public void WI_6_robot_hits_another_robot()
    {
        Start("Winter", "Winter", "Demon");
        // The player is moved to (-16, -16), out of reach, so the robot picks Robot3, 6 away at
        // (4, 4), as its target.
        Arena.Place(arena.Player, -16, -16, 0, 1);
        GameObject target = Still("Robot3", 4, 4);
        Melee("Robot2", 10, 4);
        arena.Run(3);
        Assert.True(Match.Health(target) <= 85);
        Assert.Equal(100, Match.Health(arena.Player));
        arena.NoErrors();
    }

    [Fact]
    public void WI_6_robot_ice_spike_freezes_the_player()
    {
        Start("Winter", "Winter");
        Robot("Robot2", 0, 0, 9);
        arena.Run(4);
        Assert.True(arena.Logged("Robot2: IceSpike"));
        // The log line pairs health and state: 100 minus the spike's 20 gives 80, and the player
        // is frozen.
        Assert.True(arena.Logged("Player1: 80 health, frozen"));
        arena.NoErrors();
    }

    [Fact]
    public void WI_6_robot_ice_barrier_rises_in_front_of_the_player_facing_away()
    {
        Start("Winter", "Winter");
        // The player faces -z, away from the robot at z 6. The barrier is expected at (0, 0, -3),
        // 3 ahead of the player in its own facing, not between the two.
        Arena.Place(arena.Player, 0, 0, 0, -1);
        Robot("Robot2", 1, 0, 6);
        arena.Run(3);
        Assert.True(arena.Logged("Robot2: IceBarrier"));
        Assert.Equal(new Vector3(0, 0, -3), Clone("IceBarrier").transform.position);
        arena.NoErrors();
    }

    [Fact]
    public void WI_6_robot_ice_nova_freezes_the_player()
    {
        Start("Winter", "Winter");
        // With its detect-attack off the robot cannot melee, so the nova's 15 is the only damage
        // that gives 85.
        Off(Robot("Robot2", 2, 0, 4), "DetectAttack");
        arena.Run(2);
        Assert.True(arena.Logged("Robot2: IceNova"));
        Assert.True(arena.Logged("Player1: 85 health, frozen"));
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
        // The Demon's melee takes 20 (100 to 80), against the Winter's 15.
        Assert.Equal(80, Match.Health(front));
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
        Assert.Equal(85, Match.Health(east));
        Assert.Equal(85, Match.Health(west));
        // Both robots started at ±3. Moving past ±3.1 shows each was pushed outward along its own
        // side, while the caster stays at the origin.
        Assert.True(east.transform.position.x > 3.1f, "east " + east.transform.position);
        Assert.True(west.transform.position.x < -3.1f, "west " + west.transform.position);
        Assert.Equal(new Vector3(0, 0, 0), arena.Player.transform.position);
        arena.NoErrors();
    }

    [Fact]
    public void DE_3_player_fire_path_burns_the_robot_standing_in_it()
    {
        Start("Demon", "Winter");
        // The robot at 1.2 on x stands inside the path, which is laid at the player's feet at
        // height 0.1. The player standing in its own path keeps 100.
        GameObject target = Still("Robot2", 1.2f, 0);
        Ready(1);
        HoldSkill(0.6f);
        GameObject path = Clone("FirePath");
        Assert.Equal(new Vector3(0, 0.1f, 0), path.transform.position);
        Assert.True(path.CompareTag("FirePath"));
        arena.Run(2);
        Assert.True(Match.Health(target) <= 85);
        Assert.Equal(100, Match.Health(arena.Player));
        arena.NoErrors();
    }

    [Fact]
    public void DE_4_player_meteor_falls_from_above_the_dragged_point()
    {
        Start("Demon", "Winter");
        Still("Robot2", 10, 10);
        Ready(2);
        DragSkill(0, 6);
        arena.Run(0.6f);
        // At 0.6 seconds the meteor is expected at exactly (0, 10, 2), so a change to its spawn
        // point or fall speed breaks this equality.
        Assert.Equal(new Vector3(0, 10, 2), Clone("Meteor").transform.position);
        arena.NoErrors();
    }

    [Fact]
    public void DE_5_meteor_hurts_everyone_in_its_area_when_it_lands()
    {
        Start("Demon", "Winter", "Demon");
        // The inside robot is 1 from the dragged point (0, 6) and the outside one is 4.5 from it.
        // A radius between those two is needed for these asserts.
        GameObject inside = Still("Robot2", 1, 6), outside = Still("Robot3", 4.5f, 6);
        Ready(2);
        DragSkill(0, 6);
        arena.Run(1);
        // No damage after 1 second but 30 after 2 shows the hurt comes when the meteor lands, not
        // when it is cast.
        Assert.Equal(100, Match.Health(inside));
        arena.Run(1);
        Assert.Equal(70, Match.Health(inside));
        Assert.Equal(100, Match.Health(outside));
        arena.NoErrors();
    }

    [Fact]
    public void DE_6_robot_spots_chases_and_hits_the_player()
    {
        Start("Demon", "Demon");
        GameObject robot = Melee("Robot2", 8, 0);
        arena.Run(3);
        Assert.True(Vector3.Distance(robot.transform.position, Vector3.zero) < 2.5f);
        Assert.True(Match.Health(arena.Player) <= 80);
        arena.NoErrors();
    }

    [Fact]
    public void DE_6_robot_fire_nova_hurts_and_pushes_the_player()
    {
        Start("Demon", "Demon");
        Off(Robot("Robot2", 0, 0, 4), "DetectAttack");
        arena.Run(2);
        Assert.True(arena.Logged("Robot2: FireNova"));
        Assert.True(arena.Logged("Player1: 85 health"));
        // The robot is cast from z 4, so the player being pushed away from it means ending below z
        // 0.
        Assert.True(arena.Player.transform.position.z < -0.1f, "" + arena.Player.transform.position);
        arena.NoErrors();
    }

    [Fact]
    public void DE_6_robot_flees_when_weaker_and_lays_a_fire_path()
    {
        Start("Winter", "Demon");
        GameObject robot = Robot("Robot2", 1, 0, 8);
        // The robot is left at 60 health against the player's 100, which makes it the weaker one
        // and sends it into Flee.
        robot.GetComponent<AIHealth>().TakeDamage(40);
        arena.Run(1);
        Assert.Equal(AIBehavior.Flee, robot.GetComponent<AIMotion>().GetAIBehavior());
        arena.Run(3);
        Assert.True(arena.Logged("FirePath(Clone) appears"));
        // The robot started 8 away, so more than 8 after fleeing means it moved away from the
        // player.
        Assert.True(Vector3.Distance(robot.transform.position, Vector3.zero) > 8);
        arena.NoErrors();
    }

    [Fact]
    public void DE_6_robot_meteor_falls_on_the_player()
    {
        Start("Demon", "Demon");
        Robot("Robot2", 2, 0, 11);
        arena.Run(3);
        Assert.True(arena.Logged("Robot2: Meteor"));
        // The meteor's 30 takes the player from 100 to 70.
        Assert.True(arena.Logged("Player1: 70 health"));
        arena.NoErrors();
    }

    // ---- the rules these jobs rest on

    [Fact]
    public void Ice_barrier_stops_an_ice_spike_which_falls_harmless()
    {
        Start("Winter", "Demon");
        GameObject behind = Still("Robot2", 0, 8);
        // The barrier rises at z 4, between the player and the robot at 8. Ready(0) is called
        // again before the spike because Ready(1) switched the slot.
        Ready(1);
        DragSkill(0, 4);
        arena.Run(1);
        Ready(0);
        DragSkill(0, 3);
        arena.Run(1.5f);
        // Gravity turned on marks a spike that was stopped; the robot behind the barrier keeps
        // 100.
        Assert.True(Clone("IceSpike").GetComponent<Rigidbody>().useGravity);
        Assert.Equal(100, Match.Health(behind));
        arena.NoErrors();
    }

    [Fact]
    public void Ice_barrier_hurts_who_runs_into_it_after_its_delay_but_not_its_owner_and_melts()
    {
        Start("Winter", "Winter", "Demon");
        GameObject early = Still("Robot2", 10, 10), late = Still("Robot3", -10, 10);
        Ready(1);
        DragSkill(0, 4);
        arena.Run(0.4f);
        Assert.NotNull(Clone("IceBarrier"));
        // The early robot enters at 0.4 seconds and the late one at 0.9. Early still shows 100
        // after standing there past the delay, so contact made before the delay ends never hurts,
        // even when it lasts.
        Arena.Place(early, 0, 4.9f, 0, 0);
        arena.Run(0.5f);
        Arena.Place(late, 0, 3.1f, 0, 0);
        // The player, who owns the barrier, touches it at the same time as the late robot. Only
        // the late robot takes the 10.
        Arena.Place(arena.Player, 1.4f, 4.9f, 0, 0);
        arena.Run(0.5f);
        Assert.Equal(100, Match.Health(early));
        Assert.Equal(90, Match.Health(late));
        Assert.Equal(100, Match.Health(arena.Player));
        // Five more seconds is enough for the barrier to melt and its clone to be gone.
        arena.Run(5);
        Assert.Null(Clone("IceBarrier"));
        arena.NoErrors();
    }

    [Fact]
    public void Ice_nova_drops_other_peoples_ice_spikes_but_not_its_own()
    {
        Start("Winter", "Winter");
        GameObject robot = Still("Robot2", 10, 10);
        // Both spikes sit 2 from the player, inside the nova's radius, so ownership alone decides
        // which one drops.
        GameObject own = Spike(arena.Player, 2), other = Spike(robot, -2);
        Ready(2);
        HoldSkill(0.6f);
        arena.Run(0.5f);
        Assert.False(own.GetComponent<Rigidbody>().useGravity);
        Assert.True(other.GetComponent<Rigidbody>().useGravity);
        arena.NoErrors();
    }

    // an ice spike of the owner standing still in the air beside the player
    static GameObject Spike(GameObject owner, float x)
    {
        // The prefab is taken from whichever AIWinterIceSpike is in the scene. It is spawned
        // hanging still at height 1, with its owner set before it is spawned on the server.
        GameObject spike = Object.Instantiate(Object.FindObjectOfType<AIWinterIceSpike>().iceSpike, new Vector3(x, 1, 0), Quaternion.identity);
        spike.GetComponent<IceSpike>().SetOwner(owner.name);
        NetworkServer.Spawn(spike);
        return spike;
    }

    [Fact]
    public void Ice_spike_puts_out_a_totem_and_falls()
    {
        Start("Winter", "Demon");
        Still("Robot2", 10, 10);
        // The totem at (0, 8) lies on the spike's line of flight toward the dragged point.
        GameObject totem = Totem(0, 8);
        Ready(0);
        DragSkill(0, 4);
        arena.Run(1.5f);
        Assert.True(totem.GetComponent<QuakeTotem>().GetExpired());
        Assert.True(Clone("IceSpike").GetComponent<Rigidbody>().useGravity);
        arena.NoErrors();
    }

    [Fact]
    public void Fire_nova_puts_out_totems_and_drops_ice_spikes_in_its_radius()
    {
        Start("Demon", "Winter");
        GameObject robot = Still("Robot2", 10, 10);
        // The near totem is about 4.24 from the origin and the far one is 6. Only the near one
        // expiring puts the fire nova's radius between 4.24 and 6; the spike at 2 is inside.
        GameObject near = Totem(3, 3), far = Totem(-6, 0), spike = Spike(robot, 2);
        Ready(0);
        HoldSkill(0.6f);
        arena.Run(0.5f);
        Assert.True(near.GetComponent<QuakeTotem>().GetExpired());
        Assert.False(far.GetComponent<QuakeTotem>().GetExpired());
        Assert.True(spike.GetComponent<Rigidbody>().useGravity);
        arena.NoErrors();
    }

    // a Cultist's quake totem of someone else standing at a point
    static GameObject Totem(float x, float z)
    {
        GameObject totem = Object.Instantiate(CultistPrefabs.QuakeTotem(), new Vector3(x, 0, z), Quaternion.identity);
        // The owner "Nobody" matches no one in the match, so the totem counts as belonging to
        // someone else for every caster.
        totem.GetComponent<QuakeTotem>().SetOwner("Nobody");
        NetworkServer.Spawn(totem);
        return totem;
    }

    [Fact]
    public void Fire_nova_pushes_a_player_twice_as_far_as_a_robot_and_spares_who_is_out_of_its_radius()
    {
        Start("Winter", "Demon", "Winter", "Winter");
        // The caster stands at the origin with its agent off so that it stays put. The player is 3
        // east, a robot 3 west, and another robot 7 south, outside the radius.
        GameObject caster = Off(Robot("Robot2", 0, 0, 0), "DetectAttack");
        caster.GetComponent<NavMeshAgent>().enabled = false;
        Arena.Place(arena.Player, 3, 0, 0, 0);
        GameObject robot = Still("Robot3", -3, 0), far = Still("Robot4", 0, -7);
        arena.Run(2);
        Assert.Equal(85, Match.Health(arena.Player));
        Assert.Equal(85, Match.Health(robot));
        Assert.Equal(100, Match.Health(far));
        float player = arena.Player.transform.position.x - 3, pushed = -3 - robot.transform.position.x;
        // Each value is how far that target moved outward from ±3. The player must move more than
        // 1.8 times the robot's distance, a margin just under twice.
        Assert.True(pushed > 0.1f && player > 1.8f * pushed, player + " " + pushed);
        arena.NoErrors();
    }

    [Fact]
    public void Meteor_hurts_its_owner_in_its_area_too_and_credits_the_kills_of_others()
    {
        Start("Demon", "Winter");
        GameObject robot = Still("Robot2", 0, 3.5f);
        // The robot at 3.5 is left with 10 health. The meteor aimed at 2.5 covers both it and the
        // player at the origin, so the owner takes 30 (down to 70) while the kill is still
        // credited to it.
        robot.GetComponent<AIHealth>().TakeDamage(90);
        Ready(2);
        DragSkill(0, 2.5f);
        arena.Run(3);
        Assert.True(robot.GetComponent<AIEffect>().CheckDead());
        Assert.Equal(70, Match.Health(arena.Player));
        Assert.Equal(1, Arena.Field<int>(arena.Player.GetComponent<PlayerScore>(), "kills"));
        Assert.Null(Clone("Meteor"));
        arena.NoErrors();
    }

    [Fact]
    public void Fire_path_burns_each_burn_rate_until_its_life_ends()
    {
        Start("Demon", "Winter");
        GameObject robot = Still("Robot2", 1.2f, 0);
        Ready(1);
        HoldSkill(0.6f);
        // The player is moved far away after casting, so only the robot stays in the path and the
        // player's health can't be lowered.
        Arena.Place(arena.Player, -10, -10, 0, 0);
        arena.Run(6);
        Assert.Null(Clone("FirePath"));
        // After 6 seconds the path is gone and the robot has lost 50 in total. Changing the burn
        // rate or the path's life changes this total.
        Assert.Equal(50, Match.Health(robot));
        arena.NoErrors();
    }

    [Fact]
    public void Fire_path_is_put_out_only_by_its_owner()
    {
        Start("Demon", "Winter");
        GameObject robot = Still("Robot2", 1.2f, 0);
        Ready(1);
        HoldSkill(0.6f);
        GameObject path = Clone("FirePath");
        // The robot's name must not be allowed to put out the path.
        Assert.False(path.GetComponent<FirePath>().CheckLoseFirePath(robot.name));
        arena.Player.GetComponent<DemonFirePath>().LoseFirePathServer();
        // Health is read only after the owner puts out the path, because burns may already have
        // landed before that.
        int health = Match.Health(robot);
        arena.Run(1);
        Assert.Equal(health, Match.Health(robot));
        Assert.Null(Clone("FirePath"));
        arena.NoErrors();
    }

    [Fact]
    public void Demon_robot_flees_only_with_the_burning_path_and_while_its_target_is_healthier()
    {
        Start("Winter", "Demon", "Demon");
        // Both robots cast nothing (probability 0) and both drop to 60. Only the one holding the
        // fire path slot flees; the fire nova robot keeps attacking.
        GameObject path = Robot("Robot2", 1, 0, 8, 0), nova = Robot("Robot3", 0, 8, 0, 0);
        path.GetComponent<AIHealth>().TakeDamage(40);
        nova.GetComponent<AIHealth>().TakeDamage(40);
        arena.Run(0.5f);
        Assert.Equal(AIBehavior.Flee, path.GetComponent<AIMotion>().GetAIBehavior());
        Assert.Equal(AIBehavior.Attack, nova.GetComponent<AIMotion>().GetAIBehavior());
        // The player falls to 50, below the robots' 60, so the fire path robot is no longer weaker
        // and turns back to Attack.
        arena.Player.GetComponent<PlayerHealth>().TakeDamage(50);
        arena.Run(0.5f);
        Assert.Equal(AIBehavior.Attack, path.GetComponent<AIMotion>().GetAIBehavior());
        arena.NoErrors();
    }

    [Fact]
    public void Winter_robot_casts_no_ice_spike_at_a_near_target_and_no_barrier_before_a_facing_one()
    {
        Start("Winter", "Winter", "Winter");
        // The spike robot stands at (0, 3), near the player. The barrier robot stands at (6, 0),
        // and the player is placed at the origin facing +x, toward it.
        GameObject spike = Off(Robot("Robot2", 0, 0, 3), "DetectAttack"), barrier = Off(Robot("Robot3", 1, 6, 0), "DetectAttack");
        spike.GetComponent<NavMeshAgent>().enabled = false;
        barrier.GetComponent<NavMeshAgent>().enabled = false;
        Arena.Place(arena.Player, 0, 0, 6, 0);
        arena.Run(3);
        // Checking that both robots spotted the player shows that the casts missing below come
        // from the skill rules, not from a target never being found.
        Assert.Equal(arena.Player, Arena.Field<GameObject>(spike.GetComponent<AIWinterAttack>(), "playerSpot"));
        Assert.Equal(arena.Player, Arena.Field<GameObject>(barrier.GetComponent<AIWinterAttack>(), "playerSpot"));
        Assert.False(arena.Logged("Robot2: IceSpike"));
        Assert.False(arena.Logged("Robot3: IceBarrier"));
        arena.NoErrors();
    }
}
