/*
 * Sends what enters or stays in the joker's spot range to the matching handler, on the server. On
 * entry the first match wins, in the order skill trigger, coin, pet, then monster, so a monster
 * carrying one of the earlier components is never reported as a target. Non-trigger players are
 * reported to SetSpot on every stay step.
 */
using UnityEngine;
using UnityEngine.Networking;

public class AIJokerSpot : NetworkBehaviour
{
    /*
    주시, 반응 범위

    AIJokerSpot.cs
    */

    AIMotion aiMotion;
    AIJokerAttack aiJokerAttack;

    void Start()
    {
        aiMotion = GetComponentInParent<AIMotion>();
        aiJokerAttack = GetComponentInParent<AIJokerAttack>();
    }

    [ServerCallback]
    void OnTriggerEnter(Collider other)
    {
        if (!NetworkServer.active)
        {
            return;
        }

        if (other.GetComponent<SkillTrigger>() != null) // 스킬 트리거를 감지하면
        {
            aiMotion.SetSkillSpot(other.gameObject);
        }
        else if (other.GetComponent<Coin>() != null) // 코인을 감지하면
        {
            aiMotion.SetGoldSpot(other.gameObject);
        }
        else if (other.GetComponent<Crow>() != null) // 펫 소환수를 감지하면
        {
            aiMotion.SetPetSpot(other.gameObject);
        }
        else if (other.CompareTag("Monster")) // 몬스터를 감지하면
        {
            aiJokerAttack.SetSpot(other.gameObject);
        }
    }

    [ServerCallback]
    void OnTriggerStay(Collider other)
    {
        if (!NetworkServer.active)
        {
            return;
        }

        if (other.isTrigger) // 리젠 영역 트리거 무시
        {
            return;
        }

        // Players are found only here, repeatedly, so SetSpot can take them as soon as the joker
        // is back in Patrol.
        if (other.CompareTag("Player")) // 플레이어를 감지하면
        {
            aiJokerAttack.SetSpot(other.gameObject);
        }
    }

    void UNetVersion() { }
    public override bool OnSerialize(NetworkWriter writer, bool forceAll) { return false; }
    public override void OnDeserialize(NetworkReader reader, bool initialState) { }
}
