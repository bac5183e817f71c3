// The Joker's prefabs (a robot only): the robot with its inspector values and animator table, the BounceBall it
// shoots, the BallBombing it drops and the JokerDuplication it leaves.
using UnityEngine;
using UnityEngine.Networking;

public static class JokerPrefabs
{
    static RuntimeAnimatorController Animator()
    {
        RuntimeAnimatorController c = Prefab.Animator("Joker");
        Prefab.Action(c, "IsAttacking", "Attack", 0.6f, 0.3f, "BounceAttack");
        Prefab.Action(c, "IsDuplicating", "Duplicate", 0.8f, 0.4f, "Duplicate");
        Prefab.Action(c, "IsTeleporting", "Teleport", 0.6f, 0.3f, "Teleport");
        Prefab.Action(c, "IsBombing", "Bombing", 0.8f, 0.4f, "CastBombing");
        return c;
    }

    // the ball the Joker and its clone throw: flies forward, bounces on the ground and off the walls
    public static GameObject BounceBall()
    {
        GameObject ball = Prefab.Networked("BounceBall", "Untagged");
        Prefab.Sphere(ball, 0.3f, false);
        Prefab.Body(ball, true);
        ball.AddComponent<MeshRenderer>();
        Prefab.Add(ball, "BounceBall", new { hitDamage = 15, bounceForce = 10f, bounceSpeed = 4f, groundCheckDistance = 0.35f, lifeTime = 3f });
        return ball;
    }

    // the bomb that falls from above onto the aimed point and explodes there (or on the first player it meets)
    public static GameObject BallBombing()
    {
        GameObject ball = Prefab.Networked("BallBombing", "Untagged");
        Prefab.Sphere(ball, 0.5f, false);
        Prefab.Body(ball, false);
        ball.AddComponent<MeshRenderer>();
        ball.AddComponent<AudioSource>().clip = new AudioClip("explosionSound");
        GameObject explosion = Prefab.Child(ball, "ExplosionEffect", Vector3.zero);
        explosion.SetActive(false);
        Prefab.Add(ball, "BallBombing", new { explosionEffect = explosion.AddComponent<ParticleSystem>(), bombingForce = 8f, explosionForce = 300f, explosionRadius = 3f, destroyDelay = 1f, explosionDamage = 25 });
        return ball;
    }

    // the clone: a summon (tag Monster) that turns and throws with the Joker while it stays near
    public static GameObject JokerDuplication()
    {
        RuntimeAnimatorController c = Prefab.Animator("JokerDuplication");
        Prefab.Action(c, "IsAttacking", "Attack", 0.6f, 0.3f, "BounceAttack");
        GameObject clone = Prefab.Networked("JokerDuplication", "Monster");
        Prefab.Capsule(clone, 0.5f, 2);
        clone.AddComponent<Animator>().runtimeAnimatorController = c;
        clone.AddComponent<NetworkAnimator>();
        clone.AddComponent<AudioSource>();
        Prefab.Add(clone, "JokerDuplication", new { bounceBall = BounceBall(), shootPoint = Prefab.Child(clone, "ShootPoint", new Vector3(0, 1, 1)).transform, lifeTime = 10f, destroyDelay = 1f });
        return clone;
    }

    public static GameObject Robot()
    {
        GameObject go = Prefab.Robot("Joker", Animator());
        Prefab.Add(go, "AIJokerAttack", new { bounceBall = BounceBall(), shootPoint = Prefab.Child(go, "ShootPoint", new Vector3(0, 1, 1)).transform, aimCheckRange = 7f, aimCheckInterval = 0.2f, aimOffset = 1f, monsterSpotProbability = 3 });
        Prefab.Add(go, "AIJokerDuplicate", new { duplicateInstance = JokerDuplication(), connectDistance = 6f, checkSkillInterval = 1f, duplicateInterval = 12f, castSkillProbability = 5 });
        Prefab.Add(go, "AIJokerTeleport", new { teleportMinDistance = 4f, teleportMaxDistance = 7f, teleportAngle = 90f, checkSkillInterval = 1f, teleportInterval = 6f, castSkillProbability = 5 });
        Prefab.Add(go, "AIJokerBombing", new { bombingInstance = BallBombing(), bombingHeight = 6f, checkSkillInterval = 1f, bombingMaxDistance = 10f, bombingInterval = 8f, castSkillProbability = 5, predictBombingProbability = 5, predictBombingMaxOffset = 3, predictBombingMinOffset = 1 });
        Prefab.Trigger(go, "AIJokerSpot", 12f);
        Prefab.Trigger(go, "AIJokerDetectAttack", 8f);
        Prefab.Trigger(go, "AIJokerDetectFlee", 3f);
        return go;
    }
}
