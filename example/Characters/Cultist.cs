// The Cultist's prefabs: the player's and the robot's, with their inspector values and animator table, and the
// quake, fire and shock totems they raise (with the fire totem's spell).
using UnityEngine;

/// <summary>
/// Builds the Cultist as a player and as a robot, and the three totems it raises. Totem() gives
/// each totem kind a Monster-tagged body with a 0.4 by 2 capsule and audio. QuakeTotem(),
/// FireTotem() and ShockTotem() then add the kind's component. Player() and Robot() share one totem
/// point per character across all three totem skills and call the totem builders anew. The robot
/// adds timing and odds fields and two triggers.
/// </summary>
public static class CultistPrefabs
{
    static RuntimeAnimatorController Animator()
    {
        RuntimeAnimatorController c = Prefab.Animator("Cultist");
        // The three totem rows each have length 1 and a single event at 0.5.
        Prefab.Action(c, "IsAttacking", "Attack", 0.6f, 0.3f, "CultHit");
        Prefab.Action(c, "IsQuakeToteming", "QuakeTotem", 1f, 0.5f, "QuakeTotem");
        Prefab.Action(c, "IsFireToteming", "FireTotem", 1f, 0.5f, "FireTotem");
        Prefab.Action(c, "IsShockToteming", "ShockTotem", 1f, 0.5f, "ShockTotem");
        return c;
    }

    // the point whose up axis is the way a new totem faces: the Cultist's forward
    static Transform TotemPoint(GameObject go)
    {
        GameObject point = Prefab.Child(go, "TotemPoint", Vector3.zero);
        // Euler(90, 0, 0) maps local up (0, 1, 0) onto (0, 0, 1). The point sits at the origin, so
        // only its rotation matters.
        point.transform.localRotation = Quaternion.Euler(90, 0, 0);
        return point.transform;
    }

    // a totem: a summon (tag Monster) that stands where it was raised
    static GameObject Totem(string name)
    {
        // Each call builds a new object. The Monster tag sets totems apart from the Untagged
        // projectiles.
        GameObject totem = Prefab.Networked(name, "Monster");
        Prefab.Capsule(totem, 0.4f, 2);
        totem.AddComponent<AudioSource>();
        return totem;
    }

    public static GameObject QuakeTotem()
    {
        GameObject totem = Totem("QuakeTotem");
        // All three totem kinds share lifeTime 10, destroyDelay 1 and an interval of 2.
        Prefab.Add(totem, "QuakeTotem", new { lifeTime = 10f, destroyDelay = 1f, quakeInterval = 2f, quakeRadius = 5f, quakeDamage = 5, trembleDuration = 2f });
        return totem;
    }

    // the fire totem's bolt: a particle that flies ahead, with a trigger sphere following it
    public static GameObject FireTotemSpell()
    {
        GameObject spell = Prefab.Networked("FireTotemSpell", "Untagged");
        ParticleSystem particles = spell.AddComponent<ParticleSystem>();
        particles.playOnAwake = true;
        // Speed 8 for a lifetime of 1.5 carries a particle 12 before it dies, past the totem's
        // spellRadius of 10.
        particles.startSpeed = 8;
        particles.startLifetime = 1.5f;
        // This is a trigger sphere of radius 0.3, the same as collideOffset below.
        Prefab.Sphere(spell, 0.3f, true);
        spell.AddComponent<AudioSource>();
        Prefab.Add(spell, "FireTotemSpell", new { hitDamage = 10, hitForce = 200f, collideOffset = 0.3f, destroyDelay = 0.5f });
        return spell;
    }

    public static GameObject FireTotem()
    {
        GameObject totem = Totem("FireTotem");
        // The shoot point is 1.5 up the 2-high capsule. Each FireTotem() call builds its own
        // FireTotemSpell.
        Prefab.Add(totem, "FireTotem", new { lifeTime = 10f, destroyDelay = 1f, fireTotemSpell = FireTotemSpell(), shootPoint = Prefab.Child(totem, "ShootPoint", new Vector3(0, 1.5f, 0)).transform, spellInterval = 2f, spellRadius = 10f });
        return totem;
    }

    public static GameObject ShockTotem()
    {
        GameObject totem = Totem("ShockTotem");
        Prefab.Add(totem, "ShockTotem", new { lifeTime = 10f, destroyDelay = 1f, shockInterval = 2f, shockRadius = 5f, crampDuration = 2f, crampTurnLerpTime = 2f });
        return totem;
    }

    public static GameObject Player()
    {
        GameObject go = Prefab.Player("Cultist", Animator());
        Transform totemPoint = TotemPoint(go);
        // The robot uses the same attack values and curseDuration.
        Prefab.Add(go, "CultistAttack", new { attackDamage = 15, attackRadius = 2f, attackAngle = 120f, curseDuration = 4f });
        // All three totem skills take the same totemPoint and a height of 0.
        Prefab.Add(go, "CultistQuakeTotem", new { quakeTotemInstance = QuakeTotem(), totemPoint = totemPoint, quakeTotemHeight = 0f });
        Prefab.Add(go, "CultistFireTotem", new { fireTotemInstance = FireTotem(), totemPoint = totemPoint, fireTotemHeight = 0f });
        Prefab.Add(go, "CultistShockTotem", new { shockTotemInstance = ShockTotem(), totemPoint = totemPoint, shockTotemHeight = 0f });
        // Every totem interval is 8.
        Prefab.Add(go, "CultistController", new { rayLength = 100f, targetTouchRadius = 1f, preSkillWithinRadius = 1.5f, preSkillHoldInterval = 0.5f, quakeTotemInterval = 8f, fireTotemInterval = 8f, shockTotemInterval = 8f });
        return go;
    }

    public static GameObject Robot()
    {
        GameObject go = Prefab.Robot("Cultist", Animator());
        Transform totemPoint = TotemPoint(go);
        Prefab.Add(go, "AICultistAttack", new { attackDamage = 15, attackRadius = 2f, attackAngle = 120f, curseDuration = 4f, lockCheckInterval = 0.2f, monsterSpotProbability = 3 });
        // The robot's totem components repeat the player's values and add checkSkillInterval 1 and
        // castSkillProbability 5.
        Prefab.Add(go, "AICultistQuakeTotem", new { quakeTotemInstance = QuakeTotem(), totemPoint = totemPoint, quakeTotemHeight = 0f, checkSkillInterval = 1f, quakeTotemInterval = 8f, castSkillProbability = 5 });
        Prefab.Add(go, "AICultistFireTotem", new { fireTotemInstance = FireTotem(), totemPoint = totemPoint, fireTotemHeight = 0f, checkSkillInterval = 1f, fireTotemInterval = 8f, castSkillProbability = 5 });
        Prefab.Add(go, "AICultistShockTotem", new { shockTotemInstance = ShockTotem(), totemPoint = totemPoint, shockTotemHeight = 0f, checkSkillInterval = 1f, shockTotemInterval = 8f, castSkillProbability = 5 });
        // Trigger sizes are 12 to spot and 2 to detect an attack; the 2 equals attackRadius.
        Prefab.Trigger(go, "AICultistSpot", 12);
        Prefab.Trigger(go, "AICultistDetectAttack", 2f);
        return go;
    }
}
