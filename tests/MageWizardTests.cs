// The Mage and the Wizard (JOBS.md §6 MA-1…MA-10, §7 WZ-1…WZ-8): the player's jobs from typed input, the robots'
// jobs from their own AI loop, then the rules they rest on (cones, chains, orbs, wards, traps, counters, RPCs).
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test builds a fresh Arena, takes the player's jobs through typed input lines and the
/// robots' jobs through timed runs of their own loop, then checks health, logs, counters and live
/// clones.
/// </summary>
public class MageWizardTests
{
    // a match with the player at (0, 0) facing +x, after its first frame (the scripts have started)
    static Arena Start(string character, params string[] robots)
    {
        // The match is created before any placement; the 0.02 s run afterwards lets every script
        // start once, so tests that follow can read and set fields the scripts fill on start.
        Arena a = new Arena(character, robots);
        Arena.Place(a.Player, 0, 0, 1, 0);
        a.Run(0.02f);
        return a;
    }

    /// <summary>
    /// Each line is split on spaces before it reaches Command. The test requires a null result for
    /// every line, so a line the match rejects fails the test at that step instead of being
    /// skipped.
    /// </summary>
    static void Type(Arena a, params string[] lines)
    {
        foreach (string line in lines)
        {
            Assert.Null(a.Match.Command(line.Split(' ')));
        }
    }

    // a robot that only stands there and takes what comes (it does not move, aim or spot)
    static GameObject Still(string name, float x, float z)
    {
        // The living robot object is looked up by its name, such as "Robot2", so the caller must
        // have asked for at least that many characters when it built the Arena.
        GameObject r = Arena.Find(name);
        Arena.Place(r, x, z, 0, 0);
        // Every behaviour whose type name starts with "AI" is switched off except health, effects
        // and score. The robot can still be hurt, frozen, cursed or killed, and its kills still
        // count, but it never decides anything.
        foreach (MonoBehaviour b in r.GetComponents<MonoBehaviour>().Where(b => !(b is AIHealth) && !(b is AIEffect) && !(b is AIScore) && b.GetType().Name.StartsWith("AI")))
        {
            b.enabled = false;
        }
        // AI helper children are deactivated as well, since they would otherwise still run beside
        // the disabled behaviours.
        foreach (Transform t in r.transform.Cast<Transform>().Where(t => t.name.StartsWith("AI")))
        {
            t.gameObject.SetActive(false);
        }
        // With the agent off and the body kinematic, nothing can move the robot. MA_2 turns the
        // body back to dynamic on purpose, so that it can measure the FireBolt's push.
        r.GetComponent<NavMeshAgent>().enabled = false;
        r.GetComponent<Rigidbody>().isKinematic = true;
        return r;
    }

    // a robot whose AI runs, with its skill slot chosen and its skills cast whenever they may
    static GameObject Robot(string name, int slot, float x, float z)
    {
        GameObject r = Arena.Find(name);
        Arena.Place(r, x, z, 0, 0);
        r.GetComponent<AISkill>().skillSlot = slot;
        // Skill components are found by reflection on a public castSkillProbability field, so this
        // covers every character's skill scripts. Tests that want plain attacks afterwards set the
        // FireBall or ScatterAttack one back to 0.
        foreach (MonoBehaviour b in r.GetComponents<MonoBehaviour>().Where(b => b.GetType().GetField("castSkillProbability") != null))
        {
            Arena.Set(b, "castSkillProbability", 10);
        }
        return r;
    }

    // the skill cooldown is over
    static void Ready(Arena a)
    {
        // A timer of 100 is taken as far past any cooldown. The cast picks whichever controller
        // the player has, so the same helper serves both the Mage and the Wizard.
        Arena.Set((Component)a.Player.GetComponent<MageController>() ?? a.Player.GetComponent<WizardController>(), "skillTimer", 100f);
    }

    static int Kills(GameObject go)
    {
        // The player keeps kills in PlayerScore and robots keep them in AIScore, so the check on
        // PlayerScore decides which private field is read.
        return go.GetComponent<PlayerScore>() != null ? Arena.Field<int>(go.GetComponent<PlayerScore>(), "kills") : Arena.Field<int>(go.GetComponent<AIScore>(), "kills");
    }

    static int Count(string name)
    {
        // Names are matched exactly, so spawned projectiles must be counted as "Name(Clone)", as
        // the tests do.
        return Engine.Live().Count(g => g.name == name);
    }

    static void Ammo(GameObject wizard, int ammo)
    {
        // The stock is written straight into the private field, with no refill timing, so a test
        // can start with a chosen number of orbs.
        Arena.Set((Component)wizard.GetComponent<WizardBalls>() ?? wizard.GetComponent<AIWizardBalls>(), "ammo", ammo);
    }

