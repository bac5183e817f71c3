using UnityEngine;
using UnityEngine.Networking;

public class AlchemistAttack : NetworkBehaviour
{
	public AudioClip alchemistAttackSound;			// 연금술사 공격 음향 리소스

	public int attackDamage;						// 연금술사 공격력
	public float attackRadius;						// 연금술사 공격 범위
	public float attackAngle;						// 연금술사 공격 각도
	public float bleedingDuration;					// 연금술사 공격 출혈 지속시간
	public float bleedingDamageRate;				// 연금술사 공격 출혈 재생율
	public int bleedingDamage;						// 연금술사 공격 출혈 데미지

	private AudioSource audioSource;				// 연금술사 음향 컴포넌트
	private NetworkAnimator networkAnimator;		// 네트워크 애니메이터 컴포넌트
	private PlayerEffect playerEffect;				// PlayerEffect 스크립트 연결

	public override void PreStartClient() {
		audioSource = GetComponent<AudioSource>();
		networkAnimator = GetComponent<NetworkAnimator>();

		playerEffect = GetComponent<PlayerEffect>();
	}

	// 애니메이션 - 네트워크로 반영, 상대방 측에서 실행됨
	void Animating() {
		networkAnimator.SetTrigger("IsAttacking");
	}

	// 애니메이션 이벤트 - 근접 탐색 및 공격
	void AlchemistHit() {
		networkAnimator.animator.ResetTrigger("IsAttacking");

		if(playerEffect.CheckDead())
			return;

		// Sound plays on every client; only the local player scans and sends commands.
		audioSource.clip = alchemistAttackSound;
		audioSource.Play();

		// 로컬 커넥션 권한이 있어야만 실행됨
		if(!isLocalPlayer)
			return;

		// 공격 반경 내 탐색 - OverlapSphere(위치, 반지름) -> Collider[]
		Collider[] targets = Physics.OverlapSphere(transform.position, attackRadius);
		// Self is skipped; players in the cone get a hit command and monsters get a summon check.
		for(int i = 0; i < targets.Length; ++i) {
			if(targets[i].gameObject != gameObject) {
				// 공격 각도 내 판별 - Vector3.Angle(Vector, Vector) -> 각도
				Vector3 targetVec = targets[i].transform.position - transform.position;
				// attackAngle is the full cone width, so 90 accepts targets within 45 degrees of
				// forward.
				if(Vector3.Angle(transform.forward, targetVec) < attackAngle / 2f) {
					// 플레이어 - 공격 명령
					if(targets[i].CompareTag("Player"))
						CmdAlchemistHit(targets[i].transform.name);

					// 몬스터 - 몬스터 소환 여부 확인
					else if(targets[i].CompareTag("Monster"))
						CmdCheckSummons(targets[i].transform.name);
				}
			}
		}
	}

	// 몬스터 체크 - 서버로 명령
	[Command]
	void CmdCheckSummons(string name) {
		GameObject target = GameObject.Find(name);
		// The server finds the name again and repeats the range and cone test with its own
		// positions. Only the first matching summon kind is expired.
		if(target == null || !CanHitTarget(target))
			return;

		// 소환 여부 체크
		if(target.GetComponent<QuakeTotem>() != null)
			target.GetComponent<QuakeTotem>().SetExpired();
		else if(target.GetComponent<FireTotem>() != null)
			target.GetComponent<FireTotem>().SetExpired();
		else if(target.GetComponent<ShockTotem>() != null)
			target.GetComponent<ShockTotem>().SetExpired();
		else if(target.GetComponent<JokerDuplication>() != null)
			target.GetComponent<JokerDuplication>().SetExpired();
		else if(target.GetComponent<PlantGuard>() != null)
			target.GetComponent<PlantGuard>().SetExpired((int)EnumSet.SummonChange.CHANGE);
		else if(target.GetComponent<WolfGuard>() != null)
			target.GetComponent<WolfGuard>().SetExpired((int)EnumSet.SummonChange.CHANGE);
		else if(target.GetComponent<BearGuard>() != null)
			target.GetComponent<BearGuard>().SetExpired((int)EnumSet.SummonChange.CHANGE);
	}

	// 애니메이션 실행 함수 - PlayerEffect에서 전달
	public void SetAttack(bool isAttacking) {
		// Only true starts the animation; false does nothing.
		if(isAttacking)
			Animating();
	}

