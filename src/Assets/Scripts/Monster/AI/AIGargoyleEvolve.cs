using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// 몬스터 AI를 가진 가고일의 Evolve(변이) 스킬을 관리하는 클래스
/// </summary>
public class AIGargoyleEvolve : NetworkBehaviour
{
    /// <summary>
    /// 변이 혹은 변이 해제 시의 소리 할당
    /// </summary>
    public AudioClip gargoyleEvolveSound;

    /// <summary>
    /// 일반 모델을 변이 모델로 보간 설정할 때의 변이된 모델에 적용될 재질 할당
    /// </summary>
    public Material physicsMaterialFadeout;
    public Material magicMaterialFadeout;
    public Material materialFadein;

    /// <summary>
    /// 변이가 적용될 SkinnedMesh 할당
    /// </summary>
    public SkinnedMeshRenderer meshRenderer;

    /// <summary>
    /// 변이가 적용되어 있을 지속 시간
    /// </summary>
    public float evolveDuration;

    /// <summary>
    /// 변이가 진행될 보간 시간
    /// </summary>
    public float evolveLerpTime;

    /// <summary>
    /// 변이 리셋 시의 재질 교체 이벤트 딜레이 타임
    /// </summary>
    public float evolveResetMaterialDelay;

    /// <summary>
    /// 스킬 사용 체크 간격
    /// </summary>
    public float checkSkillInterval;

    /// <summary>
    /// 스킬 시전 간격
    /// </summary>
    public float evolveInterval;

    /// <summary>
    /// 스킬 시전 시의 확률
    /// </summary>
    public int castSkillProbability;

    /// <summary>
    /// 컴포넌트 캐싱
    /// </summary>
    private AudioSource audioSource;
    private Material initialMaterial;
    private AIMotion aiMotion;
    private AIEffect aiEffect;
    private AISkill aiSkill;

    /// <summary>
    /// 스킬 간격 타이머
    /// </summary>
    private float skillTimer;

    /// <summary>
    /// 네트워크 변이 타입 할당
    /// 0 = 일반, 1 = 물리 변이, 2 = 마법 변이
    /// </summary>
    [SyncVar(hook = "OnHookEvolve")]
    private int evolveType;

    /// <summary>
    /// 타겟이된 스팟 게임오브젝트
    /// </summary>
    private GameObject targetSpot;

    /// <summary>
    /// 초기화
    /// </summary>
    public override void PreStartClient()
    {
        audioSource = GetComponent<AudioSource>();
        aiMotion = GetComponent<AIMotion>();
        aiEffect = GetComponent<AIEffect>();
        aiSkill = GetComponent<AISkill>();
        // This keeps the starting material so it can be restored after an evolve ends.
        initialMaterial = meshRenderer.material;
        skillTimer = evolveInterval;
    }

    /// <summary>
    /// 스킬 간격 타이머와 변이 로직
    /// </summary>
    void Update()
    {
        skillTimer += Time.deltaTime;
        Evolving();
    }

    /// <summary>
    /// 네트워크 변이 타입에 의한 교체될 재질을 지정하고 보간을 이용하여 재질 변경 수행
    /// </summary>
    void Evolving()
    {
        Material transitionMaterial = null;
        if (evolveType == 1)
        {
            transitionMaterial = physicsMaterialFadeout;
        }
        else if (evolveType == 2)
        {
            transitionMaterial = magicMaterialFadeout;
        }

        else
        {
            transitionMaterial = materialFadein;
        }

        // Each frame the current material blends toward the target by evolveLerpTime × deltaTime.
        // For example, 2 at 60 fps moves about 3% of the way.
        meshRenderer.material.Lerp(meshRenderer.material, transitionMaterial, evolveLerpTime * Time.deltaTime);
    }

    /// <summary>
    /// Evolve 스킬 사용 여부 체크
    /// </summary>
    public void CheckCastEvolve(GameObject spotGO)
    {
        targetSpot = spotGO;
        if (!IsInvoking("CheckEvolving"))
        {
            InvokeRepeating("CheckEvolving", checkSkillInterval, checkSkillInterval);
        }
    }

    /// <summary>
    /// 스킬 간격 타이머와 스킬 시전 확률에 따른 변이 로직
    /// </summary>
    void CheckEvolving()
    {
        if (aiEffect.CheckDead() ||
            aiSkill.GetSkillSlot() != Constants.SKILL_SLOT_TWO ||
            aiMotion.GetAIBehavior() == AIBehavior.Patrol)
        {
            if (IsInvoking("CheckEvolving"))
            {
                CancelInvoke("CheckEvolving");
            }
            return;
        }

        if (skillTimer < evolveInterval ||
            aiEffect.CheckTremble() ||
            aiEffect.CheckStun() ||
            Random.Range(0, 10) >= castSkillProbability)
        {
            return;
        }
        
        skillTimer = 0f;
        aiMotion.StopNavMeshAgent();
        SetEvolve(true);
    }

