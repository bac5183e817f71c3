// The Necromancer (dark ball, dispatch, dark trap, death ball) and the Musketeer (shot, reloads, punch, burst), as
// the player's character and as robots of the lobby (JOBS.md §10 NE-1…NE-6, §11 MU-1…MU-6).
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

/// <summary>
/// Each test builds a match through the Arena, places robots with fixed facings, and checks health,
/// effects, ammo, logs and live clones against the Necromancer's and Musketeer's jobs.
/// </summary>
public class NecromancerMusketeerTests
{
    static GameObject Robot(int n)
    {
        return Arena.Find("Robot" + n);
    }

    // a robot that stays where it is put and spots no one (no patrol, no chase, no attack)
    static GameObject Still(int n, float x, float z)
    {
        GameObject go = Robot(n);
        // Only the motion, the agent and the spot child are switched off. Health, effects and the
        // other skill scripts keep running.
        go.GetComponent<AIMotion>().enabled = false;
        go.GetComponent<NavMeshAgent>().enabled = false;
        // The child is found by its exact name, so each robot passed here is expected to have an
        // AIWarriorSpot child.
        go.transform.Find("AIWarriorSpot").gameObject.SetActive(false);
        // The last pair is one unit toward -z from the robot's own spot, so every still robot
        // faces -z.
        Arena.Place(go, x, z, x, z - 1);
        return go;
    }

    static GameObject[] Clones(string name)
    {
        // Only live objects are searched, so destroyed projectiles drop out of the result.
        return Engine.Live().Where(g => g.name == name + "(Clone)").ToArray();
    }

    // a match: the player at the origin, a robot of the character at (0, z) facing it, in a skill slot
    static Arena Duel(string player, string robot, int slot, float z)
    {
        Arena a = new Arena(player, robot);
        // The slot is set before any frame runs, so the robot's first decisions already use it.
        Robot(2).GetComponent<AISkill>().skillSlot = slot;
        Arena.Place(Robot(2), 0, z, 0, 0);
        // The robot at (0, z) faces the origin and the player faces the robot. The match has not
        // run yet, so scripts start on the first Run.
        Arena.Place(a.Player, 0, 0, 0, z);
        return a;
    }

    static int Ammo(GameObject go)
    {
        return go.GetComponent<MusketeerReload>() != null ? go.GetComponent<MusketeerReload>().GetAmmo() : go.GetComponent<AIMusketeerReload>().GetAmmo();
    }

    // a dark ball of an owner, spawned as the casters do, flying along +z from (x, 1, z)
    static GameObject Ball(Arena a, string owner, float x, float z)
    {
        // The prefab comes from the player's NecromancerDispatch, so this helper only works in a
        // match whose player is a Necromancer. The identity rotation makes every ball fly along
        // +z.
        GameObject go = Object.Instantiate(a.Player.GetComponent<NecromancerDispatch>().darkBall, new Vector3(x, 1, z), Quaternion.identity);
        // The owner is set before spawning, so the ball already carries its owner when the network
        // spawn happens.
        go.GetComponent<DarkBall>().SetOwner(owner);
        NetworkServer.Spawn(go);
        return go;
    }

    static string Log(Arena a)
    {
        // The joined log is passed as each assertion's message, so a failing check prints what
        // happened in the match.
        return string.Join("\n", a.Log);
    }

    // a drag skill: press on the player, drag to a point, release
    static void DragSkill(Arena a, int slot, float x, float z)
    {
        a.Match.Slot(slot);
        // The press lands on the player's current position, as drag skills need, and the skill
        // then aims at the dragged point.
        a.Match.Press(a.Player.transform.position);
        a.Match.Drag(new Vector3(x, 0, z));
        a.Match.Release();
    }

    // NE: the Necromancer player

    [Fact]
    public void NE_1_player_dark_ball_hits_the_touched_robot()
    {
        Arena a = new Arena("Necromancer", "Warrior");
        GameObject robot = Still(2, 0, 6);
        Arena.Place(a.Player, 0, 0, 0, 6);
        a.Match.Touch(robot.transform.position);
        a.Run(0.5f);
        // After 0.5 s exactly one dark ball must exist, owned by "Player1".
        Assert.Equal("Player1", Clones("DarkBall").Single().GetComponent<DarkBall>().GetOwner());
        a.Run(1f);
        // 90 means one ball hit for 10. No DarkBall clone may remain afterwards.
        Assert.True(Match.Health(robot) == 90, Log(a));
        Assert.Empty(Clones("DarkBall"));
        a.NoErrors();
    }