	// 연금술사 공격
	[Command]
	void CmdAlchemistHit(string name) {
		GameObject target = GameObject.Find(name);
		// This is the same server-side recheck as in CmdCheckSummons.
		if(target == null || !CanHitTarget(target))
			return;

		// A curing gargoyle takes no damage, no bleeding and no hit RPC.
		GargoyleCure gargoyleCure = target.GetComponent<GargoyleCure>();
		AIGargoyleCure aiGargoyleCure = target.GetComponent<AIGargoyleCure>();

		// 가고일의 치유 움직임 유무 체크
		if((gargoyleCure != null && gargoyleCure.CheckCure()) || (aiGargoyleCure != null && aiGargoyleCure.CheckCure()))
			return;

		// The chain below damages first and applies bleeding only when TakeDamage did not report a
		// kill.
		PlayerHealth targetHealth = target.GetComponent<PlayerHealth>();
		AIHealth aiHealth = target.GetComponent<AIHealth>();

		PlayerEffect targetEffect = target.GetComponent<PlayerEffect>();
		AIEffect aiEffect = target.GetComponent<AIEffect>();

		int damage = attackDamage;

		// 가고일의 방어력 상승 능력 유무 체크
		GargoyleEvolve gargoyleEvolve = target.GetComponent<GargoyleEvolve>();
		AIGargoyleEvolve aiGargoyleEvolve = target.GetComponent<AIGargoyleEvolve>();

		// A player evolve component takes precedence over the AI one.
		if(gargoyleEvolve != null) {
			damage = gargoyleEvolve.CheckGetEvolveDamage(true, attackDamage);
		}
		else if(aiGargoyleEvolve != null) {
			damage = aiGargoyleEvolve.CheckGetEvolveDamage(true, attackDamage);
		}

		// 상대방이 PlayerHealth를 가진 경우(정상), 데미지 변경 후 플레이어의 AddKill 실행
		if(targetHealth != null && targetHealth.TakeDamage(damage))
			GetComponent<PlayerScore>().AddKill();

		// 상대방이 AIHealth를 가진 경우 (정상), 데미지 변경 후 플레이어의 AddKill 실행
		else if(aiHealth != null && aiHealth.TakeDamage(damage))
			GetComponent<PlayerScore>().AddKill();

		else if(targetEffect != null)
			targetEffect.SetBleeding(transform.gameObject.name, bleedingDuration, bleedingDamageRate, bleedingDamage);
		else
			aiEffect.SetBleeding(transform.gameObject.name, bleedingDuration, bleedingDamageRate, bleedingDamage);

		// 상대방 데미지 표현
		RpcAlchemistHit(name);
	}

	/// <summary>
	/// Runs on every client after a server hit, including a killing one, and only plays the
	/// target's hit sound.
	/// </summary>
	[ClientRpc]
	void RpcAlchemistHit(string name) {
		GameObject target = GameObject.Find(name);
		if(target == null)
			return;

		PlayerHealth targetHealth = target.GetComponent<PlayerHealth>();
		AIHealth aiHealth = target.GetComponent<AIHealth>();

		// PlayerHealth를 가진 대상인 경우, 피격 음향 재생
		if(targetHealth != null)
			targetHealth.PlayHitSound();

		// AIHealth를 가진 대상인 경우, 피격 음향 재생
		else if(aiHealth != null)
			aiHealth.PlayHitSound();
	}

	// 서버 측 공격 가능 여부 판별 - 생존 여부, 공격 반경 및 각도 확인
	private bool CanHitTarget(GameObject target) {
		// Returns false for self or when this attacker is dead.
		PlayerEffect selfEffect = GetComponent<PlayerEffect>();
		if(target == gameObject || (selfEffect != null && selfEffect.CheckDead()))
			return false;

		Collider[] targets = Physics.OverlapSphere(transform.position, attackRadius);
		for(int i = 0; i < targets.Length; ++i) {
			if(targets[i].gameObject == target) {
				Vector3 targetVec = targets[i].transform.position - transform.position;
				if(Vector3.Angle(transform.forward, targetVec) < attackAngle / 2f)
					return true;
			}
		}
		return false;
	}

	// 공격 반경 반환
	public float GetAttackRadius() {
		return attackRadius;
	}

	// 공격 반경 내 적합 대상 판별
	public bool CheckTargetAttack() {
		// Uses the same range and cone test as AlchemistHit without sending commands; returns true
		// on the first player or monster found.
		Collider[] targets = Physics.OverlapSphere(transform.position, attackRadius);
		for(int i = 0; i < targets.Length; ++i) {
			if(targets[i].gameObject != gameObject) {
				Vector3 targetVec = targets[i].transform.position - transform.position;
				if(Vector3.Angle(transform.forward, targetVec) < attackAngle / 2f) {
					if(targets[i].CompareTag("Player") || targets[i].CompareTag("Monster"))
						return true;
				}
			}
		}
		return false;
	}
}
