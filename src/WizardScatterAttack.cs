/*
 * Fires every stored ball at once. SetScatterAttack starts the IsScattering animation when the
 * controller's skill timer is exactly 0. ScatterCast resets the trigger, plays the sound and, on
 * the owning client, sends CmdScatterShoot. The server then reads the ammo, spawns one WizBall per
 * ball and empties the count.
 */
using UnityEngine;
using UnityEngine.Networking;

public class WizardScatterAttack : NetworkBehaviour
{
    public AudioClip wizardScatterAttackSound;
    public GameObject wizBallInstance;
    public Transform[] shootPointsOdd;
    public Transform[] shootPointsEven;

    private AudioSource audioSource;
    private NetworkAnimator networkAnimator;
    private WizardBalls wizardBalls;

    public override void PreStartClient()
    {
        audioSource = GetComponent<AudioSource>();
        networkAnimator = GetComponent<NetworkAnimator>();
        wizardBalls = GetComponent<WizardBalls>();
    }

    private void ScatterCast()
    {
        networkAnimator.animator.ResetTrigger("IsScattering");
        audioSource.clip = wizardScatterAttackSound;
        audioSource.Play();

        if (isLocalPlayer)
        {
            CmdScatterShoot();
        }
    }

    [Command]
    private void CmdScatterShoot()
    {
        int ammo = wizardBalls.GetAmmo();

        // Parity picks the shoot-point set: 3 balls use shootPointsOdd[0..2], 4 use
        // shootPointsEven[0..3], and 0 spawns nothing. Each set needs as many points as the
        // largest count of its parity.
        if (ammo % 2 == 0)
        {
            for (int i = 0; i < ammo; i++)
            {
                GameObject wizBall = (GameObject)Instantiate(wizBallInstance, shootPointsEven[i].position, shootPointsEven[i].rotation);
                WizBall wizBallScript = wizBall.GetComponent<WizBall>();
                wizBallScript.SetOwner(transform.name);
                NetworkServer.Spawn(wizBall);
            }
        }
        else
        {
            for (int i = 0; i < ammo; i++)
            {
                GameObject wizBall = (GameObject)Instantiate(wizBallInstance, shootPointsOdd[i].position, shootPointsOdd[i].rotation);
                WizBall wizBallScript = wizBall.GetComponent<WizBall>();
                wizBallScript.SetOwner(transform.name);
                NetworkServer.Spawn(wizBall);
            }
        }

        // With zero ammo this returns false and changes nothing; otherwise it zeroes the count and
        // restarts the refill timer.
        wizardBalls.ConsumeAmmo(true);
    }

    private void Animating()
    {
        networkAnimator.SetTrigger("IsScattering");
        networkAnimator.animator.SetInteger("Ammo", wizardBalls.GetAmmo());
    }

    public void SetScatterAttack(float scatterAtkTm)
    {
        if (scatterAtkTm == 0f)
        {
            Animating();
        }
    }
}