    [Fact]
    public void NE_2_player_dispatch_sends_a_new_dark_ball_from_the_live_one_to_the_point()
    {
        Arena a = new Arena("Necromancer", "Warrior", "Warrior");
        GameObject first = Still(2, 0, 12);
        GameObject second = Still(3, 8, 8);
        Arena.Place(a.Player, 0, 0, 0, 12);
        // The touch sends a ball toward the first robot at (0, 12). The dispatch 0.5 s later sends
        // one to (8, 8), so both robots end at 90.
        a.Match.Touch(first.transform.position);
        a.Run(0.5f);
        DragSkill(a, 0, 8, 8);
        a.Run(2f);
        Assert.True(a.Logged("Player1: Dispatch") && Match.Health(first) == 90 && Match.Health(second) == 90, Log(a));
        a.NoErrors();
    }

    [Fact]
    public void NE_3_player_dark_trap_hurts_and_curses_at_the_point()
    {
        Arena a = new Arena("Necromancer", "Warrior");
        GameObject robot = Still(2, 5, 5);
        Arena.Place(a.Player, 0, 0, 5, 5);
        a.Run(2f);
        DragSkill(a, 1, 5, 5);
        a.Run(1.5f);
        // The trap must stand exactly at the dragged point (5, 5), raised to y = 0.1.
        Assert.Equal(new Vector3(5, 0.1f, 5), Clones("DarkTrap").Single().transform.position);
        Assert.True(robot.GetComponent<AIEffect>().CheckCurse() && Match.Health(robot) == 90, Log(a));
        a.NoErrors();
    }

    [Fact]
    public void NE_4_player_death_ball_flies_the_dragged_way_through_two_robots()
    {
        Arena a = new Arena("Necromancer", "Warrior", "Warrior");
        GameObject near = Still(2, 0, 5);
        GameObject far = Still(3, 0, 10);
        Arena.Place(a.Player, 0, 0, 1, 0);
        // 8 s of play pass before the drag. Each robot on the +z line loses 30 to the one ball, so
        // it passes through the first.
        a.Run(8f);
        DragSkill(a, 2, 0, 4);
        a.Run(2.5f);
        Assert.True(Match.Health(near) == 70 && Match.Health(far) == 70, Log(a));
        a.NoErrors();
    }

    [Fact]
    public void NE_5_death_ball_hurts_its_own_caster_in_its_way_without_a_kill_for_it()
    {
        Arena a = new Arena("Necromancer", "Warrior");
        Still(2, 15, 15);
        Arena.Place(a.Player, 0, 0, 0, 1);
        a.Run(8f);
        // At 20 health the player cannot survive the ball's 30.
        a.Player.GetComponent<PlayerHealth>().TakeDamage(80);
        DragSkill(a, 2, 0, 4);
        a.Run(0.7f);
        GameObject ball = Clones("DeathBall").Single();
        // The player is placed 4 ahead of the flying ball, in its path at the collider's x, so the
        // ball runs into its own caster.
        Arena.Place(a.Player, ball.transform.TransformPoint(ball.GetComponent<SphereCollider>().center).x, ball.transform.position.z + 4, 0, 0);
        a.Run(1f);
        Assert.True(a.Player.GetComponent<PlayerHealth>().CheckDead(), Log(a));
        // The caster dies to its own ball, yet its kill count must stay 0.
        Assert.Equal(0, Arena.Field<int>(a.Player.GetComponent<PlayerScore>(), "kills"));
    }

    // NE-6: the Necromancer robot

    [Fact]
    public void NE_6_robot_spots_chases_and_shoots_dark_balls_at_the_player()
    {
        Arena a = Duel("Necromancer", "Necromancer", 1, 12);
        a.Run(1.5f);
        Assert.Equal(AIBehavior.Attack, Robot(2).GetComponent<AIMotion>().GetAIBehavior());
        // Within 1.5 s the robot must be attacking and must have moved inside z = 11, closer than
        // its start at 12.
        Assert.True(Robot(2).transform.position.z < 11, Log(a));
        a.Run(1.5f);
        // Every dark ball still alive must be owned by the robot.
        Assert.True(Match.Health(a.Player) < 100 && Clones("DarkBall").All(b => b.GetComponent<DarkBall>().GetOwner() == "Robot2"), Log(a));
        a.NoErrors();
    }

