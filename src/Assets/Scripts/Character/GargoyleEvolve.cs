using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// evolveType is synced from the server: 0 normal, 1 physical, 2 magic.
/// </summary>
public class GargoyleEvolve : NetworkBehaviour
{
    public AudioClip gargoyleEvolveSound;

    public Material materialFadein;
    public Material physicsMaterialFadeout;
    public Material magicMaterialFadeout;

    public SkinnedMeshRenderer meshRenderer;

    public float evolveDuration;
    public float evolveLerpTime;
    public float evolveResetMaterialDelay;

    AudioSource audioSource;

    Material initialMaterial;             //재질 초기값

    [SyncVar(hook = "OnHookEvolve")]
    int evolveType;

    public override void PreStartClient()
    {
        audioSource = GetComponent<AudioSource>();

        initialMaterial = meshRenderer.material;   //재질 초기화
    }

    //진화 중일 때
    void Update()
    {
        Evolving();
    }

    //진화
    void Evolving()
    {
        Material transitionMaterial = null;

        if (evolveType == 1) //첫 번째 진화
        {
            transitionMaterial = physicsMaterialFadeout;     //피지컬 fade out 재질 할당
        }
        else if (evolveType == 2) //두 번째 진화
        {
            transitionMaterial = magicMaterialFadeout;       //마법 fade out 재질 할당
        }
        else
        {
            transitionMaterial = materialFadein;             //재질 fade in
        }

        // Accessing material gives a per-renderer instance. A factor of evolveLerpTime * deltaTime
        // moves a fraction of the remaining gap each frame: 2 at 60 fps is about 0.033.
        meshRenderer.material.Lerp(meshRenderer.material, transitionMaterial, evolveLerpTime * Time.deltaTime);
    }

    //진화 설정
    public void SetEvolve(float evolveTm)
    {
        if (evolveTm == 0)
        {
            CmdSetEvolve(true);
        }
    }

    [Command]
    void CmdSetEvolve(bool isEvolve)
    {
        // The integer Random.Range excludes its maximum, so this yields 1 or 2.
        evolveType = isEvolve ? Random.Range(0, 2) + 1 : 0;
    }

    //연동 처리
    void OnHookEvolve(int newEvolveType)
    {
        // A UNet SyncVar hook replaces the automatic assignment, so the value must be stored here.
        evolveType = newEvolveType;          //실제 값 설정

        if (newEvolveType == 1 || newEvolveType == 2)
        {
            if (IsInvoking("ResetEvolveMaterial"))
            {
                CancelInvoke("ResetEvolveMaterial");
            }

            meshRenderer.material = materialFadein;    //재질 처리
            audioSource.clip = gargoyleEvolveSound; //사운드 처리
            audioSource.Play();
        }
        else
        {
            if (IsInvoking("ResetEvolveMaterial"))
            {
                CancelInvoke("ResetEvolveMaterial");
            }

            // The material reset is delayed so the fade-in can play. A pending reset is cancelled
            // first so only one runs.
            Invoke("ResetEvolveMaterial", evolveResetMaterialDelay);
        }

        if (isLocalPlayer)
        {
            // Only the owner schedules LoseEvolve, because it sends a Command. Evolving again
            // restarts the timer.
            if (newEvolveType == 1 || newEvolveType == 2)    //진화1 or 진화2 의 상태에서는 evolve duration 설정에 따라 변경
            {
                if (IsInvoking("LoseEvolve"))
                {
                    CancelInvoke("LoseEvolve");
                }

                Invoke("LoseEvolve", evolveDuration);
            }
        }
    }

    //진화를 잃음
    void LoseEvolve()
    {
        if (evolveType == 1 || evolveType == 2)
        {
            CmdSetEvolve(false);           //back to normal 
        }
    }

    //서버에서 진화를 잃음
    public void LoseEvolveServer()
    {
        // Server-side reset. The SyncVar carries it to clients.
        evolveType = 0;                 //back to normal
    }

    //진화 재질 초기화
    void ResetEvolveMaterial()
    {
        meshRenderer.material = initialMaterial;   //재질 초기화
    }

    //진화 여부 체크
    public bool CheckEvolve()
    {
        return evolveType == 1 || evolveType == 2;
    }

    //진화 공격력 계산
    public int CheckGetEvolveDamage(bool isPhysicalAttack, int originalDamage)
    {
        // Integer division truncates: 15 / 2 gives 7.
        if (evolveType == 1) //진화 1 - 피지컬 계열
        {
            //하드타입 - 물리 공격 계열이라면 1/2 줄고, 마법 계열이라면 2배
            return isPhysicalAttack ? originalDamage / 2 : originalDamage * 2;
        }
        else if (evolveType == 2) //진화 2 - 마법 계열
        {
            //소프트타입 - 마법 공격 계열이라면 1/2 줄고, 물리 계열이라면 2배
            return isPhysicalAttack ? originalDamage * 2 : originalDamage / 2;
        }

        return originalDamage;
    }
}
