/*
 * Tracks the musketeer's ammo on the local player: capacity is maxAmmo plus extraAmmo while skill
 * slot one is active, ConsumeAmmo takes one round, and Reload refills to capacity. SetReload
 * passes the idle time and current ammo to the animator and records the skill slot that capacity
 * depends on.
 */
using UnityEngine;
using UnityEngine.Networking;

public class MusketeerReload : NetworkBehaviour
{
    public AudioClip reloadSound;
    public int maxAmmo;
    public int extraAmmo;

    Animator animator;
    AudioSource audioSource;
    int ammo;
    int skillSlot;

    public override void PreStartClient()
    {
        animator = GetComponent<Animator>();
        audioSource = GetComponent<AudioSource>();
        skillSlot = Constants.SKILL_SLOT_ZERO;
    }

    public override void OnStartLocalPlayer()
    {
        ammo = maxAmmo;
    }

    void Reload()
    {
        animator.ResetTrigger("IsAttacking");
        animator.ResetTrigger("IsReloading");

        // Triggers are cleared on every instance, but only the local player refills ammo and plays
        // the sound.
        if (!isLocalPlayer)
            return;

        ReloadAmmo();

        audioSource.clip = reloadSound;
        audioSource.Play();
    }

    public bool CheckAmmoFull()
    {
        // Example: maxAmmo 6 and extraAmmo 2 make capacity 8 in slot one, so 6 rounds count as
        // full in other slots but not there.
        return (ammo == maxAmmo + (skillSlot == Constants.SKILL_SLOT_ONE ? extraAmmo : 0));
    }

    public void ReloadAmmo()
    {
        ammo = maxAmmo + (skillSlot == Constants.SKILL_SLOT_ONE ? extraAmmo : 0);
    }

    void Animating(float idleTime)
    {
        animator.SetFloat("IdleTime", idleTime);
        animator.SetInteger("Ammo", ammo);
    }

    public void SetReload(float idleTime, int sklSlot)
    {
        Animating(idleTime);
        skillSlot = sklSlot;
    }

    public int GetAmmo()
    {
        return ammo;
    }

    public bool ConsumeAmmo()
    {
        // At zero it returns false without changing ammo, so ammo never goes below zero.
        if (ammo <= 0)
            return false;

        --ammo;
        return true;
    }
}