    static int Ammo(GameObject wizard)
    {
        return wizard.GetComponent<WizardBalls>() != null ? wizard.GetComponent<WizardBalls>().GetAmmo() : wizard.GetComponent<AIWizardBalls>().GetAmmo();
    }

    // ---- Mage: the player's jobs ----

    [Fact]
    public void MA_1_player_touch_casts_a_FireBolt_that_hits_the_touched_robot()
    {
        // The first robot is a Warrior and the second a Mage, so the same 88 (12 damage each)
        // shows the bolt deals the same to either character it touches.
        Arena a = Start("Mage", "Warrior", "Mage");
        GameObject w = Still("Robot2", 6, 0), m = Still("Robot3", 0, 6);
        Type(a, "touch 6 0", "wait 1", "touch 0 6", "wait 1");
        Assert.True(a.Logged("Player1: Attack") && a.Logged("FireBolt(Clone) appears"));
        Assert.Equal(88, Match.Health(w));
        Assert.Equal(88, Match.Health(m));
        a.NoErrors();
    }

    [Fact]
    public void MA_2_FireBolt_hurts_and_pushes_one_target_then_is_gone()
    {
        Arena a = Start("Mage", "Warrior", "Warrior");
        // The second robot stands 1.5 behind the first in the bolt's line, so its full 100 health
        // proves the bolt ends at its first hit.
        GameObject w = Still("Robot2", 6, 0), behind = Still("Robot3", 7.5f, 0);
        // The body is made dynamic again so the push can move it; x above 6.1 is the proof of the
        // push.
        w.GetComponent<Rigidbody>().isKinematic = false;
        Type(a, "touch 6 0", "wait 0.8");
        Assert.Equal(88, Match.Health(w));
        Assert.Equal(100, Match.Health(behind));
        Assert.True(w.transform.position.x > 6.1f);
        // One more second with no FireBolt clone left shows the bolt is destroyed after its single
        // hit rather than flying on.
        Type(a, "wait 1");
        Assert.Equal(0, Count("FireBolt(Clone)"));
    }

    [Fact]
    public void MA_3_player_drag_from_self_casts_a_FireBall_that_way()
    {
        Arena a = Start("Mage", "Warrior");
        GameObject w = Still("Robot2", 0, 8);
        // The press starts on the player at the origin and the drag goes to (0, 3), aiming +z at
        // the robot at (0, 8), which then loses 25.
        Type(a, "slot 0", "press 0 0", "drag 0 3", "release", "wait 1.5");
        Assert.True(a.Logged("Player1: FireBall") && a.Logged("FireBall(Clone) appears"));
        Assert.Equal(75, Match.Health(w));
    }

    [Fact]
    public void MA_4_FireBall_blasts_everyone_near_the_hit_and_credits_the_kill()
    {
        Arena a = Start("Mage", "Warrior", "Mage", "Warrior");
        // Measured from the hit at (8, 0), the near robot at (9, 1.5) is about 1.8 away and the
        // far one at (9, 5) about 5.1. Only the near one should be inside the blast.
        GameObject w = Still("Robot2", 8, 0), near = Still("Robot3", 9, 1.5f), far = Still("Robot4", 9, 5);
        // At 20 health the near robot cannot survive the 25-point blast, so its death and the
        // player's single kill prove the blast credits its caster.
        Arena.Set(near.GetComponent<AIHealth>(), "health", 20);
        Type(a, "slot 0", "press 0 0", "drag 3 0", "release", "wait 1.5");
        Assert.Equal(75, Match.Health(w));
        Assert.True(near.GetComponent<AIEffect>().CheckDead());
        Assert.Equal(100, Match.Health(far));
        Assert.Equal(1, Kills(a.Player));
    }

    [Fact]
    public void MA_5_player_hold_chains_lightning_to_the_nearest_and_the_next_until_release()
    {
        Arena a = Start("Mage", "Warrior", "Warrior");
        GameObject first = Still("Robot2", 4, 0), second = Still("Robot3", 4, 4);
        Ready(a);
        // Holding 2.5 s with robots at (4, 0) and (4, 4) lets the drain tick several times. The
        // equal loss on the second robot shows the chain hits both at once.
        Type(a, "slot 1", "press 0 0", "hold 2.5");
        Assert.True(a.Logged("Player1: Lightning"));
        int hurt = 100 - Match.Health(first);
        Assert.True(hurt >= 12);
        Assert.Equal(hurt, 100 - Match.Health(second));
        // After release and 0.1 s the health is sampled. A further second without change proves
        // the drain stopped, and the IsLightning flag must be cleared.
        Type(a, "release", "wait 0.1");
        int now = Match.Health(first);
        Type(a, "wait 1");
        Assert.Equal(now, Match.Health(first));
        Assert.False(a.Player.GetComponent<Animator>().GetBool("IsLightning"));
    }

