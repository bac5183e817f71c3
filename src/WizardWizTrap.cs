/*
 * Drives the wizard trap skill. SetWizTrap starts the trap animation when the skill timer is
 * exactly 0 and copies the current ammo into the animator's Ammo parameter. The WizTrap animation
 * event plays the sound on each instance. The local player's instance then asks the server to
 * spawn a trap at the wizard's position carrying the current ammo count, and then spend all ammo.
 */
using UnityEngine;
using UnityEngine.Networking;

public class WizardWizTrap : NetworkBehaviour
{
    // 法球陷阱预制体
    public GameObject wizTrapInstance;
    // 放置法球陷阱的音效
    public AudioClip wizardWizTrapSound;

    // 巫师的音源组件
    private AudioSource audioSource;
    // 经由服务器同步的动画组件
    private NetworkAnimator networkAnimator;
    // 巫师的法球弹药组件
    private WizardBalls wizardBalls;

    // 玩家预启动
    public override void PreStartClient()
    {
        audioSource = GetComponent<AudioSource>();
        networkAnimator = GetComponent<NetworkAnimator>();
        wizardBalls = GetComponent<WizardBalls>();
    }

    // 技能计时为 0 时放置法球陷阱
    public void SetWizTrap(float wizTrapTm)
    {
        if (wizTrapTm == 0.0f)
        {
            Animating();
        }
    }

    // 触发放置陷阱动画
    private void Animating()
    {
        networkAnimator.SetTrigger("IsWizTrapping");
        networkAnimator.animator.SetInteger("Ammo", wizardBalls.GetAmmo());
    }

    // 动画事件：放置法球陷阱
    private void WizTrap()
    {
        networkAnimator.animator.ResetTrigger("IsWizTrapping");
        networkAnimator.animator.ResetTrigger("IsAttacking");

        audioSource.clip = wizardWizTrapSound;
        audioSource.Play();

        if (isLocalPlayer)
        {
            CmdSetWizTrap();
        }
    }

    // 请求服务器生成法球陷阱，消耗全部法球
    [Command]
    private void CmdSetWizTrap()
    {
        GameObject wizTrap = Instantiate(wizTrapInstance, transform.position, Quaternion.LookRotation(transform.up, -transform.forward)) as GameObject;
        // Ammo is read before ConsumeAmmo, so the trap receives the count the wizard held before
        // spending it.
        wizTrap.GetComponent<WizTrap>().SetOwner(transform.name, wizardBalls.GetAmmo());
        NetworkServer.Spawn(wizTrap);
        wizardBalls.ConsumeAmmo(true);
    }
}
