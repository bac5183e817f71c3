// The Warrior's and the Werewolf's jobs (JOBS.md §1 and §2), run through the start's lobby and scenes, then the
// rules they rest on: the attack cone, the block and counter angles, what stops a charge, the howl's pull.
using System;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

/// <summary>
/// Each test builds its own Arena through Begin, then places characters with Still or Free. It
/// drives time with Run or Until and gives input with Touch, Swipe or Hold. It then reads health,
/// animator states, log lines or effects. Most tests end with a.NoErrors() on the last arena they
/// built.
/// </summary>
public class WarriorWerewolfTests
{
    // a match after its first frames, the player at the centre facing +z
    static Arena Begin(string player, params string[] robots)
    {
        Arena a = new Arena(player, robots);
        // Place runs after the 0.2 s of frames, so the player ends at the origin facing +z
        // (direction 0, 1) whatever spawn point it was given.
        a.Run(0.2f);
        Arena.Place(a.Player, 0, 0, 0, 1);
        return a;
    }

    static GameObject Robot(int n)
    {
        // Numbering follows the order of Begin's robots list, starting at 2 because the player
        // logs as "Player1". In Begin("Warrior", "Werewolf"), Robot2 is the Werewolf.
        return Arena.Find("Robot" + n);
    }

    // a robot that neither walks nor spots anyone, placed facing the centre
    static GameObject Still(int n, float x, float z)
    {
        GameObject robot = Robot(n);
        robot.GetComponent<NavMeshAgent>().enabled = false;
        // Only the robot's direct children are visited, not deeper descendants.
        foreach (Transform t in robot.transform)
        {
            if (t.name.EndsWith("Spot"))
            {
                t.gameObject.SetActive(false);
            }
        }
        Arena.Place(robot, x, z, 0, 0);
        return robot;
    }

    // a robot left to its own AI loop with the given skill slot, placed facing the centre
    static GameObject Free(int n, int slot, float x, float z)
    {
        GameObject robot = Robot(n);
        // The slot picks the skill the AI loop tries. In these tests, a Warrior uses 0 for charge,
        // 1 for roar and 2 for counter. A Werewolf uses 0 for forward attack, 1 for dodge attack
        // and 2 for howl.
        robot.GetComponent<AISkill>().skillSlot = slot;
        Arena.Place(robot, x, z, 0, 0);
        return robot;
    }

    // a robot's skill checker that casts whenever its gate lets it (no dice)
    static void Sure(Component skill)
    {
        // The field is written by its name as a string, so renaming it breaks this helper at run
        // time, not at compile time.
        Arena.Set(skill, "castSkillProbability", 10);
    }

    static bool Stunned(GameObject go)
    {
        // PlayerEffect is used when present, otherwise AIEffect. An object with neither throws a
        // NullReferenceException.
        return go.GetComponent<PlayerEffect>() != null ? go.GetComponent<PlayerEffect>().CheckStun() : go.GetComponent<AIEffect>().CheckStun();
    }

    static bool Trembling(GameObject go)
    {
        return go.GetComponent<PlayerEffect>() != null ? go.GetComponent<PlayerEffect>().CheckTremble() : go.GetComponent<AIEffect>().CheckTremble();
    }

    // runs frames until the condition holds (true) or the time is up (false)
    static bool Until(Arena a, Func<bool> condition, float seconds)
    {
        // The condition is checked only after each step, so even a condition already true costs
        // one step. Time advances in fixedDeltaTime steps; at 0.02 s per step, a limit of 1 second
        // allows about 50 steps.
        for (float t = 0; t < seconds; t += Time.fixedDeltaTime)
        {
            a.Match.Step();
            if (condition())
            {
                return true;
            }
        }
        return false;
    }

    // typed input: press at a point, drag to another, release (a drag skill of the chosen slot)
    static void Swipe(Arena a, int slot, float toX, float toZ)
    {
        // The slot must be chosen before the press so the drag fires that skill. The press is at
        // the player's own position, so the drag to (toX, toZ) sets the direction from the player.
        a.Match.Slot(slot);
        a.Match.Press(a.Player.transform.position);
        a.Match.Drag(new Vector3(toX, 0, toZ));
        a.Match.Release();
    }