    [Fact]
    public void NE_6_robot_slot_0_dispatches_its_dark_balls_at_the_player()
    {
        Arena a = Duel("Necromancer", "Necromancer", 0, 9);
        a.Run(4f);
        Assert.True(a.Logged("Robot2: Dispatch"), Log(a));
        // The ball's x may print as 0.0 or -0.0, so both forms of the log line are accepted.
        Assert.True(a.Logged("DarkBall(Clone) appears at (0.0, 1.") || a.Logged("DarkBall(Clone) appears at (-0.0, 1."), Log(a));
        a.NoErrors();
    }

    [Fact]
    public void NE_6_robot_slot_1_lays_a_dark_trap_under_the_player_from_where_it_fights()
    {
        Arena a = Duel("Necromancer", "Necromancer", 1, 12);
        a.Run(4f);
        Assert.True(a.Logged("Robot2: DarkTrap") && a.Player.GetComponent<PlayerEffect>().CheckCurse(), Log(a));
        // The trap's x must be within 1 of the player's 0, even though the robot stays 12 away.
        Assert.Equal(0, Clones("DarkTrap").Single().transform.position.x, 1);
        a.NoErrors();
    }

    [Fact]
    public void NE_6_robot_slot_2_casts_a_death_ball_at_the_player()
    {
        Arena a = Duel("Necromancer", "Necromancer", 2, 9);
        a.Run(4f);
        // 60 health means the player lost 40 to the robot's cast.
        Assert.True(a.Logged("Robot2: DeathBall") && a.Logged("Player1: 60 health"), Log(a));
        a.NoErrors();
    }

    [Fact]
    public void NE_6_robot_flees_a_close_player_then_fights_again_from_afar()
    {
        // Starting only 3 from the player forces Flee within 0.3 s. 2 s later the robot must be
        // past 4.5 from the origin, and the player must have been hurt.
        Arena a = Duel("Necromancer", "Necromancer", 1, 3);
        a.Run(0.3f);
        Assert.Equal(AIBehavior.Flee, Robot(2).GetComponent<AIMotion>().GetAIBehavior());
        a.Run(2f);
        Assert.True(Robot(2).transform.position.magnitude > 4.5f, Log(a));
        Assert.True(Match.Health(a.Player) < 100, Log(a));
    }

    [Fact]
    public void NE_6_MU_6_robots_fight_each_other()
    {
        Arena a = new Arena("Necromancer", "Necromancer", "Musketeer");
        // The player is sent to (-15, -15), so the two robots facing each other 8 apart can only
        // fight one another.
        Arena.Place(a.Player, -15, -15, -15, 15);
        Arena.Place(Robot(2), 0, 8, 0, 0);
        Arena.Place(Robot(3), 0, 0, 0, 8);
        a.Run(3f);
        Assert.True(Match.Health(Robot(2)) < 100 && Match.Health(Robot(3)) < 100, Log(a));
        a.NoErrors();
    }

    [Theory]
    [InlineData("Necromancer")]
    [InlineData("Musketeer")]
    public void NE_6_MU_6_robot_chases_a_locked_player_that_steps_out_of_its_attack_sphere(string robot)
    {
        Arena a = Duel("Necromancer", robot, 0, 12);
        if (robot == "Necromancer")
        {
            // The robot's dispatch chance is cleared, so this test sees only its chase.
            Robot(2).GetComponent<AINecromancerDispatch>().castSkillProbability = 0;
        }
        a.Run(2f);
        float z = Robot(2).transform.position.z;
        // The player is put 11 behind the robot's new z. The robot must close to within 10.5 in
        // the next 2 s.
        Arena.Place(a.Player, 0, z - 11, 0, z);
        a.Run(2f);
        Assert.True(Vector3.Distance(Robot(2).transform.position, a.Player.transform.position) < 10.5f, Log(a));
    }

    // MU: the Musketeer player

