// The Gargoyle (player and robot), the Joker and the Orge (robots): one test per job of JOBS.md §16-18, then the
// rules these jobs rest on.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

public class GargoyleJokerOrgeTests
{
    /// <summary>
    /// Holds "objectName:clipName" for each sound played, with an empty clip name when the clip is
    /// null. The tests check hit sounds and skill sounds against it.
    /// </summary>
    readonly List<string> sounds = new List<string>();

    public GargoyleJokerOrgeTests()
    {
        // The hook is a static field on AudioSource, reassigned here. xUnit builds a new instance
        // for every test, so each test records into its own empty list.
        AudioSource.played = (s, c) => sounds.Add(s.gameObject.name + ":" + (c == null ? "" : c.name));
    }

    /// <summary>
    /// Robot2 is the first robot an Arena builds and Robot3 the second, as the three-argument
    /// arenas below show.
    /// </summary>
    static GameObject Robot(int i)
    {
        return Arena.Find("Robot" + i);
    }

    static AIBehavior Behavior(GameObject robot)
    {
        return robot.GetComponent<AIMotion>().GetAIBehavior();
    }

    // a robot that stands still and notices nobody
    static void Still(GameObject robot)
    {
        robot.GetComponent<AIMotion>().enabled = false;
        robot.GetComponent<NavMeshAgent>().enabled = false;
        robot.GetComponent<Animator>().SetBool("IsMoving", false);
        foreach (Transform t in robot.transform)
        {
            // Only direct children are searched, so a trigger sphere nested deeper would stay on.
            if (t.GetComponent<SphereCollider>() != null && t.GetComponent<SphereCollider>().isTrigger)
            {
                t.gameObject.SetActive(false);
            }
        }
    }

    // the robot's skill slot, and the skill cast at every check (or never)
    static void Slot<T>(GameObject robot, int slot, int probability) where T : Component
    {
        robot.GetComponent<AISkill>().skillSlot = slot;
        // The probability is written into a field found by its name, so renaming
        // castSkillProbability in T breaks these helpers when they run, not when they compile.
        Arena.Set(robot.GetComponent<T>(), "castSkillProbability", probability);
    }

    // runs frame by frame until the condition holds (at most `seconds`)
    static bool Until(Arena a, float seconds, Func<bool> done)
    {
        // The step limit is seconds / fixedDeltaTime: with a 0.02 s step, 2 s allows 100 steps.
        // The loop stops early once done() holds, and done() is checked once more on return so a
        // condition met on the last step still counts.
        for (int i = 0; i < seconds / Time.fixedDeltaTime && !done(); ++i)
        {
            a.Match.Step();
        }
        return done();
    }

    static GameObject Clone(Vector3 at, string owner)
    {
        // Spawns a clone directly, without a joker's skill. Its owner is set before
        // NetworkServer.Spawn, so it is spawned already belonging to the named robot.
        GameObject clone = UnityEngine.Object.Instantiate(JokerPrefabs.JokerDuplication(), at, Quaternion.identity);
        clone.GetComponent<JokerDuplication>().SetOwner(owner);
        NetworkServer.Spawn(clone);
        return clone;
    }

    // an arena with the player at the centre facing +z and a robot `distance` ahead facing it
    static Arena Facing(string player, string robot, float distance, bool still)
    {
        // With still true the robot is frozen first. It is then placed at (0,distance), facing the
        // player at the origin.
        Arena a = new Arena(player, robot);
        if (still)
        {
            Still(Robot(2));
        }
        Arena.Place(a.Player, 0, 0, 0, 5);
        Arena.Place(Robot(2), 0, distance, 0, 0);
        return a;
    }

    // ---- Gargoyle, player (GA-1 to GA-4)