    // the Cultist's fire totem spell (one of the projectiles a Warrior blocks and counters), cast at a target as
    // the fire totem casts it
    static void Spell(GameObject from, GameObject at)
    {
        // d points from shooter to target and aims the spell through LookRotation. The spell
        // starts one unit above the shooter.
        Vector3 d = at.transform.position - from.transform.position;
        GameObject spell = (GameObject)UnityEngine.Object.Instantiate(CultistPrefabs.FireTotemSpell(), from.transform.position + Vector3.up, Quaternion.LookRotation(d));
        // The owner's name is set before NetworkServer.Spawn. For the totem below, the unique name
        // is instead set after spawning.
        spell.GetComponent<FireTotemSpell>().SetOwner(from.name);
        NetworkServer.Spawn(spell);
    }

    // a Cultist's quake totem (a summon) raised for a robot at a point, as the Cultist raises it
    static QuakeTotem Totem(GameObject owner, float x, float z)
    {
        GameObject totem = (GameObject)UnityEngine.Object.Instantiate(CultistPrefabs.QuakeTotem(), new Vector3(x, 0, z), Quaternion.identity);
        totem.GetComponent<QuakeTotem>().SetOwner(owner.name);
        NetworkServer.Spawn(totem);
        // The name is the owner's name plus "QuakeTotem0", e.g. "Robot2QuakeTotem0" for the usual
        // owner.
        totem.GetComponent<QuakeTotem>().SetUniqueName(owner.name + "QuakeTotem0");
        return totem.GetComponent<QuakeTotem>();
    }

    // a Gargoyle's cure on a robot, in its Cure state
    static void Curing(GameObject robot)
    {
        // PreStartClient is called directly on the newly added component, before the animator is
        // put in its Cure state.
        robot.AddComponent<AIGargoyleCure>().PreStartClient();
        robot.GetComponent<Animator>().Play("Cure");
    }

    [Fact]
    public void WA_1_player_normal_attack_hits_the_robot_in_the_cone()
    {
        // The robot stands 2 units ahead and the touch lands at 1.8, inside the cone. One swing
        // takes health from 100 to 80, so 20 per hit.
        Arena a = Begin("Warrior", "Warrior");
        GameObject robot = Still(2, 0, 2);
        a.Match.Touch(new Vector3(0, 0, 1.8f));
        a.Run(0.5f);
        Assert.True(a.Logged("Player1: Attack"));
        Assert.Equal(80, Match.Health(robot));
        a.NoErrors();
    }

    [Fact]
    public void WA_2_player_blocks_a_spell_from_the_front_after_standing_still()
    {
        Arena a = Begin("Warrior", "Warrior");
        GameObject robot = Still(2, 0, 8);
        // Standing still for 1.2 s is what puts the player in its Block state before the spell is
        // cast.
        a.Run(1.2f);
        Assert.True(Arena.In(a.Player, "Block"));
        Spell(robot, a.Player);
        a.Run(1);
        Assert.Equal(100, Match.Health(a.Player));
        a.NoErrors();
    }

    [Fact]
    public void WA_3_player_charge_stuns_the_robot_it_runs_into()
    {
        Arena a = Begin("Warrior", "Warrior");
        GameObject robot = Still(2, 0, 5);
        // The charge is aimed toward z 3 and the robot stands at z 5. The robot is stunned, and
        // the charging player is not, unlike the wall and curing cases below.
        Swipe(a, 0, 0, 3);
        Assert.True(Until(a, () => Stunned(robot), 1));
        Assert.True(a.Logged("Player1: Charge"));
        Assert.False(Stunned(a.Player));
        a.NoErrors();
    }

