// The Huntress with her plant, wolf and bear guards, and the Archer with Arrow and VenomousArrow: one test per job
// (WG-*, PG-*, HU-*, AR-*), then the rules these jobs rest on: a guard's hit count, lifetime and owner, a summon's
// slot, an arrow's hit angle and its stop at a shield, venom ticking on the distance moved.
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

public class HuntressArcherTests
{
    // a robot that stands still at a point and spots no one: a target
    static GameObject Dummy(string name, float x, float z)
    {
        GameObject robot = Arena.Find(name);
        // Disabling the agent and AIMotion leaves the robot where Arena.Place puts it, so hit
        // positions and arrow flight times in the tests can be worked out from fixed coordinates.
        robot.GetComponent<NavMeshAgent>().enabled = false;
        robot.GetComponent<AIMotion>().enabled = false;
        // Children whose names end in "Spot" are deactivated; per this helper's own comment, that
        // is what stops the dummy from spotting anyone.
        for (int i = 0; i < robot.transform.childCount; ++i)
        {
            if (robot.transform.GetChild(i).name.EndsWith("Spot"))
            {
                robot.transform.GetChild(i).gameObject.SetActive(false);
            }
        }
        Arena.Place(robot, x, z, -12, -12);
        return robot;
    }

    // a robot that acts on its own, with the skill slot a test needs, at a point
    static GameObject Robot(string name, int slot, float x, float z)
    {
        GameObject robot = Arena.Find(name);
        // The slot is set before the robot is placed and run, so the skill components read the
        // chosen slot; HU_6_7_8 picks slots 0, 1 and 2 this way.
        robot.GetComponent<AISkill>().skillSlot = slot;
        Arena.Place(robot, x, z, -12, -12);
        return robot;
    }

    // a guard that stands still at a point
    static GameObject Still(GameObject guard, float x, float z)
    {
        // Without the agent the guard would walk back toward its owner or a target, and arrows
        // fired at its fixed coordinates would miss.
        guard.GetComponent<NavMeshAgent>().enabled = false;
        Arena.Place(guard, x, z, -12, -12);
        return guard;
    }

    static string Owner(GameObject guard)
    {
        // Each ?. yields null when that guard component is missing, so ?? falls through to the
        // next kind, in the order plant, wolf, bear; BearGuard is the last resort and is
        // dereferenced without a check.
        return guard.GetComponent<PlantGuard>()?.GetOwner() ?? guard.GetComponent<WolfGuard>()?.GetOwner() ?? guard.GetComponent<BearGuard>().GetOwner();
    }

    static int Kills(GameObject go)
    {
        // The private "kills" field is read by name through Arena.Field, so renaming it in
        // PlayerScore breaks this helper.
        return Arena.Field<int>(go.GetComponent<PlayerScore>(), "kills");
    }

    // the player's skills are ready (they share one cooldown)
    static void Ready(Arena a)
    {
        // The cast to Component lets ?? choose between two unrelated controller types; a Huntress
        // has no ArcherController and an Archer no HuntressController.
        Component c = (Component)a.Player.GetComponent<HuntressController>() ?? a.Player.GetComponent<ArcherController>();
        // Writing this one field is enough because the skills share it.
        Arena.Set(c, "skillTimer", 100f);
    }

    // presses on the player and keeps it pressed: the hold skill of the slot (the Huntress's summons)
    static GameObject Summon(Arena a, int slot, string guard)
    {
        Ready(a);
        // The slot must be chosen before the press, since the press starts the skill of whichever
        // slot is active.
        a.Match.Slot(slot);
        a.Match.Press(a.Player.transform.position);
        // Holding for a full second makes the input a hold rather than a tap, which is what starts
        // a summon.
        a.Run(1);
        a.Match.Release();
        // The 0.2 s after release gives the guard time to be spawned before it is looked up.
        a.Run(0.2f);
        // Last picks the newest guard when an earlier one of the same kind is alive, as in WG_5
        // where the second call must return "Player1WolfGuard1"; it throws if no guard appeared.
        return Engine.Live().Last(g => g.name.StartsWith("Player1" + guard));
    }

    // presses on the player, drags toward a point and releases: the drag skill of the slot (the Archer's shots)
    static void Shot(Arena a, int slot, float x, float z)
    {
        Ready(a);
        a.Match.Slot(slot);
        Vector3 p = a.Player.transform.position;
        a.Match.Press(p);
        // Only the direction to the target matters: the drag is always 3 units long. For a player
        // at p and target (-6, -12), the finger ends 3 units from p along that line, however far
        // the robot is.
        a.Match.Drag(p + (new Vector3(x, 0, z) - p).normalized * 3);
        a.Match.Release();
        // Running 1.5 s lets every arrow of the shot fly and land before the tests check health
        // and logs.
        a.Run(1.5f);
    }

