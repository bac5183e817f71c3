// The Assassin, the Alchemist and the Cultist: one test per job of JOBS.md §13-15 through the start's own scenes,
// then the rules these jobs rest on.
using System.Linq;
using UnityEngine;
using Xunit;

public class AssassinAlchemistCultistTests
{
    // a robot that stays where it is put: no walking, no spotting, no attacking
    static GameObject Still(string name, float x, float z, float faceX, float faceZ)
    {
        // Disabling AIMotion and the NavMeshAgent stops the robot from moving on its own, so later
        // Place calls leave it exactly where the test put it.
        GameObject r = Arena.Find(name);
        r.GetComponent<AIMotion>().enabled = false;
        r.GetComponent<NavMeshAgent>().enabled = false;
        // GetComponentsInChildren includes the robot itself, so a trigger collider on the root
        // would switch off the whole robot. Solid colliders stay, so OverlapSphere and Raycast
        // still find the robot.
        foreach (Collider c in r.GetComponentsInChildren<Collider>().Where(c => c.isTrigger))
        {
            c.gameObject.SetActive(false);
        }
        Arena.Place(r, x, z, faceX, faceZ);
        return r;
    }

    static GameObject Spawned(string name)
    {
        // This returns null when no live object has that exact name, which lets tests use
        // Assert.Null to check that a clone is gone.
        return Engine.Live().FirstOrDefault(g => g.name == name);
    }

    // a drag skill: press on the player, drag to the point, release
    static void Drag(Arena a, int slot, float x, float z)
    {
        // No Run comes between the calls, so the press, drag and release all happen before any
        // simulated time passes. The drag target is a ground point with y = 0.
        a.Match.Slot(slot);
        a.Match.Press(a.Player.transform.position);
        a.Match.Drag(new Vector3(x, 0, z));
        a.Match.Release();
    }

    // a robot that acts on its own with the given skill slot (cast whenever its checks allow), put somewhere
    static GameObject Robot(string name, int slot, float x, float z, float faceX, float faceZ)
    {
        GameObject r = Arena.Find(name);
        r.GetComponent<AISkill>().skillSlot = slot;
        // Type.GetField without binding flags finds only public fields, so only behaviours that
        // expose castSkillProbability publicly get the value 10.
        foreach (MonoBehaviour b in r.GetComponents<MonoBehaviour>().Where(b => b.GetType().GetField("castSkillProbability") != null))
        {
            Arena.Set(b, "castSkillProbability", 10);
        }
        Arena.Place(r, x, z, faceX, faceZ);
        return r;
    }

    static AIBehavior Behavior(GameObject robot)
    {
        return robot.GetComponent<AIMotion>().GetAIBehavior();
    }

    // Assassin

    [Fact]
    public void AS_1_player_stab_hits_the_robots_in_the_cone()
    {
        // Both robots face (-12,-12). The back-stab test below puts Robot2 on the same spot facing
        // (-12,0) and expects a BackAttack and 60 health instead of 80, so facing alone separates
        // the two outcomes.
        Arena a = new Arena("Assassin", "Warrior", "Cultist");
        GameObject r2 = Still("Robot2", -12, -10.2f, -12, -12), r3 = Still("Robot3", -10.8f, -10.8f, -12, -12);
        a.Match.Touch(new Vector3(-12, 0, -10.2f));
        a.Run(1);
        Assert.True(a.Logged("Player1: Attack"));
        Assert.Equal(80, Match.Health(r2));
        Assert.Equal(80, Match.Health(r3));
        a.NoErrors();
    }

    [Fact]
    public void AS_2_player_cloak_on_hold_in_slot_0_lasts_its_duration()
    {
        Arena a = new Arena("Assassin", "Warrior");
        Still("Robot2", 10, 10, 0, 0);
        a.Hold(0, 0.6f);
        AssassinCloak cloak = a.Player.GetComponent<AssassinCloak>();
        Assert.True(cloak.CheckCloaking());
        // The cloak holds 4 seconds after the release and is gone one second later, so it ends
        // between 4 and 5 seconds after the hold.
        a.Run(4);
        Assert.True(cloak.CheckCloaking());
        a.Run(1);
        Assert.False(cloak.CheckCloaking());
    }