    [Fact]
    public void MU_1_player_shot_hits_the_touched_robot_and_uses_a_round()
    {
        Arena a = new Arena("Musketeer", "Warrior");
        GameObject robot = Still(2, 0, 8);
        Arena.Place(a.Player, 0, 0, 0, 8);
        a.Match.Touch(robot.transform.position);
        a.Run(0.5f);
        Assert.True(Match.Health(robot) == 85, Log(a));
        // 85 means one shot of 15. A full magazine is 6, as the reload tests show, so one round
        // leaves 5.
        Assert.Equal(5, Ammo(a.Player));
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
        // After the shot, 3 s of standing idle must bring the magazine back to 6 through an
        // automatic reload.
        a.Run(3f);
        Assert.True(a.Logged("Player1: Reload") && Ammo(a.Player) == 6, Log(a));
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
        // The 6 s wait comes first. Pressing and holding slot 1 for 0.6 s must end at 9, the 6 of
        // a full magazine plus 3 extra.
        a.Run(6f);
        a.Match.Slot(1);
        a.Match.Press(a.Player.transform.position);
        a.Run(0.6f);
        a.Match.Release();
        a.Run(1.2f);
        Assert.True(a.Logged("Player1: ManualReload") && Ammo(a.Player) == 9, Log(a));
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
        // A 40-point loss with no GunFireImpact clone left marks the burst.
        Assert.True(Match.Health(robot) == 60 && Clones("GunFireImpact").Length == 0, Log(a));
        a.NoErrors();
    }

    // MU-6: the Musketeer robot

    [Fact]
    public void MU_6_robot_spots_chases_and_shoots_the_player()
    {
        Arena a = Duel("Necromancer", "Musketeer", 0, 12);
        a.Run(1.5f);
        Assert.True(Robot(2).transform.position.z < 11, Log(a));
        a.Run(1f);
        Assert.True(Match.Health(a.Player) <= 85 && Ammo(Robot(2)) < 6, Log(a));
        a.NoErrors();
    }

    [Fact]
    public void MU_6_robot_out_of_rounds_flees_and_reloads_far_enough()
    {
        // Starting 1.8 away, the robot empties its 6 rounds and must be fleeing. After 4 s more it
        // must have reloaded and stand at least 8 from the origin.
        Arena a = Duel("Necromancer", "Musketeer", 0, 1.8f);
        a.Run(4f);
        Assert.Equal(0, Ammo(Robot(2)));
        Assert.Equal(AIBehavior.Flee, Robot(2).GetComponent<AIMotion>().GetAIBehavior());
        a.Run(4f);
        Assert.True(a.Logged("Robot2: Reload") && Robot(2).transform.position.magnitude >= 8, Log(a));
        Assert.True(Ammo(Robot(2)) > 0, Log(a));
        a.NoErrors();
    }

    [Fact]
    public void MU_6_robot_slot_0_punches_and_stuns_a_close_player()
    {
        Arena a = Duel("Necromancer", "Musketeer", 0, 1.5f);
        // With the agent off, the robot stays 1.5 from the player, inside punch reach.
        Robot(2).GetComponent<NavMeshAgent>().enabled = false;
        a.Run(2f);
        Assert.True(a.Logged("Robot2: Punch") && a.Logged("stunned"), Log(a));
        a.NoErrors();
    }

    [Fact]
    public void MU_6_robot_slot_1_reloads_by_hand_with_the_extra_rounds()
    {
        Arena a = Duel("Necromancer", "Musketeer", 1, 9);
        a.Run(4.1f);
        // 9 rounds and no automatic Reload entry show the slot-1 robot reloads by hand.
        Assert.True(a.Logged("Robot2: ManualReload") && !a.Logged("Robot2: Reload"), Log(a));
        Assert.Equal(9, Ammo(Robot(2)));
    }

    [Fact]
    public void MU_6_robot_slot_2_bursts_its_rounds_at_the_player()
    {
        Arena a = Duel("Necromancer", "Musketeer", 2, 9);
        a.Run(3f);
        // Exactly five Burst entries and a loss of over 30 must both hold.
        Assert.Equal(5, a.Log.Count(l => l.Contains("Robot2: Burst")));
        Assert.True(Match.Health(a.Player) < 70, Log(a));
        a.NoErrors();
    }

    // the rules these jobs rest on

