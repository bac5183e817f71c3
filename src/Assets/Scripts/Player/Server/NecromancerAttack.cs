/*
 * Plays the necromancer's basic attack. SetAttack fires the networked IsAttacking trigger. When
 * DarkAttack runs, it clears that trigger and plays the attack sound, and on the owning client it
 * asks the server to spawn a dark ball at shootPoint, tagged with the caster's name.
 */
using UnityEngine;
using UnityEngine.Networking;

public class NecromancerAttack : NetworkBehaviour
{
    public AudioClip necromancerAttackSound;
    public GameObject darkBall;
    public Transform shootPoint;

    AudioSource audioSource;
    NetworkAnimator networkAnimator;

    public override void PreStartClient()
    {
        audioSource = GetComponent<AudioSource>();
        networkAnimator = GetComponent<NetworkAnimator>();
    }

    void DarkAttack()
    {
        networkAnimator.animator.ResetTrigger("IsAttacking");

        audioSource.clip = necromancerAttackSound;
        audioSource.Play();

        // Only the owning client sends the command, so other copies that run DarkAttack just play
        // the sound and spawn no extra balls.
        if (isLocalPlayer)
            CmdDarkAttack();
    }

    [Command]
    void CmdDarkAttack()
    {
        GameObject spawnedDarkBall = Instantiate(darkBall, shootPoint.position, shootPoint.rotation) as GameObject;
        DarkBall darkBallScript = spawnedDarkBall.GetComponent<DarkBall>();
        darkBallScript.SetOwner(transform.name);

        NetworkServer.Spawn(spawnedDarkBall);
    }

    void Animating()
    {
        networkAnimator.SetTrigger("IsAttacking");
    }

    public void SetAttack(bool isAttacking)
    {
        if (isAttacking)
            Animating();
    }
}