    [Fact]
    public void AS_3_player_stun_trap_in_slot_1_and_dart_in_slot_2()
    {
        Arena a = new Arena("Assassin", "Warrior", "Alchemist");
        GameObject r2 = Still("Robot2", 10, 10, 0, 0), r3 = Still("Robot3", -12, -2, 0, 0);
        a.Hold(1, 0.6f);
        a.Run(0.5f);
        Assert.NotNull(Spawned("StunTrap(Clone)"));
        Arena.Place(a.Player, -12, -8, -12, 0);
        // The player moves away from where the trap was laid and Robot2 is dropped at (-12,-12). A
        // stun 0.1 s later shows that the trap caught the robot.
        Arena.Place(r2, -12, -12, 0, 0);
        a.Run(0.1f);
        Assert.True(r2.GetComponent<AIEffect>().CheckStun());
        a.Run(4);
        // The drag runs from the player at (-12,-8) toward (-12,-5), on the line to Robot3 at
        // (-12,-2). Robot3 drops from 100 to 85, so one dart deals 15.
        Drag(a, 2, -12, -5);
        a.Run(1);
        Assert.True(a.Logged("Dart(Clone) appears"));
        Assert.Equal(85, Match.Health(r3));
        a.NoErrors();
    }

    [Fact]
    public void AS_4_robot_assassin_spots_chases_and_back_stabs_the_player()
    {
        Arena a = new Arena("Alchemist", "Assassin");
        Robot("Robot2", 0, 0, 0, -6, -6);
        // The player faces (-12,-12), away from the robot at (0,0), so the robot comes from
        // behind. 100 - 60 = 40 is twice the 20 of a plain stab.
        Arena.Place(a.Player, -6, -6, -12, -12);
        a.Run(2);
        Assert.True(a.Logged("Robot2: BackAttack"));
        Assert.Equal(60, Match.Health(a.Player));
        a.NoErrors();
    }

    [Fact]
    public void Back_stab_from_behind_does_double_damage_and_dashes_forward()
    {
        Arena a = new Arena("Assassin", "Warrior");
        GameObject r2 = Still("Robot2", -12, -10.2f, -12, 0);
        a.Match.Touch(new Vector3(-12, 0, -10.2f));
        a.Run(1);
        Assert.True(a.Logged("Player1: BackAttack"));
        Assert.Equal(60, Match.Health(r2));
        Assert.True(a.Player.transform.position.z > -11);
    }

    [Fact]
    public void Stab_command_deals_the_servers_damage_and_only_in_the_cone()
    {
        Arena a = new Arena("Assassin", "Warrior", "Warrior");
        GameObject front = Still("Robot2", -12, -10.5f, -12, -12), behind = Still("Robot3", -12, -13.5f, -12, -12);
        Arena.Place(a.Player, -12, -12, -12, 0);
        // The command asks for 100 damage on Robot2, yet Robot2 ends at 80. Robot3, 1.5 behind a
        // player who faces +z, is asked for 20 and stays at 100.
        Arena.Command(a.Player.GetComponent<AssassinAttack>(), "CmdAssassinAtk", "Robot2", 100);
        Arena.Command(a.Player.GetComponent<AssassinAttack>(), "CmdAssassinAtk", "Robot3", 20);
        Assert.Equal(80, Match.Health(front));
        Assert.Equal(100, Match.Health(behind));
        a.NoErrors();
    }