    [Fact]
    public void MA_5_a_player_who_dies_holding_lightning_drains_no_more()
    {
        Arena a = Start("Mage", "Warrior");
        GameObject robot = Still("Robot2", 4, 0);
        Ready(a);
        Type(a, "slot 1", "press 0 0", "hold 1");
        // 100 damage kills the player while the button is still held. The robot's health from that
        // moment must then stay fixed, so death alone ends the drain.
        a.Player.GetComponent<PlayerHealth>().TakeDamage(100);
        int now = Match.Health(robot);
        Type(a, "wait 1");
        Assert.Equal(now, Match.Health(robot));
    }

    [Fact]
    public void MA_6_player_hold_and_drag_frosts_the_cone_it_faces()
    {
        Arena a = Start("Mage", "Warrior", "Warrior");
        GameObject w = Still("Robot2", 0, 3), w2 = Still("Robot3", 1, 4);
        Ready(a);
        // The drag to (0, 2.5) turns the cone toward +z, where both robots stand at (0, 3) and (1,
        // 4). Each must be frozen and hurt within the 1 s hold.
        Type(a, "slot 2", "press 0 0", "drag 0 2.5", "hold 1");
        Assert.True(a.Logged("Player1: Frosting"));
        Assert.True(w.GetComponent<AIEffect>().CheckFrozen() && w2.GetComponent<AIEffect>().CheckFrozen());
        Assert.True(Match.Health(w) < 100 && Match.Health(w2) < 100);
        Type(a, "release", "wait 0.1");
        Assert.False(a.Player.GetComponent<MageFrost>().frostEffect.isPlaying);
    }

    // ---- Mage: the robot's jobs ----

    [Fact]
    public void MA_7_robot_spots_chases_shoots_bolts_and_flees_when_close()
    {
        Arena a = Start("Mage", "Mage", "Warrior");
        GameObject m = Robot("Robot2", 0, 11, 0);
        // The second robot is parked far off at (15, 15) so the Mage robot locks onto the player
        // rather than on it.
        Still("Robot3", 15, 15);
        // The FireBall chance is cleared after Robot set it, so only the basic bolt attack can
        // hurt the player here.
        Arena.Set(m.GetComponent<AIMageFireBall>(), "castSkillProbability", 0);
        a.Run(2.5f);
        Assert.True(m.transform.position.x < 10);
        Assert.True(Match.Health(a.Player) < 100);
        Assert.True(a.Logged("Robot2: Attack"));
        // Putting the robot 2.5 from the player forces the close case. Within 0.2 s it must switch
        // to Flee, and 2 s later it must be more than 4 away.
        Arena.Place(m, 2.5f, 0, 0, 0);
        a.Run(0.2f);
        Assert.Equal(AIBehavior.Flee, m.GetComponent<AIMotion>().GetAIBehavior());
        a.Run(2);
        Assert.True(Vector3.Distance(m.transform.position, a.Player.transform.position) > 4);
    }

    [Fact]
    public void MA_7_robot_shoots_another_robot_too()
    {
        Arena a = Start("Mage", "Mage", "Warrior");
        // The player is sent to (-15, -15) so the robot's only target is the still Warrior 6 away.
        // Health of 76 or lower means at least two bolts of 12 landed.
        Arena.Place(a.Player, -15, -15, 1, 0);
        GameObject m = Robot("Robot2", 0, 0, 0), w = Still("Robot3", 6, 0);
        Arena.Set(m.GetComponent<AIMageFireBall>(), "castSkillProbability", 0);
        a.Run(2);
        Assert.True(Match.Health(w) <= 76);
    }

    [Fact]
    public void MA_7_robot_chases_a_locked_target_pushed_out_of_its_attack_reach()
    {
        Arena a = Start("Mage", "Mage");
        GameObject m = Robot("Robot2", 0, 7, 0);
        Arena.Set(m.GetComponent<AIMageFireBall>(), "castSkillProbability", 0);
        a.Run(2);
        // After the robot has had 2 s to lock onto the player, the player is moved to (-4, 0). The
        // robot must follow below x = 6 instead of waiting where it stood.
        Arena.Place(a.Player, -4, 0, 1, 0);
        a.Run(2);
        Assert.True(m.transform.position.x < 6);
    }

    [Fact]
    public void MA_8_robot_casts_a_FireBall_at_a_locked_target()
    {
        Arena a = Start("Mage", "Mage");
        GameObject m = Robot("Robot2", (int)AIMageSkillSlot.FIREBALL, 7, 0);
        a.Run(3);
        Assert.True(a.Logged("Robot2: FireBall") && a.Logged("FireBall(Clone) appears"));
        Assert.Equal(AIBehavior.Attack, m.GetComponent<AIMotion>().GetAIBehavior());
        // Health of 75 or lower means at least one FireBall's 25 reached the player.
        Assert.True(Match.Health(a.Player) <= 75);
    }

