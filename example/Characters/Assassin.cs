// The Assassin's prefabs: the player's and the robot's, with their inspector values and animator table, and the
// Dart and StunTrap they spawn.
using UnityEngine;

/// <summary>
/// Builds the Assassin as a player and as a robot, each from a base object with the animator table
/// from Animator(). Both get attack, cloak, stun-trap and dart components. The trap and dart
/// components are handed a StunTrap() or Dart() built at that moment, so the player and robot do
/// not share projectile objects. The player's values go with a controller, and the robot's go with
/// timing and odds fields and two triggers.
/// </summary>
public static class AssassinPrefabs
{
    static RuntimeAnimatorController Animator()
    {
        RuntimeAnimatorController c = Prefab.Animator("Assassin");
        Prefab.Action(c, "IsAttacking", "Attack", 0.6f, 0.3f, "Stab");
        Prefab.Action(c, "IsBackAttacking", "BackAttack", 0.8f, 0.4f, "BackStab");
        Prefab.Action(c, "IsStunTrapping", "StunTrap", 0.8f, 0.4f, "StunTrap");
        Prefab.Action(c, "IsDarting", "Dart", 0.6f, 0.3f, "Dart");
        return c;
    }

    // the thrown dart: flies straight, its model shows after a moment
    public static GameObject Dart()
    {
        GameObject dart = Prefab.Networked("Dart", "Untagged");
        Prefab.Sphere(dart, 0.1f, false);
        Prefab.Body(dart, false);
        // Unlike the Arrow, the renderer sits on a child named Model at the dart's origin and
        // starts disabled.
        Prefab.Child(dart, "Model", Vector3.zero).AddComponent<MeshRenderer>().enabled = false;
        // lifeTime, hitAngle and hitDamage are the same as the Arrow's.
        Prefab.Add(dart, "Dart", new { lifeTime = 3f, hitAngle = 150f, hitDamage = 15 });
        return dart;
    }

    // the trap on the ground: stuns the first one that steps on it
    public static GameObject StunTrap()
    {
        GameObject trap = Prefab.Networked("StunTrap", "Untagged");
        // The only collider is a trigger sphere of radius 1, with no body or renderer.
        Prefab.Sphere(trap, 1f, true);
        trap.AddComponent<AudioSource>();
        Prefab.Add(trap, "StunTrap", new { stunDuration = 2f, destroyDelay = 1f });
        return trap;
    }

    public static GameObject Player()
    {
        GameObject go = Prefab.Player("Assassin", Animator());
        // backAttackDamage 40 is twice attackDamage 20. Both angles are 120.
        Prefab.Add(go, "AssassinAttack", new { attackDamage = 20, backAttackDamage = 40, attackRadius = 2f, attackAngle = 120f, backAttackAngle = 120f, resetBackStabDelay = 1f, backStabSmoothTime = 0.1f });
        // cloakDuration 5 is half the controller's cloakInterval of 10.
        Prefab.Add(go, "AssassinCloak", new { cloakDuration = 5f, cloakCheckDelay = 0.5f, cloakCheckInterval = 0.2f, cloakCheckRadius = 1.5f, cloakLerpTime = 5f, cloakResetMaterialDelay = 0.5f });
        Prefab.Add(go, "AssassinStunTrap", new { stunTrapInstance = StunTrap(), stunTrapMinApart = 2f, stunTrapMaxNum = 3 });
        Prefab.Add(go, "AssassinDart", new { dartInstance = Dart(), dartForce = 20f });
        // The controller takes a preSkillHoldInterval as well as a preSkillDragLength.
        Prefab.Add(go, "AssassinController", new { rayLength = 100f, targetTouchRadius = 1f, preSkillWithinRadius = 1.5f, preSkillHoldInterval = 0.5f, preSkillDragLength = 2f, cloakInterval = 10f, stunTrapInterval = 6f, dartInterval = 4f });
        return go;
    }

    public static GameObject Robot()
    {
        GameObject go = Prefab.Robot("Assassin", Animator());
        // The player's resetBackStabDelay and backStabSmoothTime are replaced here by
        // backStabSpeed 5.
        Prefab.Add(go, "AIAssassinAttack", new { attackDamage = 20, backAttackDamage = 40, attackRadius = 2f, attackAngle = 120f, backAttackAngle = 120f, backStabSpeed = 5f, lockCheckInterval = 0.2f, monsterSpotProbability = 3 });
        Prefab.Add(go, "AIAssassinCloak", new { cloakDuration = 5f, cloakCheckDelay = 0.5f, cloakCheckInterval = 0.2f, cloakCheckRadius = 1.5f, cloakLerpTime = 5f, cloakResetMaterialDelay = 0.5f, checkSkillInterval = 1f, cloakInterval = 10f, castSkillProbability = 5 });
        Prefab.Add(go, "AIAssassinStunTrap", new { stunTrapInstance = StunTrap(), stunTrapMinApart = 2f, stunTrapMaxNum = 3, checkSkillInterval = 1f, stunTrapInterval = 6f, castSkillProbability = 5 });
        // The robot adds dartCheckOffset 1 and dartCheckRange 15 to the player's dart values.
        Prefab.Add(go, "AIAssassinDart", new { dartInstance = Dart(), dartForce = 20f, checkSkillInterval = 1f, dartCheckOffset = 1f, dartCheckRange = 15f, dartInterval = 4f, castSkillProbability = 5 });
        // Trigger sizes are 12 to spot and 2 to detect an attack; the 2 equals attackRadius.
        Prefab.Trigger(go, "AIAssassinSpot", 12);
        Prefab.Trigger(go, "AIAssassinDetectAttack", 2f);
        return go;
    }
}
