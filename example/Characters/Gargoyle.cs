// The Gargoyle's prefabs: the player's and the robot's, with their inspector values and animator table.
using UnityEngine;

/// <summary>
/// Builds the Gargoyle as a player and as a robot. Its animator table adds a Cure state, driven by
/// IsCuring and IdleTime, and a dive chain of PreFly, Fly, Land, then DiveAttack or Idle. The dive
/// chain moves by triggers set from the dive components. Both versions set cureHeals 10 on their
/// health component before adding attack, cure, dive and evolve components.
/// </summary>
public static class GargoylePrefabs
{
    static RuntimeAnimatorController Animator()
    {
        RuntimeAnimatorController c = Prefab.Animator("Gargoyle");
        Prefab.Action(c, "IsAttacking", "Attack", 0.7f, 0.3f, "GargoyleHit");
        // stone form: entered after a while idle (IdleTime) while hurt (IsCuring), held until IsCuring is off
        c.AddState("Cure", 0);
        // With IdleTime at exactly 3 it stays Idle; only above 3, and with IsCuring on, does it
        // enter Cure.
        c.AddCondition(a => a.GetBool("IsCuring") && a.GetFloat("IdleTime") > 3, "Cure", "Idle");
        // Leaving Cure needs only IsCuring off, whatever IdleTime is.
        c.AddCondition(a => !a.GetBool("IsCuring"), "Idle", "Cure");
        // the dive: take off, fly (held while the scripts steer), land, then strike or stand up
        Prefab.Action(c, "IsFlying", "PreFly", 0.4f, 0.05f, "PreFly");
        // When PreFly ends it goes on to Fly.
        c.states["PreFly"].next = "Fly";
        c.AddState("Fly", 0);
        // In this table Fly, with a time of 0, is left only by the IsLanding trigger.
        c.AddTrigger("IsLanding", "Land", "Fly");
        c.AddState("Land", 0.3f);
        c.AddTrigger("IsDiveAttacking", "DiveAttack", "Land");
        // From Land, IsDiveAttacking leads to DiveAttack and IsLandingEnd leads back to Idle.
        c.AddTrigger("IsLandingEnd", "Idle", "Land");
        c.AddState("DiveAttack", 0.6f, 0.2f, "DiveAttack");
        return c;
    }

    public static GameObject Player()
    {
        GameObject go = Prefab.Player("Gargoyle", Animator());
        // GetComponent returns null if the base object carries no PlayerHealth.
        Prefab.Set(go.GetComponent<PlayerHealth>(), new { cureHeals = 10 });
        Prefab.Add(go, "GargoyleAttack", new { attackDamage = 20, attackRadius = 2.5f, attackAngle = 120f });
        // GargoyleCure is added with null instead of a value object.
        Prefab.Add(go, "GargoyleCure", null);
        // The dive's attackRadius of 3 exceeds the plain attack's 2.5.
        Prefab.Add(go, "GargoyleDiveAttack", new { flyHeight = 3f, attackRadius = 3f, attackAngle = 120f, diveStartDistance = 1.5f, smoothRate = 3f, flySpeed = 10f, diveAttackDamage = 30 });
        Prefab.Add(go, "GargoyleEvolve", new { evolveDuration = 8f, evolveLerpTime = 2f, evolveResetMaterialDelay = 1f });
        Prefab.Add(go, "GargoyleController", new { rayLength = 100f, targetTouchRadius = 1f, preSkillWithinRadius = 1.5f, preSkillHoldInterval = 0.5f, preSkillDragLength = 2f, manualCureInterval = 6f, diveAttackInterval = 6f, evolveInterval = 12f });
        return go;
    }

    public static GameObject Robot()
    {
        GameObject go = Prefab.Robot("Gargoyle", Animator());
        // The robot sets the same cureHeals on AIHealth instead.
        Prefab.Set(go.GetComponent<AIHealth>(), new { cureHeals = 10 });
        Prefab.Add(go, "AIGargoyleAttack", new { attackDamage = 20, attackRadius = 2.5f, attackAngle = 120f, lockCheckInterval = 0.2f, monsterSpotProbability = 3 });
        Prefab.Add(go, "AIGargoyleCure", new { checkSkillInterval = 1f, cureInterval = 6f, castSkillProbability = 5 });
        // The robot adds diveAttackMinDistance 5 and uses a dive interval of 8 where the player's
        // is 6.
        Prefab.Add(go, "AIGargoyleDiveAttack", new { flyHeight = 3f, attackRadius = 3f, attackAngle = 120f, diveStartDistance = 1.5f, smoothRate = 3f, flySpeed = 10f, diveAttackDamage = 30, checkSkillInterval = 1f, diveAttackMinDistance = 5f, diveAttackInterval = 8f, castSkillProbability = 5 });
        Prefab.Add(go, "AIGargoyleEvolve", new { evolveDuration = 8f, evolveLerpTime = 2f, evolveResetMaterialDelay = 1f, checkSkillInterval = 1f, evolveInterval = 12f, castSkillProbability = 5 });
        Prefab.Trigger(go, "AIGargoyleSpot", 12f);
        Prefab.Trigger(go, "AIGargoyleDetectAttack", 2.5f);
        return go;
    }
}