    [Fact]
    public void MA_9_robot_lightning_drains_the_target_in_reach_until_it_leaves()
    {
        Arena a = Start("Mage", "Mage", "Warrior");
        Still("Robot3", 15, 15);
        GameObject m = Robot("Robot2", (int)AIMageSkillSlot.LIGHTNING, 5, 0);
        a.Run(3);
        Assert.True(a.Logged("Robot2: Lightning"));
        Assert.Equal(AIBehavior.Cast, m.GetComponent<AIMotion>().GetAIBehavior());
        // The robot's server-side primary target field must hold the player itself while it casts.
        Assert.Same(a.Player, Arena.Field<GameObject>(m.GetComponent<AIMageLightning>(), "lightningPrimaryTargetServer"));
        int health = Match.Health(a.Player);
        a.Run(1);
        // Exactly 8 lost over one more second fixes the drain rate at 8 per second for this cast.
        Assert.Equal(health - 8, Match.Health(a.Player));
        // Moving the player to (-5, 0) puts it 10 away from the robot at (5, 0). Within 0.1 s the
        // robot must drop back to Attack and clear its lightning flag.
        Arena.Place(a.Player, -5, 0, 1, 0);
        a.Run(0.1f);
        Assert.Equal(AIBehavior.Attack, m.GetComponent<AIMotion>().GetAIBehavior());
        Assert.False(m.GetComponent<Animator>().GetBool("IsLightning"));
    }

    [Fact]
    public void MA_9_a_robot_that_dies_casting_lightning_drains_no_more()
    {
        Arena a = Start("Mage", "Mage");
        GameObject m = Robot("Robot2", (int)AIMageSkillSlot.LIGHTNING, 5, 0);
        a.Run(3);
        Assert.True(a.Logged("Robot2: Lightning"));
        // 100 damage kills the casting robot. The player's health from that moment must not change
        // over the next second.
        m.GetComponent<AIHealth>().TakeDamage(100);
        int health = Match.Health(a.Player);
        a.Run(1);
        Assert.Equal(health, Match.Health(a.Player));
    }

    [Fact]
    public void MA_10_robot_frosts_the_player_and_stops_after_the_effect()
    {
        Arena a = Start("Mage", "Mage");
        // The robot starts 4.7 from the player, close enough to frost without moving. After 3 more
        // seconds it must be back to Attack, and at least 15 health must have been lost.
        GameObject m = Robot("Robot2", (int)AIMageSkillSlot.FROST, 4.7f, 0);
        a.Run(2);
        Assert.True(a.Logged("Robot2: Frosting"));
        Assert.True(a.Player.GetComponent<PlayerEffect>().CheckFrozen());
        Assert.True(m.GetComponent<AIMageFrost>().frostEffect.isPlaying);
        a.Run(3);
        Assert.Equal(AIBehavior.Attack, m.GetComponent<AIMotion>().GetAIBehavior());
        Assert.False(m.GetComponent<Animator>().GetBool("IsFrosting"));
        Assert.True(Match.Health(a.Player) <= 85);
    }

    // ---- Wizard: the player's jobs ----

    [Fact]
    public void WZ_1_orbs_come_back_one_by_one_up_to_five_and_show_around_the_wizard()
    {
        Arena a = Start("Wizard", "Wizard");
        GameObject r = Still("Robot2", 8, 8);
        // Still has just switched off this robot's orb refill, since its name starts with "AI". It
        // is switched on again so the robot's refill can be compared with the player's.
        r.GetComponent<AIWizardBalls>().enabled = true;
        // A match starts with no orbs. The first arrives within about 1 s, a second by 2 s later,
        // and 13 s more reach the cap of 5 for both wizards.
        a.Run(1.05f);
        Assert.Equal(1, Ammo(a.Player));
        a.Run(2);
        Assert.Equal(2, Ammo(a.Player));
        a.Run(13);
        Assert.Equal(5, Ammo(a.Player));
        Assert.Equal(5, Ammo(r));
        Assert.True(a.Player.GetComponent<WizardBalls>().wizardBalls.All(b => b.isPlaying));
        // ConsumeAmmo(true) must succeed, and the next frame shows 0 orbs with every orb effect
        // stopped. With true, the whole stock goes at once.
        Assert.True(a.Player.GetComponent<WizardBalls>().ConsumeAmmo(true));
        a.Run(0.02f);
        Assert.Equal(0, Ammo(a.Player));
        Assert.True(a.Player.GetComponent<WizardBalls>().wizardBalls.All(b => !b.isPlaying));
    }

    [Fact]
    public void WZ_2_player_touch_throws_one_orb_at_the_robot()
    {
        Arena a = Start("Wizard", "Warrior", "Wizard");
        GameObject w = Still("Robot2", 6, 0), z = Still("Robot3", 0, -6);
        // Three orbs and two touches leave 1. Each robot loses 10, the damage of one orb.
        Ammo(a.Player, 3);
        Type(a, "touch 6 0", "wait 1", "touch 0 -6", "wait 1");
        Assert.Equal(90, Match.Health(w));
        Assert.Equal(90, Match.Health(z));
        Assert.Equal(1, Ammo(a.Player));
    }