    [Fact]
    public void WA_4_player_roar_makes_the_robots_in_range_tremble()
    {
        Arena a = Begin("Warrior", "Warrior", "Warrior", "Warrior");
        // near is 4 ahead, side 5 to the left and far 9 ahead. Trembling at 4 and 5 but not at 9
        // puts the roar's reach between 5 and 9. side shows the roar is not limited to the front.
        GameObject near = Still(2, 0, 4), side = Still(3, -5, 0), far = Still(4, 0, 9);
        a.Run(3);
        // Holds slot 1, the roar, for 0.6 s.
        a.Hold(1, 0.6f);
        a.Run(0.5f);
        Assert.True(Trembling(near));
        Assert.True(Trembling(side));
        Assert.False(Trembling(far));
        a.NoErrors();
    }

    [Fact]
    public void WA_5_player_counter_sends_a_spell_back_at_its_shooter()
    {
        Arena a = Begin("Warrior", "Warrior");
        GameObject robot = Still(2, 0, 8);
        a.Run(1);
        Swipe(a, 2, 0, 3);
        Assert.True(Arena.In(a.Player, "Counter"));
        Spell(robot, a.Player);
        a.Run(2);
        Assert.Equal(100, Match.Health(a.Player));
        // The returned spell takes the shooter from 100 to 90. That is the same 10 the spell deals
        // to an unguarded player in the block cases below.
        Assert.Equal(90, Match.Health(robot));
        a.NoErrors();
    }

    [Fact]
    public void WA_6_robot_spots_the_player_and_chases_it()
    {
        Arena a = Begin("Warrior", "Warrior");
        // The robot starts 11 away with its spot children active. Ending below z 8 within 1 s
        // means it moved at least 3 units toward the player.
        GameObject robot = Free(2, 2, 0, 11);
        a.Run(1);
        Assert.Equal(AIBehavior.Attack, robot.GetComponent<AIMotion>().GetAIBehavior());
        Assert.True(robot.transform.position.z < 8);
        a.NoErrors();
    }

    [Fact]
    public void WA_7_robot_melee_hits_the_player_and_scores_the_kill()
    {
        Arena a = Begin("Warrior", "Warrior");
        GameObject robot = Free(2, 2, 0, 2);
        // This leaves the player at 20 health, so one melee hit of 20 is enough to kill.
        a.Player.GetComponent<PlayerHealth>().TakeDamage(80);
        Assert.True(Until(a, () => a.Player.GetComponent<PlayerEffect>().CheckDead(), 2));
        Assert.True(a.Logged("Robot2: Attack"));
        // The kill count is read from the private field by its name.
        Assert.Equal(1, Arena.Field<int>(robot.GetComponent<AIScore>(), "kills"));
        a.NoErrors();
    }

    [Fact]
    public void WA_8_robot_charge_stuns_the_player()
    {
        Arena a = Begin("Warrior", "Warrior");
        Sure(Free(2, 0, 0, 11).GetComponent<AIWarriorCharge>());
        Assert.True(Until(a, () => Stunned(a.Player), 3));
        Assert.True(a.Logged("Robot2: Charge"));
        a.NoErrors();
    }

    [Fact]
    public void WA_9_robot_roar_makes_the_player_and_robots_near_it_tremble()
    {
        Arena a = Begin("Warrior", "Warrior", "Warrior");
        GameObject robot = Free(2, 1, 0, 4), other = Still(3, 3, 3);
        Assert.True(Until(a, () => Trembling(a.Player), 4));
        Assert.True(a.Logged("Robot2: Roar"));
        Assert.True(Trembling(other));
        Assert.False(Trembling(robot));
        a.NoErrors();
    }

    [Fact]
    public void WA_10_robot_counters_a_spell_and_sends_it_back()
    {
        Arena a = Begin("Warrior", "Warrior");
        GameObject robot = Free(2, 2, 0, 9);
        // The player faces -z, away from the robot at z 9, so the spell it fires travels behind
        // its own back toward the robot.
        Arena.Place(a.Player, 0, 0, 0, -1);
        a.Run(0.3f);
        Spell(a.Player, robot);
        Assert.True(Until(a, () => Arena.In(robot, "Counter"), 1));
        a.Run(2);
        Assert.Equal(100, Match.Health(robot));
        // The robot takes no damage, and the countered spell takes the player from 100 to 90.
        Assert.Equal(90, Match.Health(a.Player));
        a.NoErrors();
    }

