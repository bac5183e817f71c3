// The Winter's prefabs: the player's and the robot's, with their inspector values and animator table, and the
// IceSpike and IceBarrier they spawn.
using UnityEngine;

/// <summary>
/// Builds the Winter's player and robot prefabs and the IceSpike and IceBarrier prefabs their
/// skills spawn. Animator() is four trigger actions. Each skill call builds a new spike or barrier
/// prefab. The spike is a solid ball launched with attackForce 15 from a ShootPoint 1 up and 1
/// ahead, and the barrier is placed at iceBarrierHeight 0. The robot repeats the player's values
/// and adds checks, distances and cast probabilities.
/// </summary>
public static class WinterPrefabs
{
    static RuntimeAnimatorController Animator()
    {
        RuntimeAnimatorController c = Prefab.Animator("Winter");
        Prefab.Action(c, "IsAttacking", "Attack", 0.7f, 0.3f, "WinterHit");
        Prefab.Action(c, "IsSpiking", "IceSpike", 0.8f, 0.4f, "CastIceSpike");
        Prefab.Action(c, "IsBarriering", "IceBarrier", 0.8f, 0.4f, "CastIceBarrier");
        Prefab.Action(c, "IsIceNovaing", "IceNova", 1f, 0.4f, "IceNova");
        return c;
    }

    // the ice spike: a solid ball flying without gravity until it hits something; its mesh shows after 0.03 s
    public static GameObject IceSpike()
    {
        GameObject go = Prefab.Networked("IceSpike", "Untagged");
        // Unlike the trigger spheres of the other projectiles, this sphere is solid and the body
        // is not made kinematic, so physics moves the spike once launched.
        Prefab.Sphere(go, 0.3f, false);
        Prefab.Body(go, false);
        // The mesh child starts disabled, hidden until it is switched on.
        Prefab.Child(go, "Mesh", Vector3.zero).AddComponent<MeshRenderer>().enabled = false;
        Prefab.Add(go, "IceSpike", new { hitDamage = 20, lifeTime = 3f, frozenDuration = 2f, frozenBasicMoveRate = 0.5f });
        return go;
    }

    // the ice barrier: a wall of three solid blocks across the caster's facing, lasting the particle lifetime
    public static GameObject IceBarrier()
    {
        GameObject go = Prefab.Networked("IceBarrier", "Untagged");
        // The 5 s particle lifetime is the barrier's life.
        go.AddComponent<ParticleSystem>().startLifetime = 5;
        // A kinematic body joins the three child colliders into one compound that physics does not
        // push.
        Prefab.Body(go, false).isKinematic = true;
        // i = -1, 0, 1 puts blocks at x = -1.4, 0 and 1.4, one up; with radius 0.8, neighbours
        // overlap by 0.8 + 0.8 - 1.4 = 0.2, giving a wall 4.4 wide with no gaps.
        for (int i = -1; i <= 1; ++i)
        {
            Prefab.Sphere(Prefab.Child(go, "Ice", new Vector3(i * 1.4f, 1, 0)), 0.8f, false);
        }
        // Collisions deal 10 damage, starting 0.3 s after the barrier appears.
        Prefab.Add(go, "IceBarrier", new { collisionDamage = 10, destroyDelay = 0.5f, damageBeginDelay = 0.3f });
        return go;
    }

    public static GameObject Player()
    {
        GameObject go = Prefab.Player("Winter", Animator());
        Prefab.Add(go, "WinterAttack", new { attackDamage = 15, attackRadius = 2.5f, attackAngle = 120f });
        // Here shootPoint is passed as the GameObject, not its transform as in the other
        // characters.
        Prefab.Add(go, "WinterIceSpike", new { iceSpike = IceSpike(), shootPoint = Prefab.Child(go, "ShootPoint", new Vector3(0, 1, 1)), attackForce = 15f });
        Prefab.Add(go, "WinterIceBarrier", new { iceBarrier = IceBarrier(), iceBarrierHeight = 0f });
        Prefab.Add(go, "WinterIceNova", new { iceNovaRadius = 5f, frozenDuration = 3f, frozenBasicMoveRate = 0.5f, iceNovaDamage = 15 });
        Prefab.Add(go, "WinterController", new { rayLength = 100f, targetTouchRadius = 1f, preSkillWithinRadius = 1.5f, preSkillHoldInterval = 0.5f, preSkillDragLength = 2f, iceSpikeInterval = 4f, iceBarrierInterval = 8f, iceNovaInterval = 8f });
        return go;
    }

    public static GameObject Robot()
    {
        GameObject go = Prefab.Robot("Winter", Animator());
        Prefab.Add(go, "AIWinterAttack", new { attackDamage = 15, attackRadius = 2.5f, attackAngle = 120f, lockCheckInterval = 0.2f, monsterSpotProbability = 3 });
        // The robot casts a spike only between iceSpikeMinDistance 4 and iceSpikeCheckRange 12.
        Prefab.Add(go, "AIWinterIceSpike", new { iceSpike = IceSpike(), shootPoint = Prefab.Child(go, "ShootPoint", new Vector3(0, 1, 1)), attackForce = 15f, checkSkillInterval = 1f, iceSpikeMinDistance = 4f, iceSpikeCheckOffset = 1f, iceSpikeCheckRange = 12f, iceSpikeInterval = 4f, castSkillProbability = 5 });
        // The robot places the barrier up to 8 away, predicting 3 ahead, within a 90 degree cast
        // angle.
        Prefab.Add(go, "AIWinterIceBarrier", new { iceBarrier = IceBarrier(), iceBarrierHeight = 0f, checkSkillInterval = 1f, iceBarrierMaxDistance = 8f, iceBarrierPredictDistance = 3f, iceBarrierInterval = 8f, iceBarrierCheckCastAngle = 90f, castSkillProbability = 5 });
        Prefab.Add(go, "AIWinterIceNova", new { iceNovaRadius = 5f, frozenDuration = 3f, frozenBasicMoveRate = 0.5f, iceNovaDamage = 15, checkSkillInterval = 1f, iceNovaInterval = 8f, castSkillProbability = 5 });
        Prefab.Trigger(go, "AIWinterSpot", 12);
        Prefab.Trigger(go, "AIWinterDetectAttack", 2.5f);
        return go;
    }
}
