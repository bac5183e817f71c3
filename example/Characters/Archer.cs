// The Archer's prefabs: the player's and the robot's, with their inspector values and animator table, and the
// VenomousArrow she shoots (her Arrow is HuntressPrefabs.Arrow()).
using UnityEngine;

/// <summary>
/// Builds the Archer as a player and as a robot, each from a base object with the animator table
/// from Animator(). The player gets multi-shot, dead aim and venomous components plus a controller
/// with their intervals. The robot adds a plain-shot component and three triggers for spotting,
/// attacking and fleeing. Each component that takes an arrow gets one built at that moment by
/// HuntressPrefabs.Arrow() or VenomousArrow().
/// </summary>
public static class ArcherPrefabs
{
    static RuntimeAnimatorController Animator()
    {
        RuntimeAnimatorController c = Prefab.Animator("Archer");
        // The multi shot (0.8) and dead aim (1) rows are longer than the plain shot (0.6).
        Prefab.Action(c, "IsAttacking", "Attack", 0.6f, 0.3f, "Shoot");
        Prefab.Action(c, "IsMultiAttacking", "MultiAttack", 0.8f, 0.4f, "MultiShoot");
        Prefab.Action(c, "IsDeadAiming", "DeadAim", 1f, 0.6f, "DeadAim");
        Prefab.Action(c, "IsVenomousAttacking", "VenomousAttack", 0.7f, 0.35f, "VenomousShoot");
        return c;
    }

    // the poisoned arrow: flies like the Arrow, poisons instead of hurting
    public static GameObject VenomousArrow()
    {
        GameObject arrow = Prefab.Networked("VenomousArrow", "Untagged");
        Prefab.Sphere(arrow, 0.1f, false);
        Prefab.Body(arrow, false);
        // The renderer starts disabled, as the Arrow's does.
        arrow.AddComponent<MeshRenderer>().enabled = false;
        // lifeTime and hitAngle match the Arrow's. Damage is 3 with a venomousDuration of 6.
        Prefab.Add(arrow, "VenomousArrow", new { lifeTime = 3f, hitAngle = 150f, venomousDuration = 6f, venomousTriggerDistance = 1f, venomousDamage = 3 });
        return arrow;
    }

    // the multi-shot's shoot points: a fan of three in front of the chest
    static Transform[] ShootPoints(GameObject go)
    {
        Transform[] points = new Transform[3];
        for (int i = 0; i < 3; ++i)
        {
            // i = 0, 1, 2 gives -15, 0 and 15 degrees.
            float angle = (i - 1) * 15f;
            // The offset (0, 1, 0.8) is turned by the same angle. At 15 degrees it becomes about
            // (0.21, 1, 0.77), so all three points lie 0.8 from the vertical axis.
            points[i] = Prefab.Child(go, "ShootPoint" + i, Quaternion.Euler(0, angle, 0) * new Vector3(0, 1, 0.8f)).transform;
            // Each point faces out along its own angle, so the outer forwards are 30 degrees
            // apart.
            points[i].localRotation = Quaternion.Euler(0, angle, 0);
        }
        return points;
    }

    // the dead aim's effect: the ray leaves from it along its forward
    static ParticleSystem DeadAimEffect(GameObject go)
    {
        // No rotation is set, so the effect's forward is the Archer's.
        return Prefab.Child(go, "DeadAimEffect", new Vector3(0, 1, 0.6f)).AddComponent<ParticleSystem>();
    }

    public static GameObject Player()
    {
        GameObject go = Prefab.Player("Archer", Animator());
        Prefab.Add(go, "ArcherMultiAttack", new { arrowInstance = HuntressPrefabs.Arrow(), shootPoints = ShootPoints(go), multiAttackForce = 20f });
        // Dead aim reaches 20 and deals 40, against the Arrow's 15.
        Prefab.Add(go, "ArcherDeadAim", new { deadAimEffect = DeadAimEffect(go), deadAimRange = 20f, deadAimDamage = 40 });
        Prefab.Add(go, "ArcherVenomousAttack", new { venomousArrowInstance = VenomousArrow(), venomousAttackForce = 20f });
        Prefab.Add(go, "ArcherController", new { rayLength = 100f, targetTouchRadius = 1f, preSkillWithinRadius = 1.5f, preSkillDragLength = 2f, multiAttackInterval = 6f, deadAimInterval = 8f, venomousAttackInterval = 6f });
        return go;
    }

    public static GameObject Robot()
    {
        GameObject go = Prefab.Robot("Archer", Animator());
        // Only the robot has a plain shot component. Its aimCheckRange of 9 is just under the
        // DetectAttack size of 10.
        Prefab.Add(go, "AIArcherAttack", new { arrowInstance = HuntressPrefabs.Arrow(), attackForce = 20f, aimCheckRange = 9f, aimCheckInterval = 0.2f, aimOffset = 1f, monsterSpotProbability = 3 });
        Prefab.Add(go, "AIArcherMultiAttack", new { arrowInstance = HuntressPrefabs.Arrow(), shootPoints = ShootPoints(go), multiAttackForce = 20f, checkSkillInterval = 1f, multiAttackInterval = 6f, castSkillProbability = 5 });
        Prefab.Add(go, "AIArcherDeadAim", new { deadAimEffect = DeadAimEffect(go), deadAimRange = 20f, deadAimDamage = 40, checkSkillInterval = 1f, deadAimInterval = 8f, castSkillProbability = 5 });
        Prefab.Add(go, "AIArcherVenomousAttack", new { venomousArrowInstance = VenomousArrow(), venomousAttackForce = 20f, checkSkillInterval = 1f, venomousAttackInterval = 6f, castSkillProbability = 5 });
        // The three trigger sizes run 12, 10 and 4.
        Prefab.Trigger(go, "AIArcherSpot", 12f);
        Prefab.Trigger(go, "AIArcherDetectAttack", 10f);
        Prefab.Trigger(go, "AIArcherDetectFlee", 4f);
        return go;
    }
}
