// The Demon's prefabs: the player's and the robot's, with their inspector values and animator table, and the
// Meteor and FirePath they spawn.
using UnityEngine;

public static class DemonPrefabs
{
    static RuntimeAnimatorController Animator()
    {
        RuntimeAnimatorController c = Prefab.Animator("Demon");
        Prefab.Action(c, "IsAttacking", "Attack", 0.7f, 0.3f, "DemonHit");
        Prefab.Action(c, "IsFireNovaing", "FireNova", 1f, 0.4f, "FireNova");
        Prefab.Action(c, "IsMeteoring", "Meteor", 0.8f, 0.4f, "CastMeteor");
        return c;
    }

    // the meteor: one particle that starts 4 m behind and 10 m above the hit point (the child MeteorHit) and
    // falls onto it in about a second; its collision with the ground sends OnParticleCollision
    public static GameObject Meteor()
    {
        GameObject go = Prefab.Networked("Meteor", "Untagged");
        ParticleSystem ps = go.AddComponent<ParticleSystem>();
        ps.playOnAwake = true;
        ps.startDelay = 0.2f;
        ps.startLifetime = 2;
        ps.startSpeed = 4;
        ps.gravityModifier = 2;
        ParticleSystem.CollisionModule collision = ps.collision;
        collision.enabled = true;
        collision.sendCollisionMessages = true;
        go.AddComponent<AudioSource>();
        Prefab.Add(go, "Meteor", new { meteorHitTransform = Prefab.Child(go, "MeteorHit", new Vector3(0, -10, 4)), hitDamage = 30, damageRadius = 3f, destroyDelay = 1f });
        return go;
    }

    // a patch of the burning path: a trigger on the ground that burns who stands in it until it ends
    public static GameObject FirePath()
    {
        GameObject go = Prefab.Networked("FirePath", "FirePath");
        go.AddComponent<ParticleSystem>().loop = true;
        Prefab.Sphere(go, 1f, true);
        Prefab.Add(go, "FirePath", new { burnDamage = 5, burnRate = 0.5f, lifeTime = 5f, destroyDelay = 0.5f });
        return go;
    }

    public static GameObject Player()
    {
        GameObject go = Prefab.Player("Demon", Animator());
        GameObject meteor = Meteor();
        Prefab.Add(go, "DemonAttack", new { attackDamage = 20, attackRadius = 2.5f, attackAngle = 120f });
        Prefab.Add(go, "DemonFireNova", new { fireNovaRadius = 5f, fireNovaForce = 400f, fireNovaDamage = 15 });
        Prefab.Add(go, "DemonFirePath", new { firePath = FirePath() });
        Prefab.Add(go, "DemonMeteor", new { meteorInstance = meteor, meteorHitTransform = meteor.transform.Find("MeteorHit"), meteorHeight = 10f });
        Prefab.Add(go, "DemonController", new { rayLength = 100f, targetTouchRadius = 1f, preSkillWithinRadius = 1.5f, preSkillHoldInterval = 0.5f, preSkillDragLength = 2f, fireNovaInterval = 8f, firePathInterval = 3f, meteorInterval = 8f });
        return go;
    }

    public static GameObject Robot()
    {
        GameObject go = Prefab.Robot("Demon", Animator());
        GameObject meteor = Meteor();
        Prefab.Add(go, "AIDemonAttack", new { attackDamage = 20, attackRadius = 2.5f, attackAngle = 120f, lockCheckInterval = 0.2f, monsterSpotProbability = 3 });
        Prefab.Add(go, "AIDemonFireNova", new { fireNovaRadius = 5f, fireNovaForce = 400f, fireNovaDamage = 15, checkSkillInterval = 1f, fireNovaInterval = 8f, castSkillProbability = 5 });
        Prefab.Add(go, "AIDemonFirePath", new { firePath = FirePath(), checkSkillInterval = 1f, firePathInterval = 3f, castSkillProbability = 5 });
        Prefab.Add(go, "AIDemonMeteor", new { meteorInstance = meteor, meteorHitTransform = meteor.transform.Find("MeteorHit"), meteorHeight = 10f, checkSkillInterval = 1f, meteorMaxDistance = 12f, meteorMinDistance = 4f, meteorInterval = 8f, meteorWaitTime = 1f, castSkillProbability = 5, predictMeteorProbability = 3, predictMeteorMaxOffset = 3, predictMeteorMinOffset = 1 });
        Prefab.Trigger(go, "AIDemonSpot", 12);
        Prefab.Trigger(go, "AIDemonDetectAttack", 2.5f);
        return go;
    }
}