    [Fact]
    public void GA_1_player_claw_hurts_the_robot_and_expires_the_clone_in_front()
    {
        // The clone at (1.2,0,1.2) is in front of the player, near the robot. Tapping the robot's
        // spot claws it from 100 to 80, the robot sounds a hit, and the clone must be marked
        // expired.
        Arena a = Facing("Gargoyle", "Joker", 2, true);
        GameObject clone = Clone(new Vector3(1.2f, 0, 1.2f), "Robot2");
        a.Match.Touch(new Vector3(0, 0, 2));
        a.Run(1);
        Assert.True(a.Logged("Player1: Attack"));
        Assert.Equal(80, Match.Health(Robot(2)));
        Assert.Contains("Robot2:hitSound", sounds);
        Assert.True(clone.GetComponent<JokerDuplication>().GetExpired());
        a.NoErrors();
    }

    [Fact]
    public void GA_2_player_turns_to_stone_when_idle_and_hurt_and_shrugs_off_hits()
    {
        Arena a = Facing("Gargoyle", "Orge", 2, true);
        // At 70 health the player must not turn to stone within the first 2.5 s idle, but must
        // within the next 1.5 s, so the delay lies between 2.5 and 4 s. A robot attack on the
        // stone then has to leave health between 70 and 80 and play cureHitSound.
        a.Player.GetComponent<PlayerHealth>().TakeDamage(30);
        Assert.False(Until(a, 2.5f, () => Arena.In(a.Player, "Cure")));
        Assert.True(Until(a, 1.5f, () => Arena.In(a.Player, "Cure")));
        Robot(2).GetComponent<Animator>().SetTrigger("IsAttacking");
        a.Run(1);
        Assert.InRange(Match.Health(a.Player), 70, 80);
        Assert.Contains("Player1:cureHitSound", sounds);
        a.NoErrors();
    }

    [Fact]
    public void GA_2_player_manual_cure_at_once_heals_in_stone_and_stands_up_when_healed()
    {
        // Holding slot 0 (the cure, as on the robot below) for 0.6 s turns the player to stone at
        // once, without the idle wait. It stays stone until health is back at 100, then returns to
        // Idle within 3.5 s.
        Arena a = Facing("Gargoyle", "Orge", 8, true);
        a.Player.GetComponent<PlayerHealth>().TakeDamage(30);
        a.Hold(0, 0.6f);
        a.Run(0.1f);
        Assert.True(Arena.In(a.Player, "Cure"));
        Assert.True(Until(a, 3.5f, () => Arena.In(a.Player, "Idle")));
        Assert.Equal(100, Match.Health(a.Player));
        a.NoErrors();
    }

    [Fact]
    public void GA_3_player_dives_onto_the_dragged_target()
    {
        // Slot 1 is the dive. Press on the player, drag to the robot at (0,0,8), then release. The
        // player must be in Fly within 1 s, above y=1 0.3 s later, and the DiveAttack takes the
        // robot from 100 to 70.
        Arena a = Facing("Gargoyle", "Orge", 8, true);
        a.Match.Slot(1);
        a.Match.Press(Vector3.zero);
        a.Match.Drag(new Vector3(0, 0, 8));
        a.Match.Release();
        Assert.True(Until(a, 1, () => Arena.In(a.Player, "Fly")));
        a.Run(0.3f);
        Assert.True(a.Player.transform.position.y > 1);
        Assert.True(Until(a, 3, () => Match.Health(Robot(2)) < 100));
        Assert.True(a.Logged("Player1: DiveAttack"));
        Assert.Equal(70, Match.Health(Robot(2)));
        Assert.Contains("Robot2:hitSound", sounds);
        a.NoErrors();
    }

    [Fact]
    public void GA_4_player_evolves_for_a_while()
    {
        Arena a = Facing("Gargoyle", "Orge", 2, true);
        GargoyleEvolve evolve = a.Player.GetComponent<GargoyleEvolve>();
        a.Run(6);
        a.Hold(2, 0.6f);
        a.Run(0.1f);
        Assert.True(evolve.CheckEvolve());
        Assert.Contains("Player1:gargoyleEvolveSound", sounds);
        // Either armour is allowed, so the type is read back after the cast. The Evolve theory
        // below gives the robot's hit: type 1 makes it 10 (100 to 90), type 2 makes it 40 (100 to
        // 60). After 8 more seconds the evolve must have ended.
        int type = Arena.Field<int>(evolve, "evolveType");
        Robot(2).GetComponent<Animator>().SetTrigger("IsAttacking");
        a.Run(1);
        Assert.Equal(type == 1 ? 90 : 60, Match.Health(a.Player));
        a.Run(8);
        Assert.False(evolve.CheckEvolve());
        a.NoErrors();
    }