    // spawns an arrow prefab flying from a point along a direction, head first (as the shooters do) or tail first
    static GameObject Fire(GameObject prefab, Vector3 from, Vector3 dir, bool headFirst, string owner = "Player1")
    {
        // LookRotation(dir) * right is the horizontal vector 90° to the right of dir. For dir =
        // (1, 0, 0) this gives (0, 0, -1).
        Vector3 right = Quaternion.LookRotation(dir) * Vector3.right;
        // Facing the arrow along that right-hand vector puts its local -x axis along dir, so head
        // first means local -x leads. Facing along -right puts local +x in front instead, which is
        // tail first.
        GameObject arrow = Object.Instantiate(prefab, from, Quaternion.LookRotation(headFirst ? right : -right));
        if (arrow.GetComponent<Arrow>() != null)
        {
            arrow.GetComponent<Arrow>().SetOwner(owner);
        }
        else
        {
            arrow.GetComponent<VenomousArrow>().SetOwner(owner);
        }
        // At speed 20 an arrow fired from x = -8 reaches a robot at x = -4 in 0.2 s, well inside
        // the 0.5 s most tests run afterwards.
        arrow.GetComponent<Rigidbody>().velocity = dir.normalized * 20;
        // Spawning comes after owner and velocity are set, so the networked arrow starts out with
        // both.
        NetworkServer.Spawn(arrow);
        return arrow;
    }

    static GameObject ArrowPrefab(Arena a)
    {
        // The arrow prefab comes from the player's HuntressAttack, so it only works in matches
        // where the player is a Huntress.
        return a.Player.GetComponent<HuntressAttack>().arrowInstance;
    }

    // a guard pressed against the player's character: its drag then, and a second later
    static float[] Pushed(Arena a, GameObject guard)
    {
        // Putting the guard 0.8 units in +z from the player makes the two bodies touch.
        Arena.Place(guard, a.Player.transform.position.x, a.Player.transform.position.z + 0.8f, 0, 0);
        // One step registers the contact before the drag is read.
        a.Match.Step();
        float pressed = guard.GetComponent<Rigidbody>().drag;
        a.Run(1.2f);
        // The tests expect drag 50 while pressed and 0.5 once the contact has been gone for 1.2 s.
        return new[] { pressed, guard.GetComponent<Rigidbody>().drag };
    }

    [Fact]
    public void WG_1_a_wolf_dies_when_its_life_runs_out()
    {
        Arena a = new Arena("Huntress", "Warrior");
        Dummy("Robot2", 12, 12);
        WolfGuard wolf = Summon(a, 1, "WolfGuard").GetComponent<WolfGuard>();
        // Together with the 1.2 s inside Summon, the wolf must still be alive 14 s after Summon
        // returns and expired by 15 s.
        a.Run(14);
        Assert.False(wolf.GetExpired());
        a.Run(1);
        Assert.True(wolf.GetExpired());
        Assert.True(a.Logged("Player1WolfGuard0: Die"));
        // After the "Die" log the object lingers for up to 2 s before it is destroyed.
        a.Run(2);
        Assert.Null(Arena.Find("Player1WolfGuard0"));
        a.NoErrors();
    }

    [Fact]
    public void WG_2_the_wolf_follows_its_owner_until_a_target_comes_near()
    {
        Arena a = new Arena("Huntress", "Warrior");
        GameObject robot = Dummy("Robot2", 12, 12);
        WolfGuard wolf = Summon(a, 1, "WolfGuard").GetComponent<WolfGuard>();
        // playerSpot holds whatever the wolf follows; right after the summon this is its owner.
        Assert.Same(a.Player, Arena.Field<GameObject>(wolf, "playerSpot"));
        // The robot is moved close enough to be taken as a target. Within 1.5 s the wolf must
        // switch playerSpot to it and close to within 2 units.
        Arena.Place(robot, -12, -4, -12, -12);
        a.Run(1.5f);
        Assert.Same(robot, Arena.Field<GameObject>(wolf, "playerSpot"));
        Assert.InRange(Vector3.Distance(wolf.transform.position, robot.transform.position), 0, 2);
    }

    [Fact]
    public void WG_3_the_wolf_bites_its_target_and_the_kill_goes_to_its_owner()
    {
        Arena a = new Arena("Huntress", "Warrior");
        GameObject robot = Dummy("Robot2", -8, -12);
        // 95 damage leaves the dummy 5 health, so one 10-point bite (see the cone test) is enough
        // to kill it.
        robot.GetComponent<AIHealth>().TakeDamage(95);
        Summon(a, 1, "WolfGuard");
        a.Run(2);
        Assert.True(a.Logged("Player1WolfGuard0: Attack"));
        Assert.True(robot.GetComponent<AIEffect>().CheckDead());
        // The kill is counted in the owner's PlayerScore, not the wolf's.
        Assert.Equal(1, Kills(a.Player));
        a.NoErrors();
    }

    [Fact]
    public void WG_3_a_wolf_whose_owner_has_left_still_kills()
    {
        Arena a = new Arena("Huntress", "Warrior");
        GameObject robot = Dummy("Robot2", -8, -12);
        robot.GetComponent<AIHealth>().TakeDamage(95);
        Summon(a, 1, "WolfGuard");
        a.Run(0.3f);
        // The owner is destroyed 0.3 s in, while the wolf is still on its way. The bite and kill
        // must still happen without logged errors.
        Object.Destroy(a.Player);
        a.Run(2);
        Assert.True(a.Logged("Player1WolfGuard0: Attack"));
        Assert.True(robot.GetComponent<AIEffect>().CheckDead());
        a.NoErrors();
    }