    [Fact]
    public void WZ_3_WizBall_hurts_one_target_and_credits_the_kill()
    {
        Arena a = Start("Wizard", "Warrior", "Warrior");
        GameObject w = Still("Robot2", 6, 0), behind = Still("Robot3", 7.5f, 0);
        // 10 health equals one orb's damage, so this single throw kills the robot and must add one
        // kill for the player.
        Arena.Set(w.GetComponent<AIHealth>(), "health", 10);
        Ammo(a.Player, 1);
        Type(a, "touch 6 0", "wait 1");
        Assert.True(w.GetComponent<AIEffect>().CheckDead());
        Assert.Equal(100, Match.Health(behind));
        Assert.Equal(1, Kills(a.Player));
    }

    [Fact]
    public void WZ_4_player_drag_scatters_all_orbs_in_a_fan()
    {
        Arena a = Start("Wizard", "Warrior", "Warrior");
        GameObject w = Still("Robot2", 6, 0), w2 = Still("Robot3", 6, 3);
        Ammo(a.Player, 4);
        // Dragging toward (4, 1.5) throws all 4 orbs at once. Four WizBall clones and an empty
        // stock are checked 0.5 s later, and both robots lose 10 a second later.
        Type(a, "slot 0", "press 0 0", "drag 4 1.5", "release", "wait 0.5");
        Assert.True(a.Logged("Player1: ScatterAttack"));
        Assert.Equal(4, Count("WizBall(Clone)"));
        Assert.Equal(0, Ammo(a.Player));
        Type(a, "wait 1");
        Assert.Equal(90, Match.Health(w));
        Assert.Equal(90, Match.Health(w2));
    }

    [Fact]
    public void WZ_5_player_hold_casts_a_ward_on_slot_1_and_lays_a_trap_on_slot_2()
    {
        Arena a = Start("Wizard", "Warrior");
        Still("Robot2", 15, 15);
        Ready(a);
        Ammo(a.Player, 3);
        // A 0.7 s hold on slot 1 builds a ward holding all 3 orbs, leaving the stock at 0.
        Type(a, "slot 1", "press 0 0", "hold 0.7", "release");
        Assert.Equal(1, Count("WizWard(Clone)"));
        Assert.Equal(3, Arena.Field<int>(GameObject.Find("WizWard(Clone)").GetComponent<WizWard>(), "number"));
        Assert.Equal(0, Ammo(a.Player));
        // The ward started the cooldown, so it is cleared again and a fresh stock of 2 is given
        // before the trap.
        Ready(a);
        Ammo(a.Player, 2);
        Type(a, "slot 2", "press 0 0", "hold 1.5", "release");
        Assert.True(a.Logged("Player1: WizTrap"));
        Assert.Equal(2, Arena.Field<int>(GameObject.Find("WizTrap(Clone)").GetComponent<WizTrap>(), "number"));
        Assert.Equal(0, Ammo(a.Player));
    }

    [Fact]
    public void WZ_6_wards_follow_the_wizard_and_each_hits_once()
    {
        Arena a = Start("Wizard", "Warrior", "Warrior");
        GameObject w = Still("Robot2", 6, 0), w2 = Still("Robot3", 6, 3);
        Ready(a);
        Ammo(a.Player, 4);
        // The ward is made, then a second press-and-hold at (7, 1.5) lies between the two robots
        // at (6, 0) and (6, 3).
        Type(a, "slot 1", "press 0 0", "hold 0.7", "release", "press 7 1.5", "hold 1.5", "release", "wait 1");
        // The 140 total means all four orbs hit once each for 15, however they split between the
        // two robots.
        Assert.Equal(200 - 4 * 15, Match.Health(w) + Match.Health(w2));
        // Every orb collider of the ward must be off after its hit, and after 8 s more the ward
        // object must be gone.
        Assert.Equal(0, GameObject.Find("WizWard(Clone)").GetComponentsInChildren<SphereCollider>().Count(c => c.enabled));
        Type(a, "wait 8");
        Assert.Equal(0, Count("WizWard(Clone)"));
    }