    // ---- Gargoyle, robot (GA-5)

    [Fact]
    public void GA_5_robot_spots_chases_and_claws_the_player()
    {
        Arena a = Facing("Warrior", "Gargoyle", 10, false);
        // With the cure chance at 0 the robot only fights. From 10 units away it must walk in and
        // claw the player from 100 to 80 within 4 s, and be in Attack.
        Slot<AIGargoyleCure>(Robot(2), 0, 0);
        Assert.True(Until(a, 4, () => Match.Health(a.Player) < 100));
        Assert.Equal(AIBehavior.Attack, Behavior(Robot(2)));
        Assert.True(a.Logged("Robot2: Attack"));
        Assert.Equal(80, Match.Health(a.Player));
        a.NoErrors();
    }

    [Fact]
    public void GA_5_robot_cures_when_hurt_and_stands_up_when_full()
    {
        Arena a = Facing("Warrior", "Gargoyle", 10, false);
        GameObject g = Robot(2);
        // At chance 10 the robot cures once hurt. After 30 damage it must be in Cure, with Cast
        // behaviour, within 3 s. AddHealth(30) brings it back to full, and it must leave Cure
        // within 1.5 s.
        Slot<AIGargoyleCure>(g, 0, 10);
        g.GetComponent<AIHealth>().TakeDamage(30);
        Assert.True(Until(a, 3, () => Arena.In(g, "Cure")));
        Assert.Equal(AIBehavior.Cast, Behavior(g));
        Assert.True(g.GetComponent<AIGargoyleCure>().CheckCure());
        g.GetComponent<AIHealth>().AddHealth(30);
        Assert.True(Until(a, 1.5f, () => !Arena.In(g, "Cure")));
        Assert.NotEqual(AIBehavior.Cast, Behavior(g));
        a.NoErrors();
    }

    [Fact]
    public void GA_5_robot_dives_onto_a_distant_target_and_the_victim_sounds_hit()
    {
        // From 11.5 units the robot dives. Its NavMeshAgent must be off one step into the flight.
        // The landing takes the player from 100 to 70, only the victim sounds hitSound, and the
        // robot returns to Attack.
        Arena a = Facing("Warrior", "Gargoyle", 11.5f, false);
        Slot<AIGargoyleDiveAttack>(Robot(2), 1, 10);
        Assert.True(Until(a, 2, () => Arena.In(Robot(2), "Fly")));
        a.Match.Step();
        Assert.False(Robot(2).GetComponent<NavMeshAgent>().enabled);
        Assert.True(Until(a, 3, () => Match.Health(a.Player) < 100));
        Assert.Equal(70, Match.Health(a.Player));
        Assert.Contains("Player1:hitSound", sounds);
        Assert.DoesNotContain("Robot2:hitSound", sounds);
        Assert.Equal(AIBehavior.Attack, Behavior(Robot(2)));
        a.NoErrors();
    }

    [Fact]
    public void GA_5_robot_evolves_and_flees_a_magic_class_in_physical_armour()
    {
        // The Joker's teleport chance is 0, so it stays at (0,8), ahead of the gargoyle at the
        // origin; the player waits far off at (-18,-18). The gargoyle must evolve with type 1,
        // which flees a Joker, within 2 s. It must then flee within 0.5 s and return to Attack
        // within 9 s with its evolve over.
        Arena a = new Arena("Warrior", "Gargoyle", "Joker");
        GameObject g = Robot(2);
        Slot<AIGargoyleEvolve>(g, 2, 10);
        Slot<AIJokerTeleport>(Robot(3), 1, 0);
        Arena.Place(a.Player, -18, -18, 0, 0);
        Arena.Place(g, 0, 0, 0, 10);
        Arena.Place(Robot(3), 0, 8, 0, 0);
        Assert.True(Until(a, 2, () => g.GetComponent<AIGargoyleEvolve>().CheckEvolve()));
        Assert.Equal(1, Arena.Field<int>(g.GetComponent<AIGargoyleEvolve>(), "evolveType"));
        Still(Robot(3));
        Assert.True(Until(a, 0.5f, () => Behavior(g) == AIBehavior.Flee));
        Assert.True(Until(a, 9, () => Behavior(g) == AIBehavior.Attack));
        Assert.False(g.GetComponent<AIGargoyleEvolve>().CheckEvolve());
        a.NoErrors();
    }

