/*
 * Handles the basic attack. SetAttack fires the networked IsAttacking trigger and passes the
 * current ammo count to the animator. WizardCast resets that trigger, plays the cast sound and, on
 * the owning client only, sends CmdWizardCast so the server can fire.
 */
using UnityEngine;
using UnityEngine.Networking;

public class WizardAttack : NetworkBehaviour
{
    public AudioClip wizardAttackSound;
    public GameObject wizBall;
    public Transform shootPoint;

    private AudioSource audioSource;
    private NetworkAnimator networkAnimator;
    private WizardBalls wizardBalls;

    public override void PreStartClient()
    {
        audioSource = GetComponent<AudioSource>();
        networkAnimator = GetComponent<NetworkAnimator>();
        wizardBalls = GetComponent<WizardBalls>();
    }

    private void WizardCast()
    {
        networkAnimator.animator.ResetTrigger("IsAttacking");
        audioSource.clip = wizardAttackSound;
        audioSource.Play();

        if (isLocalPlayer)
        {
            CmdWizardCast();
        }
    }

    [Command]
    private void CmdWizardCast()
    {
        // The server spawns a WizBall, with this object's name as its owner, only after one ball
        // has been spent.
        if (!wizardBalls.ConsumeAmmo(false))
        {
            return;
        }

        GameObject wizBallInstance = (GameObject)Instantiate(wizBall, shootPoint.position, shootPoint.rotation);
        WizBall wizBallScript = wizBallInstance.GetComponent<WizBall>();
        wizBallScript.SetOwner(transform.name);
        NetworkServer.Spawn(wizBallInstance);
    }

    private void Animating()
    {
        networkAnimator.SetTrigger("IsAttacking");
        networkAnimator.animator.SetInteger("Ammo", wizardBalls.GetAmmo());
    }

    public void SetAttack(bool isAttacking)
    {
        if (isAttacking)
        {
            Animating();
        }
    }
}
