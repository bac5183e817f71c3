// The Musketeer's prefabs: the player's and the robot's, with their inspector values and animator table, and the
// impact effect its shots leave.
using UnityEngine;

/// <summary>
/// Builds the Musketeer's player and robot prefabs around one animator table. Animator() adds
/// conditions on Ammo, IdleTime and IsMoving over the base states, then resets where the punch and
/// manual-reload transitions may start. Player() and Robot() each make one ShootPoint with its
/// muzzle particles and one GunFireImpact. They hand that muzzle, point and impact to both the
/// single shot and the burst, while the reload components share MaxAmmo with the animator's reload
/// condition.
/// </summary>
public static class MusketeerPrefabs
{
    // the full magazine without the extra rounds of slot 1 (the animator's passive reload waits below it)
    const int MaxAmmo = 6;

    static RuntimeAnimatorController Animator()
    {
        RuntimeAnimatorController c = Prefab.Animator("Musketeer");
        // a shot needs a round: the trigger waits (the reloads reset it) while Ammo is 0
        c.AddState("Attack", 0.5f, 0.2f, "GunShoot");
        c.AddCondition(a => a.GetTrigger("IsAttacking") && a.GetInteger("Ammo") > 0, "Attack");
        // the passive reload after standing idle with rounds missing; moving breaks it
        c.AddState("Reload", 1.2f, 1f, "Reload");
        // Example: IdleTime 1.5 with Ammo 4 moves Idle into Reload; Ammo 6 (MaxAmmo) or IdleTime
        // 0.8 keeps Idle. Idle is the only source listed.
        c.AddCondition(a => a.GetFloat("IdleTime") > 1 && a.GetInteger("Ammo") < MaxAmmo, "Reload", "Idle");
        // The second name is the source: this edge leaves Reload for Move, the reverse of the
        // Idle-to-Reload edge above.
        c.AddCondition(a => a.GetBool("IsMoving"), "Move", "Reload");
        Prefab.Action(c, "IsPunching", "Punch", 0.6f, 0.3f, "Punch");
        Prefab.Action(c, "IsReloading", "ManualReload", 1f, 0.8f, "ManualReload");
        // the burst shoots again each loop of its state while IsBursting holds
        c.AddState("Burst", 0.3f, 0.1f, "Burst").next = "Burst";
        // Burst may start from Reload, so a burst cuts into the passive reload.
        c.AddBool("IsBursting", "Burst", "Idle", "Move", "Reload");
        // This loop runs after every Action call, so it reaches the punch and manual-reload
        // transitions; all other transitions keep their sources.
        foreach (RuntimeAnimatorController.Transition t in c.transitions)
        {
            if (t.trigger == "IsPunching")
            {
                // A punch may also cut into a shot or the passive reload.
                t.from = new[] { "Idle", "Move", "Reload", "Attack" };
            }
            else if (t.trigger == "IsReloading")
            {
                // A manual reload may replace the passive Reload, but not a shot in progress.
                t.from = new[] { "Idle", "Move", "Reload" };
            }
        }
        return c;
    }

    public static GameObject GunFireImpact()
    {
        // The impact is made with Engine.CreatePrefab rather than Prefab.Networked; its 0.5 s
        // particle life matches gunFireImpactDestroyDelay 0.5.
        GameObject go = Engine.CreatePrefab("GunFireImpact");
        ParticleSystem p = go.AddComponent<ParticleSystem>();
        p.playOnAwake = true;
        p.startSpeed = 0;
        p.startLifetime = 0.5f;
        return go;
    }

    // the muzzle at the end of the gun, with its fire effect
    static Transform ShootPoint(GameObject go)
    {
        GameObject point = Prefab.Child(go, "ShootPoint", new Vector3(0, 1, 0.8f));
        // The muzzle flash lasts 0.1 s; shot and burst both receive this same component as
        // muzzleFireEffect.
        point.AddComponent<ParticleSystem>().startLifetime = 0.1f;
        return point.transform;
    }