    // ---- Joker (JO-1 to JO-4)

    [Fact]
    public void JO_1_joker_shoots_bounce_balls_at_its_target_and_flees_when_it_comes_close()
    {
        Arena a = Facing("Gargoyle", "Joker", 6, false);
        Slot<AIJokerDuplicate>(Robot(2), 0, 0);
        // The bounce ball takes the player from 100 to 85. Placing the player 2 units in front of
        // the joker must then make it flee within 0.5 s.
        Assert.True(Until(a, 2, () => Match.Health(a.Player) < 100));
        Assert.True(a.Logged("BounceBall(Clone) appears"));
        Assert.Equal(85, Match.Health(a.Player));
        Arena.Place(a.Player, Robot(2).transform.position.x, Robot(2).transform.position.z - 2, 0, 0);
        Assert.True(Until(a, 0.5f, () => Behavior(Robot(2)) == AIBehavior.Flee));
        a.NoErrors();
    }

    [Fact]
    public void JO_1_a_bounce_ball_is_a_magic_hit_that_armour_against_physical_hits_doubles()
    {
        Arena a = Facing("Gargoyle", "Joker", 6, false);
        Slot<AIJokerDuplicate>(Robot(2), 0, 0);
        // Armour type 1 resists physical hits, so it doubles this magic hit: 15 becomes 30,
        // leaving 70.
        Arena.Set(a.Player.GetComponent<GargoyleEvolve>(), "evolveType", 1);
        Assert.True(Until(a, 2, () => Match.Health(a.Player) < 100));
        Assert.Equal(70, Match.Health(a.Player));
    }

    [Fact]
    public void JO_2_joker_leaves_a_clone_of_its_colour_that_throws_with_it_then_fades()
    {
        Arena a = Facing("Gargoyle", "Joker", 6, false);
        Slot<AIJokerDuplicate>(Robot(2), 0, 10);
        // A clone is named after its owner plus "JokerDuplication" and an index, here 0. It must
        // copy its joker's colour, log its own Attack, expire within 10 s, and be gone 1.1 s after
        // expiring.
        Assert.True(Until(a, 3, () => Arena.Find("Robot2JokerDuplication0") != null));
        JokerDuplication clone = Arena.Find("Robot2JokerDuplication0").GetComponent<JokerDuplication>();
        Assert.Equal("Robot2", clone.GetOwner());
        Assert.Equal(Robot(2).GetComponent<AISetup>().GetAIColor(), clone.bodyMeshRenderer.material.color);
        Assert.True(Until(a, 2, () => a.Logged("Robot2JokerDuplication0: Attack")));
        Assert.True(Until(a, 10, () => clone.GetExpired()));
        a.Run(1.1f);
        Assert.Null(Arena.Find("Robot2JokerDuplication0"));
        a.NoErrors();
    }

    [Fact]
    public void JO_3_joker_teleports_away_from_its_target()
    {
        Arena a = Facing("Gargoyle", "Joker", 6, false);
        Slot<AIJokerTeleport>(Robot(2), 1, 10);
        float jump = 0;
        Vector3 last = Robot(2).transform.position;
        // Tracks the largest move made in one step. Walking moves far less than a unit per step,
        // so the first jump over 1 unit is the teleport, and its length must lie between 4 and 7.
        Until(a, 3, () =>
        {
            jump = Mathf.Max(jump, (Robot(2).transform.position - last).magnitude);
            last = Robot(2).transform.position;
            return jump > 1;
        });
        Assert.True(a.Logged("Robot2: Teleport"));
        Assert.InRange(jump, 4, 7);
        Assert.Equal(AIBehavior.Attack, Behavior(Robot(2)));
        a.NoErrors();
    }