    [Fact]
    public void WG_4_a_player_pressing_on_the_wolf_holds_it_in_place()
    {
        Arena a = new Arena("Huntress", "Warrior");
        Dummy("Robot2", 12, 12);
        // Drag is 50 while the player presses on the guard and falls back to 0.5 after the contact
        // ends.
        Assert.Equal(new[] { 50f, 0.5f }, Pushed(a, Summon(a, 1, "WolfGuard")));
    }

    [Fact]
    public void WG_4_a_player_walking_into_its_wolf_does_not_move_it()
    {
        Arena a = new Arena("Huntress", "Warrior");
        Dummy("Robot2", 12, 12);
        GameObject wolf = Summon(a, 1, "WolfGuard");
        Vector3 at = wolf.transform.position;
        // The pressed point lies 5 units beyond the wolf on the line from the player, so the
        // player walks straight through it for a second; the wolf may shift by at most 0.2.
        a.Match.Press(at + (at - a.Player.transform.position).normalized * 5);
        a.Run(1);
        a.Match.Release();
        Assert.InRange(Vector3.Distance(wolf.transform.position, at), 0, 0.2f);
    }

    [Fact]
    public void WG_5_each_wolf_is_named_after_its_owner_and_its_order()
    {
        Arena a = new Arena("Huntress", "Warrior");
        Dummy("Robot2", 12, 12);
        Assert.Equal("Player1WolfGuard0", Summon(a, 1, "WolfGuard").name);
        // The index counts the guards of one kind summoned by one owner, so the second wolf gets
        // suffix 1.
        Assert.Equal("Player1WolfGuard1", Summon(a, 1, "WolfGuard").name);
        Assert.Equal("Player1", Arena.Find("Player1WolfGuard1").GetComponent<WolfGuard>().GetOwner());
    }

    [Fact]
    public void PG_1_a_plant_is_named_after_its_owner_and_dies_when_its_life_runs_out()
    {
        Arena a = new Arena("Huntress", "Warrior");
        Dummy("Robot2", 12, 12);
        PlantGuard plant = Summon(a, 0, "PlantGuard").GetComponent<PlantGuard>();
        Assert.Equal("Player1PlantGuard0", plant.name);
        Assert.Equal("Player1", plant.GetOwner());
        // 15 s after Summon returns the plant has expired, which is the same span as the wolf's
        // life in WG_1.
        a.Run(15);
        Assert.True(plant.GetExpired());
        Assert.True(a.Logged("Player1PlantGuard0: Die"));
    }

    [Fact]
    public void PG_2_the_plant_takes_the_nearer_target_and_drops_one_that_leaves()
    {
        Arena a = new Arena("Huntress", "Warrior", "Warrior");
        GameObject far = Dummy("Robot2", -12, -7), near = Dummy("Robot3", -9, -12);
        PlantGuard plant = Summon(a, 0, "PlantGuard").GetComponent<PlantGuard>();
        // Both dummies are within reach; the plant must pick the nearer one, (-9, -12), over (-12,
        // -7).
        a.Run(0.2f);
        Assert.Same(near, Arena.Field<GameObject>(plant, "playerSpot"));
        // Once the near robot is sent to the far corner, the plant must drop it within 0.2 s and
        // take the remaining one.
        Arena.Place(near, 12, 12, 0, 0);
        a.Run(0.2f);
        Assert.Same(far, Arena.Field<GameObject>(plant, "playerSpot"));
    }

    [Fact]
    public void PG_3_the_plant_hits_its_target_but_never_its_owner()
    {
        Arena a = new Arena("Huntress", "Warrior");
        GameObject robot = Dummy("Robot2", -10, -12);
        Summon(a, 0, "PlantGuard");
        a.Run(0.5f);
        Assert.True(a.Logged("Player1PlantGuard0: Attack"));
        // A plant hit costs 10 health (100 to 90), while its owner, standing nearby, keeps 100.
        Assert.Equal(90, Match.Health(robot));
        Assert.Equal(100, Match.Health(a.Player));
    }

    [Fact]
    public void PG_4_a_player_pressing_on_the_plant_holds_it_in_place()
    {
        Arena a = new Arena("Huntress", "Warrior");
        Dummy("Robot2", 12, 12);
        Assert.Equal(new[] { 50f, 0.5f }, Pushed(a, Summon(a, 0, "PlantGuard")));
    }

    [Fact]
    public void HU_1_player_normal_attack_shoots_an_arrow_into_the_touched_robot()
    {
        Arena a = new Arena("Huntress", "Warrior");
        GameObject robot = Dummy("Robot2", -6, -8);
        a.Match.Touch(new Vector3(-6, 0, -8));
        a.Run(1);
        Assert.True(a.Logged("Player1: Attack"));
        Assert.True(a.Logged("Arrow(Clone) appears"));
        // One arrow costs 15 health, from 100 to 85.
        Assert.Equal(85, Match.Health(robot));
        a.NoErrors();
    }