    [Fact]
    public void WW_1_player_claw_hits_the_robot_in_the_cone()
    {
        Arena a = Begin("Werewolf", "Warrior");
        GameObject robot = Still(2, 0, 2);
        a.Match.Touch(new Vector3(0, 0, 1.8f));
        a.Run(0.5f);
        Assert.True(a.Logged("Player1: Attack"));
        Assert.Equal(80, Match.Health(robot));
        a.NoErrors();
    }

    [Fact]
    public void WW_2_player_forward_attack_hits_the_robot_it_runs_into()
    {
        Arena a = Begin("Werewolf", "Warrior");
        GameObject robot = Still(2, 0, 4);
        Swipe(a, 0, 0, 3);
        a.Run(1);
        Assert.True(a.Logged("Player1: ForwardAttack"));
        // A forward attack deals 25: 100 to 75.
        Assert.Equal(75, Match.Health(robot));
        a.NoErrors();
    }

    [Fact]
    public void WW_3_player_dodge_attack_jumps_back_then_hits_the_robot()
    {
        Arena a = Begin("Werewolf", "Warrior");
        GameObject robot = Still(2, 0, 2);
        a.Run(1);
        Swipe(a, 1, 0, 3);
        // The dodge attack first moves the player back past z -0.5. It then hits the robot 2 ahead
        // for 25.
        Assert.True(Until(a, () => Arena.In(a.Player, "DodgeAttack"), 1));
        Assert.True(a.Player.transform.position.z < -0.5f);
        a.Run(1);
        Assert.Equal(75, Match.Health(robot));
        a.NoErrors();
    }

    [Fact]
    public void WW_4_player_howl_pulls_the_robots_in_range()
    {
        Arena a = Begin("Werewolf", "Warrior", "Warrior", "Warrior");
        // near is 5 ahead, side 6 to the left and far 10 ahead. After the howl, near must be below
        // z 3 and side past x -4, each pulled at least 2 units.
        GameObject near = Still(2, 0, 5), side = Still(3, -6, 0), far = Still(4, 0, 10);
        a.Run(3);
        a.Hold(2, 0.6f);
        a.Run(1);
        Assert.True(a.Logged("Player1: Howl"));
        Assert.True(near.transform.position.z < 3);
        Assert.True(side.transform.position.x > -4);
        // The precision argument 2 compares after rounding to two decimal places, so far must stay
        // at z 10 to within that rounding.
        Assert.Equal(10, far.transform.position.z, 2);
        a.NoErrors();
    }

    [Fact]
    public void WW_5_robot_spots_chases_and_claws_the_player()
    {
        Arena a = Begin("Warrior", "Werewolf");
        GameObject robot = Free(2, 1, 0, 10);
        Assert.True(Until(a, () => Match.Health(a.Player) < 100, 5));
        Assert.Equal(AIBehavior.Attack, robot.GetComponent<AIMotion>().GetAIBehavior());
        Assert.True(a.Logged("Robot2: Attack"));
        // A single claw, 100 to 80, is the first damage seen once health drops below 100.
        Assert.Equal(80, Match.Health(a.Player));
        a.NoErrors();
    }

    [Fact]
    public void WW_6_robot_forward_attack_hits_the_player()
    {
        Arena a = Begin("Warrior", "Werewolf");
        GameObject robot = Free(2, 0, 0, 7);
        Assert.True(Until(a, () => Arena.In(robot, "ForwardAttack"), 5));
        // Health is read once the robot is in ForwardAttack. The hit must land within the next 0.8
        // s for exactly 25.
        int before = Match.Health(a.Player);
        a.Run(0.8f);
        Assert.Equal(before - 25, Match.Health(a.Player));
        a.NoErrors();
    }