    [Fact]
    public void JO_4_joker_drops_a_bomb_on_its_target()
    {
        Arena a = Facing("Gargoyle", "Joker", 9, false);
        // With the child AIJokerDetectAttack switched off, the player's drop from 100 to 75 is put
        // down to the bomb alone.
        Robot(2).transform.Find("AIJokerDetectAttack").gameObject.SetActive(false);
        Slot<AIJokerBombing>(Robot(2), 2, 10);
        Assert.True(Until(a, 2, () => a.Logged("BallBombing(Clone) appears")));
        Assert.True(Until(a, 2, () => Match.Health(a.Player) < 100));
        Assert.Equal(75, Match.Health(a.Player));
        a.NoErrors();
    }

    [Fact]
    public void JO_1_a_bounce_ball_striking_a_wall_off_its_centre_bounces_straight_back()
    {
        Arena a = Facing("Gargoyle", "Joker", 6, true);
        // The ball starts at x=17, z=12, heading +x. Within 1 s its x velocity must turn negative
        // while its z velocity stays within ±0.1, so it comes straight back rather than at an
        // angle.
        GameObject ball = UnityEngine.Object.Instantiate(JokerPrefabs.BounceBall(), new Vector3(17, 0.5f, 12), Quaternion.LookRotation(Vector3.right));
        ball.GetComponent<BounceBall>().SetBounceBallOwner("Robot2");
        NetworkServer.Spawn(ball);
        Assert.True(Until(a, 1, () => ball.GetComponent<Rigidbody>().velocity.x < 0));
        Assert.InRange(ball.GetComponent<Rigidbody>().velocity.z, -0.1f, 0.1f);
        a.NoErrors();
    }

    // ---- Orge (OR-1 to OR-4)

    [Fact]
    public void OR_1_orge_spots_and_chases_into_reach()
    {
        Arena a = Facing("Warrior", "Orge", 11, false);
        Slot<AIOrgeAvatar>(Robot(2), 0, 0);
        // With the Avatar chance at 0, the Orge must lock onto the player from 11 units within 4 s
        // and be in Attack.
        Assert.True(Until(a, 4, () => Arena.Field<bool>(Robot(2).GetComponent<AIOrgeAttack>(), "isTargetLocked")));
        Assert.Equal(AIBehavior.Attack, Behavior(Robot(2)));
        a.NoErrors();
    }

    [Theory]
    [InlineData(1, 0, "Attack", 20)]
    [InlineData(0, 10, "Clobber", 35)]
    [InlineData(2, 10, "Hit", 10)]
    public void OR_2_orge_strikes_by_its_mode(int slot, int probability, string state, int damage)
    {
        // Each row picks a slot and a chance for both Avatar and Midget, and the Slinger is kept
        // at 0. Slot 1 at chance 0 is a plain 20-point Attack, slot 0 at chance 10 a 35-point
        // Clobber, and slot 2 at chance 10 a 10-point Hit. Health is read once the state is
        // logged, and the next drop must equal the row's damage exactly.
        Arena a = Facing("Warrior", "Orge", 4, false);
        Slot<AIOrgeSlinger>(Robot(2), slot, 0);
        Arena.Set(Robot(2).GetComponent<AIOrgeAvatar>(), "castSkillProbability", probability);
        Arena.Set(Robot(2).GetComponent<AIOrgeMidget>(), "castSkillProbability", probability);
        Assert.True(Until(a, 4, () => a.Logged("Robot2: " + state)));
        int health = Match.Health(a.Player);
        Assert.True(Until(a, 0.5f, () => Match.Health(a.Player) < health));
        Assert.Equal(health - damage, Match.Health(a.Player));
        a.NoErrors();
    }

