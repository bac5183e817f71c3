/*
 * Casts the death ball. SetDeathBall fires the IsEnchanting trigger only when the timer it
 * receives is exactly zero. CastDeathBall then clears the trigger and plays the sound, and on the
 * owning client it has the server spawn a DeathBall at shootPoint with the caster's name as owner.
 */
using UnityEngine;
using UnityEngine.Networking;

public class NecromancerDeathBall : NetworkBehaviour
{
    public AudioClip deathBallSound;
    public GameObject deathBall;
    public Transform shootPoint;

    AudioSource audioSource;
    NetworkAnimator networkAnimator;

    public override void PreStartClient()
    {
        audioSource = GetComponent<AudioSource>();
        networkAnimator = GetComponent<NetworkAnimator>();
    }

    void CastDeathBall()
    {
        networkAnimator.animator.ResetTrigger("IsEnchanting");

        audioSource.clip = deathBallSound;
        audioSource.Play();

        if (isLocalPlayer)
            CmdCastDeathBall();
    }

    [Command]
    void CmdCastDeathBall()
    {
        GameObject spawnedDeathBall = Instantiate(deathBall, shootPoint.position, shootPoint.rotation) as GameObject;
        DeathBall deathBallScript = spawnedDeathBall.GetComponent<DeathBall>();
        deathBallScript.SetDeathBallOwner(transform.name);

        NetworkServer.Spawn(spawnedDeathBall);
    }

    void Animating()
    {
        networkAnimator.SetTrigger("IsEnchanting");
    }

    /// <summary>
    /// Any nonzero timer means no cast this frame; the controller passes zero only on a release
    /// that fires the skill.
    /// </summary>
    public void SetDeathBall(float deathBallTm)
    {
        if (deathBallTm == 0)
        {
            Animating();
        }
    }
}