    [Theory]
    [InlineData(0, "PlantGuard")]
    [InlineData(1, "WolfGuard")]
    [InlineData(2, "BearGuard")]
    public void HU_2_3_4_player_hold_summons_the_guard_of_the_slot(int slot, string guard)
    {
        Arena a = new Arena("Huntress", "Warrior");
        Dummy("Robot2", 12, 12);
        GameObject go = Summon(a, slot, guard);
        Assert.Equal("Player1" + guard + "0", go.name);
        // The log names the summon without the "Guard" suffix; for BearGuard it expects "Player1:
        // SummonBear".
        Assert.True(a.Logged("Player1: Summon" + guard.Replace("Guard", "")));
        // Guards carry the "Monster" tag.
        Assert.Equal("Monster", go.tag);
        a.NoErrors();
    }

    [Fact]
    public void HU_5_robot_spots_chases_and_shoots_the_player()
    {
        Arena a = new Arena("Huntress", "Huntress");
        GameObject robot = Robot("Robot2", 0, -4, -4);
        // With no chance to cast its skill, the robot's only damage is its normal attack, so the
        // health check measures arrows alone.
        robot.GetComponent<AIHuntressSummonPlant>().castSkillProbability = 0;
        a.Run(0.5f);
        Assert.Equal(AIBehavior.Attack, robot.GetComponent<AIMotion>().GetAIBehavior());
        a.Run(2);
        Assert.InRange(Vector3.Distance(robot.transform.position, a.Player.transform.position), 0, 10.5f);
        Assert.True(a.Logged("Robot2: Attack"));
        // Health of 85 or below means at least one 15-point arrow landed in the 2.5 s.
        Assert.InRange(Match.Health(a.Player), 0, 85);
        a.NoErrors();
    }

    [Fact]
    public void HU_5_robot_flees_a_player_that_comes_too_near()
    {
        Arena a = new Arena("Huntress", "Huntress");
        GameObject robot = Robot("Robot2", 0, -5, -5);
        robot.GetComponent<AIHuntressSummonPlant>().castSkillProbability = 0;
        a.Run(0.5f);
        // The player is moved to (-7, -7), about 2.8 units from the robot at (-5, -5), which must
        // set off Flee within 0.2 s.
        Arena.Place(a.Player, -7, -7, 0, 0);
        a.Run(0.2f);
        Assert.Equal(AIBehavior.Flee, robot.GetComponent<AIMotion>().GetAIBehavior());
        a.Run(1.5f);
        // After fleeing to between 4 and 10 units, the robot must return to Attack.
        Assert.InRange(Vector3.Distance(robot.transform.position, a.Player.transform.position), 4, 10);
        Assert.Equal(AIBehavior.Attack, robot.GetComponent<AIMotion>().GetAIBehavior());
    }

    [Theory]
    [InlineData("Huntress")]
    [InlineData("Archer")]
    public void HU_5_AR_6_robot_chases_a_locked_player_that_steps_out_of_its_attack_sphere(string character)
    {
        Arena a = new Arena("Huntress", character);
        GameObject robot = Robot("Robot2", 0, -4, -4);
        if (character == "Huntress")
        {
            robot.GetComponent<AIHuntressSummonPlant>().castSkillProbability = 0;
        }
        else
        {
            robot.GetComponent<AIArcherMultiAttack>().castSkillProbability = 0;
        }
        a.Run(2);
        // The player is moved 11 units from the robot along the current line between them, just
        // beyond the 10.5 that the final check allows, so only a chase can pass the test.
        Vector3 away = (a.Player.transform.position - robot.transform.position).normalized * 11;
        Arena.Place(a.Player, robot.transform.position.x + away.x, robot.transform.position.z + away.z, 0, 0);
        a.Run(2);
        Assert.InRange(Vector3.Distance(robot.transform.position, a.Player.transform.position), 0, 10.5f);
    }

    [Theory]
    [InlineData(0, "PlantGuard")]
    [InlineData(1, "WolfGuard")]
    [InlineData(2, "BearGuard")]
    public void HU_6_7_8_robot_summons_the_guard_of_its_slot(int slot, string guard)
    {
        Arena a = new Arena("Huntress", "Huntress");
        Robot("Robot2", slot, -4, -4);
        // Summoning depends on the robot's own decision, so the test steps up to 300 frames and
        // stops as soon as the guard exists.
        for (int i = 0; i < 300 && Arena.Find("Robot2" + guard + "0") == null; ++i)
        {
            a.Match.Step();
        }
        Assert.True(a.Logged("Robot2: Summon" + guard.Replace("Guard", "")));
        // A guard summoned by a robot is named after the robot and owned by it, just as the
        // player's guards are.
        Assert.Equal("Robot2", Owner(Arena.Find("Robot2" + guard + "0")));
        a.NoErrors();
    }

