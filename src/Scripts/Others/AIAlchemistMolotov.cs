using UnityEngine;
using UnityEngine.Networking;

public class AIAlchemistMolotov : NetworkBehaviour {
	public AudioClip alchemistMolotovSound;			// 연금술사 Molotov 음향 리소스

	public GameObject molotovInstance;				// 몰로토프 프리팹
	public Transform tossPoint;						// 몰로토프를 시전할 손의 위치
	public MeshRenderer daggerMeshRenderer;			// 프리팹 내 메쉬 랜더러 컴포넌트

	public float checkSkillInterval;				// 시전 체크 간격
	public float molotovMaxDistance;				// 몰로토프 시전 최대 거리
	public float molotovMinDistance;				// 몰로토프 시전 최소 거리
	public float molotovInterval;					// 몰로토프 시전 쿨타임
	public int castSkillProbability;				// 능력 시전 확률
	public int predictMolotovOffset;				// 예상 몰로토프 위치까지 오프셋

	private AudioSource audioSource;				// 연금술사 음향 컴포넌트
	private NetworkAnimator networkAnimator;		// 연금술사 네트워크 애니메이터 컴포넌트

	private AIMotion aiMotion;						// AI 연금술사 모션 스크립트
	private AIEffect aiEffect;						// AIEffect 스크립트 연결
	private AISkill aiSkill;						// AISkill 스크립트 연결

	private Vector3 hitPosition;					// 몰로토프 공격 위치
	private float skillTimer;						// 시전 타이머

	private GameObject targetSpot;					// 타겟 위치

	// AIAlchemistMolotov minimal variable initialize
	public override void PreStartClient() {
		audioSource = GetComponent<AudioSource>();
		networkAnimator = GetComponent<NetworkAnimator>();

		aiMotion = GetComponent<AIMotion>();
		aiEffect = GetComponent<AIEffect>();
		aiSkill = GetComponent<AISkill>();

		hitPosition = Vector3.zero;
		// Starting at the full interval lets the first cast skip the cooldown.
		skillTimer = molotovInterval;
	}

	// Skill Timer 관리 함수 - 서버에서만 작동
	[ServerCallback]
	void Update() {
		// The cooldown advances only on the server.
		skillTimer += Time.deltaTime;
	}

	// 몰로토프 시전 체크 - AIAlchemistSpot 스크립트에서 전달
	public void CheckCastMolotov(GameObject spotGO) {
		targetSpot = spotGO;

		// The guard keeps repeated calls from stacking more than one repeating check.
		if(!IsInvoking("CheckMolotov"))
			InvokeRepeating("CheckMolotov", checkSkillInterval, checkSkillInterval);
	}

	// 몰로토프 시전 체크 - Invoke Repeating 함수
	void CheckMolotov() {
		// Death, another skill slot or patrol stops the repeating check until CheckCastMolotov
		// starts it again.
		if(aiEffect.CheckDead() || aiSkill.GetSkillSlot() != Constants.SKILL_SLOT_ONE || aiMotion.GetAIBehavior() == AIBehavior.Patrol) {    // 사망, 스킬 슬롯, 상태 확인
			if(IsInvoking("CheckMolotov"))
				CancelInvoke("CheckMolotov");
			return;
		}

		// Random.Range(0, 10) gives 0 to 9, so castSkillProbability 3 casts on 30% of checks, and
		// 10 or more casts on every check.
		if(aiMotion.GetAIBehavior() == AIBehavior.Cast || skillTimer < molotovInterval || aiEffect.CheckTremble() || aiEffect.CheckStun() || Random.Range(0, 10) >= castSkillProbability)
			return;

		// 몰로토프 시전 전 AI의 상태 확인 - 특정 효과 확인, Invoke Repeating 취소
		bool isAttacking = (aiMotion.GetAIBehavior() == AIBehavior.Attack) ? true : false;
		Vector3 targetDirection = targetSpot.transform.position - transform.position;
		// Squared distances skip a square root; the minimum is inclusive and the maximum
		// exclusive.
		if(targetDirection.sqrMagnitude >= (molotovMinDistance * molotovMinDistance) && targetDirection.sqrMagnitude < (molotovMaxDistance * molotovMaxDistance)) {
			skillTimer = 0;
			aiMotion.StopNavMeshAgent();
			// isAttacking was read earlier, before this call overwrites the behavior.
			aiMotion.SetAIBehavior(AIBehavior.Cast);
			networkAnimator.SetTrigger("IsMolotoving");

			if(isAttacking) {
				if(!aiEffect.CheckCramp())
					transform.rotation = Quaternion.LookRotation(targetDirection);
				hitPosition = targetSpot.transform.position;
			} else {
				if(!aiEffect.CheckCramp())
					transform.rotation = Quaternion.LookRotation(-transform.forward);
				// forward is read after the turn, so the point lies behind the old facing; under
				// cramp it lies ahead.
				Vector3 predictOffset = transform.forward * predictMolotovOffset;
				hitPosition = transform.position + predictOffset;
			}

			aiMotion.SetMotionOrientation(true);

			if(IsInvoking("SetMolotovOver"))
				CancelInvoke("SetMolotovOver");
			// Resets orientation after 0.5 s if the Molotov event has not done it first, with only
			// one reset pending.
			Invoke("SetMolotovOver", 0.5f);
		}
	}

	// 모루토프 전달 함수 - 모션 중 이벤트
	void Molotov() {
		networkAnimator.animator.ResetTrigger("IsMolotoving");

		audioSource.clip = alchemistMolotovSound;
		audioSource.Play();

		// Sound plays on every side; only the server spawns.
		if(!isServer)
			return;

		MolotovToss(hitPosition);

		aiMotion.SetAIBehavior(AIBehavior.Attack);
		if(IsInvoking("SetMolotovOver"))
			CancelInvoke("SetMolotovOver");
		SetMolotovOver();
	}

	// 몰로토프 시전 시 표현 함수 - 모션 중 이벤트
	void MolotovBegin() {
		daggerMeshRenderer.enabled = false;

		if(IsInvoking("MolotovEnd"))
			CancelInvoke("MolotovEnd");
		Invoke("MolotovEnd", 1.4f);
	}

	// 시전 시 표현 해제 함수 - Invoke Repeating 함수
	void MolotovEnd() {
		daggerMeshRenderer.enabled = true;

		// 함수 중복 예방
		if(IsInvoking("MolotovEnd"))
			CancelInvoke("MolotovEnd");
	}

	// 몰로토프 프리팹 인스턴싱 함수
	void MolotovToss(Vector3 hitPos) {
		GameObject molotov = Instantiate(molotovInstance, tossPoint.position, tossPoint.rotation) as GameObject;
		molotov.GetComponent<Molotov>().SetOwner(transform.name, CalcForce(hitPos));
		NetworkServer.Spawn(molotov);
	}

	// 몰로토프 투척 물리력 계산
	float CalcForce(Vector3 hitPos) {
		Vector3 distance = hitPos - tossPoint.position;
		distance.y = 0;
		float length = distance.magnitude;

		// Uses only horizontal distance and the toss point's world height. With gravity -9.81,
		// length 10 and height 1, this gives sqrt(1962 / 18.32), about 10.35.
		return Mathf.Sqrt(2f * -Physics.gravity.y * length * length / (1.732f * length + tossPoint.position.y));
	}

	// SetMolotovOver 함수 
	void SetMolotovOver() {
		aiMotion.SetMotionOrientation(false);
	}
}
