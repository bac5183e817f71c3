// The player's and the robot's core components as the start joins them: damage and death, kill and gold credit,
// each effect's start and end on a robot, the skill slot and its cooldown, the robot's behaviour changes.
using System.Linq;
using UnityEngine;
using Xunit;

public class CoreTests
{
    /// <summary>
    /// Builds a two-warrior duel with the player at (-12,-12) and Robot2 in the far corner at
    /// (12,12). Each is turned to face the centre (0,0), as the last two arguments of Place give
    /// the point it faces, so neither starts within reach of the other.
    /// </summary>
    static Arena Duel()
    {
        Arena arena = new Arena("Warrior", "Warrior");
        Arena.Place(arena.Player, -12, -12, 0, 0);
        Arena.Place(Arena.Find("Robot2"), 12, 12, 0, 0);
        return arena;
    }

    /// <summary>
    /// Counts the live objects that carry a Coin component, so a death that drops a coin raises the
    /// count and a pickup lowers it.
    /// </summary>
    static int Coins()
    {
        return Engine.Live().Count(g => g.GetComponent<Coin>() != null);
    }

    [Fact]
    public void Only_the_killing_hit_counts_and_a_death_drops_a_coin()
    {
        Arena arena = Duel();
        PlayerHealth player = arena.Player.GetComponent<PlayerHealth>();
        AIHealth robot = Arena.Find("Robot2").GetComponent<AIHealth>();
        // TakeDamage returns true only for the hit that brings health to zero. The first 60 leaves
        // the player alive, the second 60 kills, and a third 60 on the dead player reports false.
        // The same is then checked for the robot.
        Assert.False(player.TakeDamage(60));
        Assert.True(player.TakeDamage(60));
        Assert.False(player.TakeDamage(60));
        Assert.False(robot.TakeDamage(60));
        Assert.True(robot.TakeDamage(60));
        Assert.False(robot.TakeDamage(60));
        Assert.True(arena.Player.GetComponent<PlayerEffect>().CheckDead());
        // Death also switches off the player's PlayerMotion, and each of the two deaths leaves one
        // coin behind.
        Assert.False(arena.Player.GetComponent<PlayerMotion>().enabled);
        Assert.True(robot.GetComponent<AIEffect>().CheckDead());
        Assert.Equal(2, Coins());
    }

    [Fact]
    public void A_kill_is_credited_to_the_attacker_and_the_coin_to_who_picks_it_up()
    {
        Arena arena = Duel();
        GameObject robot = Arena.Find("Robot2");
        // With its motion off, the robot stays where it is placed: at (-10,-12), two units from
        // the player and facing it. The touch on that spot then lands the killing blow after 99
        // damage.
        robot.GetComponent<AIMotion>().enabled = false;
        robot.GetComponent<AIHealth>().TakeDamage(99);
        Arena.Place(robot, -10, -12, -12, -12);
        arena.Match.Touch(new Vector3(-10, 0, -12));
        arena.Run(1);
        Assert.Equal(1, Arena.Field<int>(arena.Player.GetComponent<PlayerScore>(), "kills"));
        // Moving the player onto the spot where the robot died lets it collect the dropped coin:
        // 10 gold and no coin left in the arena.
        Arena.Place(arena.Player, -10, -12, 0, 0);
        arena.Run(0.2f);
        Assert.Equal(10, Arena.Field<int>(arena.Player.GetComponent<PlayerScore>(), "gold"));
        Assert.Equal(0, Coins());
    }

    [Fact]
    public void Each_effect_on_a_robot_starts_and_ends_with_its_duration()
    {
        Duel();
        AIEffect effect = Arena.Find("Robot2").GetComponent<AIEffect>();
        // Every effect gets 0.5 s. After one step all five read active and the animator speed
        // reads 0. After 0.6 s, just past that duration, all have ended and the speed is back at
        // 1.
        effect.SetStun(0.5f);
        effect.SetTremble(0.5f);
        effect.SetFrozen(0.5f, 0.5f);
        effect.SetCramp(0.5f, 2);
        effect.SetCurse(0.5f);
        Engine.Step();
        Assert.True(effect.CheckStun() && effect.CheckTremble() && effect.CheckFrozen() && effect.CheckCramp() && effect.CheckCurse());
        Assert.Equal(0, effect.GetComponent<Animator>().speed);
        Engine.Run(0.6f);
        Assert.False(effect.CheckStun() || effect.CheckTremble() || effect.CheckFrozen() || effect.CheckCramp() || effect.CheckCurse());
        Assert.Equal(1, effect.GetComponent<Animator>().speed);
    }