    public static GameObject Player()
    {
        GameObject go = Prefab.Player("Musketeer", Animator());
        Transform shootPoint = ShootPoint(go);
        ParticleSystem muzzle = shootPoint.GetComponent<ParticleSystem>();
        GameObject impact = GunFireImpact();
        // extraAmmo 3 comes on top of the MaxAmmo of 6 that the animator also tests.
        Prefab.Add(go, "MusketeerReload", new { maxAmmo = MaxAmmo, extraAmmo = 3 });
        // The shot reaches 14 for 15 damage; the burst reaches 12 for 8 a round, so a full burst
        // of 5 deals up to 40.
        Prefab.Add(go, "MusketeerAttack", new { gunFireImpactInstance = impact, muzzleFireEffect = muzzle, shootPoint, attackRange = 14f, gunFireImpactDestroyDelay = 0.5f, attackDamage = 15 });
        Prefab.Add(go, "MusketeerPunch", new { punchRadius = 2f, punchAngle = 90f, stunDuration = 1.5f });
        // The manual reload gets null, so no field values are passed for it.
        Prefab.Add(go, "MusketeerManualReload", null);
        Prefab.Add(go, "MusketeerBurst", new { gunFireImpactInstance = impact, muzzleFireEffect = muzzle, shootPoint, burstRange = 12f, gunFireImpactDestroyDelay = 0.5f, burstOverDelay = 0.15f, burstDamage = 8, maxBurst = 5 });
        Prefab.Add(go, "MusketeerController", new { rayLength = 100f, targetTouchRadius = 1f, preSkillWithinRadius = 1.5f, preSkillHoldInterval = 0.5f, preSkillDragLength = 2f, punchInterval = 5f, manualReloadInterval = 6f, burstInterval = 8f });
        return go;
    }

    public static GameObject Robot()
    {
        GameObject go = Prefab.Robot("Musketeer", Animator());
        Transform shootPoint = ShootPoint(go);
        ParticleSystem muzzle = shootPoint.GetComponent<ParticleSystem>();
        GameObject impact = GunFireImpact();
        Prefab.Add(go, "AIMusketeerReload", new { maxAmmo = MaxAmmo, extraAmmo = 3, checkReloadInterval = 0.5f, checkReloadDistance = 8f });
        // Only the robot's shot carries aimBiasProbability and aimBiasOffset.
        Prefab.Add(go, "AIMusketeerAttack", new { gunFireImpactInstance = impact, gunFireImpactDestroyDelay = 0.5f, muzzleFireEffect = muzzle, shootPoint, attackRange = 14f, attackDamage = 15, aimCheckRange = 9f, aimCheckInterval = 0.2f, aimOffset = 0.6f, aimBiasProbability = 3f, aimBiasOffset = 1f, monsterSpotProbability = 3 });
        Prefab.Add(go, "AIMusketeerPunch", new { punchRadius = 2f, punchAngle = 90f, stunDuration = 1.5f, checkSkillInterval = 0.5f, punchInterval = 5f, castSkillProbability = 5 });
        Prefab.Add(go, "AIMusketeerManualReload", new { checkSkillInterval = 1f, manualReloadInterval = 6f, checkManualReloadDistance = 8f });
        Prefab.Add(go, "AIMusketeerBurst", new { gunFireImpactInstance = impact, burstRange = 12f, muzzleFireEffect = muzzle, shootPoint, gunFireImpactDestroyDelay = 0.5f, burstOverDelay = 0.15f, burstDamage = 8, maxBurst = 5, checkSkillInterval = 1f, burstInterval = 8f, burstBiasProbability = 3f, burstBiasOffset = 1f, castSkillProbability = 5 });
        Prefab.Trigger(go, "AIMusketeerSpot", 12);
        Prefab.Trigger(go, "AIMusketeerDetectAttack", 10);
        Prefab.Trigger(go, "AIMusketeerDetectFlee", 3);
        return go;
    }
}