    [Fact]
    public void WW_7_robot_dodge_attack_hits_a_melee_player()
    {
        Arena a = Begin("Warrior", "Werewolf");
        GameObject robot = Free(2, 1, 0, 2);
        Assert.True(Until(a, () => Arena.In(robot, "DodgeAttack"), 5));
        int before = Match.Health(a.Player);
        a.Run(0.8f);
        // The expectation is clamped at 0. A player already at 20 is expected at 0, not -5.
        Assert.Equal(Math.Max(0, before - 25), Match.Health(a.Player));
        a.NoErrors();
    }

    [Fact]
    public void WW_8_robot_howl_pulls_the_player()
    {
        Arena a = Begin("Warrior", "Werewolf");
        GameObject robot = Free(2, 2, 0, 7);
        Assert.True(Until(a, () => a.Logged("Robot2: Howl"), 4));
        float z = a.Player.transform.position.z;
        a.Run(1);
        // The robot stands at z 7, so a pull moves the player's z up by more than 1 within a
        // second.
        Assert.True(a.Player.transform.position.z > z + 1);
        a.NoErrors();
    }

    [Fact]
    public void Claw_and_forward_attack_commands_spare_a_robot_behind_or_out_of_reach()
    {
        Arena a = Begin("Werewolf", "Warrior", "Warrior");
        GameObject behind = Still(2, 0, -2), far = Still(3, 0, 9);
        // These call the commands directly by name with a target's name, skipping input. The reach
        // and cone checks must then happen inside the command. The claw target is 2 behind, and
        // the forward-attack target is 9 ahead.
        Arena.Command(a.Player.GetComponent<WerewolfAttack>(), "CmdWerewolfHit", "Robot2");
        Arena.Command(a.Player.GetComponent<WerewolfForwardAttack>(), "CmdForwardAttack", "Robot3");
        Assert.Equal(100, Match.Health(behind));
        Assert.Equal(100, Match.Health(far));
        a.NoErrors();
    }

    [Fact]
    public void Attack_cone_hits_only_what_is_in_front_and_within_reach()
    {
        Arena a = Begin("Warrior", "Warrior", "Warrior", "Warrior", "Warrior");
        // front is 2 ahead, behind is 2 back, side is 2.5 to the right at 90 degrees, and far is 4
        // ahead. Only front is in front and near enough.
        GameObject front = Still(2, 0, 2), behind = Still(3, 0, -2), side = Still(4, 2.5f, 0), far = Still(5, 0, 4);
        a.Match.Touch(new Vector3(0, 0, 1.8f));
        a.Run(0.5f);
        Assert.Equal(80, Match.Health(front));
        Assert.Equal(100, Match.Health(behind));
        Assert.Equal(100, Match.Health(side));
        Assert.Equal(100, Match.Health(far));
        a.NoErrors();
    }

    [Fact]
    public void Swing_and_claw_expire_a_summon_and_a_charge_into_one_expires_it_and_stuns_the_warrior()
    {
        foreach (string character in new[] { "Warrior", "Werewolf" })
        {
            Arena a = Begin(character, "Warrior");
            // The totem's owner is parked at (10, 10), far from the swing. The totem itself stands
            // 2 ahead, where the touch at 1.8 reaches it.
            QuakeTotem totem = Totem(Still(2, 10, 10), 0, 2);
            a.Match.Touch(new Vector3(0, 0, 1.8f));
            a.Run(0.5f);
            Assert.True(totem.GetExpired());
        }
        Arena b = Begin("Warrior", "Warrior");
        // Here the totem stands 4 ahead in the charge's path. Unlike the robot in WA_3, it expires
        // and the charging player is the one stunned.
        QuakeTotem charged = Totem(Still(2, 10, 10), 0, 4);
        Swipe(b, 0, 0, 3);
        Assert.True(Until(b, () => charged.GetExpired(), 1));
        Assert.True(Stunned(b.Player));
        b.NoErrors();
    }

