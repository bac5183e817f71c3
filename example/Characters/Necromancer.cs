// The Necromancer's prefabs: the player's and the robot's, with their inspector values and animator table, and the
// DarkBall, DeathBall and DarkTrap they cast.
using UnityEngine;

/// <summary>
/// Builds the Necromancer's player and robot prefabs. The animator is four trigger actions. The
/// skill components receive projectile and trap prefabs from DarkBall(), DeathBall() and
/// DarkTrap(), the balls built on Ball(). Each skill call builds its own prefab, so the attack and
/// the dispatch of one character hold separate DarkBall objects. The death ball leaves from its own
/// point 1.2 ahead rather than the 0.8 of ShootPoint. The robot's components add check intervals,
/// distance limits and cast probabilities to the player's values.
/// </summary>
public static class NecromancerPrefabs
{
    static RuntimeAnimatorController Animator()
    {
        RuntimeAnimatorController c = Prefab.Animator("Necromancer");
        Prefab.Action(c, "IsAttacking", "Attack", 0.6f, 0.3f, "DarkAttack");
        Prefab.Action(c, "IsDispatching", "Dispatch", 0.7f, 0.3f, "DispatchDarkBalls");
        Prefab.Action(c, "IsTrapping", "DarkTrap", 0.9f, 0.5f, "CastDarkTrap");
        Prefab.Action(c, "IsEnchanting", "DeathBall", 1f, 0.5f, "CastDeathBall");
        return c;
    }

    // a ball that flies on its particle (local space, along the ball's forward); the trigger sphere follows it
    static GameObject Ball(string name, string tag, float radius, float speed, float lifetime)
    {
        // The tag comes from the caller: DarkBall passes its own name, DeathBall passes Untagged,
        // so only dark balls can be found by tag.
        GameObject go = Prefab.Networked(name, tag);
        go.layer = LayerMask.NameToLayer("Ignore Raycast");
        Prefab.Sphere(go, radius, true);
        Prefab.Body(go, false).isKinematic = true;
        go.AddComponent<AudioSource>().clip = new AudioClip(name + "Hit");
        ParticleSystem p = go.AddComponent<ParticleSystem>();
        p.playOnAwake = true;
        // Speed times lifetime gives the reach: DarkBall 10 × 1.5 = 15 units, DeathBall 8 × 2 =
        // 16.
        p.startSpeed = speed;
        p.startLifetime = lifetime;
        return go;
    }

    public static GameObject DarkBall()
    {
        GameObject go = Ball("DarkBall", "DarkBall", 0.3f, 10f, 1.5f);
        Prefab.Add(go, "DarkBall", new { hitDamage = 10, collideOffset = 0.3f, destroyDelay = 0.5f });
        return go;
    }

    public static GameObject DeathBall()
    {
        GameObject go = Ball("DeathBall", "Untagged", 0.5f, 8f, 2f);
        // Only the death ball carries a syncInterval, 0.2 s.
        Prefab.Add(go, "DeathBall", new { hitDamage = 30, collideOffset = 0.5f, destroyDelay = 1f, syncInterval = 0.2f });
        return go;
    }

    public static GameObject DarkTrap()
    {
        // The trap gets no collider or body here; its particles live 5 s, the same as the
        // component's lifeTime of 5.
        GameObject go = Prefab.Networked("DarkTrap", "Untagged");
        ParticleSystem p = go.AddComponent<ParticleSystem>();
        p.playOnAwake = true;
        p.startSpeed = 0;
        p.startLifetime = 5;
        Prefab.Add(go, "DarkTrap", new { trapDamage = 5, trapRate = 0.5f, trapRadius = 2.5f, curseDuration = 1f, lifeTime = 5f });
        return go;
    }

    // the dark ball leaves from the hand; the death ball (which hurts its caster too) farther out, clear of the body
    static Transform ShootPoint(GameObject go)
    {
        return Prefab.Child(go, "ShootPoint", new Vector3(0, 1, 0.8f)).transform;
    }

    static Transform DeathBallPoint(GameObject go)
    {
        // 0.4 farther ahead than ShootPoint at the same height.
        return Prefab.Child(go, "DeathBallPoint", new Vector3(0, 1, 1.2f)).transform;
    }

    public static GameObject Player()
    {
        GameObject go = Prefab.Player("Necromancer", Animator());
        Prefab.Add(go, "NecromancerAttack", new { darkBall = DarkBall(), shootPoint = ShootPoint(go) });
        // The dispatch gets a second, separate DarkBall and no shoot point.
        Prefab.Add(go, "NecromancerDispatch", new { darkBall = DarkBall() });
        Prefab.Add(go, "NecromancerDarkTrap", new { darkTrap = DarkTrap(), darkTrapHeight = 0.1f });
        Prefab.Add(go, "NecromancerDeathBall", new { deathBall = DeathBall(), shootPoint = DeathBallPoint(go) });
        Prefab.Add(go, "NecromancerController", new { rayLength = 100f, targetTouchRadius = 1f, preSkillWithinRadius = 1.5f, preSkillDragLength = 2f, dispatchInterval = 4f, darkTrapInterval = 6f, deathBallInterval = 8f });
        return go;
    }

    public static GameObject Robot()
    {
        GameObject go = Prefab.Robot("Necromancer", Animator());
        Prefab.Add(go, "AINecromancerAttack", new { darkBall = DarkBall(), shootPoint = ShootPoint(go), aimCheckRange = 9f, aimCheckInterval = 0.2f, aimOffset = 0.6f, monsterSpotProbability = 3 });
        // The robot's dispatch, trap and death ball each add a maximum distance, 12, 11 and 12, to
        // the player's values.
        Prefab.Add(go, "AINecromancerDispatch", new { darkBall = DarkBall(), checkSkillInterval = 1f, dispatchMaxDistance = 12f, dispatchInterval = 4f, castSkillProbability = 5 });
        Prefab.Add(go, "AINecromancerDarkTrap", new { darkTrap = DarkTrap(), darkTrapHeight = 0.1f, checkSkillInterval = 1f, darkTrapMaxDistance = 11f, darkTrapInterval = 6f, castSkillProbability = 5 });
        Prefab.Add(go, "AINecromancerDeathBall", new { deathBall = DeathBall(), shootPoint = DeathBallPoint(go), checkSkillInterval = 1f, deathBallMaxDistance = 12f, deathBallInterval = 8f, castSkillProbability = 5 });
        // Trigger ranges, widest first: spot at 12, attack at 10, flee at 4.
        Prefab.Trigger(go, "AINecromancerSpot", 12);
        Prefab.Trigger(go, "AINecromancerDetectAttack", 10);
        Prefab.Trigger(go, "AINecromancerDetectFlee", 4);
        return go;
    }
}
