// The Werewolf's prefabs: the player's and the robot's, with their inspector values and animator table.
using UnityEngine;

/// <summary>
/// Builds the Werewolf's player and robot prefabs from one animator table of four trigger actions,
/// one of which chains Dodge into DodgeAttack. Player() gives each skill its forces and damage,
/// plus a controller with cooldowns. Robot() repeats the same values and adds check intervals,
/// ranges and cast probabilities, with two trigger ranges.
/// </summary>
public static class WerewolfPrefabs
{
    // claw (WerewolfHit), forward attack (ForwardAttack), dodge then dodge attack (Dodge, DodgeAttack), howl (Howl)
    static RuntimeAnimatorController Animator()
    {
        RuntimeAnimatorController c = Prefab.Animator("Werewolf");
        Prefab.Action(c, "IsAttacking", "Attack", 0.6f, 0.25f, "WerewolfHit");
        Prefab.Action(c, "IsForwardAttacking", "ForwardAttack", 0.8f, 0.15f, "ForwardAttack");
        Prefab.Action(c, "IsDodgeAttacking", "Dodge", 0.5f, 0.05f, "Dodge");
        // The indexer needs the Dodge state that the Action call above adds, so this line must
        // come after it.
        c.states["Dodge"].next = "DodgeAttack";
        // DodgeAttack has no trigger of its own; one IsDodgeAttacking trigger plays Dodge and then
        // the attack, 0.5 + 0.8 = 1.3 s in all.
        c.AddState("DodgeAttack", 0.8f, 0.05f, "DodgeAttack");
        Prefab.Action(c, "IsHowling", "Howl", 1.2f, 0.4f, "Howl");
        return c;
    }

    public static GameObject Player()
    {
        GameObject go = Prefab.Player("Werewolf", Animator());
        Prefab.Add(go, "WerewolfAttack", new { attackDamage = 20, attackRadius = 2.5f, attackAngle = 120f });
        // The forward attack pushes with 1500; the dodge attack splits into 1000 forward and 500
        // for the dodge.
        Prefab.Add(go, "WerewolfForwardAttack", new { forwardForce = 1500f, forwardAttackDamage = 25 });
        Prefab.Add(go, "WerewolfDodgeAttack", new { forwardForce = 1000f, dodgeForce = 500f, dodgeAttackDamage = 25 });
        // The howl pulls with 1000 within radius 8.
        Prefab.Add(go, "WerewolfHowl", new { howlRadius = 8f, pullForce = 1000f });
        Prefab.Add(go, "WerewolfController", new { rayLength = 100f, targetTouchRadius = 1f, preSkillWithinRadius = 1.5f, preSkillHoldInterval = 0.5f, preSkillDragLength = 2f, forwardAttackInterval = 5f, dodgeAttackInterval = 6f, howlInterval = 8f });
        return go;
    }

    public static GameObject Robot()
    {
        GameObject go = Prefab.Robot("Werewolf", Animator());
        Prefab.Add(go, "AIWerewolfAttack", new { attackDamage = 20, attackRadius = 2.5f, attackAngle = 120f, lockCheckInterval = 0.2f, monsterSpotProbability = 3 });
        Prefab.Add(go, "AIWerewolfForwardAttack", new { forwardForce = 1500f, forwardAttackDamage = 25, checkSkillInterval = 1f, forwardAttackCheckOffset = 1f, forwardAttackCheckRange = 6f, forwardAttackInterval = 5f, castSkillProbability = 5 });
        Prefab.Add(go, "AIWerewolfDodgeAttack", new { forwardForce = 1000f, dodgeForce = 500f, dodgeAttackDamage = 25, checkSkillInterval = 1f, dodgeAttackAttackInterval = 6f, castSkillProbability = 5 });
        Prefab.Add(go, "AIWerewolfHowl", new { howlRadius = 8f, pullForce = 1000f, checkSkillInterval = 1f, howlInterval = 8f, castSkillProbability = 5 });
        Prefab.Trigger(go, "AIWerewolfSpot", 12);
        // Only spot at 12 and attack at 2.5; this robot has no flee range.
        Prefab.Trigger(go, "AIWerewolfDetectAttack", 2.5f);
        return go;
    }
}