    [Fact]
    public void AR_1_player_multi_shot_fires_one_arrow_per_shoot_point()
    {
        Arena a = new Arena("Archer", "Warrior");
        GameObject robot = Dummy("Robot2", -6, -12);
        Shot(a, 0, -6, -12);
        Assert.True(a.Logged("Player1: MultiAttack"));
        // All three arrows are logged, but the robot loses only 15, one arrow's worth, so only one
        // of them strikes it.
        Assert.Equal(3, a.Log.Count(l => l.Contains("Arrow(Clone) appears")));
        Assert.Equal(85, Match.Health(robot));
        a.NoErrors();
    }

    [Fact]
    public void AR_2_player_venomous_shot_poisons_the_robot()
    {
        Arena a = new Arena("Archer", "Warrior");
        GameObject robot = Dummy("Robot2", -6, -12);
        Shot(a, 2, -6, -12);
        Assert.True(a.Logged("VenomousArrow(Clone) appears"));
        // Venom does no immediate damage: the robot stays at 100 and is logged as venomous.
        Assert.True(a.Logged("Robot2: 100 health, venomous"));
        a.NoErrors();
    }

    [Fact]
    public void AR_3_player_dead_aim_strikes_the_first_thing_on_its_line()
    {
        Arena a = new Arena("Archer", "Warrior", "Warrior");
        // Both dummies lie on z = -12, at x = -6 and x = 0. The shot is aimed at the first, and
        // the second must come out untouched.
        GameObject near = Dummy("Robot2", -6, -12), far = Dummy("Robot3", 0, -12);
        Shot(a, 1, -6, -12);
        Assert.True(a.Logged("Player1: DeadAim"));
        // A dead aim costs 40 health, from 100 to 60.
        Assert.Equal(60, Match.Health(near));
        Assert.Equal(100, Match.Health(far));
        a.NoErrors();
    }

    [Fact]
    public void AR_4_an_arrow_hurts_a_robot_expires_a_guard_and_falls_off_anything_else()
    {
        Arena a = new Arena("Huntress", "Warrior");
        GameObject robot = Dummy("Robot2", -4, -12);
        // The wolf is pinned at (0, -4) so that the arrow from (3, 1, -4) flying left meets it.
        GameObject wolf = Still(Summon(a, 1, "WolfGuard"), 0, -4);
        GameObject hit = Fire(ArrowPrefab(a), new Vector3(-8, 1, -12), Vector3.right, true);
        GameObject guard = Fire(ArrowPrefab(a), new Vector3(3, 1, -4), Vector3.left, true);
        // This arrow starts at (17, 1, 0) and flies on in +x, away from every robot and guard.
        GameObject wall = Fire(ArrowPrefab(a), new Vector3(17, 1, 0), Vector3.right, true);
        a.Run(0.5f);
        Assert.Equal(85, Match.Health(robot));
        // Comparing with null works here because UnityEngine.Object overloads == to report a
        // destroyed object as null, so both arrows must have been destroyed on impact.
        Assert.True(hit == null && guard == null);
        Assert.True(wolf.GetComponent<WolfGuard>().GetExpired());
        // The arrow that struck neither a robot nor a guard has gravity turned on, so it falls
        // instead of vanishing.
        Assert.True(wall.GetComponent<Rigidbody>().useGravity);
        a.NoErrors();
    }

    [Fact]
    public void AR_5_a_venomous_arrow_poisons_instead_of_hurting()
    {
        Arena a = new Arena("Archer", "Warrior");
        GameObject robot = Dummy("Robot2", -4, -12);
        GameObject arrow = Fire(a.Player.GetComponent<ArcherVenomousAttack>().venomousArrowInstance, new Vector3(-8, 1, -12), Vector3.right, true);
        a.Run(0.5f);
        Assert.True(arrow == null);
        // The isVenomous flag is read by name from AIEffect, and health must stay at 100: the
        // arrow poisons without direct damage.
        Assert.True(Arena.Field<bool>(robot.GetComponent<AIEffect>(), "isVenomous"));
        Assert.Equal(100, Match.Health(robot));
    }

    [Fact]
    public void AR_6_robot_spots_chases_and_shoots_the_player()
    {
        Arena a = new Arena("Huntress", "Archer");
        GameObject robot = Robot("Robot2", 0, -4, -4);
        robot.GetComponent<AIArcherMultiAttack>().castSkillProbability = 0;
        a.Run(0.5f);
        Assert.Equal(AIBehavior.Attack, robot.GetComponent<AIMotion>().GetAIBehavior());
        a.Run(2);
        Assert.InRange(Vector3.Distance(robot.transform.position, a.Player.transform.position), 0, 10.5f);
        Assert.True(a.Logged("Robot2: Attack"));
        Assert.InRange(Match.Health(a.Player), 0, 85);
        a.NoErrors();
    }

    [Theory]
    [InlineData(0, "MultiAttack")]
    [InlineData(1, "DeadAim")]
    [InlineData(2, "VenomousAttack")]
    public void AR_6_robot_casts_the_skill_of_its_slot_on_the_player(int slot, string skill)
    {
        Arena a = new Arena("Huntress", "Archer");
        Robot("Robot2", slot, -4, -6);
        a.Run(5);
        Assert.True(a.Logged("Robot2: " + skill));
        // Health of 70 or below after 5 s means the skill of the chosen slot has landed for at
        // least 30 damage in total.
        Assert.InRange(Match.Health(a.Player), 0, 70);
        a.NoErrors();
    }