    [Fact]
    public void WZ_7_trap_launches_its_orbs_when_another_character_steps_in()
    {
        Arena a = Start("Wizard", "Warrior");
        GameObject w = Still("Robot2", 6, 0);
        Ready(a);
        Ammo(a.Player, 4);
        // The trap is laid at the origin, then a press-and-hold at (-5, 0) follows. Until someone
        // steps in, no orb has been launched.
        Type(a, "slot 2", "press 0 0", "hold 1.5", "release", "press -5 0", "hold 1.5", "release");
        Assert.Equal(0, Count("WizBall(Clone)"));
        // The robot is placed at (0.5, 1), on the trap. Within 0.1 s all 4 orbs launch and hurt
        // it, the player stays at 100, and 1 s later the trap is gone.
        Arena.Place(w, 0.5f, 1, 0, 0);
        a.Run(0.1f);
        Assert.Equal(4, Count("WizBall(Clone)"));
        Assert.True(Match.Health(w) < 100);
        Assert.Equal(100, Match.Health(a.Player));
        a.Run(1);
        Assert.Equal(0, Count("WizTrap(Clone)"));
    }

    // ---- Wizard: the robot's jobs ----

    [Fact]
    public void WZ_8_robot_shoots_orbs_then_flees_when_low_and_comes_back()
    {
        Arena a = Start("Wizard", "Wizard");
        GameObject z = Robot("Robot2", 0, 8, 0);
        Arena.Set(z.GetComponent<AIWizardScatterAttack>(), "castSkillProbability", 0);
        // Both remain values are zeroed, so after its single orb the robot has nothing left to
        // hold back.
        Arena.Set(z.GetComponent<AIWizardAttack>(), "ammoRemainMaxNum", 0);
        Arena.Set(z.GetComponent<AIWizardAttack>(), "ammoRemainNum", 0);
        Ammo(z, 1);
        // One orb of 10 brings the player to 90. The robot then flees, passing x = 10 from its
        // start at 8, and once an orb comes back it must return to Attack.
        a.Run(1.3f);
        Assert.True(a.Logged("Robot2: Attack") && Match.Health(a.Player) == 90);
        Assert.Equal(AIBehavior.Flee, z.GetComponent<AIMotion>().GetAIBehavior());
        Assert.True(z.transform.position.x > 10);
        a.Run(0.3f);
        Assert.Equal(1, Ammo(z));
        Assert.Equal(AIBehavior.Attack, z.GetComponent<AIMotion>().GetAIBehavior());
    }

    [Fact]
    public void WZ_8_robot_scatters_its_orbs_at_a_locked_target()
    {
        Arena a = Start("Wizard", "Wizard", "Warrior");
        Arena.Place(a.Player, -15, -15, 1, 0);
        // With the player far off, the robot's target is the still Warrior 7 away. Health of 80 or
        // lower means at least two of its 5 orbs hit.
        GameObject z = Robot("Robot2", 0, 0, 0), w = Still("Robot3", 7, 0);
        Ammo(z, 5);
        a.Run(1.5f);
        Assert.True(a.Logged("Robot2: ScatterAttack"));
        Assert.True(Match.Health(w) <= 80);
    }

    [Fact]
    public void WZ_8_robot_casts_a_ward_with_all_its_orbs()
    {
        Arena a = Start("Wizard", "Wizard");
        GameObject z = Robot("Robot2", 1, 8, 0);
        // aimCheckRange is zeroed for this cast, as the trap test below also does.
        Arena.Set(z.GetComponent<AIWizardAttack>(), "aimCheckRange", 0f);
        Ammo(z, 4);
        a.Run(1.5f);
        // The ward must carry all 4 of the robot's orbs and name "Robot2" as its owner.
        Assert.Equal(4, Arena.Field<int>(GameObject.Find("WizWard(Clone)").GetComponent<WizWard>(), "number"));
        Assert.Equal("Robot2", Arena.Field<string>(GameObject.Find("WizWard(Clone)").GetComponent<WizWard>(), "owner"));
    }

    [Fact]
    public void WZ_8_robot_lays_a_trap_while_it_flees()
    {
        Arena a = Start("Wizard", "Wizard");
        // Starting only 3 from the player, the slot-2 robot flees at once. Its trap must carry all
        // 3 orbs and name it as owner.
        GameObject z = Robot("Robot2", 2, 3, 0);
        Arena.Set(z.GetComponent<AIWizardAttack>(), "aimCheckRange", 0f);
        Ammo(z, 3);
        a.Run(2);
        Assert.True(a.Logged("Robot2: WizTrap") && a.Logged("WizTrap(Clone) appears"));
        WizTrap trap = GameObject.Find("WizTrap(Clone)").GetComponent<WizTrap>();
        Assert.Equal("Robot2", Arena.Field<string>(trap, "owner"));
        Assert.Equal(3, Arena.Field<int>(trap, "number"));
    }

    // ---- the rules these jobs rest on ----

