using UnityEngine;
using UnityEngine.Networking;

public class AIAlchemistPotion : NetworkBehaviour {
	public AudioClip alchemistPotionSound;			// 연금술사 Potion 음향 리소스

	public GameObject potionInstance;				// 포션 프리팹
	public Transform tossPoint;						// 포션을 시전할 손의 위치
	public MeshRenderer daggerMeshRenderer;			// 프리팹 내 메쉬 랜더러 컴포넌트

	public float checkSkillInterval;				// 시전 체크 간격
	public float potionMaxDistance;					// 포션 시전 최대 거리
	public float potionInterval;					// 포션 시전 쿨타임
	public int castSkillProbability;				// 능력 시전 확률
	public int predictPotionOffset;					// 예상 포션 위치까지 오프셋

	private AudioSource audioSource;				// 연금술사 음향 컴포넌트
	private NetworkAnimator networkAnimator;		// 연금술사 네트워크 애니메이터 컴포넌트

	private AIMotion aiMotion;						// AI 연금술사 모션 스크립트
	private AIEffect aiEffect;						// AIEffect 스크립트 연결
	private AISkill aiSkill;						// AISkill 스크립트 연결

	private Vector3 hitPosition;					// 포션 공격 위치
	private float skillTimer;						// 시전 타이머

	private GameObject targetSpot;					// 타겟 위치

	// AIAlchemistPotion minimal variable initialize
	public override void PreStartClient() {
		audioSource = GetComponent<AudioSource>();
		networkAnimator = GetComponent<NetworkAnimator>();
		
		aiMotion = GetComponent<AIMotion>();
		aiEffect = GetComponent<AIEffect>();
		aiSkill = GetComponent<AISkill>();
		
		hitPosition = Vector3.zero;
		// Starting at the full interval lets the first cast skip the cooldown.
		skillTimer = potionInterval;
	}

	// Skill Timer 관리 함수 - 서버에서만 작동
	[ServerCallback]
	void Update() {
		// The cooldown advances only on the server.
		skillTimer += Time.deltaTime;
	}

	// 포션 시전 체크 - AIAlchemistSpot 스크립트에서 전달
	public void CheckCastPotion(GameObject spotGO) {
		targetSpot = spotGO;
		
		// The guard keeps repeated calls from stacking more than one repeating check.
		if(!IsInvoking("CheckPotion"))
			InvokeRepeating("CheckPotion", checkSkillInterval, checkSkillInterval);
	}

	// 포션 시전 체크 - Invoke Repeating 함수
	void CheckPotion() {
		// Death, another skill slot or patrol stops the repeating check until CheckCastPotion
		// starts it again.
		if(aiEffect.CheckDead() || aiSkill.GetSkillSlot() != Constants.SKILL_SLOT_TWO || aiMotion.GetAIBehavior() == AIBehavior.Patrol) {
			if(IsInvoking("CheckPotion"))
				CancelInvoke("CheckPotion");
			return;
		}

		// Random.Range(0, 10) gives 0 to 9, so castSkillProbability 4 casts on 40% of checks.
		if(aiMotion.GetAIBehavior() == AIBehavior.Cast || skillTimer < potionInterval || aiEffect.CheckTremble() || aiEffect.CheckStun() || Random.Range(0, 10) >= castSkillProbability)
			return;
		
		// 포션 시전 전 AI의 상태 확인 - 특정 효과 확인, Invoke Repeating 취소
		bool isAttacking = (aiMotion.GetAIBehavior() == AIBehavior.Attack) ? true : false;
		Vector3 targetDirection = targetSpot.transform.position - transform.position;
		// Only a maximum range applies here; there is no minimum distance.
		if(targetDirection.sqrMagnitude < (potionMaxDistance * potionMaxDistance)) {
			skillTimer = 0;
			aiMotion.StopNavMeshAgent();
			// isAttacking was read earlier, before this call overwrites the behavior.
			aiMotion.SetAIBehavior(AIBehavior.Cast);
			networkAnimator.SetTrigger("IsPotioning");

			if(isAttacking) {
				if(!aiEffect.CheckCramp())
					transform.rotation = Quaternion.LookRotation(targetDirection);
				hitPosition = targetSpot.transform.position;
			} else {
				if(!aiEffect.CheckCramp())
					transform.rotation = Quaternion.LookRotation(-transform.forward);
				// forward is read after the turn, so the point lies behind the old facing; under
				// cramp it lies ahead.
				Vector3 predictOffset = transform.forward * predictPotionOffset;
				hitPosition = transform.position + predictOffset;
			}

			aiMotion.SetMotionOrientation(true);

			if(IsInvoking("SetPotionOver"))
				CancelInvoke("SetPotionOver");
			// Resets orientation after 0.5 s unless the Potion event does it first.
			Invoke("SetPotionOver", 0.5f);
		}
	}
	
	// 포션 전달 함수 - 모션 중 이벤트
	void Potion() {
		networkAnimator.animator.ResetTrigger("IsPotioning");

		audioSource.clip = alchemistPotionSound;
		audioSource.Play();

		// Sound plays on every side; only the server spawns.
		if(!isServer)
			return;

		PotionToss(hitPosition);
		
		aiMotion.SetAIBehavior(AIBehavior.Attack);
		if(IsInvoking("SetPotionOver"))
			CancelInvoke("SetPotionOver");
		SetPotionOver();
	}

	// 포션 시전 시 표현 함수 - 모션 중 이벤트
	void PotionBegin() {
		daggerMeshRenderer.enabled = false;

		// 함수 중복 예방
		if(IsInvoking("PotionEnd"))
			CancelInvoke("PotionEnd");
		Invoke("PotionEnd", 1.4f);
	}
	
	// 시전 시 표현 해제 함수 - Invoke Repeating 함수
	void PotionEnd() {
		daggerMeshRenderer.enabled = true;
		
		// 함수 중복 예방
		if(IsInvoking("PotionEnd"))
			CancelInvoke("PotionEnd");
	}

	// 포션 프리팹 인스턴싱 함수
	void PotionToss(Vector3 hitPos) {
		GameObject potion = Instantiate(potionInstance, tossPoint.position, tossPoint.rotation) as GameObject;
		potion.GetComponent<Potion>().SetOwner(transform.name, CalcForce(hitPos));
		NetworkServer.Spawn(potion);
	}

	// 포션 투척 물리력 계산
	float CalcForce(Vector3 hitPos) {
		Vector3 distance = hitPos - tossPoint.position;
		distance.y = 0;
		float length = distance.magnitude;

		// Uses only horizontal distance and the toss point's world height. With gravity -9.81,
		// length 5 and height 1, this gives sqrt(490.5 / 9.66), about 7.13.
		return Mathf.Sqrt(2f * -Physics.gravity.y * length * length / (1.732f * length + tossPoint.position.y));
	}

	// SetPotionOver 함수 
	void SetPotionOver() {
		aiMotion.SetMotionOrientation(false);
	}
}
