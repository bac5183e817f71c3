// The Wizard's prefabs: the player's and the robot's, with their inspector values and animator table, the orbs
// that orbit it, and the WizBall, WizWard and WizTrap it casts (others may reuse WizardPrefabs.WizBall()).
using UnityEngine;

/// <summary>
/// Builds the Wizard's player and robot prefabs, the WizBall projectile, and the WizWard and
/// WizTrap objects its skills spawn. Orbs sets how many held orbs orbit the wizard and how many
/// wards a WizWard has. Ring() and TrapPoints() lay out the ward and trap points in sets of 2, 3, 4
/// and 5. Player() and Robot() each make one WizBall that both the normal and the scatter attack
/// receive, then a fresh ward and trap. The robot's components add aim, ammo and probability
/// settings.
/// </summary>
public static class WizardPrefabs
{
    /// <summary>
    /// Up to five orbs and wards; the point sets below have 2, 3, 4 and 5 points.
    /// </summary>
    const int Orbs = 5;

    static RuntimeAnimatorController Animator()
    {
        // the skills come before the normal attack, whose trigger the robot sets again on every frame it aims;
        // the int Ammo goes with each trigger and only tells the orbs in hand
        RuntimeAnimatorController c = Prefab.Animator("Wizard");
        Prefab.Action(c, "IsScattering", "ScatterAttack", 0.9f, 0.4f, "ScatterCast");
        Prefab.Action(c, "IsWizTrapping", "WizTrap", 0.8f, 0.4f, "WizTrap");
        Prefab.Action(c, "IsAttacking", "Attack", 0.6f, 0.3f, "WizardCast");
        return c;
    }

    // points on a circle around a centre, each facing outwards from it
    static Transform[] Ring(GameObject parent, string name, int count, float radius, float height)
    {
        Transform[] points = new Transform[count];
        for (int i = 0; i < count; ++i)
        {
            // The count splits 360 degrees evenly: count 4 puts points at 0, 90, 180 and 270.
            float a = 360f * i / count;
            // Rotating forward by a and scaling by radius places each point on the circle; count
            // 2, radius 2, height 1 gives (0,1,2) and (0,1,-2).
            points[i] = Prefab.Child(parent, name + i, Quaternion.Euler(0, a, 0) * Vector3.forward * radius + Vector3.up * height).transform;
            // The same angle as the position turns each point's forward away from the centre.
            points[i].localRotation = Quaternion.Euler(0, a, 0);
        }
        return points;
    }

    // shoot points in a fan in front of the wizard
    static Transform[] Fan(GameObject parent, string name, params float[] angles)
    {
        Transform[] points = new Transform[angles.Length];
        for (int i = 0; i < angles.Length; ++i)
        {
            // Each point is 0.8 out at its angle and 1 up; angle 0 gives (0,1,0.8).
            points[i] = Prefab.Child(parent, name + i, Quaternion.Euler(0, angles[i], 0) * new Vector3(0, 0, 0.8f) + Vector3.up).transform;
            points[i].localRotation = Quaternion.Euler(0, angles[i], 0);
        }
        return points;
    }

    public static GameObject WizBall()
    {
        // Reuses the Mage's projectile with FireBolt's radius, speed and lifetime, but 10 damage
        // instead of 12.
        GameObject go = MagePrefabs.Projectile("WizBall", 0.3f, 14f, 1f);
        Prefab.Add(go, "WizBall", new { hitDamage = 10, collideOffset = 0.3f, destroyDelay = 0.5f });
        return go;
    }

    // the wards orbit their owner; each one is switched on by RpcSetWizWard
    static GameObject WizWard()
    {
        GameObject go = Prefab.Networked("WizWard", "Untagged");
        GameObject[] wards = new GameObject[Orbs];
        for (int i = 0; i < Orbs; ++i)
        {
            // Every ward starts one unit up at the centre of the ward object.
            wards[i] = Prefab.Child(go, "Ward" + i, Vector3.up);
            wards[i].layer = LayerMask.NameToLayer("Ignore Raycast");
            // The trigger sphere starts disabled, so a ward touches nothing until it is switched
            // on.
            Prefab.Sphere(wards[i], 0.4f, true).enabled = false;
            wards[i].AddComponent<AudioSource>().clip = new AudioClip("WardHit");
            MagePrefabs.Particles(wards[i], 0, 1, true);
            // order gives each trigger its index, 0 to 4.
            Prefab.Add(wards[i], "WizWardTrigger", new { order = i });
        }
        // The four ring sets have 2, 3, 4 and 5 points, all at radius 2 and height 1.
        Prefab.Add(go, "WizWard", new { wizWards = wards, basicPointsAB = Ring(go, "AB", 2, 2f, 1), basicPointsC = Ring(go, "C", 3, 2f, 1), basicPointsD = Ring(go, "D", 4, 2f, 1), basicPointsE = Ring(go, "E", 5, 2f, 1), lifeTime = 8f, rotateSpeed = 180f, smoothRateA = 5f, smoothRateB = 5f, hitDamage = 15 });
        return go;
    }

    // the trap lies with its forward up (LookRotation(up, -forward)): its shoot points face outwards in its x-y plane
    static Transform[] TrapPoints(GameObject trap, string name, int count)
    {
        Transform[] points = new Transform[count];
        for (int i = 0; i < count; ++i)
        {
            // Angles step by 2π/count from +y: count 4 gives directions (0,1), (1,0), (0,-1) and
            // (-1,0).
            float a = 2 * Mathf.PI * i / count;
            Vector3 d = new Vector3(Mathf.Sin(a), Mathf.Cos(a), 0);
            // Each point lies 0.6 out along d and 1 along the trap's forward.
            points[i] = Prefab.Child(trap, name + i, d * 0.6f + Vector3.forward).transform;
            // Each point faces d, with the trap's forward as its up.
            points[i].localRotation = Quaternion.LookRotation(d, Vector3.forward);
        }
        return points;
    }

