// The Huntress's prefabs: the player's and the robot's, with their inspector values and animator table, the plant,
// wolf and bear guards she summons, and the Arrow she shoots (the Archer reuses HuntressPrefabs.Arrow()).
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Builds the Huntress as a player and as a robot, her Arrow, and three guards. Guard() gives each
/// guard a Monster-tagged capsule with a body, a NavMeshAgent, its own animator table and a
/// NetworkAnimator. PlantGuard(), WolfGuard() and BearGuard() then add the guard's component and
/// two triggers. Player() and Robot() call every builder anew, so each character's arrow and guards
/// are separate objects.
/// </summary>
public static class HuntressPrefabs
{
    static RuntimeAnimatorController Animator()
    {
        RuntimeAnimatorController c = Prefab.Animator("Huntress");
        Prefab.Action(c, "IsAttacking", "Attack", 0.6f, 0.3f, "HuntressShoot");
        Prefab.Action(c, "IsPlantSummoning", "SummonPlant", 0.8f, 0.6f, "SummonPlant");
        Prefab.Action(c, "IsWolfSummoning", "SummonWolf", 0.8f, 0.6f, "SummonWolf");
        Prefab.Action(c, "IsBearSummoning", "SummonBear", 0.8f, 0.6f, "SummonBear");
        return c;
    }

    // the arrow: flies straight with its head along -right, its model shows after a moment
    public static GameObject Arrow()
    {
        // The Archer also calls this builder, so any change to it reaches both characters' arrows.
        GameObject arrow = Prefab.Networked("Arrow", "Untagged");
        Prefab.Sphere(arrow, 0.1f, false);
        Prefab.Body(arrow, false);
        arrow.AddComponent<MeshRenderer>().enabled = false;
        Prefab.Add(arrow, "Arrow", new { lifeTime = 3f, hitAngle = 150f, hitDamage = 15 });
        return arrow;
    }

    // a guard's body: a summon (tag Monster) that walks by its NavMeshAgent, with its own animator table
    static GameObject Guard(string name, float radius, float height, float speed, float hitTime)
    {
        RuntimeAnimatorController c = Prefab.Animator(name);
        // Length is twice hitTime: 0.6 for the plant and wolf at 0.3, and 0.8 for the bear at 0.4.
        // The event is named after the guard, e.g. WolfGuardHit.
        Prefab.Action(c, "IsAttacking", "Attack", 2 * hitTime, hitTime, name + "Hit");
        GameObject go = Prefab.Networked(name, "Monster");
        Prefab.Capsule(go, radius, height);
        // The body returned by Prefab.Body has its drag set to 0.5.
        Prefab.Body(go, true).drag = 0.5f;
        NavMeshAgent agent = go.AddComponent<NavMeshAgent>();
        agent.speed = speed;
        // stoppingDistance 1.5 is below every guard's attackRadius (2 or 2.5), so an agent stopped
        // there is within that radius.
        agent.stoppingDistance = 1.5f;
        // The guard's controller is attached here directly, with a NetworkAnimator beside it.
        go.AddComponent<Animator>().runtimeAnimatorController = c;
        go.AddComponent<NetworkAnimator>();
        go.AddComponent<AudioSource>();
        return go;
    }

    public static GameObject PlantGuard()
    {
        // The plant is the slowest guard at speed 2, and its component has no attackCheckInterval
        // or attackMaxDistance.
        GameObject go = Guard("PlantGuard", 0.4f, 1.5f, 2f, 0.3f);
        Prefab.Add(go, "PlantGuard", new { lifeTime = 15f, destroyDelay = 2f, lockCheckInterval = 0.2f, attackRadius = 2f, attackAngle = 120f, attackDamage = 10 });
        Prefab.Trigger(go, "PlantGuardSpot", 6f);
        Prefab.Trigger(go, "PlantGuardDetectAttack", 2f);
        return go;
    }

    public static GameObject WolfGuard()
    {
        // The wolf is the fastest guard at speed 6.
        GameObject go = Guard("WolfGuard", 0.4f, 1.2f, 6f, 0.3f);
        Prefab.Add(go, "WolfGuard", new { lifeTime = 15f, destroyDelay = 2f, lockCheckInterval = 0.2f, attackCheckInterval = 0.5f, attackMaxDistance = 10f, attackRadius = 2f, attackAngle = 120f, attackDamage = 10 });
        Prefab.Trigger(go, "WolfGuardSpot", 10f);
        Prefab.Trigger(go, "WolfGuardDetectAttack", 2f);
        return go;
    }

    public static GameObject BearGuard()
    {
        // The bear has the largest capsule (0.6 by 2), damage 20 and a lifeTime of 20.
        GameObject go = Guard("BearGuard", 0.6f, 2f, 4f, 0.4f);
        Prefab.Add(go, "BearGuard", new { lifeTime = 20f, destroyDelay = 2f, lockCheckInterval = 0.2f, attackCheckInterval = 0.5f, attackMaxDistance = 10f, attackRadius = 2.5f, attackAngle = 120f, attackDamage = 20 });
        Prefab.Trigger(go, "BearGuardSpot", 10f);
        Prefab.Trigger(go, "BearGuardDetectAttack", 2.5f);
        return go;
    }

    public static GameObject Player()
    {
        GameObject go = Prefab.Player("Huntress", Animator());
        Prefab.Add(go, "HuntressAttack", new { arrowInstance = Arrow(), attackForce = 20f });
        Prefab.Add(go, "HuntressSummonPlant", new { plantInstance = PlantGuard() });
        Prefab.Add(go, "HuntressSummonWolf", new { wolfInstance = WolfGuard() });
        Prefab.Add(go, "HuntressSummonBear", new { bearInstance = BearGuard() });
        // Summon intervals rise from 10 for the plant to 12 for the wolf and 15 for the bear.
        Prefab.Add(go, "HuntressController", new { rayLength = 100f, targetTouchRadius = 1f, preSkillWithinRadius = 1.5f, preSkillHoldInterval = 0.5f, summonPlantInterval = 10f, summonWolfInterval = 12f, summonBearInterval = 15f });
        return go;
    }

    public static GameObject Robot()
    {
        GameObject go = Prefab.Robot("Huntress", Animator());
        // aimCheckRange 9 is just under the DetectAttack size of 10.
        Prefab.Add(go, "AIHuntressAttack", new { arrowInstance = Arrow(), attackForce = 20f, aimCheckRange = 9f, aimCheckInterval = 0.2f, aimOffset = 1f, monsterSpotProbability = 3 });
        Prefab.Add(go, "AIHuntressSummonPlant", new { plantInstance = PlantGuard(), checkSkillInterval = 1f, summonPlantInterval = 10f, castSkillProbability = 5 });
        Prefab.Add(go, "AIHuntressSummonWolf", new { wolfInstance = WolfGuard(), checkSkillInterval = 1f, summonWolfInterval = 12f, castSkillProbability = 5 });
        Prefab.Add(go, "AIHuntressSummonBear", new { bearInstance = BearGuard(), checkSkillInterval = 1f, summonBearInterval = 15f, castSkillProbability = 5 });
        // Trigger sizes run 12 to spot, 10 to attack and 4 to flee.
        Prefab.Trigger(go, "AIHuntressSpot", 12f);
        Prefab.Trigger(go, "AIHuntressDetectAttack", 10f);
        Prefab.Trigger(go, "AIHuntressDetectFlee", 4f);
        return go;
    }
}
