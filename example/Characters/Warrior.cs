// The Warrior's prefabs: the player's and the robot's, with their inspector values and animator table.
using UnityEngine;

/// <summary>
/// Builds the Warrior's player and robot prefabs. Animator() adds a Block state entered after
/// idling and left on moving, a Charge state held on IsCharging, and three trigger actions. It then
/// limits every trigger transition except Die to start from Idle, Move or Block. The player's
/// components get the skill values plus a controller of input and cooldown settings. The robot's
/// components repeat those values with check ranges and probabilities and get four trigger ranges
/// from 12 down to 1.
/// </summary>
public static class WarriorPrefabs
{
    static RuntimeAnimatorController Animator()
    {
        RuntimeAnimatorController c = Prefab.Animator("Warrior");
        Prefab.Action(c, "IsAttacking", "Attack", 0.7f, 0.3f, "Hit");
        c.AddState("Block", 0);
        // Example: IdleTime 1.2 moves Idle into Block, 0.9 stays Idle.
        c.AddCondition(a => a.GetFloat("IdleTime") > 1, "Block", "Idle");
        c.AddCondition(a => a.GetBool("IsMoving"), "Move", "Block");
        c.AddState("Charge", 0);
        // Charge may start from Attack, unlike the trigger actions once the loop below has run.
        c.AddBool("IsCharging", "Charge", "Idle", "Move", "Block", "Attack");
        Prefab.Action(c, "IsRoaring", "Roar", 1f, 0.4f, "Roar");
        Prefab.Action(c, "IsCountering", "Counter", 1.5f, 0.1f, "Counter");
        // Runs after all actions are added; the Die transition keeps whatever sources it had.
        foreach (RuntimeAnimatorController.Transition t in c.transitions)
        {
            if (t.trigger != null && t.to != "Die")
            {
                // This also drops Charge and the action states as sources, e.g. a Roar cannot
                // start during a Counter.
                t.from = new[] { "Idle", "Move", "Block" };
            }
        }
        return c;
    }

    public static GameObject Player()
    {
        GameObject go = Prefab.Player("Warrior", Animator());
        Prefab.Add(go, "WarriorAttack", new { attackDamage = 20, attackRadius = 2.5f, attackAngle = 120f });
        Prefab.Add(go, "WarriorBlock", new { blockAngle = 120f });
        // A charge runs up to speed 14 for 0.6 s and stuns for 2 s.
        Prefab.Add(go, "WarriorCharge", new { maxChargeSpeed = 14f, chargeSmoothTime = 0.05f, stunDuration = 2f, chargeDuration = 0.6f });
        Prefab.Add(go, "WarriorRoar", new { roarRadius = 6f, trembleDuration = 3f });
        Prefab.Add(go, "WarriorCounter", new { counterAngle = 120f });
        Prefab.Add(go, "WarriorController", new { rayLength = 100f, targetTouchRadius = 1f, preSkillWithinRadius = 1.5f, preSkillHoldInterval = 0.5f, preSkillDragLength = 2f, chargeInterval = 5f, roarInterval = 8f, counterInterval = 6f });
        return go;
    }

    public static GameObject Robot()
    {
        GameObject go = Prefab.Robot("Warrior", Animator());
        Prefab.Add(go, "AIWarriorAttack", new { attackDamage = 20, attackRadius = 2.5f, attackAngle = 120f, lockCheckInterval = 0.2f, monsterSpotProbability = 3 });
        Prefab.Add(go, "AIWarriorCharge", new { maxChargeSpeed = 14f, stunDuration = 2f, chargeDuration = 0.6f, checkSkillInterval = 1f, chargeCheckOffset = 1f, chargeCheckRange = 8f, chargeInterval = 5f, castSkillProbability = 5 });
        Prefab.Add(go, "AIWarriorRoar", new { roarRadius = 6f, trembleDuration = 3f, checkSkillInterval = 1f, roarInterval = 8f, castSkillProbability = 5 });
        Prefab.Add(go, "AIWarriorCounter", new { counterAngle = 120f, counterCheckRange = 15f, counterMinDistance = 2f, counterInterval = 6f });
        Prefab.Trigger(go, "AIWarriorSpot", 12);
        Prefab.Trigger(go, "AIWarriorDetectAttack", 2.5f);
        // Four trigger ranges: spot 12, counter 10, attack 2.5 and charge 1.
        Prefab.Trigger(go, "AIWarriorDetectCharge", 1f);
        Prefab.Trigger(go, "AIWarriorDetectCounter", 10f);
        return go;
    }
}
