/*
 * Keeps a server-owned count of charge balls, synced to clients through a SyncVar whose hook
 * lights one particle system per ball. The server refills one ball at a time while below capacity,
 * and the attack scripts spend balls through ConsumeAmmo.
 */
using UnityEngine;
using UnityEngine.Networking;

public class WizardBalls : NetworkBehaviour
{
    public Transform wizardBallsTransform;
    public ParticleSystem[] wizardBalls;
    public float rotateSpeed;

    private float timer;
    [SyncVar(hook = "OnAmmoHook")] private int ammo;

    private void Start()
    {
        ammo = 0;
    }

    private void Update()
    {
        wizardBallsTransform.Rotate(transform.up * rotateSpeed * Time.deltaTime);

        if (isServer)
        {
            if (ammo < wizardBalls.Length)
            {
                timer += Time.deltaTime;
                CheckResupplyAmmo();
            }
        }
    }

    private void CheckResupplyAmmo()
    {
        // Each refill takes ammo+1 seconds. With three slots, starting empty, the balls arrive
        // after 1, 2 and 3 more seconds, 6 in total.
        if (timer >= ammo + 1)
        {
            ammo = ammo + 1;
            timer = 0f;
        }
    }

    private void OnAmmoHook(int newAmmo)
    {
        // A UNet SyncVar hook receives the new value but does not store it, so the field is
        // assigned here before the particles are refreshed.
        ammo = newAmmo;
        CheckWizardBalls();
    }

    private void CheckWizardBalls()
    {
        for (int i = 0; i < wizardBalls.Length; i++)
        {
            // Ball i is shown exactly when i < ammo.
            if (ammo <= i)
            {
                if (wizardBalls[i].isPlaying)
                {
                    wizardBalls[i].Stop();
                    wizardBalls[i].Clear();
                }
            }
            else
            {
                if (wizardBalls[i].isStopped)
                {
                    wizardBalls[i].Play();
                }
            }
        }
    }

    public int GetAmmo()
    {
        return ammo;
    }

    public bool ConsumeAmmo(bool isAll)
    {
        if (ammo <= 0)
        {
            return false;
        }
        else
        {
            // isAll empties the count; either way the refill timer restarts.
            ammo = ammo - (isAll ? ammo : 1);
            timer = 0f;
            return true;
        }
    }
}
