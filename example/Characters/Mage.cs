// The Mage's prefabs: the player's and the robot's, with their inspector values and animator table, and the
// FireBolt and FireBall they cast (others may reuse MagePrefabs.FireBolt()/FireBall()).
using UnityEngine;

/// <summary>
/// Builds the Mage's player and robot prefabs. Animator() gives both the same state table. Each
/// prefab gets a ShootPoint child and its skill components through Prefab.Add, each with an
/// anonymous object of field values. The FireBolt and FireBall prefabs are built on Projectile(),
/// which sits on Particles(), and the lightning and frost children come from Effect(). The robot's
/// skill components repeat the player's damage, radius and interval values and add check intervals
/// and cast probabilities in place of the player's MageController, plus three trigger ranges.
/// </summary>
public static class MagePrefabs
{
    static RuntimeAnimatorController Animator()
    {
        // the skills come before the normal attack, whose trigger the robot sets again on every frame it aims
        RuntimeAnimatorController c = Prefab.Animator("Mage");
        // Lightning and Frosting are held states, driven by the bools IsLightning and IsFrosting
        // rather than by triggers; Idle and Move are the other states named with each.
        c.AddState("Lightning", 0);
        c.AddBool("IsLightning", "Lightning", "Idle", "Move");
        c.AddState("Frosting", 0);
        c.AddBool("IsFrosting", "Frosting", "Idle", "Move");
        Prefab.Action(c, "IsFiring", "FireBall", 0.9f, 0.4f, "CastFireBall");
        Prefab.Action(c, "IsAttacking", "Attack", 0.6f, 0.3f, "CastSpell");
        return c;
    }

    // a particle system that plays on its own: a projectile's flight or an effect
    public static ParticleSystem Particles(GameObject go, float speed, float lifetime, bool loop)
    {
        // Only speed, lifetime and loop are set here; callers set playOnAwake or duration on the
        // returned system themselves, as Projectile and Effect do.
        ParticleSystem p = go.AddComponent<ParticleSystem>();
        p.startSpeed = speed;
        p.startLifetime = lifetime;
        p.loop = loop;
        return p;
    }

    // an effect child with its own sound (the lightning beams and the frost cone)
    static ParticleSystem Effect(GameObject parent, string name, float duration, bool loop)
    {
        // The effect child sits one unit up from the parent's origin, and its clip takes the
        // effect's own name, e.g. FrostEffect.
        GameObject go = Prefab.Child(parent, name, Vector3.up);
        go.AddComponent<AudioSource>().clip = new AudioClip(name);
        // Speed 0 keeps the particles where they spawn; duration and lifetime take the same value,
        // so the frost cone emits for 3 s without looping while the lightning beams loop over 1 s.
        ParticleSystem p = Particles(go, 0, duration, loop);
        p.duration = duration;
        return p;
    }

    // a projectile that flies on its particle: the trigger sphere follows the particle
    public static GameObject Projectile(string name, float radius, float speed, float lifetime)
    {
        GameObject go = Prefab.Networked(name, "Untagged");
        // Objects on the Ignore Raycast layer are skipped by physics raycasts that use the default
        // mask, so the flying projectile does not block them.
        go.layer = LayerMask.NameToLayer("Ignore Raycast");
        Prefab.Sphere(go, radius, true);
        // Unity reports trigger contacts only when a Rigidbody is involved; making it kinematic
        // keeps physics from pushing the projectile around.
        Prefab.Body(go, false).isKinematic = true;
        go.AddComponent<AudioSource>().clip = new AudioClip(name + "Hit");
        // Speed times lifetime gives the reach: FireBolt 14 × 1 = 14 units, FireBall 12 × 1.2 =
        // 14.4, WizBall the same as FireBolt.
        Particles(go, speed, lifetime, false).playOnAwake = true;
        return go;
    }

    public static GameObject FireBolt()
    {
        GameObject go = Projectile("FireBolt", 0.3f, 14f, 1f);
        Prefab.Add(go, "FireBolt", new { hitDamage = 12, hitForce = 100f, collideOffset = 0.3f, destroyDelay = 0.5f });
        return go;
    }