    /// <summary>
    /// 인자 값에 따른 네트워크 변이 타입 지정
    /// </summary>
    /// <param name="isEvolve"></param>
    void SetEvolve(bool isEvolve)
    {
        // An evolve picks type 1 or 2 with equal chance, and ending one sets type 0.
        evolveType = (isEvolve == true ? Random.Range(0, 2) + 1 : 0);
    }

    /// <summary>
    /// 네트워크 변이 타입 변수의 Hook 메소드에 의한 변이 네트워크 동기화 메소드
    /// </summary>
    /// <param name="newEvolveType"></param>
    void OnHookEvolve(int newEvolveType)
    {
        // With a hook on the SyncVar, the field is not updated on clients by itself, so the hook
        // assigns it.
        evolveType = newEvolveType;

        if (newEvolveType == 1 || newEvolveType == 2)
        {
            // Entering a form snaps to materialFadein, and Evolving then blends toward the form's
            // fadeout material.
            meshRenderer.material = materialFadein;
            audioSource.clip = gargoyleEvolveSound;
            audioSource.Play();
        }
        else
        {
            if (IsInvoking("ResetEvolveMaterial"))
            {
                CancelInvoke("ResetEvolveMaterial");
            }
            // Leaving a form blends back toward materialFadein first. The original material is put
            // back after evolveResetMaterialDelay.
            Invoke("ResetEvolveMaterial", evolveResetMaterialDelay);
        }

        // Only the server schedules the expiry. Clearing the SyncVar there then reaches the
        // clients.
        if (!isServer) return;

        if (newEvolveType == 1 || newEvolveType == 2)
        {
            if (IsInvoking("LoseEvolve"))
            {
                CancelInvoke("LoseEvolve");
            }
            // Restarting the timer gives a new evolve its full evolveDuration.
            Invoke("LoseEvolve", evolveDuration);
        }
    }

    /// <summary>
    /// 변이 해제
    /// </summary>
    void LoseEvolve()
    {
        // Ending an evolve when already in normal form does nothing.
        if (evolveType == 1 || evolveType == 2)
        {
            SetEvolve(false);
        }
    }

    /// <summary>
    /// 서버에서의 변이 해제(라운드 종료 시 사용되는 로직)
    /// </summary>
    public void LoseEvolveServer()
    {
        evolveType = 0;
    }

    /// <summary>
    /// 변이에 따른 재질 교체 완료 시 원래 재질로 할당
    /// </summary>
    void ResetEvolveMaterial()
    {
        meshRenderer.material = initialMaterial;
    }

    /// <summary>
    /// 변이 중인지 여부 체크
    /// </summary>
    /// <returns></returns>
    public bool CheckEvolve()
    {
        return (evolveType == 1 || evolveType == 2);
    }

    /// <summary>
    /// 변이 타입에 따른 피해량 변경 체크 작업
    /// </summary>
    /// <param name="isPhysicalAttack"></param>
    public int CheckGetEvolveDamage(bool isPhysicalAttack, int originalDamage)
    {
        if (evolveType == 1)
        {
            // Integer division rounds down: in type 1, 25 physical becomes 12 and 25 magic becomes
            // 50. Type 2 is the reverse.
            return isPhysicalAttack == true ? originalDamage / 2 : originalDamage * 2;
        }

        else if (evolveType == 2)
        {
            return isPhysicalAttack == true ? originalDamage * 2 : originalDamage / 2;
        }

        return originalDamage;
    }

    /// <summary>
    /// 변이 타입에 따른 도망 결정 체크 작업
    /// </summary>
    public bool CheckEvolveFlee()
    {
        if (targetSpot == null) return false;

        Animator animator = targetSpot.GetComponent<Animator>();
        // Players count as magic users only when their animator controller has one of the listed
        // names.
        string controllerName = animator.runtimeAnimatorController.name;

        bool isMagicPlayer = false;
        if (controllerName == "Mage" ||
            controllerName == "Necromancer" ||
            controllerName == "Joker" ||
            controllerName == "Wizard")
        {
            isMagicPlayer = true;
        }

        // Each form flees the attack type it takes double damage from: type 1 flees magic users
        // and type 2 flees the rest.
        if (evolveType == 1)
        {
            return (isMagicPlayer == true ? 1 : 0) == 1;
        }

        else if (evolveType == 2)
        {
            return (isMagicPlayer == false ? 1 : 0) == 1;
        }

        return false;
    }
}