    [Fact]
    public void Dispatch_turns_only_the_casters_live_balls_or_sends_a_new_one_from_the_first()
    {
        Arena a = new Arena("Necromancer", "Warrior");
        Still(2, 15, 15);
        Arena.Place(a.Player, 0, 0, 0, -1);
        // Two balls belong to the player, one to the robot, and one is the player's but marked
        // expired. All fly along +z.
        GameObject first = Ball(a, "Player1", -6, 4), second = Ball(a, "Player1", -3, 4), other = Ball(a, "Robot2", 3, 4), expired = Ball(a, "Player1", 6, 4);
        Arena.Set(expired.GetComponent<DarkBall>(), "isExpired", true);
        // The player faces -z and dispatches toward (0, -8).
        DragSkill(a, 0, 0, -8);
        a.Run(0.4f);
        // Whether a fifth ball was sent or the first ball turned, both count: if one was sent, the
        // first keeps flying +z, and otherwise it must have turned.
        bool sent = Clones("DarkBall").Length == 5;
        Assert.Equal(sent, first.transform.forward.z > 0);
        // The second player ball must turn toward -z. The robot's ball and the expired one keep
        // their +z heading.
        Assert.True(second.transform.forward.z < 0 && other.transform.forward == Vector3.forward && expired.transform.forward == Vector3.forward, Log(a));
        Vector3 toPoint = new Vector3(0, 1, -8) - second.transform.position;
        // The second ball's heading, flattened onto the ground, must point at (0, 1, -8) within 1
        // degree.
        Assert.True(Vector3.Angle(second.transform.forward, new Vector3(toPoint.x, 0, toPoint.z)) < 1);
        ParticleSystem.Particle[] p = new ParticleSystem.Particle[1];
        second.GetComponent<ParticleSystem>().GetParticles(p);
        // The second ball's first particle must lie within 4 of the origin of its particle space.
        Assert.True(p[0].position.magnitude < 4);
    }

    [Fact]
    public void Dispatch_without_a_live_ball_of_the_caster_sends_nothing()
    {
        Arena a = new Arena("Necromancer", "Warrior");
        Still(2, 15, 15);
        GameObject other = Ball(a, "Robot2", 3, 4);
        DragSkill(a, 0, 0, -8);
        a.Run(0.4f);
        Assert.True(a.Logged("Player1: Dispatch"), Log(a));
        // The robot's ball is the only ball, so nothing new appears, and it keeps its +z heading.
        Assert.Equal(new[] { other }, Clones("DarkBall"));
        Assert.Equal(Vector3.forward, other.transform.forward);
    }

    [Fact]
    public void Dark_ball_passes_its_owner_stops_at_the_first_body_and_credits_the_kill()
    {
        Arena a = new Arena("Necromancer", "Warrior", "Warrior");
        GameObject near = Still(2, 0, 4), far = Still(3, 0, 7);
        near.GetComponent<AIHealth>().TakeDamage(95);
        Arena.Place(a.Player, 0, 0, 0, 1);
        // The ball starts at (0, -3) and flies +z through the player at the origin. It must pass
        // the player, kill the 5-health robot at z = 4 and leave the one at z = 7 untouched.
        Ball(a, "Player1", 0, -3);
        a.Run(1.5f);
        Assert.True(Match.Health(a.Player) == 100 && near.GetComponent<AIHealth>().CheckDead() && Match.Health(far) == 100, Log(a));
        Assert.Equal(1, Arena.Field<int>(a.Player.GetComponent<PlayerScore>(), "kills"));
    }