    [Fact]
    public void OR_3_orge_slinger_throws_stones_from_afar()
    {
        Arena a = Facing("Huntress", "Orge", 7, false);
        // With its agent off the Orge stays 7 units away. EndsWith lets the Sling line carry a
        // prefix. The stone costs 15 health and plays orgeSlingSound.
        Robot(2).GetComponent<NavMeshAgent>().enabled = false;
        Slot<AIOrgeSlinger>(Robot(2), 1, 10);
        Assert.True(Until(a, 4, () => a.Log.Any(l => l.EndsWith("Robot2: Sling"))));
        int health = Match.Health(a.Player);
        Assert.True(Until(a, 1, () => Match.Health(a.Player) < health));
        Assert.True(a.Logged("Sling(Clone) appears"));
        Assert.Equal(health - 15, Match.Health(a.Player));
        Assert.Contains("Robot2:orgeSlingSound", sounds);
        a.NoErrors();
    }

    [Fact]
    public void OR_3_a_stone_whose_slinger_has_left_still_kills()
    {
        Arena a = Facing("Huntress", "Orge", 7, false);
        Robot(2).GetComponent<NavMeshAgent>().enabled = false;
        Slot<AIOrgeSlinger>(Robot(2), 1, 10);
        // After 90 damage the player has 10 left, so one 15-point stone kills. The slinger is
        // destroyed while the stone is in flight.
        a.Player.GetComponent<PlayerHealth>().TakeDamage(90);
        Assert.True(Until(a, 4, () => a.Logged("Sling(Clone) appears")));
        UnityEngine.Object.Destroy(Robot(2));
        Assert.True(Until(a, 1, () => a.Player.GetComponent<PlayerEffect>().CheckDead()));
        a.NoErrors();
    }

    [Fact]
    public void OR_4_orge_casts_a_mode_that_wears_off()
    {
        Arena a = Facing("Warrior", "Orge", 4, false);
        AIOrgeMidget midget = Robot(2).GetComponent<AIOrgeMidget>();
        Slot<AIOrgeMidget>(Robot(2), 2, 10);
        // Midgeting must shrink the Orge to 0.6 on x and set IsMidget. Within 8.1 s it must wear
        // off and the scale return to one.
        Assert.True(Until(a, 3, () => midget.CheckMidgeting()));
        Assert.Equal(0.6f, Robot(2).transform.localScale.x, 3);
        Assert.True(Robot(2).GetComponent<Animator>().GetBool("IsMidget"));
        Assert.True(Until(a, 8.1f, () => !midget.CheckMidgeting()));
        Assert.Equal(Vector3.one, Robot(2).transform.localScale);
        a.NoErrors();
    }

    // ---- the rules these jobs rest on

    [Fact]
    public void Cure_guards_only_an_unstunned_stone_and_a_roar_breaks_it()
    {
        Arena a = Facing("Gargoyle", "Gargoyle", 8, true);
        GargoyleCure cure = a.Player.GetComponent<GargoyleCure>();
        a.Player.GetComponent<PlayerHealth>().TakeDamage(30);
        a.Hold(0, 0.6f);
        a.Run(0.1f);
        // A stun must end the cure at once. After the 1 s stun is over, LoseCureServer ends the
        // stone, and the player is Idle 0.1 s later.
        Assert.True(cure.CheckCure());
        a.Player.GetComponent<PlayerEffect>().SetStun(1);
        Assert.False(cure.CheckCure());
        a.Run(1.1f);
        cure.LoseCureServer();
        a.Run(0.1f);
        Assert.True(Arena.In(a.Player, "Idle"));
        a.NoErrors();
    }

    [Fact]
    public void Robot_cure_ends_on_a_roar_and_the_robot_patrols()
    {
        Arena a = Facing("Warrior", "Gargoyle", 10, false);
        GameObject g = Robot(2);
        Slot<AIGargoyleCure>(g, 0, 10);
        g.GetComponent<AIHealth>().TakeDamage(30);
        Assert.True(Until(a, 3, () => Arena.In(g, "Cure")));
        // LoseCure must switch the robot to Patrol at once, and the Cure state must be left by the
        // next 0.1 s.
        g.GetComponent<AIGargoyleCure>().LoseCure();
        Assert.Equal(AIBehavior.Patrol, Behavior(g));
        a.Run(0.1f);
        Assert.False(Arena.In(g, "Cure"));
        a.NoErrors();
    }