    [Fact]
    public void Venom_hurts_a_robot_on_the_distance_it_moves_and_credits_its_owner()
    {
        Arena arena = Duel();
        GameObject robot = Arena.Find("Robot2");
        robot.GetComponent<AIEffect>().SetVenomous("Player1", 5, 1, 30);
        Engine.Step();
        // While the robot stands still the venom does nothing, so its health scale is still 1
        // after a step. The loop then moves it 1.1 units per step, four times, after which it must
        // be dead and the kill credited to Player1.
        Assert.Equal(1f, robot.GetComponent<AIHealth>().GetHealthScale());
        for (int i = 0; i < 4; ++i)
        {
            Arena.Place(robot, 12 - (i + 1) * 1.1f, 12, 0, 0);
            Engine.Step();
        }
        Assert.True(robot.GetComponent<AIHealth>().CheckDead());
        Assert.Equal(1, Arena.Field<int>(arena.Player.GetComponent<PlayerScore>(), "kills"));
    }

    [Fact]
    public void Bleeding_hurts_at_its_rate_until_it_ends()
    {
        Duel();
        AIHealth robot = Arena.Find("Robot2").GetComponent<AIHealth>();
        robot.GetComponent<AIEffect>().SetBleeding("Player1", 1, 0.25f, 5);
        // Two seconds of bleeding must leave between 75% and 85% of the robot's health.
        Engine.Run(2);
        Assert.InRange(robot.GetHealthScale(), 0.75f, 0.85f);
    }

    [Fact]
    public void A_bleed_whose_owner_has_left_still_kills_and_stops()
    {
        Arena arena = Duel();
        PlayerEffect effect = arena.Player.GetComponent<PlayerEffect>();
        // Robot2 owns the bleed and is destroyed before any tick. After 1 s the player must still
        // die, the repeating "Bleeding" invoke must be cancelled, and no error may be logged over
        // the missing owner.
        effect.SetBleeding("Robot2", 5, 0.25f, 60);
        Object.Destroy(Arena.Find("Robot2"));
        Engine.Run(1);
        Assert.True(effect.CheckDead());
        Assert.False(effect.IsInvoking("Bleeding"));
        arena.NoErrors();
    }

    [Fact]
    public void The_chosen_slot_casts_its_skill_once_per_cooldown_and_a_slot_not_0_1_or_2_is_refused()
    {
        Arena arena = Duel();
        arena.Match.Slot(1);
        // Command returns a non-null reply for each refused slot value, 7 and 1.5, and slot 1
        // stays chosen.
        Assert.NotNull(arena.Match.Command(new[] { "slot", "7" }));
        Assert.NotNull(arena.Match.Command(new[] { "slot", "1.5" }));
        arena.Run(3.5f);
        // Each round is press, 1 s hold, release, then 1.5 s, so rounds start 2.5 s apart. Roar
        // must be logged once only, so its cooldown is longer than that gap.
        for (int i = 0; i < 2; ++i)
        {
            arena.Match.Press(new Vector3(-12, 0, -12));
            arena.Run(1);
            arena.Match.Release();
            arena.Run(1.5f);
        }
        Assert.Single(arena.Log, l => l.Contains("Player1: Roar"));
        Assert.DoesNotContain(arena.Log, l => l.Contains("Player1: Charge"));
    }

    [Fact]
    public void A_robot_attacks_a_player_it_spots_and_patrols_again_when_the_player_dies_then_picks_up_its_coin()
    {
        Arena arena = Duel();
        AIMotion robot = Arena.Find("Robot2").GetComponent<AIMotion>();
        Assert.Equal(AIBehavior.Patrol, robot.GetAIBehavior());
        // Six units from the player and facing it, the robot must leave Patrol within 0.5 s. Once
        // the player is killed with 1000 damage, within 3 s the robot patrols again and has taken
        // the player's coin, worth 10 gold.
        Arena.Place(robot.gameObject, -6, -12, -12, -12);
        arena.Run(0.5f);
        Assert.NotEqual(AIBehavior.Patrol, robot.GetAIBehavior());
        arena.Player.GetComponent<PlayerHealth>().TakeDamage(1000);
        arena.Run(3);
        Assert.Equal(AIBehavior.Patrol, robot.GetAIBehavior());
        Assert.Equal(10, Arena.Field<int>(robot.GetComponent<AIScore>(), "gold"));
    }
}
