/*
 * Runs the quake totem skill with the same cycle as the fire totem, but tied to skill slot zero. A
 * repeating CheckQuakeTotem, started by CheckCastQuakeTotem, waits for the cooldown and a random
 * roll, then enters Cast and fires the animation trigger. QuakeTotem plays the sound on every
 * instance, and on the server spawns the totem and returns to Patrol.
 */
using UnityEngine;
using UnityEngine.Networking;

public class AICultistQuakeTotem : NetworkBehaviour
{
	public AudioClip cultistTotemSound;
	public GameObject quakeTotemInstance;
	public Transform totemPoint;
	public float quakeTotemHeight;
	public float checkSkillInterval;
	public float quakeTotemInterval;
	public int castSkillProbability;
	private AudioSource audioSource;
	private NetworkAnimator networkAnimator;
	private AIMotion aiMotion;
	private AIEffect aiEffect;
	private AISkill aiSkill;
	private float skillTimer;
	private int order;
	public override void PreStartClient()
	{
		audioSource = GetComponent<AudioSource> ();
		networkAnimator = GetComponent<NetworkAnimator> ();
		aiMotion = GetComponent<AIMotion> ();
		aiEffect = GetComponent<AIEffect> ();
		aiSkill = GetComponent<AISkill> ();
		// Starting at the full interval lets the first cast happen as soon as the roll succeeds.
		skillTimer = quakeTotemInterval;
		order = 0;
	}
	[ServerCallback]
	void Update()
	{
		if (!NetworkServer.active)
			return;
		skillTimer += Time.deltaTime;
	}
	public void CheckCastQuakeTotem()
	{
		if (!IsInvoking ("CheckQuakeTotem"))
			InvokeRepeating ("CheckQuakeTotem", checkSkillInterval, checkSkillInterval);
	}
	void CheckQuakeTotem()
	{
		// The repeat cancels itself on death or once the skill slot stops being slot zero, so a
		// slot change ends this skill.
		if (aiEffect.CheckDead () || aiSkill.GetSkillSlot () != Constants.SKILL_SLOT_ZERO) {
			if (IsInvoking ("CheckQuakeTotem"))
				CancelInvoke ("CheckQuakeTotem");
			return;
		}
		// Any single condition skips the tick: already casting, cooldown not over, trembling,
		// stunned, or a failed roll, where castSkillProbability counts out of ten.
		if (aiMotion.GetAIBehavior () == AIBehavior.Cast || skillTimer < quakeTotemInterval || aiEffect.CheckTremble () || aiEffect.CheckStun () || Random.Range (0, 10) >= castSkillProbability)
			return;
		skillTimer = 0.0f;
		aiMotion.StopNavMeshAgent ();
		aiMotion.SetAIBehavior (AIBehavior.Cast);
		networkAnimator.SetTrigger ("IsQuakeToteming");
	}
	void QuakeTotem()
	{
		networkAnimator.animator.ResetTrigger ("IsQuakeToteming");
		networkAnimator.animator.ResetTrigger ("IsAttacking");
		audioSource.clip = cultistTotemSound;
		audioSource.Play ();
		// Spawning and the return to Patrol happen only on the server; clients stop after the
		// sound.
		if (!isServer)
			return;
		SetQuakeTotem ();
		aiMotion.SetAIBehavior (AIBehavior.Patrol);
	}
	void SetQuakeTotem()
	{
		// Placed under the cultist at a fixed world height and facing along totemPoint's up axis.
		GameObject quakeTotemClone = Instantiate (quakeTotemInstance, new Vector3 (transform.position.x, quakeTotemHeight, transform.position.z), Quaternion.LookRotation (totemPoint.up)) as GameObject;
		quakeTotemClone.GetComponent<QuakeTotem> ().SetOwner (transform.name);
		NetworkServer.Spawn (quakeTotemClone);
		// The name is set after spawning and includes a counter that increases with each cast, so
		// each totem from this cultist gets its own name.
		quakeTotemClone.GetComponent<QuakeTotem>().SetUniqueName(transform.name + "QuakeTotem" + order.ToString());
		order++;
	}
}