    [Fact]
    public void Robots_drop_a_cloaked_target_and_a_near_player_breaks_the_cloak()
    {
        Arena a = new Arena("Assassin", "Cultist", "Warrior");
        GameObject r2 = Robot("Robot2", 0, -4, -4, -12, -12);
        GameObject r3 = Still("Robot3", 10, 10, 0, 0);
        a.Run(0.1f);
        Assert.Equal(AIBehavior.Attack, Behavior(r2));
        a.Hold(0, 0.6f);
        a.Run(0.1f);
        // Robot2 goes from Attack to Patrol only 0.1 s after the cloak starts, so the robot drops
        // its target at once.
        Assert.Equal(AIBehavior.Patrol, Behavior(r2));
        // Robot3 comes from Still with its trigger children switched off. It is put 1.2 from the
        // cloaked player, and the cloak is broken within 0.5 s.
        Arena.Place(r3, -12, -10.8f, 0, 0);
        a.Run(0.5f);
        Assert.False(a.Player.GetComponent<AssassinCloak>().CheckCloaking());
    }

    [Fact]
    public void Stun_traps_spare_their_owner_and_only_the_three_newest_stay()
    {
        Arena a = new Arena("Assassin", "Warrior");
        Still("Robot2", 10, 10, 0, 0);
        for (int i = 0; i < 4; ++i)
        {
            // Traps go down at x = -12, -9, -6 and -3 on z = -16, 6 seconds apart. The expected
            // -9, -6, -3 means the first trap, at -12, is gone. The player stands on each new trap
            // without being stunned.
            Arena.Place(a.Player, -12 + 3 * i, -16, 0, 0);
            a.Hold(1, 0.6f);
            a.Run(6);
        }
        Assert.False(a.Player.GetComponent<PlayerEffect>().CheckStun());
        Assert.Equal(new[] { -9f, -6f, -3f }, Engine.Live().Where(g => g.name == "StunTrap(Clone)").Select(g => g.transform.position.x).OrderBy(x => x));
    }

    [Fact]
    public void Robot_assassin_flees_a_target_that_faces_it_and_lays_a_trap_on_the_way()
    {
        Arena a = new Arena("Alchemist", "Assassin");
        GameObject r2 = Robot("Robot2", 1, 0, 0, -6, -6);
        // The player at (-6,-6) faces (0,0), where the robot stands. This is what sends the robot
        // into Flee rather than Attack.
        Arena.Place(a.Player, -6, -6, 0, 0);
        a.Run(0.1f);
        Assert.Equal(AIBehavior.Flee, Behavior(r2));
        a.Run(1.5f);
        Assert.True(a.Logged("Robot2: StunTrap"));
        Assert.NotNull(Spawned("StunTrap(Clone)"));
        Assert.Equal(100, Match.Health(a.Player));
    }

    [Fact]
    public void Robot_assassin_throws_darts_in_slot_2_and_cloaks_in_slot_0_when_it_flees()
    {
        Arena a = new Arena("Alchemist", "Assassin", "Assassin");
        Robot("Robot2", 2, 0, 0, -6, -6);
        GameObject r3 = Robot("Robot3", 0, 6, -6, -6, -6);
        // The player faces (6,-6), straight at Robot3, so Robot3 flees and cloaks. Robot2 at (0,0)
        // is not faced. A health of 85 or less means at least one 15-point dart landed.
        Arena.Place(a.Player, -6, -6, 6, -6);
        a.Run(2);
        Assert.True(a.Logged("Robot2: Dart"));
        Assert.True(Match.Health(a.Player) <= 85);
        Assert.Equal(AIBehavior.Flee, Behavior(r3));
        Assert.True(r3.GetComponent<AIAssassinCloak>().CheckCloaking());
    }

    // Alchemist

