using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// 몬스터 AI를 가진 가고일의 Detect Attack 사각 영역 체크 클래스
/// </summary>
public class AIGargoyleDetectAttack : NetworkBehaviour
{
    /// <summary>
    /// 컴포넌트 캐싱
    /// </summary>
    private AIGargoyleAttack aiGargoyleAttack;

    /// <summary>
    /// 초기화
    /// </summary>
    void Start()
    {
        aiGargoyleAttack = GetComponentInParent<AIGargoyleAttack>();
    }

    /// <summary>
    /// Trigger 충돌 상태일 때의 공격 타입에 따른 공격 위치 탐색
    /// </summary>
    /// <param name="other"></param>
    [ServerCallback]
    void OnTriggerStay(Collider other)
    {
        if (!NetworkServer.active) return;
        // Trigger colliders are skipped, so other detection volumes never count as targets.
        if (other.isTrigger) return;

        if (other.CompareTag("Player") ||
            other.CompareTag("Monster"))
        {
            // This runs every physics step while the target overlaps the area.
            aiGargoyleAttack.SetAttack(other.gameObject);
        }
    }
}