    [Fact]
    public void Frost_takes_only_targets_inside_the_cone_and_the_radius()
    {
        Arena a = Start("Mage", "Warrior", "Warrior", "Warrior");
        // The player faces +x. The front robot at (3, 0) is in the cone, the one at (-3, 0) is
        // behind it, and the one at (7, 0) is in line but too far, so the radius lies between 3
        // and 7.
        GameObject front = Still("Robot2", 3, 0), behind = Still("Robot3", -3, 0), far = Still("Robot4", 7, 0);
        // The command is called directly with all three names, so the cone and radius filter is
        // checked with no input path involved.
        a.Player.GetComponent<MageFrost>().CallCmdFrostTargets(new[] { "Robot2", "Robot3", "Robot4" }, true);
        Assert.True(front.GetComponent<AIEffect>().CheckFrozen());
        Assert.False(behind.GetComponent<AIEffect>().CheckFrozen() || far.GetComponent<AIEffect>().CheckFrozen());
        Assert.Equal(100, Match.Health(behind));
        Assert.True(a.Player.GetComponent<MageFrost>().frostEffect.isPlaying);
    }

    [Fact]
    public void Robot_frost_takes_the_cone_in_front_of_it()
    {
        Arena a = Start("Mage", "Mage", "Warrior");
        // The robot at (0, 5) faces the origin, where the player stands. The Warrior at (0, 8) is
        // behind it and must stay unfrozen.
        GameObject m = Still("Robot2", 0, 5), behind = Still("Robot3", 0, 8);
        Engine.Send(m, "CheckFrostTargets", null);
        Assert.True(a.Player.GetComponent<PlayerEffect>().CheckFrozen());
        Assert.False(behind.GetComponent<AIEffect>().CheckFrozen());
        Assert.True(m.GetComponent<AIMageFrost>().frostEffect.isPlaying);
    }

    [Fact]
    public void Lightning_picks_the_nearest_living_target_and_chains_to_the_one_nearest_it()
    {
        Arena a = Start("Mage", "Warrior", "Warrior", "Warrior");
        // The dead robot at (2, -1) is about 2.24 away, nearer than the one at (3, 0). The primary
        // target must still be (3, 0), and the chain must go to (3, 5), 5 from it.
        GameObject near = Still("Robot2", 3, 0), chained = Still("Robot3", 3, 5), dead = Still("Robot4", 2, -1);
        dead.GetComponent<AIHealth>().TakeDamage(100);
        Ready(a);
        Type(a, "slot 1", "press 0 0", "hold 0.6");
        MageLightning l = a.Player.GetComponent<MageLightning>();
        Assert.Same(near, Arena.Field<GameObject>(l, "lightningPrimaryTargetServer"));
        Assert.Same(chained, Arena.Field<GameObject>(l, "lightningSecondaryTargetServer"));
        Type(a, "release", "wait 0.5");
        // Both robots are moved 7 away. A new cast must then find no client-side target and leave
        // their health unchanged.
        Arena.Place(near, 7, 0, 0, 0);
        Arena.Place(chained, 0, 7, 0, 0);
        int health = Match.Health(near);
        Ready(a);
        Type(a, "press 0 0", "hold 1.5");
        Assert.Null(Arena.Field<GameObject>(l, "lightningPrimaryTargetClient"));
        Assert.Equal(health, Match.Health(near));
    }

    [Fact]
    public void Player_orb_attack_throws_nothing_without_orbs()
    {
        Arena a = Start("Wizard", "Warrior");
        GameObject w = Still("Robot2", 6, 0);
        // The 0.02 s start gives no orbs, since the first comes back after about a second. The
        // attack is logged, but no orb is thrown and no one is hurt.
        Type(a, "touch 6 0", "wait 0.5");
        Assert.True(a.Logged("Player1: Attack"));
        Assert.Equal(0, Count("WizBall(Clone)"));
        Assert.Equal(100, Match.Health(w));
    }

    [Fact]
    public void Robot_orb_attack_throws_nothing_when_the_orbs_were_spent_meanwhile()
    {
        Arena a = Start("Wizard", "Wizard");
        GameObject z = Still("Robot2", 6, 0);
        Ammo(z, 0);
        // The cast message arrives with 0 orbs and throws nothing. With 2 orbs the same message
        // throws exactly 1 and leaves 1.
        Engine.Send(z, "WizardCast", null);
        Assert.Equal(0, Count("WizBall(Clone)"));
        Ammo(z, 2);
        Engine.Send(z, "WizardCast", null);
        Assert.Equal(1, Count("WizBall(Clone)"));
        Assert.Equal(1, Ammo(z));
    }

    [Fact]
    public void A_ward_ignores_its_owner_and_things_that_are_not_characters()
    {
        Arena a = Start("Wizard", "Warrior");
        Still("Robot2", 15, 15);
        Ready(a);
        Ammo(a.Player, 2);
        Type(a, "slot 1", "press 0 0", "hold 0.7", "release", "wait 1");
        WizWard ward = GameObject.Find("WizWard(Clone)").GetComponent<WizWard>();
        // The ward is hit by its own owner and then by a wall. Neither is hurt, and both orb
        // colliders stay on.
        ward.SetTriggerEnter(a.Player.GetComponent<Collider>(), Vector3.zero, 0);
        ward.SetTriggerEnter(GameObject.Find("Wall").GetComponent<Collider>(), Vector3.zero, 1);
        Assert.Equal(100, Match.Health(a.Player));
        Assert.Equal(2, ward.GetComponentsInChildren<SphereCollider>().Count(c => c.enabled));
    }

