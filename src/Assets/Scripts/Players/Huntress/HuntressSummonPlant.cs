/*
 * Summons a plant for the Huntress. A skillTimer of exactly 0 from HuntressController sets a
 * networked animation trigger. When the animation calls SummonPlant, the summon sound plays and
 * the owning client asks the server to spawn a PlantGuard. The server names each plant after the
 * player plus a running counter.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class HuntressSummonPlant : NetworkBehaviour
{
    public AudioClip huntressSummonSound;               // スキル発動時の音
    public GameObject plantInstance;                    // 生成する分身プラントのオブジェクト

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


    public void SetSummonPlant(float summonPlantTm)
    {
        // The exact zero check fires only on the one frame the controller assigns 0. On later
        // frames deltaTime has already been added.
        if (summonPlantTm == 0.0f)
        {
            Animating();
        }
    }


    void Animating()
    {
        networkAnimator.SetTrigger("IsPlantSummoning");     // スキル発動アニメーション
    }


    // スキル発動時のアニメーション終了に追加したイベントArrow
    void SummonPlant()
    {
        // Resetting both triggers keeps a leftover summon or attack trigger from starting the
        // animation again after this one.
        networkAnimator.animator.ResetTrigger("IsPlantSummoning");
        networkAnimator.animator.ResetTrigger("IsAttacking");
        
        audioSource.clip = huntressSummonSound;             // スキル発動時の音
        audioSource.Play();                                 // 再生

        // Every client runs the animation and plays the sound, but only the owner sends the
        // command, so one plant is spawned.
        if(isLocalPlayer)
        {
            CmdSetSummonPlant();                              // サーバーに発動依頼
        }
    }


    // サーバーに発動依頼
    [Command] void CmdSetSummonPlant()
    {
        GameObject instance = Instantiate(plantInstance, transform.position, transform.rotation) as GameObject;
        instance.GetComponent<PlantGuard>().SetOwner(transform.name);
        NetworkServer.Spawn(instance);      // 生成をサーバーに通達

        // The server-side counter makes names such as PPlantGuard0 and PPlantGuard1 for a player
        // object named P.
        instance.GetComponent<PlantGuard>().SetUniqueName(transform.name + "PlantGuard" + order.ToString());
        order++;
    }
}
