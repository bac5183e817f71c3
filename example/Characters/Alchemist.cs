// The Alchemist's prefabs: the player's and the robot's, with their inspector values and animator table, and the
// Bomb, Molotov and Potion they throw.
using UnityEngine;

/// <summary>
/// Builds the Alchemist as a player and as a robot. Each one starts from a base object made by
/// Prefab.Player or Prefab.Robot with the animator table from Animator(). It then gets a shared
/// dagger renderer, child points for the throws, and named components given values through
/// anonymous objects. Every skill component that throws something is handed a Bomb(), Molotov() or
/// Potion() built at that moment, so each character holds its own projectile objects. The robot
/// keeps the player's attack values, has no bomb skill, and adds timing and odds fields plus two
/// triggers in place of a controller.
/// </summary>
public static class AlchemistPrefabs
{
    static RuntimeAnimatorController Animator()
    {
        RuntimeAnimatorController c = Prefab.Animator("Alchemist");
        // The attack row names one event. Each flask row below adds a second time and name after
        // the first pair, so the action names two events, the Begin one first.
        Prefab.Action(c, "IsAttacking", "Attack", 0.6f, 0.3f, "AlchemistHit");
        Prefab.Action(c, "IsBombing", "Bomb", 1f, 0.1f, "BombBegin", 0.5f, "Bomb");
        Prefab.Action(c, "IsMolotoving", "Molotov", 1f, 0.1f, "MolotovBegin", 0.5f, "Molotov");
        Prefab.Action(c, "IsPotioning", "Potion", 1f, 0.1f, "PotionBegin", 0.5f, "Potion");
        return c;
    }

    // the hand a flask leaves, pointing up at 60 degrees (the throw's speed is worked out for that angle)
    static Transform TossPoint(GameObject go)
    {
        // The point sits 1.5 up and 1 ahead of the origin. The molotov and the potion both take
        // this transform, so moving or turning it changes both throws.
        GameObject point = Prefab.Child(go, "TossPoint", new Vector3(0, 1.5f, 1));
        // A negative X angle lifts local forward. Here (0, 0, 1) becomes about (0, 0.87, 0.5).
        point.transform.localRotation = Quaternion.Euler(-60, 0, 0);
        return point.transform;
    }

    // the rolling bomb: explodes after its life time or on a character
    public static GameObject Bomb()
    {
        // Tagged Untagged, unlike the totems and summons tagged Monster. The sphere of radius 0.25
        // is passed false, which makes it solid rather than a trigger.
        GameObject bomb = Prefab.Networked("Bomb", "Untagged");
        Prefab.Sphere(bomb, 0.25f, false);
        Prefab.Body(bomb, true);
        bomb.AddComponent<MeshRenderer>();
        bomb.AddComponent<AudioSource>();
        // The cast throws InvalidCastException if Prefab.Add returns anything but a Bomb. It is
        // needed to reach explosionEffect on the next line. Damage 30 within a radius of 3.
        Bomb b = (Bomb)Prefab.Add(bomb, "Bomb", new { lifeTime = 2f, bombForce = 8f, explosionForce = 500f, explosionRadius = 3f, destroyDelay = 1f, explosionDamage = 30 });
        // The explosion effect is kept inactive in the prefab. This line needs explosionEffect
        // already set when Prefab.Add returns, or it throws NullReferenceException.
        b.explosionEffect.gameObject.SetActive(false);
        return bomb;
    }

    // the fire flask: bursts into flames where it first hits something
    public static GameObject Molotov()
    {
        GameObject molotov = Prefab.Networked("Molotov", "Untagged");
        Prefab.Capsule(molotov, 0.15f, 0.4f);
        Prefab.Body(molotov, true);
        molotov.AddComponent<MeshRenderer>();
        molotov.AddComponent<AudioSource>();
        // lifeTime 12 is three times the burn effect's duration of 4 set below.
        Molotov m = (Molotov)Prefab.Add(molotov, "Molotov", new { lifeTime = 12f, destroyDelay = 0.5f, burnRate = 1f, burnRadius = 2.5f, burnDamage = 5 });
        // The flight effect plays as soon as the object wakes. The burn effect starts inactive
        // instead.
        m.molotovEffect.playOnAwake = true;
        m.burnEffect.duration = 4;
        m.burnEffect.gameObject.SetActive(false);
        return molotov;
    }