    [Fact]
    public void A_trap_ignores_its_owner_and_uses_the_point_set_of_its_orb_count()
    {
        Arena a = Start("Wizard", "Warrior");
        Still("Robot2", 15, 15);
        Ready(a);
        Ammo(a.Player, 3);
        // The 3-orb trap is laid and the test waits 1 s without release. The robot is then placed
        // on it at (0, 1).
        Type(a, "slot 2", "press 0 0", "hold 1.5", "wait 1");
        WizTrap trap = GameObject.Find("WizTrap(Clone)").GetComponent<WizTrap>();
        Assert.Equal(0, Count("WizBall(Clone)"));
        Arena.Place(Arena.Find("Robot2"), 0, 1, 0, 0);
        a.Run(0.04f);
        // After 0.04 s each orb must stand, in order, at one of the trap's shootPointsC positions,
        // the point set this test ties to three orbs.
        Assert.Equal(trap.shootPointsC.Select(p => p.position), Engine.Live().Where(g => g.name == "WizBall(Clone)").Select(g => g.transform.position));
    }

    [Fact]
    public void A_countering_warrior_sends_the_FireBolt_back_at_the_mage()
    {
        Arena a = Start("Mage", "Warrior");
        // A slot-2 Warrior robot 9 away is the counterer. The 0.2 s run lets it move before its x
        // is read for the touch.
        GameObject w = Robot("Robot2", 2, 9, 0);
        a.Run(0.2f);
        // The x is written with invariant culture, so the typed line always holds a decimal point
        // that the command parser can split and read.
        Type(a, "touch " + w.transform.position.x.ToString(System.Globalization.CultureInfo.InvariantCulture) + " 0", "wait 1.5");
        Assert.True(a.Logged("Robot2: Counter"));
        Assert.Equal(100, Match.Health(w));
        // The Warrior is untouched while the player loses the bolt's 12, so the bolt came back to
        // its caster.
        Assert.Equal(88, Match.Health(a.Player));
    }

    [Theory]
    [InlineData("Mage", "FireBolt(Clone)", false)]
    [InlineData("Mage", "FireBall(Clone)", true)]
    [InlineData("Wizard", "WizBall(Clone)", false)]
    public void A_countered_projectile_spent_on_the_caster_hurts_no_one_who_walks_into_it(string character, string projectile, bool drag)
    {
        Arena a = Start(character, "Warrior", "Warrior");
        GameObject w = Robot("Robot2", 2, 9, 0), other = Still("Robot3", 15, 15);
        if (character == "Wizard")
        {
            // A Wizard needs one orb, or the touch would throw nothing.
            Ammo(a.Player, 1);
        }
        a.Run(0.2f);
        string x = w.transform.position.x.ToString(System.Globalization.CultureInfo.InvariantCulture);
        // Only the FireBall is cast by dragging, toward +x; the bolt and the orb go by touching
        // the robot's position.
        Type(a, drag ? new[] { "slot 0", "press 0 0", "drag 3 0", "release" } : new[] { "touch " + x + " 0" });
        // Frames are stepped until the countered projectile hurts the caster, at most 150 of them,
        // so the test cannot loop forever.
        for (int i = 0; i < 150 && Match.Health(a.Player) == 100; i++)
        {
            a.Match.Step();
        }
        int health = Match.Health(a.Player);
        SphereCollider spent = GameObject.Find(projectile).GetComponent<SphereCollider>();
        // The spent projectile's collider centre is changed to world space, and the far robot is
        // placed right there.
        Vector3 at = spent.transform.TransformPoint(spent.center);
        Arena.Place(other, at.x, at.z, 0, 0);
        a.Run(0.1f);
        Assert.True(health < 100);
        Assert.Equal(100, Match.Health(other));
        // Neither the robot standing in the spent projectile nor the caster may lose health in the
        // next 0.1 s.
        Assert.Equal(health, Match.Health(a.Player));
    }

    [Fact]
    public void Frost_switches_its_effect_through_the_RPC_message()
    {
        Arena a = Start("Mage", "Mage");
        AIMageFrost frost = Still("Robot2", 8, 8).GetComponent<AIMageFrost>();
        // The RPC is called directly on a still robot. true must start the frost effect and false
        // must stop it, with no errors logged.
        frost.CallRpcFrostTargets(true);
        Assert.True(frost.frostEffect.isPlaying);
        frost.CallRpcFrostTargets(false);
        Assert.False(frost.frostEffect.isPlaying);
        a.NoErrors();
    }
}