    public static GameObject FireBall()
    {
        GameObject go = Projectile("FireBall", 0.5f, 12f, 1.2f);
        // The blast sits at the ball's centre and starts inactive, so its playOnAwake particles
        // wait until something activates it; the FireBall component receives its particle system
        // as blastEffect.
        GameObject blast = Prefab.Child(go, "BlastEffect", Vector3.zero);
        Particles(blast, 0, 1f, false).playOnAwake = true;
        blast.SetActive(false);
        Prefab.Add(go, "FireBall", new { blastEffect = blast.GetComponent<ParticleSystem>(), hitDamage = 25, collideOffset = 0.5f, explosionForce = 600f, explosionRadius = 2.5f, destroyDelay = 1f });
        return go;
    }

    public static GameObject Player()
    {
        GameObject go = Prefab.Player("Mage", Animator());
        // The bolt and the ball both leave from this one point, 1 up and 0.8 ahead of the Mage.
        Transform shootPoint = Prefab.Child(go, "ShootPoint", new Vector3(0, 1, 0.8f)).transform;
        Prefab.Add(go, "MageAttack", new { fireBolt = FireBolt(), shootPoint });
        Prefab.Add(go, "MageFireBall", new { fireBall = FireBall(), shootPoint });
        // The lightning and frost effects are children of the Mage itself: two looping 1 s beams
        // and a 3 s one-shot cone.
        Prefab.Add(go, "MageLightning", new { lightningPrimaryEffect = Effect(go, "LightningPrimary", 1, true), lightningSecondaryEffect = Effect(go, "LightningSecondary", 1, true), lightningRadius = 6f, lightningDamageRate = 0.5f, lightningInitialDelay = 0.2f, lightningBaseLength = 6f, lightningDamage = 4 });
        Prefab.Add(go, "MageFrost", new { frostEffect = Effect(go, "FrostEffect", 3, false), frostRadius = 5f, frostAngle = 90f, frostDamageRate = 0.5f, frostActiveDelay = 0.3f, frozenDuration = 1f, frozenBasicMoveRate = 0.5f, frostDamage = 3 });
        // The cooldown values, 5 for the fire ball and 6 each for lightning and frost, match the
        // intervals the robot's skill components receive.
        Prefab.Add(go, "MageController", new { rayLength = 100f, targetTouchRadius = 1f, preSkillWithinRadius = 1.5f, preSkillHoldInterval = 0.5f, preSkillDragLength = 2f, fireBallInterval = 5f, lightningInterval = 6f, frostInterval = 6f });
        return go;
    }

    public static GameObject Robot()
    {
        GameObject go = Prefab.Robot("Mage", Animator());
        Transform shootPoint = Prefab.Child(go, "ShootPoint", new Vector3(0, 1, 0.8f)).transform;
        // Each robot skill gets its own freshly built projectile or effect, separate from any
        // player's.
        Prefab.Add(go, "AIMageAttack", new { fireBolt = FireBolt(), shootPoint, aimCheckRange = 8f, aimCheckInterval = 0.2f, aimOffset = 0.6f, monsterSpotProbability = 3 });
        Prefab.Add(go, "AIMageFireBall", new { fireBall = FireBall(), shootPoint, checkSkillInterval = 1f, fireBallInterval = 5f, castSkillProbability = 5 });
        Prefab.Add(go, "AIMageLightning", new { lightningPrimaryEffect = Effect(go, "LightningPrimary", 1, true), lightningSecondaryEffect = Effect(go, "LightningSecondary", 1, true), lightningRadius = 6f, lightningDamageRate = 0.5f, lightningInitialDelay = 0.2f, lightningBaseLength = 6f, lightningDamage = 4, checkSkillInterval = 1f, lightningInterval = 6f, castSkillProbability = 5 });
        Prefab.Add(go, "AIMageFrost", new { frostEffect = Effect(go, "FrostEffect", 3, false), frostRadius = 5f, frostAngle = 90f, frostDamageRate = 0.5f, frostActiveDelay = 0.3f, frozenDuration = 1f, frozenBasicMoveRate = 0.5f, frostDamage = 3, checkSkillInterval = 1f, frostInterval = 6f, castSkillProbability = 5 });
        // Three trigger ranges, widest first: spot at 12, attack at 9, flee at 4.
        Prefab.Trigger(go, "AIMageSpot", 12);
        Prefab.Trigger(go, "AIMageDetectAttack", 9);
        Prefab.Trigger(go, "AIMageDetectFlee", 4);
        return go;
    }
}
