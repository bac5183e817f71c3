/*
 * Summons a wolf for the Huntress. A skillTimer of exactly 0 from HuntressController sets a
 * networked animation trigger. When the animation calls SummonWolf, the summon sound plays and the
 * owning client asks the server to spawn a WolfGuard. The server names each wolf after the player
 * plus a running counter.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class HuntressSummonWolf : NetworkBehaviour
{
    public AudioClip huntressSummonSound;               // スキル発動時の音
    public GameObject wolfInstance;                     // 生成する分身オオカミのオブジェクト

    private AudioSource audioSource;                    // ユニットの音
    private NetworkAnimator networkAnimator;            // サーバー経由のアニメーション

    int order = 0;


    // Awake
    public override void PreStartClient()
    {
        audioSource             = GetComponent<AudioSource>();
        networkAnimator         = GetComponent<NetworkAnimator>();

        order = 0;
    }


    public void SetSummonWolf(float summonWolfTm)
    {
        // The exact zero check matches only the frame on which the controller assigns 0. Every
        // later frame adds deltaTime first.
        if (summonWolfTm == 0.0f)
        {
            Animating();
        }
    }
    
    void Animating()
    {
        networkAnimator.SetTrigger("IsWolfSummoning");      // スキル発動アニメーション
    }


    // スキル発動時のアニメーション終了に追加したイベントArrow
    void SummonWolf()
    {
        // Resetting both triggers stops a pending summon or attack trigger from replaying once
        // this animation finishes.
        networkAnimator.animator.ResetTrigger("IsWolfSummoning");
        networkAnimator.animator.ResetTrigger("IsAttacking");

        audioSource.clip = huntressSummonSound;             // スキル発動時の音
        audioSource.Play();                                 // 再生
        
        // The sound plays on every client running the animation, but only the owner sends the
        // command, so one wolf is spawned per summon.
        if (isLocalPlayer)
        {
            CmdSetSummonWolf();                               // サーバーに発動依頼
        }
    }


    // サーバーに発動依頼
    [Command] void CmdSetSummonWolf()
    {
        GameObject instance = Instantiate(wolfInstance, transform.position, transform.rotation) as GameObject;
        instance.GetComponent<WolfGuard>().SetOwner(transform.name);
        NetworkServer.Spawn(instance);      // 生成をサーバーに通達

        // The counter lives on the server-side object that runs the command, so a player object
        // named P gets PWolfGuard0, then PWolfGuard1.
        instance.GetComponent<WolfGuard>().SetUniqueName(transform.name + "WolfGuard" + order.ToString());
        order++;
    }
}