    [Fact]
    public void AL_1_player_dagger_hits_and_makes_the_robots_bleed()
    {
        Arena a = new Arena("Alchemist", "Warrior", "Cultist");
        GameObject r2 = Still("Robot2", -12, -10.2f, -12, -12), r3 = Still("Robot3", -10.8f, -10.8f, -12, -12);
        a.Match.Touch(new Vector3(-12, 0, -10.2f));
        a.Run(0.5f);
        Assert.True(a.Logged("Robot2: 85 health, bleeding"));
        Assert.True(a.Logged("Robot3: 85 health, bleeding"));
        a.Run(3);
        // The hit takes 15, leaving 85, and the bleed takes 6 more (85 - 79) before isBleeding
        // turns off within the 3.5 seconds.
        Assert.Equal(79, Match.Health(r2));
        Assert.False(Arena.Field<bool>(r2.GetComponent<AIEffect>(), "isBleeding"));
    }

    [Fact]
    public void AL_1_a_robot_bleeds_to_death_after_the_player_who_stabbed_it_has_left()
    {
        Arena a = new Arena("Alchemist", "Warrior");
        GameObject r2 = Still("Robot2", -12, -10.2f, -12, -12);
        a.Match.Touch(new Vector3(-12, 0, -10.2f));
        a.Run(0.5f);
        // Health is forced to 1 through reflection and the attacker is destroyed. The bleed must
        // still finish the robot within a second, and NoErrors shows that the missing attacker
        // raised nothing.
        Arena.Set(r2.GetComponent<AIHealth>(), "health", 1);
        Object.Destroy(a.Player);
        a.Run(1);
        Assert.True(r2.GetComponent<AIEffect>().CheckDead());
        a.NoErrors();
    }

    [Fact]
    public void AL_2_player_bomb_in_slot_0_is_thrown_on_a_drag()
    {
        Arena a = new Arena("Alchemist", "Warrior");
        Still("Robot2", 10, 10, 0, 0);
        Drag(a, 0, -12, -8);
        a.Run(0.6f);
        Assert.True(a.Logged("Player1: Bomb"));
        // Only the sign of the bomb's z velocity is checked, not its speed or where it lands.
        Assert.True(Spawned("Bomb(Clone)").GetComponent<Rigidbody>().velocity.z > 0);
    }

    [Fact]
    public void AL_3_bomb_explodes_on_the_robot_it_hits_and_blasts_the_one_beside()
    {
        Arena a = new Arena("Alchemist", "Warrior", "Cultist");
        // Robot2 at (-12,-6.5) lies on the throw line and Robot3 is about 1.6 away at (-10.5,-6).
        // Each falls from 100 to 70, so the blast deals 30. The player is unharmed, outside it.
        GameObject r2 = Still("Robot2", -12, -6.5f, 0, 0), r3 = Still("Robot3", -10.5f, -6, 0, 0);
        Drag(a, 0, -12, -8);
        a.Run(1.5f);
        Assert.Equal(70, Match.Health(r2));
        Assert.Equal(70, Match.Health(r3));
        Assert.Equal(100, Match.Health(a.Player));
    }

    [Fact]
    public void AL_3_bomb_of_a_thrower_who_has_left_still_kills_all_it_blasts()
    {
        Arena a = new Arena("Alchemist", "Warrior", "Cultist");
        GameObject r2 = Still("Robot2", -12, -6.5f, 0, 0), r3 = Still("Robot3", -10.5f, -6, 0, 0);
        // TakeDamage(80) leaves each robot at 20, below the 30 a blast deals. The player is
        // destroyed 0.6 s after the throw, so the bomb is already in flight.
        r2.GetComponent<AIHealth>().TakeDamage(80);
        r3.GetComponent<AIHealth>().TakeDamage(80);
        Drag(a, 0, -12, -8);
        a.Run(0.6f);
        Object.Destroy(a.Player);
        a.Run(1);
        Assert.True(r2.GetComponent<AIEffect>().CheckDead() && r3.GetComponent<AIEffect>().CheckDead());
        a.NoErrors();
    }