    [Fact]
    public void Block_stops_only_spells_from_the_front_in_the_block_stance_and_not_when_stunned()
    {
        // the player's health after a spell from a robot at (0, z), once `ready` has run
        Func<float, Action<Arena>, int> shot = (z, ready) =>
        {
            Arena a = Begin("Warrior", "Warrior");
            GameObject robot = Still(2, 0, z);
            ready(a);
            Spell(robot, a.Player);
            a.Run(1);
            return Match.Health(a.Player);
        };
        // 8 ahead after a 1.2 s wait is blocked, leaving 100 health.
        Assert.Equal(100, shot(8, a => a.Run(1.2f)));
        // The same wait with the shooter 8 behind is not blocked: 100 to 90.
        Assert.Equal(90, shot(-8, a => a.Run(1.2f)));
        // With no wait there is no block stance yet, so the spell from 3 ahead lands.
        Assert.Equal(90, shot(3, a => { }));
        // With the stance reached but a stun set afterwards, the spell lands.
        Assert.Equal(90, shot(8, a => { a.Run(1.2f); a.Player.GetComponent<PlayerEffect>().SetStun(2); }));
    }

    [Fact]
    public void Counter_sends_back_only_spells_from_the_front()
    {
        Arena a = Begin("Warrior", "Warrior");
        // The shooter is 8 behind. The counter is swiped toward +z, so the spell comes from its
        // back and hits the player, and the shooter is left at 100.
        GameObject robot = Still(2, 0, -8);
        a.Run(1);
        Swipe(a, 2, 0, 3);
        Spell(robot, a.Player);
        a.Run(1.5f);
        Assert.Equal(90, Match.Health(a.Player));
        Assert.Equal(100, Match.Health(robot));
        a.NoErrors();
    }

    [Fact]
    public void Robot_counters_only_spells_from_ahead_fired_from_afar_and_only_in_its_counter_slot()
    {
        // whether the Warrior robot at (0, 9) chasing the player counters a spell from `shooter` at `at`
        Func<int, int, Vector3, bool> counters = (slot, shooter, at) =>
        {
            Arena a = Begin("Warrior", "Warrior", "Warrior");
            GameObject robot = Free(2, slot, 0, 9);
            // For shooter 1 the player is used, and the Place below moves it to at. Other shooters
            // are made still robots at at, then placed again.
            GameObject from = shooter == 1 ? a.Player : Still(shooter, at.x, at.z);
            a.Run(0.3f);
            Arena.Place(from, at.x, at.z, 0, 0);
            Spell(from, robot);
            return Until(a, () => Arena.In(robot, "Counter"), 1);
        };
        // The player at the origin, ahead of the chasing robot, with slot 2 active: the robot
        // counters.
        Assert.True(counters(2, 1, Vector3.zero));
        // Robot 3 at z 16 fires from behind the robot, which is heading toward the origin: no
        // counter.
        Assert.False(counters(2, 3, new Vector3(0, 0, 16)));
        // The same shot as the first case, but with slot 1 chosen instead of the counter slot: no
        // counter.
        Assert.False(counters(1, 1, Vector3.zero));
        // The player at z 6.3 fires from roughly 2.7 units, too close: no counter.
        Assert.False(counters(2, 1, new Vector3(0, 0, 6.3f)));
    }

    [Fact]
    public void Charge_into_a_wall_stuns_the_warrior_itself()
    {
        Arena a = Begin("Warrior", "Warrior");
        // The only robot is parked at (10, -10), out of the charge's path.
        Still(2, 10, -10);
        // The player stands at z 16 facing +z. The charge toward z 19 must end stunned before z
        // 19.6.
        Arena.Place(a.Player, 0, 16, 0, 20);
        Swipe(a, 0, 0, 19);
        Assert.True(Until(a, () => Stunned(a.Player), 1));
        Assert.True(a.Player.transform.position.z < 19.6f);
        a.NoErrors();
    }