    [Fact]
    public void AR_6_robot_flees_a_player_that_comes_too_near()
    {
        Arena a = new Arena("Huntress", "Archer");
        GameObject robot = Robot("Robot2", 0, -5, -5);
        robot.GetComponent<AIArcherMultiAttack>().castSkillProbability = 0;
        a.Run(0.5f);
        Arena.Place(a.Player, -7, -7, 0, 0);
        a.Run(0.2f);
        Assert.Equal(AIBehavior.Flee, robot.GetComponent<AIMotion>().GetAIBehavior());
        a.Run(1.5f);
        Assert.InRange(Vector3.Distance(robot.transform.position, a.Player.transform.position), 4, 10);
        Assert.Equal(AIBehavior.Attack, robot.GetComponent<AIMotion>().GetAIBehavior());
    }

    // rules: a guard's hit count, lifetime and owner

    [Theory]
    [InlineData(0, "PlantGuard", 1)]
    [InlineData(1, "WolfGuard", 1)]
    [InlineData(2, "BearGuard", 2)]
    public void An_arrow_takes_one_hit_of_a_guard_a_plant_or_wolf_has_one_a_bear_two(int slot, string name, int hits)
    {
        Arena a = new Arena("Huntress", "Warrior");
        Dummy("Robot2", 12, 12);
        // The guard is pinned at (0, -4). Each arrow from (3, 1, -4) flying left covers the 3
        // units in 0.15 s, inside each 0.3 s run.
        Still(Summon(a, slot, name), 0, -4);
        for (int i = 1; i <= hits; ++i)
        {
            Fire(ArrowPrefab(a), new Vector3(3, 1, -4), Vector3.left, true);
            a.Run(0.3f);
            // "Die" must be logged after the last hit and not before, so a bear survives its first
            // arrow.
            Assert.Equal(i == hits, a.Logged("Player1" + name + "0: Die"));
        }
    }

    [Fact]
    public void A_dead_aim_and_a_venomous_arrow_take_one_hit_of_a_bear_as_an_arrow_does()
    {
        // The opponent is a Huntress robot only so that its AIHuntressSummonBear provides the bear
        // prefab.
        Arena a = new Arena("Archer", "Huntress");
        Dummy("Robot2", 12, 12);
        BearGuard[] bears = new BearGuard[2];
        for (int i = 0; i < 2; ++i)
        {
            // The two bears stand at (-6, -12) and (-6, -4), one in the dead aim's path and one in
            // the venomous arrow's.
            bears[i] = Object.Instantiate(Arena.Find("Robot2").GetComponent<AIHuntressSummonBear>().bearInstance, new Vector3(-6, 0, -12 + i * 8), Quaternion.identity).GetComponent<BearGuard>();
            bears[i].SetOwner("Robot2");
            Still(bears[i].gameObject, -6, -12 + i * 8);
            NetworkServer.Spawn(bears[i].gameObject);
        }
        Shot(a, 1, -6, -12);
        Fire(a.Player.GetComponent<ArcherVenomousAttack>().venomousArrowInstance, new Vector3(-9, 1, -4), Vector3.right, true);
        a.Run(0.3f);
        // expireCount of 1 on each bear shows that each projectile used up exactly one of a bear's
        // two hits.
        Assert.Equal(1, Arena.Field<int>(bears[0], "expireCount"));
        Assert.Equal(1, Arena.Field<int>(bears[1], "expireCount"));
    }

    [Fact]
    public void A_robot_dead_aim_takes_one_hit_of_a_bear_too()
    {
        Arena a = new Arena("Huntress", "Archer");
        // The bear is parked at (15, 15), out of the way, while the robot's dead aim gets going.
        GameObject bear = Still(Summon(a, 2, "BearGuard"), 15, 15);
        // The raised castSkillProbability makes the slot-1 robot cast its dead aim, which the loop
        // waits for for up to 250 steps.
        Robot("Robot2", 1, -4, -12).GetComponent<AIArcherDeadAim>().castSkillProbability = 10;
        for (int i = 0; i < 250 && !a.Logged("Robot2: DeadAim"); ++i)
        {
            a.Match.Step();
        }
        // Once the cast is logged, the bear is moved to (-8, -12), next to the robot at (-4, -12),
        // and gets one second to be struck.
        Still(bear, -8, -12);
        a.Run(1);
        Assert.Equal(1, Arena.Field<int>(bear.GetComponent<BearGuard>(), "expireCount"));
    }

    [Fact]
    public void A_bear_dies_when_its_life_runs_out_though_it_takes_two_hits()
    {
        Arena a = new Arena("Huntress", "Warrior");
        Dummy("Robot2", 12, 12);
        BearGuard bear = Summon(a, 2, "BearGuard").GetComponent<BearGuard>();
        // A bear lives longer than a plant or a wolf: still alive 19.5 s after Summon returns,
        // expired by 20 s.
        a.Run(19.5f);
        Assert.False(bear.GetExpired());
        a.Run(0.5f);
        Assert.True(bear.GetExpired());
    }

