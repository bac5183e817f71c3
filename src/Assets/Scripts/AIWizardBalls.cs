using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Ball count synced to clients. Each orbiting particle system shows one held ball.
/// </summary>
public class AIWizardBalls : NetworkBehaviour 
{
    public Transform wizardBallsTransform;
    public ParticleSystem[] wizardBalls;
    public float rotateSpeed;

    private float timer;
    [SyncVar(hook = "OnAmmoHook")]
    int ammo;

    void Start()
    {
        ammo = 0;
    }

    void Update()
    {
        wizardBallsTransform.Rotate(transform.up * rotateSpeed * Time.deltaTime);

        // Only server does the re-FireBall logic
        if (isServer && ammo < wizardBalls.Length)
        {
            timer += Time.deltaTime;
            CheckResupplyAmmo();
        }
    }

    void CheckResupplyAmmo()
    {
        // The refill delay grows with ammo. From 0 balls the next arrives after 1 s, from 2 after
        // 3 s, so three balls from empty take 1 + 2 + 3 = 6 s.
        if (timer >= ammo + 1)
        {
            ammo = ammo + 1;
            timer = 0;
        }
    }

    void OnAmmoHook(int newAmmo)
    {
        // The hook replaces the automatic assignment, so ammo must be set here.
        ammo = newAmmo;
        CheckWizardBalls();
    }

    void CheckWizardBalls()
    {
        // Ball i is shown only while ammo is greater than i.
        for (int i = 0; i < wizardBalls.Length; i++)
        {
            if (ammo <= i)
            {
                if (wizardBalls[i].isPlaying)
                {
                    wizardBalls[i].Stop();
                    wizardBalls[i].Clear();
                }
            }
            else if (wizardBalls[i].isStopped)
                wizardBalls[i].Play();
        }
    }

    // by AIWizardAttack.cs and AIWizardScatterAttack.cs
    public int GetAmmo()
    {
        return ammo;
    }

    // by WizardCast() in AIWizardAttack.cs and ScatterShoot() in AIWizardScatterAttack.cs
    // bool isAll: spend all ammo MTX, HLAPI only accept params with type of primitive type, vector3 and so on
    public bool ConsumeAmmo(bool isAll)
    {
        // Returns false when empty so callers skip the shot. Any spend restarts the refill timer.
        if (ammo <= 0)
            return false;

        ammo = ammo + (isAll ? -ammo : -1);
        timer = 0;
        return true;
    }
}
