/*
 * When the skill timer is exactly zero, the local client asks the server to spawn a ward at the
 * wizard's position, owned by its name and charged with its current ball ammo. The ammo is then
 * consumed, and every client plays the cast sound.
 */
using UnityEngine;
using UnityEngine.Networking;

public class WizardWizWard : NetworkBehaviour
{
    // 施放守护结界的音效
    public AudioClip wizardWizWardSound;
    // 守护结界预制体
    public GameObject wizWardInstance;

    // 巫师的音源组件
    private AudioSource audioSource;
    // 巫师的法球弹药组件
    private WizardBalls wizardBalls;

    // 玩家预启动
    public override void PreStartClient()
    {
        audioSource = GetComponent<AudioSource>();
        wizardBalls = GetComponent<WizardBalls>();
    }

    // 技能计时为 0 时施放守护结界
    public void SetWizWard(float wizWardTm)
    {
        if (wizWardTm == 0.0f)
        {
            CmdWizWardCast();
        }
    }

    // 请求服务器生成守护结界，消耗全部法球
    [Command]
    private void CmdWizWardCast()
    {
        GameObject wizWard = Instantiate(wizWardInstance, transform.position, transform.rotation) as GameObject;
        WizWard wizWardScript = wizWard.GetComponent<WizWard>();
        wizWardScript.SetOwner(transform.name);
        NetworkServer.Spawn(wizWard);
        // Ammo is read before ConsumeAmmo runs, so the ward receives the count held at cast time.
        wizWardScript.SetWizWard(wizardBalls.GetAmmo(), transform.name);
        wizardBalls.ConsumeAmmo(true);

        RpcWizWardCast();
    }

    // 在各客户端播放施放音效
    [ClientRpc]
    private void RpcWizWardCast()
    {
        audioSource.clip = wizardWizWardSound;
        audioSource.Play();
    }
}
