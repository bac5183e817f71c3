/*
 * Lets a mage cast fire bolts. SetAttack raises a networked attack trigger, the animation then
 * calls CastSpell, and the local player's instance asks the server to create, label and spawn the
 * bolt.
 */
using UnityEngine;
using UnityEngine.Networking;

public class MageAttack : NetworkBehaviour
{
    public AudioClip mageAttackSound;

    public GameObject fireBolt;

    public Transform shootPoint;

    private AudioSource audioSource;
    private NetworkAnimator networkAnimator;

    // Use this for initialization
    public override void PreStartClient()
    {
		audioSource = GetComponent<AudioSource>();
		networkAnimator = GetComponent<NetworkAnimator>();
    }

    /// <summary>
    /// 动画事件，发射火球
    /// </summary>
    void CastSpell()
    {
        // Clearing the trigger keeps one that is still set from starting another attack.
        networkAnimator.animator.ResetTrigger("IsAttacking");

        audioSource.clip = mageAttackSound;
        audioSource.Play();

        // Each copy plays the sound, but only the local player sends the command, so one bolt is
        // spawned per cast.
        if (isLocalPlayer)
        {
            CmdCastSpell();
        }
    }

    [Command]
    void CmdCastSpell()
    {
        GameObject go = Instantiate(fireBolt, shootPoint.position, shootPoint.rotation) as GameObject;

        FireBolt fireBoltScript = go.GetComponent<FireBolt>();

        // 设置攻击者名称用于计算击杀数
        fireBoltScript.SetOwner(transform.name);

        // The owner name is set before Spawn, on the server, where the bolt's hit code reads it.
        NetworkServer.Spawn(go);
    }

    void Animating()
    {
        networkAnimator.SetTrigger("IsAttacking");
    }

    public void SetAttack(bool isAttacking)
    {
        // Passing false does nothing; the trigger is only set here and cleared in CastSpell.
        if (isAttacking)
        {
            Animating();
        }
    }
}