    [Fact]
    public void A_guard_bites_the_target_in_its_cone_but_never_its_owner()
    {
        Arena a = new Arena("Huntress", "Warrior");
        GameObject robot = Dummy("Robot2", 0, 1);
        GameObject wolf = Summon(a, 1, "WolfGuard");
        // With the agent off, Place keeps the wolf at the origin with the robot at (0, 1) in its
        // cone.
        wolf.GetComponent<NavMeshAgent>().enabled = false;
        Arena.Place(wolf, 0, 0, 0, 1);
        Arena.Place(a.Player, 1, 1, 0, 0);
        // The wolf is aimed at its own owner, at (1, 1). The test then checks that no CheckLock
        // repeat was scheduled for that target.
        wolf.GetComponent<WolfGuard>().SetAttack(a.Player);
        Assert.False(wolf.GetComponent<WolfGuard>().IsInvoking("CheckLock"));
        // Sending the hit message directly runs one bite: the robot in the cone loses 10, and the
        // owner, though it is the target, loses nothing.
        wolf.SendMessage("WolfGuardHit");
        Assert.Equal(90, Match.Health(robot));
        Assert.Equal(100, Match.Health(a.Player));
    }

    [Fact]
    public void The_wolf_goes_back_to_its_owner_when_its_target_is_too_far_from_the_owner()
    {
        Arena a = new Arena("Huntress", "Warrior");
        GameObject robot = Dummy("Robot2", -12, -4);
        WolfGuard wolf = Summon(a, 1, "WolfGuard").GetComponent<WolfGuard>();
        a.Run(0.5f);
        Assert.Same(robot, Arena.Field<GameObject>(wolf, "playerSpot"));
        // Moving the robot from (-12, -4) to (-12, 0) takes it farther from the owner, and within
        // 0.6 s the wolf must return to following its owner.
        Arena.Place(robot, -12, 0, 0, 0);
        a.Run(0.6f);
        Assert.Same(a.Player, Arena.Field<GameObject>(wolf, "playerSpot"));
    }

    [Fact]
    public void The_wolf_leaves_a_werewolf_alone()
    {
        Arena a = new Arena("Huntress", "Warrior");
        GameObject robot = Dummy("Robot2", -12, -6);
        // Only the animator controller's name is changed, to "Werewolf", and that alone keeps the
        // wolf from taking or biting this robot.
        robot.GetComponent<Animator>().runtimeAnimatorController.name = "Werewolf";
        WolfGuard wolf = Summon(a, 1, "WolfGuard").GetComponent<WolfGuard>();
        a.Run(1);
        Assert.Same(a.Player, Arena.Field<GameObject>(wolf, "playerSpot"));
        Assert.Equal(100, Match.Health(robot));
    }

    [Fact]
    public void A_robot_ignores_its_own_guard_but_may_go_for_another_huntress_guard()
    {
        Arena a = new Arena("Huntress", "Huntress");
        GameObject robot = Robot("Robot2", 0, 12, 12);
        // This wolf is made from the robot's own prefab and owned by "Robot2", so it counts as the
        // robot's own guard.
        GameObject mine = Object.Instantiate(robot.GetComponent<AIHuntressSummonWolf>().wolfInstance, new Vector3(12, 0, 10), Quaternion.identity);
        mine.GetComponent<WolfGuard>().SetOwner("Robot2");
        NetworkServer.Spawn(mine);
        GameObject theirs = Summon(a, 1, "WolfGuard");
        AIMotion motion = robot.GetComponent<AIMotion>();
        for (int i = 0; i < 20; ++i)
        {
            // Twenty calls with its own wolf must leave the robot on Patrol.
            robot.GetComponent<AIHuntressAttack>().SetSpot(mine);
        }
        Assert.Equal(AIBehavior.Patrol, motion.GetAIBehavior());
        // The loop stops as soon as the behaviour leaves Patrol, giving the player's wolf up to 20
        // chances to draw an attack.
        for (int i = 0; i < 20 && motion.GetAIBehavior() == AIBehavior.Patrol; ++i)
        {
            robot.GetComponent<AIHuntressAttack>().SetSpot(theirs);
        }
        Assert.Equal(AIBehavior.Attack, motion.GetAIBehavior());
    }

    // rules: a summon's slot

    [Fact]
    public void A_robot_summon_checker_stops_itself_when_the_slot_is_not_its_own()
    {
        Arena a = new Arena("Huntress", "Huntress");
        // The robot's slot is Plant, so the wolf checker started below does not match it.
        GameObject robot = Robot("Robot2", (int)AISkillSlot.Plant, 12, 12);
        AIHuntressSummonWolf wolf = robot.GetComponent<AIHuntressSummonWolf>();
        wolf.CheckCastSummonWolf();
        // Right after the call the checker is scheduled to repeat; within 1.1 s it must have
        // cancelled itself without summoning.
        Assert.True(wolf.IsInvoking("CheckSummonWolf"));
        a.Run(1.1f);
        Assert.False(wolf.IsInvoking("CheckSummonWolf"));
        Assert.False(a.Logged("Robot2: SummonWolf"));
    }