    static GameObject WizTrap()
    {
        GameObject go = Prefab.Networked("WizTrap", "Untagged");
        go.layer = LayerMask.NameToLayer("Ignore Raycast");
        // The 1.5 trigger sphere starts disabled.
        Prefab.Sphere(go, 1.5f, true).enabled = false;
        go.AddComponent<AudioSource>().clip = new AudioClip("WizTrapLaunch");
        // The trap gets its own WizBall to launch, separate from the wizard's.
        Prefab.Add(go, "WizTrap", new { wizBallInstance = WizBall(), shootPointsAB = TrapPoints(go, "AB", 2), shootPointsC = TrapPoints(go, "C", 3), shootPointsD = TrapPoints(go, "D", 4), shootPointsE = TrapPoints(go, "E", 5), lifeTime = 20f, destroyDelay = 0.5f });
        return go;
    }

    // the orbs in hand orbit the wizard; one shows per ammo
    static void Orbit(GameObject go, string type)
    {
        GameObject orbit = Prefab.Child(go, "WizardBalls", Vector3.up);
        ParticleSystem[] balls = new ParticleSystem[Orbs];
        for (int i = 0; i < Orbs; ++i)
        {
            // Five balls 72 degrees apart (360 / 5), each 0.8 out from the orbit centre, which
            // sits 1 up.
            balls[i] = MagePrefabs.Particles(Prefab.Child(orbit, "Ball" + i, Quaternion.Euler(0, 360f * i / Orbs, 0) * Vector3.forward * 0.8f), 0, 1, true);
        }
        // type names the component, WizardBalls for the player and AIWizardBalls for the robot, so
        // one helper serves both.
        Prefab.Add(go, type, new { wizardBallsTransform = orbit.transform, wizardBalls = balls, rotateSpeed = 90f });
    }

    public static GameObject Player()
    {
        GameObject go = Prefab.Player("Wizard", Animator());
        Transform shootPoint = Prefab.Child(go, "ShootPoint", new Vector3(0, 1, 0.8f)).transform;
        // This one WizBall goes to both the normal attack and the scatter attack.
        GameObject wizBall = WizBall();
        Orbit(go, "WizardBalls");
        Prefab.Add(go, "WizardAttack", new { wizBall, shootPoint });
        // The odd fan has 5 points from -30 to 30 in 15 degree steps; the even fan's 4 points at
        // ±7.5 and ±22.5 fall between them.
        Prefab.Add(go, "WizardScatterAttack", new { wizBallInstance = wizBall, shootPointsOdd = Fan(go, "Odd", 0, -15, 15, -30, 30), shootPointsEven = Fan(go, "Even", -7.5f, 7.5f, -22.5f, 22.5f) });
        Prefab.Add(go, "WizardWizWard", new { wizWardInstance = WizWard() });
        Prefab.Add(go, "WizardWizTrap", new { wizTrapInstance = WizTrap() });
        Prefab.Add(go, "WizardController", new { rayLength = 100f, targetTouchRadius = 1f, preSkillWithinRadius = 1.5f, preSkillHoldInterval = 0.5f, preSkillDragLength = 2f, scatterAttackInterval = 5f, wizWardInterval = 10f, wizTrapInterval = 10f });
        return go;
    }

    public static GameObject Robot()
    {
        GameObject go = Prefab.Robot("Wizard", Animator());
        Transform shootPoint = Prefab.Child(go, "ShootPoint", new Vector3(0, 1, 0.8f)).transform;
        GameObject wizBall = WizBall();
        Orbit(go, "AIWizardBalls");
        // Only the robot's attack gets the ammo settings, ammoRemainNumInterval 5 and
        // ammoRemainMaxNum 2.
        Prefab.Add(go, "AIWizardAttack", new { wizBall, shootPoint, aimCheckRange = 8f, aimCheckInterval = 0.2f, aimOffset = 0.6f, ammoRemainNumInterval = 5f, ammoRemainMaxNum = 2, monsterSpotProbability = 3 });
        Prefab.Add(go, "AIWizardScatterAttack", new { wizBallInstance = wizBall, shootPointsOdd = Fan(go, "Odd", 0, -15, 15, -30, 30), shootPointsEven = Fan(go, "Even", -7.5f, 7.5f, -22.5f, 22.5f), checkSkillInterval = 1f, scatterAttackInterval = 5f, castSkillProbability = 5 });
        Prefab.Add(go, "AIWizardWizWard", new { wizWardInstance = WizWard(), checkSkillInterval = 1f, wizWardInterval = 10f, castSkillProbability = 5 });
        Prefab.Add(go, "AIWizardWizTrap", new { wizTrapInstance = WizTrap(), checkSkillInterval = 1f, wizTrapInterval = 10f, castSkillProbability = 5 });
        // Trigger ranges, widest first: spot at 12, attack at 9, flee at 4.
        Prefab.Trigger(go, "AIWizardSpot", 12);
        Prefab.Trigger(go, "AIWizardDetectAttack", 9);
        Prefab.Trigger(go, "AIWizardDetectFlee", 4);
        return go;
    }
}