    [Fact]
    public void AL_4_player_molotov_in_slot_1_lands_at_the_dragged_point()
    {
        Arena a = new Arena("Alchemist", "Warrior");
        Still("Robot2", 10, 10, 0, 0);
        Drag(a, 1, -12, -6);
        a.Run(0.6f);
        Assert.True(a.Logged("Player1: Molotov"));
        a.Run(2);
        // The check allows up to one unit of distance from the dragged ground point after 2.6
        // seconds.
        Assert.True((Spawned("Molotov(Clone)").transform.position - new Vector3(-12, 0, -6)).magnitude < 1);
    }

    [Fact]
    public void AL_5_molotov_burns_everyone_near_where_it_lands_for_a_while()
    {
        Arena a = new Arena("Alchemist", "Warrior", "Cultist");
        // The robots stand 1.5 units on either side of the landing point at (-12,-6). Health that
        // stops changing between 8 and 11 seconds, and a missing clone, show that the fire has
        // ended.
        GameObject r2 = Still("Robot2", -13.5f, -6, 0, 0), r3 = Still("Robot3", -10.5f, -6, 0, 0);
        Drag(a, 1, -12, -6);
        a.Run(4);
        Assert.True(Match.Health(r2) < 100 && Match.Health(r3) < 100);
        a.Run(4);
        int burnt = Match.Health(r2);
        a.Run(3);
        Assert.Equal(burnt, Match.Health(r2));
        Assert.Null(Spawned("Molotov(Clone)"));
    }

    [Fact]
    public void AL_6_player_potion_in_slot_2_lands_at_the_dragged_point()
    {
        Arena a = new Arena("Alchemist", "Warrior");
        Still("Robot2", 10, 10, 0, 0);
        Drag(a, 2, -12, -6);
        a.Run(0.6f);
        Assert.True(a.Logged("Player1: Potion"));
        a.Run(2);
        Assert.True((Spawned("Potion(Clone)").transform.position - new Vector3(-12, 0, -6)).magnitude < 1);
    }

    [Fact]
    public void AL_7_potion_first_poisons_the_one_that_touches_it()
    {
        Arena a = new Arena("Alchemist", "Warrior");
        GameObject r2 = Still("Robot2", 10, 10, 0, 0);
        Drag(a, 2, -12, -6);
        a.Run(2.5f);
        // The potion has 2.5 seconds to land, then Robot2 is put one unit from it. The fall from
        // 100 to 80 shows a poison of 20, and the clone is gone a second later.
        Arena.Place(r2, -12, -5, 0, 0);
        a.Run(0.5f);
        Assert.Equal(80, Match.Health(r2));
        a.Run(1);
        Assert.Null(Spawned("Potion(Clone)"));
    }

    [Fact]
    public void Potion_turns_to_healing_after_its_switch_time()
    {
        Arena a = new Arena("Alchemist", "Warrior");
        GameObject r2 = Still("Robot2", 10, 10, 0, 0);
        r2.GetComponent<AIHealth>().TakeDamage(50);
        Drag(a, 2, -12, -6);
        // The robot, at 50 after TakeDamage, meets the potion only after 4.5 seconds and rises to
        // 70. With the 2.5-second poison case above, this puts the switch between 2.5 and 4.5
        // seconds.
        a.Run(4.5f);
        Arena.Place(r2, -12, -5, 0, 0);
        a.Run(0.5f);
        Assert.Equal(70, Match.Health(r2));
    }

    [Fact]
    public void Owner_takes_half_of_its_own_bomb_and_molotov()
    {
        Arena a = new Arena("Alchemist", "Warrior");
        Still("Robot2", 10, 10, 0, 0);
        Drag(a, 0, -12, -8);
        a.Run(0.6f);
        // The player stands at (-12,-9), one unit from the bomb's target at (-12,-8). It loses 15,
        // half of the 30 that robots take.
        Arena.Place(a.Player, -12, -9, 0, 0);
        a.Run(2.5f);
        Assert.Equal(85, Match.Health(a.Player));
        Arena.Place(a.Player, -12, -12, 0, 0);
        a.Run(3);
        Drag(a, 1, -12, -6);
        a.Run(2.5f);
        Arena.Place(a.Player, -12, -6, 0, 0);
        a.Run(1);
        // After the bomb, the player is at 85. One second on the molotov's landing point brings it
        // to 83.
        Assert.Equal(83, Match.Health(a.Player));
    }