    // the flask that lies where it lands, poison and healing by turns
    public static GameObject Potion()
    {
        GameObject potion = Prefab.Networked("Potion", "Untagged");
        Prefab.Capsule(potion, 0.15f, 0.4f);
        // Two colliders: the solid capsule (0.15 by 0.4) and a trigger sphere of radius 0.4 around
        // it.
        Prefab.Sphere(potion, 0.4f, true);
        Prefab.Body(potion, true);
        potion.AddComponent<MeshRenderer>();
        potion.AddComponent<AudioSource>();
        // This Animator gets no controller here.
        potion.AddComponent<Animator>();
        // The result is not cast, since no field of the component is changed afterwards.
        Prefab.Add(potion, "Potion", new { destroyDelay = 0.5f, switchRate = 2f, lifeTime = 15f, poisonDamage = 20, potionHeals = 20 });
        return potion;
    }

    public static GameObject Player()
    {
        GameObject go = Prefab.Player("Alchemist", Animator());
        // One dagger renderer is passed to the bomb, molotov and potion components alike.
        MeshRenderer dagger = Prefab.Child(go, "Dagger", new Vector3(0.3f, 1, 0.3f)).AddComponent<MeshRenderer>();
        GameObject bombPoint = Prefab.Child(go, "BombPoint", new Vector3(0, 1.2f, 1));
        // The bomb point tilts up 30 degrees, half the toss point's 60, and starts 0.3 lower.
        bombPoint.transform.localRotation = Quaternion.Euler(-30, 0, 0);
        Transform tossPoint = TossPoint(go);
        Prefab.Add(go, "AlchemistAttack", new { attackDamage = 15, attackRadius = 2f, attackAngle = 120f, bleedingDuration = 3f, bleedingDamageRate = 1f, bleedingDamage = 3 });
        // Bomb(), Molotov() and Potion() are called here, so the player's projectile objects are
        // separate from the robot's.
        Prefab.Add(go, "AlchemistBomb", new { bombInstance = Bomb(), shootPoint = bombPoint.transform, daggerMeshRenderer = dagger });
        Prefab.Add(go, "AlchemistMolotov", new { molotovInstance = Molotov(), tossPoint = tossPoint, daggerMeshRenderer = dagger });
        Prefab.Add(go, "AlchemistPotion", new { potionInstance = Potion(), tossPoint = tossPoint, daggerMeshRenderer = dagger });
        // All three skill intervals are 6.
        Prefab.Add(go, "AlchemistController", new { rayLength = 100f, targetTouchRadius = 1f, preSkillWithinRadius = 1.5f, preSkillDragLength = 2f, bombInterval = 6f, molotovInterval = 6f, potionInterval = 6f });
        return go;
    }

    public static GameObject Robot()
    {
        GameObject go = Prefab.Robot("Alchemist", Animator());
        MeshRenderer dagger = Prefab.Child(go, "Dagger", new Vector3(0.3f, 1, 0.3f)).AddComponent<MeshRenderer>();
        Transform tossPoint = TossPoint(go);
        // The same attack values as the player, plus lockCheckInterval and monsterSpotProbability.
        Prefab.Add(go, "AIAlchemistAttack", new { attackDamage = 15, attackRadius = 2f, attackAngle = 120f, bleedingDuration = 3f, bleedingDamageRate = 1f, bleedingDamage = 3, lockCheckInterval = 0.2f, monsterSpotProbability = 3 });
        // The molotov takes a minimum distance of 3 and a maximum of 10. The potion below takes
        // only a maximum of 10.
        Prefab.Add(go, "AIAlchemistMolotov", new { molotovInstance = Molotov(), tossPoint = tossPoint, daggerMeshRenderer = dagger, checkSkillInterval = 1f, molotovMaxDistance = 10f, molotovMinDistance = 3f, molotovInterval = 6f, castSkillProbability = 5, predictMolotovOffset = 5 });
        Prefab.Add(go, "AIAlchemistPotion", new { potionInstance = Potion(), tossPoint = tossPoint, daggerMeshRenderer = dagger, checkSkillInterval = 1f, potionMaxDistance = 10f, potionInterval = 6f, castSkillProbability = 5, predictPotionOffset = 5 });
        // Trigger sizes are 12 to spot and 2 to detect an attack; the 2 equals attackRadius.
        Prefab.Trigger(go, "AIAlchemistSpot", 12);
        Prefab.Trigger(go, "AIAlchemistDetectAttack", 2f);
        return go;
    }
}