    [Fact]
    public void Charge_into_a_curing_target_stuns_the_warrior_instead_player_and_robot()
    {
        Arena a = Begin("Warrior", "Warrior");
        GameObject robot = Still(2, 0, 5);
        // With the robot curing, the charge stuns the player instead of the robot.
        Curing(robot);
        Swipe(a, 0, 0, 3);
        Assert.True(Until(a, () => Stunned(a.Player), 1));
        Assert.False(Stunned(robot));

        a = Begin("Warrior", "Warrior", "Warrior");
        // The charger starts 8 units from the curing target along z at x -15. The charger is the
        // one that ends stunned.
        GameObject charger = Free(3, 0, -15, 14), target = Still(2, -15, 6);
        Sure(charger.GetComponent<AIWarriorCharge>());
        Curing(target);
        Assert.True(Until(a, () => Stunned(charger), 3));
        Assert.False(Stunned(target));
        a.NoErrors();
    }

    [Fact]
    public void Tremble_keeps_the_player_and_the_robot_from_casting()
    {
        Arena a = Begin("Warrior", "Warrior");
        GameObject robot = Still(2, 0, 5);
        // Trembling before the swipe means no charge is logged and the robot 5 ahead is never
        // stunned.
        a.Player.GetComponent<PlayerEffect>().SetTremble(3);
        Swipe(a, 0, 0, 3);
        a.Run(1);
        Assert.False(a.Logged("Player1: Charge"));
        Assert.False(Stunned(robot));

        a = Begin("Warrior", "Werewolf");
        robot = Free(2, 2, 0, 6);
        Sure(robot.GetComponent<AIWerewolfHowl>());
        robot.GetComponent<AIEffect>().SetTremble(3);
        // The 2.5 s run stays under the 3 passed to SetTremble, and no howl is logged despite
        // Sure.
        a.Run(2.5f);
        Assert.False(a.Logged("Robot2: Howl"));
        a.NoErrors();
    }

    [Fact]
    public void Robot_howl_pulls_every_character_in_range_toward_itself()
    {
        Arena a = Begin("Warrior", "Werewolf", "Warrior", "Warrior");
        // side stands 6 away at the robot's own z. far stands 16 away behind the player and must
        // stay at z -10.
        GameObject robot = Free(2, 2, 0, 6), side = Still(3, 6, 6), far = Still(4, 0, -10);
        Sure(robot.GetComponent<AIWerewolfHowl>());
        Assert.True(Until(a, () => a.Logged("Robot2: Howl"), 2));
        Vector3 player = a.Player.transform.position;
        a.Run(1);
        Assert.True(a.Player.transform.position.z > player.z + 1);
        // side starts at x 6 and must be pulled below x 5, toward the robot at x 0.
        Assert.True(side.transform.position.x < 5);
        Assert.Equal(-10, far.transform.position.z, 2);
        a.NoErrors();
    }

    [Fact]
    public void Robot_dodge_attacks_only_a_melee_target()
    {
        // A Musketeer player must never be met with Dodge, while a Warrior player must be met with
        // it within 2.5 s. In neither case does the player die.
        foreach (string target in new[] { "Musketeer", "Warrior" })
        {
            Arena a = Begin(target, "Werewolf");
            GameObject robot = Free(2, 1, 0, 2);
            Sure(robot.GetComponent<AIWerewolfDodgeAttack>());
            Assert.Equal(target == "Warrior", Until(a, () => Arena.In(robot, "Dodge"), 2.5f));
            Assert.False(a.Player.GetComponent<PlayerEffect>().CheckDead());
        }
    }

    [Fact]
    public void Robot_gives_up_a_dead_target_and_does_not_take_one()
    {
        Arena a = Begin("Warrior", "Warrior");
        GameObject robot = Free(2, 2, 0, 8);
        a.Run(0.5f);
        Assert.Equal(AIBehavior.Attack, robot.GetComponent<AIMotion>().GetAIBehavior());
        // This takes the full 100, leaving the chased player dead.
        a.Player.GetComponent<PlayerHealth>().TakeDamage(100);
        a.Run(0.5f);
        // Within 0.5 s the robot drops back to Patrol. It is still in Patrol a second later, so it
        // does not pick the dead player up again.
        Assert.Equal(AIBehavior.Patrol, robot.GetComponent<AIMotion>().GetAIBehavior());
        a.Run(1);
        Assert.Equal(AIBehavior.Patrol, robot.GetComponent<AIMotion>().GetAIBehavior());
        a.NoErrors();
    }
}