    // rules: an arrow's hit angle, its stop at a shield, venom ticking on the distance moved

    [Fact]
    public void An_arrow_hits_from_any_side_at_first_then_only_head_first()
    {
        Arena a = new Arena("Huntress", "Warrior", "Warrior");
        GameObject close = Dummy("Robot2", -4, -12), far = Dummy("Robot3", -4, -4);
        // Both arrows fly tail first at speed 20. This one starts 1 unit from the robot at x = -4
        // and reaches it in 0.05 s, early enough for a tail-first hit to count.
        Fire(ArrowPrefab(a), new Vector3(-5, 1, -12), Vector3.right, false);
        // This one starts 4 units away and arrives after 0.2 s, when only head-first hits count;
        // it leaves the robot at 100 and falls.
        GameObject late = Fire(ArrowPrefab(a), new Vector3(-8, 1, -4), Vector3.right, false);
        a.Run(0.5f);
        Assert.Equal(85, Match.Health(close));
        Assert.Equal(100, Match.Health(far));
        Assert.True(late.GetComponent<Rigidbody>().useGravity);
    }

    [Fact]
    public void An_arrow_a_warrior_blocks_falls_at_its_shield_without_pushing_it()
    {
        Arena a = new Arena("Warrior", "Archer");
        GameObject robot = Dummy("Robot2", 12, 12);
        // The Warrior player stands at (-12, -12), and the arrow below comes from (-8, 1, -12), on
        // the side of (0, -12), the pair passed with this placement.
        Arena.Place(a.Player, -12, -12, 0, -12);
        // The 1.2 s before firing gives the Warrior time to settle before the arrow arrives.
        a.Run(1.2f);
        Fire(robot.GetComponent<AIArcherAttack>().arrowInstance, new Vector3(-8, 1, -12), Vector3.left, true, "Robot2");
        a.Run(1);
        Assert.Equal(100, Match.Health(a.Player));
        // Both the blocked damage and the player's stillness, within 0.5 units of where it stood,
        // are checked.
        Assert.InRange(Vector3.Distance(a.Player.transform.position, new Vector3(-12, 0, -12)), 0, 0.5f);
    }

    [Fact]
    public void Venom_from_a_venomous_arrow_ticks_on_the_distance_moved_by_a_robot_and_a_player()
    {
        Arena a = new Arena("Archer", "Warrior");
        GameObject robot = Dummy("Robot2", -4, -4);
        // Dummy turned AIMotion off; it is switched back on here, which the venom test needs in
        // order to count the robot's movement.
        robot.GetComponent<AIMotion>().enabled = true;
        GameObject prefab = a.Player.GetComponent<ArcherVenomousAttack>().venomousArrowInstance;
        Fire(prefab, new Vector3(-8, 1, -4), Vector3.right, true);
        // This arrow is owned by "Robot2" and flies in +z from (-12, 1, -16) to poison the player.
        Fire(prefab, new Vector3(-12, 1, -16), Vector3.forward, true, "Robot2");
        a.Run(1);
        Assert.True(a.Logged("Player1: 100 health, venomous"));
        // A move of 0.6 units does no venom damage yet.
        Arena.Place(robot, -4.6f, -4, 0, 0);
        a.Run(0.1f);
        Assert.Equal(100, Match.Health(robot));
        // A further 0.6, 1.2 in total, costs one tick of 3 health (100 to 97).
        Arena.Place(robot, -5.2f, -4, 0, 0);
        a.Run(0.1f);
        Assert.Equal(97, Match.Health(robot));
        a.Match.Press(new Vector3(-12, 0, 0));
        a.Run(0.5f);
        a.Match.Release();
        // Walking for 0.5 s costs the player two ticks, 6 health.
        Assert.Equal(94, Match.Health(a.Player));
    }

    [Fact]
    public void Venom_kills_a_robot_after_the_archer_who_shot_it_has_left()
    {
        Arena a = new Arena("Archer", "Warrior");
        GameObject robot = Dummy("Robot2", -4, -4);
        robot.GetComponent<AIMotion>().enabled = true;
        Fire(a.Player.GetComponent<ArcherVenomousAttack>().venomousArrowInstance, new Vector3(-8, 1, -4), Vector3.right, true);
        a.Run(1);
        // The private health field is set to 1, so the next venom tick is fatal.
        Arena.Set(robot.GetComponent<AIHealth>(), "health", 1);
        Object.Destroy(a.Player);
        a.Match.Step();
        // The 1.2-unit move that caused a tick in the previous test kills the robot here, even
        // though its poisoner is gone.
        Arena.Place(robot, -5.2f, -4, 0, 0);
        a.Run(0.1f);
        Assert.True(robot.GetComponent<AIEffect>().CheckDead());
        a.NoErrors();
    }
}
