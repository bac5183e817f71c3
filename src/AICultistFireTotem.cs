/*
 * Casts the fire totem skill for the AI cultist, driven by the server. CheckCastFireTotem starts a
 * repeating CheckFireTotem. Once the cooldown timer that Update advances reaches fireTotemInterval
 * and a random roll succeeds, CheckFireTotem halts the agent, switches to Cast and fires the
 * animator trigger. FireTotem then clears triggers and plays the sound everywhere, and on the
 * server spawns the totem and returns to Patrol. The repeat cancels itself on death or once the
 * skill slot is no longer slot one.
 */
using UnityEngine;
using UnityEngine.Networking;

public class AICultistFireTotem : NetworkBehaviour
{
	public AudioClip cultistTotemSound;
	public GameObject fireTotemInstance;
	public Transform totemPoint;
	public float fireTotemHeight;
	public float checkSkillInterval;
	public float fireTotemInterval;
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
		// The timer starts at the full interval, so the first cast is not held back by the
		// cooldown.
		skillTimer = fireTotemInterval;
		order = 0;
	}
	[ServerCallback]
	void Update()
	{
		if (!NetworkServer.active)
			return;
		skillTimer += Time.deltaTime;
	}
	public void CheckCastFireTotem()
	{
		if (!IsInvoking ("CheckFireTotem"))
			InvokeRepeating ("CheckFireTotem", checkSkillInterval, checkSkillInterval);
	}
	void CheckFireTotem()
	{
		if (aiEffect.CheckDead () || aiSkill.GetSkillSlot () != Constants.SKILL_SLOT_ONE) {
			if (IsInvoking ("CheckFireTotem"))
				CancelInvoke ("CheckFireTotem");
			return;
		}
		// castSkillProbability is a chance out of ten, because Random.Range(0, 10) yields 0 to 9;
		// a failed roll simply waits for the next tick.
		if (aiMotion.GetAIBehavior () == AIBehavior.Cast || skillTimer < fireTotemInterval || aiEffect.CheckTremble () || aiEffect.CheckStun () || Random.Range (0, 10) >= castSkillProbability)
			return;
		skillTimer = 0.0f;
		aiMotion.StopNavMeshAgent ();
		aiMotion.SetAIBehavior (AIBehavior.Cast);
		networkAnimator.SetTrigger ("IsFireToteming");
	}
	void FireTotem()
	{
		networkAnimator.animator.ResetTrigger ("IsFireToteming");
		networkAnimator.animator.ResetTrigger ("IsAttacking");
		audioSource.clip = cultistTotemSound;
		audioSource.Play ();
		if (!isServer)
			return;
		SetFireTotem ();
		aiMotion.SetAIBehavior (AIBehavior.Patrol);
	}
	void SetFireTotem()
	{
		// The totem is placed at the cultist's x and z with a fixed world height, not relative to
		// the cultist's own height.
		GameObject fireTotemClone = Instantiate (fireTotemInstance, new Vector3 (transform.position.x, fireTotemHeight, transform.position.z), Quaternion.LookRotation (totemPoint.up)) as GameObject;
		// The owner is set before spawning; CheckSummons and CheckSummonsIgnore compare this name
		// with the cultist's name.
		fireTotemClone.GetComponent<FireTotem> ().SetOwner (transform.name);
		NetworkServer.Spawn (fireTotemClone);
		// The counter makes each name distinct, for example the cultist's name followed by
		// FireTotem1 for the second totem.
		fireTotemClone.GetComponent<FireTotem>().SetUniqueName(transform.name + "FireTotem" + order.ToString());
		order++;
	}
}