    [Theory]
    [InlineData(0, true, 20)]
    [InlineData(1, true, 10)]
    [InlineData(1, false, 40)]
    [InlineData(2, true, 40)]
    [InlineData(2, false, 10)]
    public void Evolve_halves_the_kind_its_armour_resists_and_doubles_the_other(int type, bool physical, int damage)
    {
        // A hit of 20: type 0 leaves a physical hit at 20, type 1 halves physical to 10 and
        // doubles magic to 40, and type 2 does the reverse. The player and robot components must
        // agree.
        Arena a = new Arena("Gargoyle", "Gargoyle");
        Arena.Set(a.Player.GetComponent<GargoyleEvolve>(), "evolveType", type);
        Arena.Set(Robot(2).GetComponent<AIGargoyleEvolve>(), "evolveType", type);
        Assert.Equal(damage, a.Player.GetComponent<GargoyleEvolve>().CheckGetEvolveDamage(physical, 20));
        Assert.Equal(damage, Robot(2).GetComponent<AIGargoyleEvolve>().CheckGetEvolveDamage(physical, 20));
    }

    [Theory]
    [InlineData(1, "Joker", true)]
    [InlineData(1, "Orge", false)]
    [InlineData(2, "Joker", false)]
    [InlineData(2, "Orge", true)]
    [InlineData(0, "Joker", false)]
    public void Evolved_robot_flees_the_kind_its_armour_does_not_resist(int type, string target, bool flee)
    {
        // The target is set straight into targetSpot. Type 1 must flee a Joker but not an Orge,
        // type 2 the reverse, and type 0 must not flee a Joker.
        Arena a = new Arena("Warrior", "Gargoyle", target);
        AIGargoyleEvolve evolve = Robot(2).GetComponent<AIGargoyleEvolve>();
        Arena.Set(evolve, "targetSpot", Robot(3));
        Arena.Set(evolve, "evolveType", type);
        Assert.Equal(flee, evolve.CheckEvolveFlee());
    }

    [Fact]
    public void Player_dive_without_anyone_below_lands_and_stands_up()
    {
        Arena a = Facing("Gargoyle", "Orge", 8, true);
        a.Match.Slot(1);
        a.Match.Press(Vector3.zero);
        a.Match.Drag(new Vector3(0, 0, 8));
        a.Match.Release();
        Assert.True(Until(a, 1, () => Arena.In(a.Player, "Fly")));
        // Once the player is flying, the robot is moved to (15,15) so nobody is below. Land must
        // be logged without DiveAttack, and after 1 s the player is Idle, its capsule is not a
        // trigger, and y is below 0.1.
        Arena.Place(Robot(2), 15, 15, 0, 0);
        Assert.True(Until(a, 3, () => a.Logged("Player1: Land")));
        a.Run(1);
        Assert.False(a.Logged("Player1: DiveAttack"));
        Assert.True(Arena.In(a.Player, "Idle"));
        Assert.False(a.Player.GetComponent<CapsuleCollider>().isTrigger);
        Assert.True(a.Player.transform.position.y < 0.1f);
        a.NoErrors();
    }

    [Fact]
    public void Robot_dive_without_anyone_below_lands_and_goes_back_to_the_attack()
    {
        Arena a = Facing("Warrior", "Gargoyle", 11.5f, false);
        Slot<AIGargoyleDiveAttack>(Robot(2), 1, 10);
        Assert.True(Until(a, 2, () => Arena.In(Robot(2), "Fly")));
        // With the player moved to (-15,-15), the robot lands while still in Cast. Within 0.6 s it
        // must be back in Attack with its agent on and no DiveAttack logged.
        Arena.Place(a.Player, -15, -15, 0, 0);
        Assert.True(Until(a, 3, () => a.Logged("Robot2: Land")));
        Assert.Equal(AIBehavior.Cast, Behavior(Robot(2)));
        a.Run(0.6f);
        Assert.False(a.Logged("Robot2: DiveAttack"));
        Assert.Equal(AIBehavior.Attack, Behavior(Robot(2)));
        Assert.True(Robot(2).GetComponent<NavMeshAgent>().enabled);
        a.NoErrors();
    }

