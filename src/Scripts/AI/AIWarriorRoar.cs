/*
 * Lets an AI warrior roar at nearby players. CheckCastRoar records a target object and starts a
 * repeating CheckRoar poll. Each poll either stops itself or rolls for a cast. A successful cast
 * moves the AI into Cast and fires the networked IsRoaring trigger. Roar then plays the effect and
 * sound everywhere, and on the server makes every Player-tagged collider in roarRadius tremble
 * before returning the AI to Attack.
 */
using UnityEngine;
using UnityEngine.Networking;

public class AIWarriorRoar : NetworkBehaviour {
	public AudioClip warriorRoarSound; // 戰士怒吼音效
	public ParticleSystem roarEffect; // 怒吼特效
	public float roarRadius; // 怒吼範圍
	public float trembleDuration; // 顫抖持續時間
	public float checkSkillInterval; // 檢查施放技能間隔
	public float roarInterval; // 怒吼施放間隔
	public int castSkillProbability; // 施放技能機率

	private AudioSource audioSource; // 音效播放元件
	private NetworkAnimator networkAnimator; // 同步物件動畫元件
	private AIMotion aiMotion; // AI移動控制元件
	private AIEffect aiEffect; // AI效果控制元件
	private AISkill aiSkill; // AI技能控制元件
	private float skillTimer; // 技能計時
	private GameObject targetSpot; // 目標點

	// 在Client更新前呼叫
	public override void PreStartClient () {
		audioSource = GetComponent<AudioSource> ();
		networkAnimator = GetComponent<NetworkAnimator> ();
		aiMotion = GetComponent<AIMotion> ();
		aiEffect = GetComponent<AIEffect> ();
		aiSkill = GetComponent<AISkill> ();
		// Starting at the full interval means the first roar does not wait for a cooldown; only
		// the server advances the timer.
		skillTimer = roarInterval;
	}

	// 更新Server
	[ServerCallback]
	private void Update () {
		if (!NetworkServer.active) {
			return;
		}

		skillTimer += Time.deltaTime;
	}

	// 檢查施放怒吼
	public void CheckCastRoar (GameObject spotGO) {
		// Later calls only replace the target, because the poll is started just once while it is
		// already running.
		targetSpot = spotGO;

		// 檢查怒吼
		if (!IsInvoking ("CheckRoar")) {
			InvokeRepeating ("CheckRoar", checkSkillInterval, checkSkillInterval);
		}
	}

	// 檢查怒吼
	private void CheckRoar () {
		// Dead, a skill slot other than one, or Patrol behavior ends polling entirely, and the
		// next CheckCastRoar call restarts it.
		if (aiEffect.CheckDead () || aiSkill.GetSkillSlot () != Constants.SKILL_SLOT_ONE || aiMotion.GetAIBehavior () == AIBehavior.Patrol) {
			if (IsInvoking ("CheckRoar")) {
				CancelInvoke ("CheckRoar"); // 取消呼叫
			}
			return;
		}

		// These only skip this tick. Random.Range with ints returns 0 to 9, so a
		// castSkillProbability of 3 lets 0, 1 and 2 through: a 30% chance. A value of 0 never
		// casts and one of 10 or more always casts.
		if (aiMotion.GetAIBehavior() == AIBehavior.Cast || skillTimer < roarInterval || aiEffect.CheckTremble () || aiEffect.CheckStun () || Random.Range (0, 10) >= castSkillProbability) {
			return;
		}

		// The roar starts only when the target is inside the same radius the roar later affects.
		if ((targetSpot.transform.position - transform.position).sqrMagnitude < roarRadius * roarRadius) {
			skillTimer = 0.0f;
			aiMotion.StopNavMeshAgent ();
			aiMotion.SetAIBehavior (AIBehavior.Cast);
			networkAnimator.SetTrigger ("IsRoaring");
		}
	}

	// 怒吼
	private void Roar () {
		networkAnimator.animator.ResetTrigger ("IsRoaring"); // 收回怒吼事件
		// Also clears a pending attack trigger, so an attack queued before the roar does not fire
		// after it.
		networkAnimator.animator.ResetTrigger ("IsAttacking"); // 收回攻擊事件

		// Play is called only when the effect is stopped, so a running effect is not restarted.
		if (roarEffect.isStopped) {
			roarEffect.Play (); // 施放特效
		}

		audioSource.clip = warriorRoarSound; // 更換音效
		audioSource.Play (); // 播放音效

		if (!isServer) {
			return;
		}

		// Each collider is handled on its own, so a player with several colliders in range gets
		// SetTremble once per collider.
		Collider[] colliders = Physics.OverlapSphere (transform.position, roarRadius);

		for (int i = 0; i < colliders.Length; i++) {
			if (colliders [i].gameObject != gameObject) {
				if (colliders [i].CompareTag ("Player")) {
					SetTremble (colliders [i].gameObject);
				}
			}
		}

		aiMotion.SetAIBehavior (AIBehavior.Attack);
	}

	// 設定顫抖
	private void SetTremble (GameObject trembleObj) {
		// Removes any gargoyle cure before the tremble is applied.
		GargoyleCure gargoyleCure = trembleObj.GetComponent<GargoyleCure> ();
		AIGargoyleCure aiGargoyleCure = trembleObj.GetComponent<AIGargoyleCure> ();

		if (gargoyleCure != null) {
			gargoyleCure.LoseCureServer (); // 失去治療效果
		} else if (aiGargoyleCure != null) {
			aiGargoyleCure.LoseCure (); // 失去治療效果
		}

		PlayerEffect playerEffect = trembleObj.GetComponent<PlayerEffect> ();
		// This local aiEffect belongs to the target, not to the roaring warrior.
		AIEffect aiEffect = trembleObj.GetComponent<AIEffect> ();

		// A target without PlayerEffect is treated as an AI and must carry AIEffect.
		if (playerEffect != null) {
			playerEffect.SetTremble (trembleDuration); // 設定顫抖
		} else {
			aiEffect.SetTremble (trembleDuration); // 設定顫抖
		}
	}
}