    [Fact]
    public void AL_8_robot_alchemist_throws_molotovs_at_its_target_and_stabs_it()
    {
        Arena a = new Arena("Cultist", "Alchemist");
        Robot("Robot2", 1, 0, 0, -6, -6);
        Arena.Place(a.Player, -6, -6, 0, 0);
        a.Run(4);
        Assert.True(a.Logged("Robot2: Molotov"));
        Assert.True(a.Logged("Robot2: Attack"));
        Assert.True(Match.Health(a.Player) < 85);
        Assert.True(a.Player.GetComponent<PlayerEffect>().CheckBleeding());
        a.NoErrors();
    }

    [Fact]
    public void Robot_alchemist_throws_potions_in_slot_2_and_fights_other_robots()
    {
        Arena a = new Arena("Cultist", "Alchemist", "Warrior");
        // The player is put in the far corner at (-18,-18), facing away, so Robot2 at (4,4) has
        // only Robot3 at (10,10) to fight.
        Arena.Place(a.Player, -18, -18, -19, -19);
        Robot("Robot2", 2, 4, 4, 12, 12);
        Still("Robot3", 10, 10, 0, 0);
        a.Run(3);
        Assert.True(a.Logged("Robot2: Potion"));
        Assert.True(Match.Health(Arena.Find("Robot3")) < 100);
    }

    // Cultist

    [Fact]
    public void CU_1_player_melee_hits_and_curses_the_robots()
    {
        Arena a = new Arena("Cultist", "Warrior", "Alchemist");
        GameObject r2 = Still("Robot2", -12, -10.2f, -12, -12), r3 = Still("Robot3", -10.8f, -10.8f, -12, -12);
        a.Match.Touch(new Vector3(-12, 0, -10.2f));
        a.Run(0.5f);
        Assert.True(a.Logged("Robot2: 85 health, cursed"));
        Assert.True(a.Logged("Robot3: 85 health, cursed"));
        // The curse is gone 4.5 seconds after the hit.
        a.Run(4);
        Assert.False(r2.GetComponent<AIEffect>().CheckCurse());
    }

    [Fact]
    public void CU_2_player_fire_totem_in_slot_1_shoots_the_nearest_enemy()
    {
        Arena a = new Arena("Cultist", "Warrior", "Alchemist");
        GameObject r2 = Still("Robot2", -12, -8, 0, 0), r3 = Still("Robot3", -12, -19, 0, 0);
        a.Hold(1, 0.6f);
        a.Run(0.5f);
        // Totem objects are named after their owner, then the totem type, then a number, as
        // Player1FireTotem0 here and Robot2QuakeTotem0 below.
        FireTotem totem = Spawned("Player1FireTotem0").GetComponent<FireTotem>();
        Assert.Equal("Player1", totem.GetOwner());
        a.Run(2.5f);
        Assert.True(a.Logged("FireTotemSpell(Clone) appears"));
        // Both robots stand on x = -12, Robot2 at z = -8 and Robot3 at z = -19. Only Robot2 loses
        // 10, and the owner is not hit.
        Assert.Equal(90, Match.Health(r2));
        Assert.Equal(100, Match.Health(r3));
        Assert.Equal(100, Match.Health(a.Player));
    }

