/*
 * Casts the mage's fire ball spell. CheckCastFireBall stores the target and starts a repeating
 * CheckFireBall. When all cast conditions pass and AIMageAttack reports a clear line of fire, the
 * check enters Cast, faces the target and sets the "IsFiring" trigger. CastFireBall then spawns
 * the projectile on the server and restores Attack. skillTimer grows in Update and is reset when a
 * cast begins, which enforces the fireBallInterval cooldown.
 */
using UnityEngine;
using UnityEngine.Networking;

public class AIMageFireBall : NetworkBehaviour
{
	public AudioClip fireBallSound;
	public GameObject fireBall;
	public Transform shootPoint;
	public float checkSkillInterval;
	public float fireBallInterval;
	/// <summary>
	/// Out of 10 per check; with 2, rolls 0 and 1 of Random.Range(0, 10) allow a cast.
	/// </summary>
	public int castSkillProbability;

	private AudioSource audioSource;
	private NetworkAnimator networkAnimator;
	private AIMotion aiMotion;
	private AIEffect aiEffect;
	private AISkill aiSkill;
	private AIMageAttack aiMageAttack;
	private float skillTimer;

	// Mage attack target
	private GameObject targetSpot;

    // Net
    public override void PreStartClient()
	{
		audioSource = GetComponent<AudioSource>();
		networkAnimator = GetComponent<NetworkAnimator>();
		aiMotion = GetComponent<AIMotion>();
		aiEffect = GetComponent<AIEffect>();
		aiSkill = GetComponent<AISkill>();
		aiMageAttack = GetComponent<AIMageAttack>();
		// Starting the timer at the full interval lets the first cast happen without waiting out a
		// cooldown.
		skillTimer = fireBallInterval;
	}
    [ServerCallback]

    private void Update()
    {
        if (!NetworkServer.active) return;

        // record timer
        skillTimer += Time.deltaTime;
    }

	private void CastFireBall()
	{
		networkAnimator.animator.ResetTrigger("IsFiring");
		audioSource.clip = fireBallSound;
		audioSource.Play();
		// instantiate
		if (!isServer)
			return;
		GameObject clone = Instantiate(fireBall, shootPoint.position, shootPoint.rotation) as GameObject;
		FireBall script = clone.GetComponent<FireBall>();
		script.SetOwner(transform.name);
		NetworkServer.Spawn(clone);
		// Leaving Cast also lets AIMageAttack's Update resume navigation.
		aiMotion.SetAIBehavior(AIBehavior.Attack); // restore state
	}

	public void CheckCastFireBall(GameObject spotGO)
	{
		targetSpot = spotGO;
		if (!IsInvoking("CheckFireBall")) 
			InvokeRepeating("CheckFireBall", checkSkillInterval, checkSkillInterval);
	}

	private void CheckFireBall()
	{
		// check dead
		if (aiEffect.CheckDead() || aiSkill.GetSkillSlot() != (int)AIMageSkillSlot.FIREBALL ||
		    aiMotion.GetAIBehavior() == AIBehavior.Patrol) 
		{
			// The repeating check stops itself when the mage dies, its skill slot changes or it
			// returns to Patrol.
			if (IsInvoking("CheckFireBall"))
				CancelInvoke("CheckFireBall");
			return;
		}
		// check cast condition
		if (aiMotion.GetAIBehavior() == AIBehavior.Cast || aiMotion.GetAIBehavior() == AIBehavior.Flee ||
		    skillTimer < fireBallInterval || aiEffect.CheckTremble () || aiEffect.CheckStun () ||
		    UnityEngine.Random.Range (0, 10) >= castSkillProbability)
			return;
		// Without a lock from the aiming raycast the check passes silently and is tried again next
		// interval.
		if (aiMageAttack.GetTargetLocked ()) 
		{
			// The cooldown counts from the start of the cast, not from the moment the projectile
			// spawns.
			skillTimer = 0f;
			aiMotion.StopNavMeshAgent ();
			aiMotion.SetAIBehavior (AIBehavior.Cast);
			Vector3 dir = targetSpot.transform.position - transform.position;
			if (!aiEffect.CheckCramp()) // check cramp
				transform.rotation = Quaternion.LookRotation (dir);
			networkAnimator.SetTrigger ("IsFiring");
		}
	}
    #region UNet Command

    /// <summary>
    /// UNet requires this function even it is blank.
    /// </summary>
    private void UNetVersion()
    {
    }

    public override bool OnSerialize(NetworkWriter writer, bool forceAll)
    {
        return false;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
    }

    #endregion
}
