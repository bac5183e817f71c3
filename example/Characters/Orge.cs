// The Orge's prefabs (a robot only): the robot with its inspector values, its three modes (giant, slinger,
// midget) in the animator table, and the Sling stone it throws.
using System;
using UnityEngine;

public static class OrgePrefabs
{
    // a walk state of its own while a mode holds, back to Idle when it stops or the mode changes
    static void Walk(RuntimeAnimatorController c, string state, Func<Animator, bool> mode)
    {
        c.AddState(state, 0);
        c.AddCondition(a => a.GetBool("IsMoving") && mode(a), state, "Idle");
        c.AddCondition(a => !a.GetBool("IsMoving") || !mode(a), "Idle", state);
    }

    static RuntimeAnimatorController Animator()
    {
        RuntimeAnimatorController c = Prefab.Animator("Orge");
        c.transitions.RemoveAll(t => t.trigger == null && (t.to == "Move" || t.from.Contains("Move")));
        // the giant and the slinger walk slowly, the midget runs
        Walk(c, "SlowMove", a => a.GetBool("IsAvatar") || a.GetBool("IsSlinger"));
        Walk(c, "FastMove", a => a.GetBool("IsMidget"));
        Walk(c, "Move", a => !a.GetBool("IsAvatar") && !a.GetBool("IsSlinger") && !a.GetBool("IsMidget"));
        Prefab.Action(c, "IsAttacking", "Attack", 0.7f, 0.3f, "OrgeHit");
        Prefab.Action(c, "IsClobbering", "Clobber", 0.9f, 0.45f, "OrgePowerHit");
        Prefab.Action(c, "IsHitting", "Hit", 0.5f, 0.2f, "OrgeTinyHit");
        Prefab.Action(c, "IsSlinging", "Sling", 1f, 0.05f, "OrgeSlingBegin", 0.45f, "OrgeSling", 0.9f, "OrgeSlingEnd");
        Prefab.Action(c, "IsAvataring", "Avatar", 1f, 0.5f, "OrgeAvatar");
        Prefab.Action(c, "IsSlingering", "Slinger", 0.8f, 0.4f, "OrgeSlinger");
        Prefab.Action(c, "IsMidgeting", "Midget", 0.8f, 0.4f, "OrgeMidget");
        foreach (RuntimeAnimatorController.Transition t in c.transitions)
        {
            if (t.trigger != null && t.to != "Die")
            {
                t.from = new[] { "Idle", "Move", "SlowMove", "FastMove" };
            }
        }
        return c;
    }

    // the stone the slinger throws: flies straight, drops when it hits something that is not hurt by it
    public static GameObject Sling()
    {
        GameObject sling = Prefab.Networked("Sling", "Untagged");
        Prefab.Sphere(sling, 0.3f, false);
        Prefab.Body(sling, false);
        Prefab.Child(sling, "Stone", Vector3.zero).AddComponent<MeshRenderer>().enabled = false;
        Prefab.Add(sling, "Sling", new { hitDamage = 15, lifeTime = 3f });
        return sling;
    }

    public static GameObject Robot()
    {
        GameObject go = Prefab.Robot("Orge", Animator());
        Prefab.Add(go, "AIOrgeAttack", new { attackDamage = 20, attackRadius = 2.5f, attackAngle = 120f, lockCheckInterval = 0.2f, aimCheckRange = 9f, aimCheckInterval = 0.2f, aimOffset = 1f, monsterSpotProbability = 3 });
        Prefab.Add(go, "AIOrgeAvatar", new { avatarScale = 1.5f, avatarDuration = 10f, avatarAttackDamage = 35, avatarAttackRadius = 3.5f, checkSkillInterval = 1f, avatarInterval = 15f, castSkillProbability = 5 });
        Prefab.Add(go, "AIOrgeSlinger", new { slingInstance = Sling(), shootPoint = Prefab.Child(go, "ShootPoint", new Vector3(0, 1.5f, 1)).transform, slingMeshRenderer = Prefab.Child(go, "HandStone", new Vector3(0.5f, 1.5f, 0)).AddComponent<MeshRenderer>(), slingAttackForce = 15f, slingerDuration = 10f, checkSkillInterval = 1f, slingerInterval = 15f, castSkillProbability = 5 });
        Prefab.Add(go, "AIOrgeMidget", new { midgetScale = 0.6f, midgetDuration = 8f, midgetAttackDamage = 10, checkSkillInterval = 1f, midgetMaxDistance = 6f, midgetInterval = 12f, castSkillProbability = 5 });
        Prefab.Trigger(go, "AIOrgeSpot", 12f);
        Prefab.Trigger(go, "AIOrgeDetectAttack", 2.5f);
        Prefab.Trigger(go, "AIOrgeDetectRangeAttack", 10f);
        return go;
    }
}