    [Fact]
    public void CU_3_player_quake_and_shock_totems_in_slots_0_and_2()
    {
        Arena a = new Arena("Cultist", "Warrior", "Alchemist");
        GameObject r2 = Still("Robot2", -12, -8, 0, 0), r3 = Still("Robot3", -16, -12, 0, 0);
        a.Hold(0, 0.6f);
        a.Run(2.5f);
        Assert.NotNull(Spawned("Player1QuakeTotem0"));
        Assert.True(a.Logged("Robot2: 95 health, trembling") && a.Logged("Robot3: 95 health, trembling"));
        // The 6-second wait comes before the second hold. The shock totem must cramp both robots
        // while the player stays free of cramp and tremble.
        a.Run(6);
        a.Hold(2, 0.6f);
        a.Run(2.5f);
        Assert.NotNull(Spawned("Player1ShockTotem0"));
        Assert.True(r2.GetComponent<AIEffect>().CheckCramp() && r3.GetComponent<AIEffect>().CheckCramp());
        Assert.False(a.Player.GetComponent<PlayerEffect>().CheckCramp() || a.Player.GetComponent<PlayerEffect>().CheckTremble());
    }

    [Fact]
    public void CU_4_robot_cultist_raises_a_totem_then_hits_curses_and_flees()
    {
        Arena a = new Arena("Alchemist", "Cultist");
        GameObject r2 = Robot("Robot2", 0, 0, 0, -6, -6);
        Arena.Place(a.Player, -6, -6, 0, 0);
        a.Run(1.6f);
        Assert.NotNull(Spawned("Robot2QuakeTotem0"));
        a.Run(2);
        Assert.True(a.Player.GetComponent<PlayerEffect>().CheckCurse());
        Assert.Equal(AIBehavior.Flee, Behavior(r2));
        a.Run(4);
        Assert.False(a.Player.GetComponent<PlayerEffect>().CheckCurse());
        Assert.Equal(AIBehavior.Attack, Behavior(r2));
        a.NoErrors();
    }

    [Fact]
    public void Robot_cultist_raises_fire_and_shock_totems_in_slots_1_and_2()
    {
        Arena a = new Arena("Alchemist", "Cultist", "Cultist");
        Robot("Robot2", 1, 0, 0, -6, -6);
        Robot("Robot3", 2, -6, 0, -6, -6);
        Arena.Place(a.Player, -6, -6, 0, 0);
        a.Run(2.5f);
        Assert.NotNull(Spawned("Robot2FireTotem0"));
        Assert.NotNull(Spawned("Robot3ShockTotem0"));
    }

    [Fact]
    public void Totems_expire_after_their_life_time_and_stop_working()
    {
        Arena a = new Arena("Cultist", "Warrior");
        GameObject r2 = Still("Robot2", -12, -8, 0, 0);
        a.Hold(0, 0.6f);
        a.Run(11);
        // Health is read only after 11 seconds, when the totem already reports expired. It must
        // not change in the next 3 seconds, by which time the totem object is removed.
        int health = Match.Health(r2);
        Assert.True(Spawned("Player1QuakeTotem0").GetComponent<QuakeTotem>().GetExpired());
        a.Run(3);
        Assert.Equal(health, Match.Health(r2));
        Assert.Null(Spawned("Player1QuakeTotem0"));
    }

    [Fact]
    public void An_enemy_hit_expires_a_totem_but_its_owner_spares_its_own()
    {
        Arena a = new Arena("Cultist", "Cultist");
        Robot("Robot2", 1, -12, -8, -12, -12);
        a.Hold(1, 0.6f);
        a.Run(1.5f);
        FireTotem own = Spawned("Player1FireTotem0").GetComponent<FireTotem>(), enemy = Spawned("Robot2FireTotem0").GetComponent<FireTotem>();
        // Robot2 is then frozen far away at (10,10), so only the player's touches act on the two
        // totems.
        Still("Robot2", 10, 10, 0, 0);
        foreach (FireTotem totem in new[] { enemy, own })
        {
            Vector3 p = totem.transform.position;
            // The player is put 1.8 units south of each totem, facing it, before the touch. The
            // enemy's totem is hit first, then the player's own.
            Arena.Place(a.Player, p.x, p.z - 1.8f, p.x, p.z);
            a.Match.Touch(p);
            a.Run(1);
        }
        Assert.True(enemy.GetExpired());
        Assert.False(own.GetExpired());
    }
}