    [Fact]
    public void Dark_trap_hurts_and_curses_all_but_its_owner_in_reach_until_it_ends()
    {
        Arena a = new Arena("Necromancer", "Warrior", "Warrior", "Warrior");
        GameObject left = Still(2, -1.5f, 2.5f), right = Still(3, 1.5f, 2.5f), outside = Still(4, 0, 6);
        // The right robot is left at 5 health, so the trap's first hit kills it. A dead robot must
        // not carry the curse.
        right.GetComponent<AIHealth>().TakeDamage(95);
        Arena.Place(a.Player, 0, 0, 0, 1);
        a.Run(2f);
        DragSkill(a, 1, 0, 2.5f);
        a.Run(1.2f);
        // At 1.2 s the left robot must be at 95 and cursed. The robot at (0, 6) and the player on
        // the trap stay untouched.
        Assert.True(Match.Health(left) == 95 && left.GetComponent<AIEffect>().CheckCurse(), Log(a));
        Assert.True(right.GetComponent<AIHealth>().CheckDead() && !right.GetComponent<AIEffect>().CheckCurse(), Log(a));
        Assert.True(Match.Health(outside) == 100 && Match.Health(a.Player) == 100 && !a.Player.GetComponent<PlayerEffect>().CheckCurse(), Log(a));
        Assert.Equal(1, Arena.Field<int>(a.Player.GetComponent<PlayerScore>(), "kills"));
        a.Run(5f);
        Assert.Empty(Clones("DarkTrap"));
        // After 5 s more the trap is gone, and the left robot has lost 50 in all.
        Assert.Equal(50, Match.Health(left));
    }

    [Fact]
    public void Dark_trap_of_a_necromancer_who_has_left_still_kills_and_goes_on_hurting()
    {
        Arena a = new Arena("Necromancer", "Warrior", "Warrior");
        GameObject left = Still(2, -1.5f, 2.5f), right = Still(3, 1.5f, 2.5f);
        left.GetComponent<AIHealth>().TakeDamage(95);
        Arena.Place(a.Player, 0, 0, 0, 1);
        a.Run(2f);
        DragSkill(a, 1, 0, 2.5f);
        a.Run(0.9f);
        // The caster is destroyed 0.9 s after the cast. Its trap must still kill the 5-health
        // robot and take 15 from the other by 1.5 s later, with no errors.
        Object.Destroy(a.Player);
        a.Run(1.5f);
        Assert.True(left.GetComponent<AIHealth>().CheckDead(), Log(a));
        Assert.Equal(85, Match.Health(right));
        a.NoErrors();
    }

    [Fact]
    public void Empty_musket_does_not_fire_and_the_reload_drops_the_waiting_shot_and_adds_the_extra_rounds_in_slot_1()
    {
        Arena a = new Arena("Musketeer", "Warrior");
        GameObject robot = Still(2, 0, 8);
        Arena.Place(a.Player, 0, 0, 0, 8);
        // With the magazine at 0, the touch fires nothing. The reload in slot 1 must reach 9.
        Arena.Set(a.Player.GetComponent<MusketeerReload>(), "ammo", 0);
        a.Match.Slot(1);
        a.Match.Touch(robot.transform.position);
        a.Run(3f);
        Assert.True(!a.Logged("Player1: Attack") && a.Logged("Player1: Reload") && Match.Health(robot) == 100, Log(a));
        Assert.Equal(9, Ammo(a.Player));
    }

    [Fact]
    public void Burst_fires_max_burst_rounds_without_using_the_magazine()
    {
        Arena a = new Arena("Musketeer", "Warrior");
        GameObject robot = Still(2, 0, 8);
        Arena.Place(a.Player, 0, 0, 0, 8);
        a.Run(8f);
        DragSkill(a, 2, 0, 4);
        a.Run(3f);
        Assert.Equal(5, a.Log.Count(l => l.Contains("Player1: Burst")));
        // Five Burst entries and a 40-point loss, with the magazine still at 6, show the burst
        // does not draw on rounds.
        Assert.True(Match.Health(robot) == 60 && Ammo(a.Player) == 6, Log(a));
    }

    [Fact]
    public void Punch_stuns_only_inside_its_cone_and_reach()
    {
        Arena a = new Arena("Musketeer", "Warrior", "Warrior", "Warrior");
        // Facing +z from the origin, the robot at (0, 1.5) is in the cone. The one at (0, -1.5) is
        // behind, and the one at (0.5, 3), about 3.04 away, is beyond reach.
        GameObject front = Still(2, 0, 1.5f), behind = Still(3, 0, -1.5f), beyond = Still(4, 0.5f, 3f);
        Arena.Place(a.Player, 0, 0, 0, 1);
        DragSkill(a, 0, 0, 3);
        a.Run(0.5f);
        Assert.True(front.GetComponent<AIEffect>().CheckStun() && !behind.GetComponent<AIEffect>().CheckStun() && !beyond.GetComponent<AIEffect>().CheckStun(), Log(a));
    }
}
