using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// 몬스터 AI를 가진 가고일의 활동 범위 스팟을 체크하는 클래스
/// </summary>
public class AIGargoyleSpot : NetworkBehaviour
{
    /// <summary>
    /// 컴포넌트 캐싱
    /// </summary>
    private AIMotion aiMotion;
    private AIGargoyleAttack aiGargoyleAttack;

    /// <summary>
    /// 초기화
    /// </summary>
    void Start()
    {
        aiMotion = GetComponentInParent<AIMotion>();
        aiGargoyleAttack = GetComponentInParent<AIGargoyleAttack>();
    }

    /// <summary>
    /// Trigger 충돌에 의한 시전 위치 설정
    /// </summary>
    /// <param name="other"></param>
    [ServerCallback]
    void OnTriggerEnter(Collider other)
    {
        if (!NetworkServer.active) return;
        
        // Only the first matching case runs, so component checks come before the Monster tag.
        // Unlike OnTriggerStay, trigger colliders are not skipped here.
        if (other.GetComponent<SkillTrigger>() != null)
        {
            aiMotion.SetSkillSpot(other.gameObject);
        }

        else if (other.GetComponent<Coin>() != null)
        {
            aiMotion.SetGoldSpot(other.gameObject);
        }

        else if (other.GetComponent<Crow>() != null)
        {
            aiMotion.SetPetSpot(other.gameObject);
        }

        else if (other.CompareTag("Monster"))
        {
            // Monsters set the spot once on entry, while players set it on every stay step.
            aiGargoyleAttack.SetSpot(other.gameObject);
        }
    }

    /// <summary>
    /// Trigger 충돌 상태일 때 Player 검색에 의한 시전 위치 설정
    /// </summary>
    /// <param name="other"></param>
    [ServerCallback]
    void OnTriggerStay(Collider other)
    {
        if (!NetworkServer.active) return;
        // Trigger colliders are skipped so that only a player's body sets the spot.
        if (other.isTrigger) return;

        if (other.CompareTag("Player"))
        {
            aiGargoyleAttack.SetSpot( other.gameObject);
        }
    }
}