    [Fact]
    public void Clones_take_their_own_jokers_colour_and_only_a_near_clone_copies()
    {
        Arena a = new Arena("Gargoyle", "Joker", "Joker");
        // The two jokers stand at (-3,6) and (3,6), both duplicating at chance 10. Each clone must
        // take its own joker's colour. Robot3's clone is then moved to (15,15), far from the
        // player, and must not attack within 1.5 s while Robot2's does.
        Arena.Place(a.Player, 0, 0, 0, 5);
        Arena.Place(Robot(2), -3, 6, 0, 0);
        Arena.Place(Robot(3), 3, 6, 0, 0);
        Slot<AIJokerDuplicate>(Robot(2), 0, 10);
        Slot<AIJokerDuplicate>(Robot(3), 0, 10);
        Assert.True(Until(a, 3, () => Arena.Find("Robot3JokerDuplication0") != null && Arena.Find("Robot2JokerDuplication0") != null));
        foreach (int i in new[] { 2, 3 })
        {
            Assert.Equal(Robot(i).GetComponent<AISetup>().GetAIColor(), Arena.Find("Robot" + i + "JokerDuplication0").GetComponent<JokerDuplication>().bodyMeshRenderer.material.color);
        }
        Arena.Place(Arena.Find("Robot3JokerDuplication0"), 15, 15, 0, 0);
        a.Run(1.5f);
        Assert.True(a.Logged("Robot2JokerDuplication0: Attack"));
        Assert.False(a.Logged("Robot3JokerDuplication0: Attack"));
        a.NoErrors();
    }

    [Fact]
    public void A_joker_ignores_its_own_clone_but_another_joker_attacks_it()
    {
        Arena a = new Arena("Gargoyle", "Joker", "Joker");
        // Both jokers are frozen, then forced to spot the clone owned by Robot2. Its owner must
        // stay in Patrol while Robot3 turns to Attack.
        Still(Robot(2));
        Still(Robot(3));
        GameObject clone = Clone(new Vector3(5, 0, 5), "Robot2");
        foreach (int i in new[] { 2, 3 })
        {
            Arena.Set(Robot(i).GetComponent<AIJokerAttack>(), "monsterSpotProbability", 10);
            Robot(i).GetComponent<AIJokerAttack>().SetSpot(clone);
        }
        Assert.Equal(AIBehavior.Patrol, Behavior(Robot(2)));
        Assert.Equal(AIBehavior.Attack, Behavior(Robot(3)));
        a.NoErrors();
    }

    [Fact]
    public void Orge_giant_locks_on_from_farther_and_the_slinger_leaves_melee_alone()
    {
        // At 3 units the plain Orge must not lock on, but after the OrgeAvatar message it must.
        // After AvatarOver and OrgeSlinger, a melee attack call must leave it Idle.
        Arena a = Facing("Warrior", "Orge", 3, true);
        GameObject o = Robot(2);
        AIOrgeAttack attack = o.GetComponent<AIOrgeAttack>();
        Slot<AIOrgeAvatar>(o, 0, 0);
        attack.SetSpot(a.Player);
        attack.SetAttack(a.Player);
        a.Run(0.1f);
        Assert.False(Arena.Field<bool>(attack, "isTargetLocked"));
        Engine.Send(o, "OrgeAvatar", null);
        attack.SetAttack(a.Player);
        a.Run(0.1f);
        Assert.True(Arena.Field<bool>(attack, "isTargetLocked"));
        Engine.Send(o, "AvatarOver", null);
        Engine.Send(o, "OrgeSlinger", null);
        a.Run(1);
        attack.SetAttack(a.Player);
        a.Run(0.1f);
        Assert.True(Arena.In(o, "Idle"));
        a.NoErrors();
    }
}
