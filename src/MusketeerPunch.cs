/*
 * Handles the musketeer's cone-shaped punch: SetPunch fires the animation trigger, Punch plays the
 * sound everywhere and lets only the local player search a sphere and forward angle for targets,
 * sending each one's name to the server. The server finds each target again by name and repeats
 * the range and angle test; a player or AI without an active cure is stunned and every client
 * plays its hit sound, while a summon is expired.
 */
using UnityEngine;
using UnityEngine.Networking;

public class MusketeerPunch : NetworkBehaviour
{
    public AudioClip musketeerPunchSound;
    /// <summary>
    /// Radius of the overlap sphere used both in the local search and in the server's recheck.
    /// </summary>
    public float punchRadius;
    /// <summary>
    /// Full cone width in degrees; a target counts when its angle from forward is below half, so 90
    /// allows 45 degrees either side.
    /// </summary>
    public float punchAngle;
    public float stunDuration;

    AudioSource audioSource;
    NetworkAnimator networkAnimator;

    public override void PreStartClient()
    {
        audioSource = GetComponent<AudioSource>();
        networkAnimator = GetComponent<NetworkAnimator>();
    }

    void Animating()
    {
        // All clients call animator interface.
        networkAnimator.SetTrigger("IsPunching");
    }

    void Punch()
    {
        networkAnimator.animator.ResetTrigger("IsPunching");

        audioSource.clip = musketeerPunchSound;
        audioSource.Play();

        // Only the owning client searches, so a punch is requested once and not from every copy of
        // this object.
        if (!isLocalPlayer)
            return;

        Collider[] colliders = Physics.OverlapSphere(transform.position, punchRadius);

        foreach (Collider target in colliders)
        {
            if (target.gameObject == gameObject)
                continue;

            if (target.CompareTag("Player"))
            {
                Vector3 targetDirection = target.transform.position - transform.position;
                float angle = Vector3.Angle(transform.forward, targetDirection);

                if (angle < punchAngle / 2)
                    CmdPunch(target.name);
            }
            else if (target.CompareTag("Monster"))
            {
                Vector3 summonDirection = target.transform.position - transform.position;
                float angle = Vector3.Angle(transform.forward, summonDirection);

                if (angle < punchAngle / 2)
                    CmdCheckSummons(target.name);
            }
        }
    }

    /// <summary>
    /// Fires the trigger only when punchTm is exactly zero.
    /// </summary>
    public void SetPunch(float punchTm)
    {
        // All clients call animator interface.
        if (punchTm == 0.0f)
            Animating();
    }

    [Command]
    void CmdPunch(string name)
    {
        GameObject target = GameObject.Find(name);

        // The server repeats the tag, angle and range checks with its own positions, so a request
        // for a target outside the cone or radius does nothing.
        if (!CheckPunchTarget(target, "Player"))
            return;

        GargoyleCure gargoyleCure = target.GetComponent<GargoyleCure>();
        AIGargoyleCure aiGargoyleCure = target.GetComponent<AIGargoyleCure>();

        // An active cure on either the player or AI variant blocks the stun and the hit sound.
        if ((gargoyleCure != null && gargoyleCure.CheckCure()) || (aiGargoyleCure != null && aiGargoyleCure.CheckCure()))
            return;

        PlayerEffect playerEffect = target.GetComponent<PlayerEffect>();
        AIEffect aiEffect = target.GetComponent<AIEffect>();

        // Targets with neither effect component return before the RPC, so no hit sound plays for
        // them.
        if (playerEffect != null)
            playerEffect.SetStun(stunDuration);
        else if (aiEffect != null)
            aiEffect.SetStun(stunDuration);
        else
            return;

        // For hit sound effect.
        RpcPunch(name);
    }

    [ClientRpc]
    void RpcPunch(string name)
    {
        GameObject target = GameObject.Find(name);

        if (target == null)
            return;

        PlayerHealth playerHealth = target.GetComponent<PlayerHealth>();
        AIHealth aiHealth = target.GetComponent<AIHealth>();

        if (playerHealth != null)
            playerHealth.PlayHitSound();
        else if (aiHealth != null)
            aiHealth.PlayHitSound();
    }

    [Command]
    void CmdCheckSummons(string name)
    {
        GameObject summon = GameObject.Find(name);

        if (!CheckPunchTarget(summon, "Monster"))
            return;

        if (summon.GetComponent<QuakeTotem>() != null)
            summon.GetComponent<QuakeTotem>().SetExpired();
        else if (summon.GetComponent<FireTotem>() != null)
            summon.GetComponent<FireTotem>().SetExpired();
        else if (summon.GetComponent<ShockTotem>() != null)
            summon.GetComponent<ShockTotem>().SetExpired();
        else if (summon.GetComponent<JokerDuplication>() != null)
            summon.GetComponent<JokerDuplication>().SetExpired();
        else if (summon.GetComponent<PlantGuard>() != null)
            summon.GetComponent<PlantGuard>().SetExpired((int)EnumSet.SummonChange.CHANGE);
        else if (summon.GetComponent<WolfGuard>() != null)
            summon.GetComponent<WolfGuard>().SetExpired((int)EnumSet.SummonChange.CHANGE);
        else if (summon.GetComponent<BearGuard>() != null)
            summon.GetComponent<BearGuard>().SetExpired((int)EnumSet.SummonChange.CHANGE);
    }

    bool CheckPunchTarget(GameObject target, string targetTag)
    {
        // Rejects a missing object, this object itself and a wrong tag before the geometric tests.
        if (target == null || target == gameObject || !target.CompareTag(targetTag))
            return false;

        Vector3 targetDirection = target.transform.position - transform.position;

        if (Vector3.Angle(transform.forward, targetDirection) >= punchAngle / 2)
            return false;

        foreach (Collider collider in Physics.OverlapSphere(transform.position, punchRadius))
        {
            if (collider.gameObject == target)
                return true;
        }

        return false;
    }
}
