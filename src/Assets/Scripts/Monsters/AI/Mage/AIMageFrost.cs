/*
 * Runs the mage's channelled, cone-shaped frost spell. CheckCastFrost starts a repeating
 * CheckFrost. When the target is within frostRadius and the checks pass, CheckFrost sets the
 * "IsFrosting" animator bool and isFrostingStart. Update waits until the animator is in the
 * "Frosting" state, then enters Cast and calls SetFrost. SetFrost starts repeated
 * CheckFrostTargets ticks that freeze and damage players and guard summons in front of the mage.
 * SetFrostEnd stops them after the particle duration, or earlier when the target leaves range or
 * dies or the mage trembles. Start and stop of the visuals reach clients through RpcFrostTargets.
 */
using UnityEngine;
using UnityEngine.Networking;

public class AIMageFrost : NetworkBehaviour
{
	public ParticleSystem frostEffect;
	/// <summary>
	/// Used as the range to begin casting, the distance at which a running cast is interrupted, and
	/// the radius of the target search.
	/// </summary>
	public float frostRadius;
	/// <summary>
	/// Full width of the cone; a value of 90 hits targets within 45 degrees on either side of the
	/// mage's forward direction.
	/// </summary>
	public float frostAngle;
	/// <summary>
	/// Seconds between damage ticks once the channel is active.
	/// </summary>
	public float frostDamageRate;
	public float frostActiveDelay;
	public float frozenDuration;
	public float frozenBasicMoveRate;
	public int frostDamage;
	public float checkSkillInterval;
	public float frostInterval;
	public int castSkillProbability;

	private GameObject frostTargetServer;
	private AudioSource audioSourceFrost;
	private Animator animator;
	private AIMotion aiMotion;
	private AIEffect aiEffect;
	private AISkill aiSkill;
	private float skillTimer;
	/// <summary>
	/// Links CheckFrost to Update: set when the animation is requested, cleared once SetFrost has
	/// run.
	/// </summary>
	private bool isFrostingStart;

	// Mage attack target
	private GameObject targetSpot;

	private static int kRpcRpcFrostTargets;

    // Net
    public override void PreStartClient()
	{
		// Sound comes from the AudioSource on the particle effect's object, not on the mage.
		audioSourceFrost = frostEffect.GetComponent<AudioSource>();
		animator = GetComponent<Animator>();
		aiMotion = GetComponent<AIMotion>();
		aiEffect = GetComponent<AIEffect>();
		aiSkill = GetComponent<AISkill>();
		skillTimer = frostInterval;
		isFrostingStart = false;
	}
    [ServerCallback]

    private void Update()
    {
        if (!NetworkServer.active) return;
		skillTimer += Time.deltaTime;
		// Runs every frame before the start check, so an ongoing cast is tracked and can be
		// interrupted by tremble.
		Frosting ();
		// Waiting for the animator state means Cast and the damage start only after the animation
		// has actually entered "Frosting".
		if (!aiEffect.CheckDead() && isFrostingStart && CheckCurrentAnimatorState("Frosting"))
		{
			skillTimer = 0f;
			aiMotion.StopNavMeshAgent();
			Vector3 dir = targetSpot.transform.position - transform.position;
			if (!aiEffect.CheckCramp()) // check cramp
				transform.rotation = Quaternion.LookRotation(dir);
			aiMotion.SetAIBehavior(AIBehavior.Cast);
			SetFrost ();
			// Cleared so SetFrost runs once per requested cast.
			isFrostingStart = false;
		}
	}

    public void CheckCastFrost(GameObject spotGO)
    {
		targetSpot = spotGO;
		if (!IsInvoking("CheckFrost"))
			InvokeRepeating("CheckFrost", checkSkillInterval, checkSkillInterval);
	}

	/// <summary>
	/// Cancels itself when the mage dies, its skill slot changes or it returns to Patrol; during
	/// Cast it only checks for interruption.
	/// </summary>
	private void CheckFrost()
	{
		// check dead
		if (aiEffect.CheckDead() || aiSkill.GetSkillSlot() != (int)AIMageSkillSlot.FROST ||
		    aiMotion.GetAIBehavior() == AIBehavior.Patrol) 
		{
			if (IsInvoking("CheckFrost"))
				CancelInvoke("CheckFrost");
			return;
		}
		// check casting interrupt
		if (aiMotion.GetAIBehavior() == AIBehavior.Cast) 
			CheckFrostInterrupt ();
		// check cast condition
		else if (aiMotion.GetAIBehavior() == AIBehavior.Flee || skillTimer < frostInterval ||
		    aiEffect.CheckTremble () || aiEffect.CheckStun () || UnityEngine.Random.Range (0, 10) >= castSkillProbability)
			return;
		else if ((targetSpot.transform.position - transform.position).sqrMagnitude < frostRadius * frostRadius) 
		{
			// Reached only when the target is strictly inside frostRadius, compared on squared
			// lengths, so radius 5 is tested against 25; the bool starts the animation and Update
			// starts the effect later.
			animator.SetBool ("IsFrosting", true); // play animation first
			isFrostingStart = true;
		}
	}

	private void SetFrost()
	{
		// Skips everything when damage ticks are already running, so an active channel is not
		// restarted.
		if (!IsInvoking ("CheckFrostTargets")) 
		{
			// An empty array applies no damage; the call only sends the RPC that starts particles
			// and sound on clients.
			FrostTargets (new string[0], true);
			InvokeRepeating ("CheckFrostTargets", frostActiveDelay, frostDamageRate);
			if (IsInvoking ("SetFrostEnd"))
				CancelInvoke ("SetFrostEnd");
			// Any earlier scheduled end is replaced, so the channel lasts one particle duration
			// from this start.
			Invoke ("SetFrostEnd", frostEffect.duration);
		}
	}

	private void SetFrostEnd()
	{
		if (animator == null)
			return; // when player is dead
		// Acts only while ticks are running, so repeated calls after the first have no further
		// effect.
		if (IsInvoking("CheckFrostTargets")) 
		{
			CancelInvoke ("CheckFrostTargets");
			FrostTargets (new string[0], false);
			animator.SetBool ("IsFrosting", false);
			// Restores Attack only if the mage is still casting, so a Patrol or Flee set in the
			// meantime is kept.
			if (aiMotion.GetAIBehavior () == AIBehavior.Cast)
				aiMotion.SetAIBehavior (AIBehavior.Attack); // restore state
		}
	}

	/// <summary>
	/// Collects at most 10 names; further targets in the cone are dropped for that tick.
	/// </summary>
	private void CheckFrostTargets()
	{
		int index = 0;
		string[] names = new string[10];
		Collider[] all = Physics.OverlapSphere(transform.position, frostRadius);
		for (int i = 0; i < all.Length; i++)
		{
			if (all[i].gameObject != gameObject)
			{
				// Players are matched by tag and guard summons by component; other monsters are
				// not hit.
				if (all [i].CompareTag ("Player") || all [i].GetComponent<PlantGuard> () != null ||
				    all [i].GetComponent<WolfGuard> () != null || all [i].GetComponent<BearGuard> () != null) 
				{
					Vector3 dir = all [i].transform.position - transform.position;
					// Example: with frostAngle 60, a target 40 degrees off the forward direction
					// is outside the 30-degree half-angle and is skipped.
					if (Vector3.Angle (transform.forward, dir) < frostAngle / 2f && index < names.Length) 
					{
						names [index] = all [i].name;
						index++;
					}
				}
			}
		}
		// Copied into an array of the exact count so FrostTargets sees no unused slots.
		string[] targetNames = new string[index];
		for (int i = 0; i < index; i++)
			targetNames [i] = names [i];
		// Each tick also resends the enable RPC; clients restart audio only if it has stopped.
		FrostTargets(targetNames, true);
	}

	/// <summary>
	/// For each named object found, freezes it first, then applies damage, which gargoyle evolve
	/// components may change. A kill reported by TakeDamage is credited to this mage's AIScore.
	/// Guard summons are set to fade out when none of the damage branches reports a kill. After the
	/// loop, the visual state is sent to clients.
	/// </summary>
	private void FrostTargets(string[] names, bool isEnable)
	{
		for (int i = 0; i < names.Length; i++) 
		{
			if (names [i] == string.Empty)
				return;
			GameObject target = GameObject.Find(names[i]);
			if (target != null) 
			{
				PlayerEffect playerEffect = target.GetComponent<PlayerEffect>();
				AIEffect aiEffect = target.GetComponent<AIEffect>();
				if (playerEffect != null)
					playerEffect.SetFrozen(frozenDuration, frozenBasicMoveRate);
				else
					aiEffect.SetFrozen(frozenDuration, frozenBasicMoveRate);
				PlayerHealth playerHealth = target.GetComponent<PlayerHealth>();
				AIHealth aiHealth = target.GetComponent<AIHealth>();
				int frostReceivedDamage = frostDamage;
				GargoyleEvolve gargoyleEvolveComponent = target.GetComponent<GargoyleEvolve> ();
				AIGargoyleEvolve aiGargoyleEvolveComponent = target.GetComponent<AIGargoyleEvolve> ();
				if (gargoyleEvolveComponent != null)
					frostReceivedDamage = gargoyleEvolveComponent.CheckGetEvolveDamage (false, frostDamage);
				else if (aiGargoyleEvolveComponent != null)
					frostReceivedDamage = aiGargoyleEvolveComponent.CheckGetEvolveDamage (false, frostDamage);
				if (playerHealth != null && playerHealth.TakeDamage(frostReceivedDamage)) 
					GetComponent<AIScore>().AddKill();
				else if (aiHealth != null && aiHealth.TakeDamage(frostReceivedDamage))
					GetComponent<AIScore>().AddKill();
				else if (target.GetComponent<PlantGuard>() != null)
					target.GetComponent<PlantGuard>().SetExpired((int)FadeoutBehavior.FADEOUT);
				else if (target.GetComponent<WolfGuard>() != null)
					target.GetComponent<WolfGuard>().SetExpired((int)FadeoutBehavior.FADEOUT);
				else if (target.GetComponent<BearGuard>() != null)
					target.GetComponent<BearGuard>().SetExpired((int)FadeoutBehavior.FADEOUT);
			}
		}
		CallRpcFrostTargets (isEnable);
	}

	[ClientRpc]
	private void RpcFrostTargets(bool isEnable)
	{
		// play effect and sound
		if (isEnable) 
		{
			// The particle system is played on every enabling call; audio starts only when not
			// already playing, so repeated ticks do not restart it.
			frostEffect.Play();
			if (!audioSourceFrost.isPlaying)
				audioSourceFrost.Play();
		} 
		else if (frostEffect.isPlaying) 
		{
			frostEffect.Stop();
			if (audioSourceFrost.isPlaying)
				audioSourceFrost.Stop();
		}
	}

	// This could be called by outside clean up, e.g. when Mage dead and player not release button
	public void ClearFrosting()
	{
		// The pending timed end is removed, so only this immediate end takes effect.
		if (IsInvoking("SetFrostEnd"))
			CancelInvoke("SetFrostEnd");
		SetFrostEnd();
	}

	/// <summary>
	/// While a frost cast runs, the timer is held at zero each frame, so the frostInterval cooldown
	/// counts from the end of the channel.
	/// </summary>
	private void Frosting()
	{
		if (aiSkill.GetSkillSlot() == (int)AIMageSkillSlot.FROST && aiMotion.GetAIBehavior() == AIBehavior.Cast) 
		{
			skillTimer = 0f;
			Vector3 dir = targetSpot.transform.position - transform.position;
			if (!aiEffect.CheckCramp()) // check cramp
				transform.rotation = Quaternion.LookRotation (dir);
			if (aiEffect.CheckTremble ()) 
			{
				if (IsInvoking("SetFrostEnd"))
					CancelInvoke("SetFrostEnd");
				SetFrostEnd ();
			}
		}
	}

	/// <summary>
	/// The aiEffect local here belongs to the target, not to this mage; the cast ends when the
	/// target is at or beyond frostRadius or dead.
	/// </summary>
	private void CheckFrostInterrupt()
	{
		PlayerEffect playerEffect = targetSpot.GetComponent<PlayerEffect>();
		AIEffect aiEffect = targetSpot.GetComponent<AIEffect>();
		if ((targetSpot.transform.position - transform.position).sqrMagnitude >= frostRadius * frostRadius ||
		    (playerEffect != null && playerEffect.CheckDead()) || (aiEffect != null && aiEffect.CheckDead())) 
		{
			if (IsInvoking("SetFrostEnd"))
				CancelInvoke("SetFrostEnd");
			SetFrostEnd ();
		}
	}

	/// <summary>
	/// Check animator state
	/// </summary>
	private bool CheckCurrentAnimatorState(string name)
	{
		// Only base layer 0 is checked.
		if (animator.GetCurrentAnimatorStateInfo(0).IsName(name))
			return true;
		return false;
	}
    #region UNet Command + ClientRpc

    /// <summary>
    /// UNet requires this function even it is blank.
    /// </summary>
    private void UNetVersion()
    {
    }

    /// <summary>
    /// Client-side handler registered in the static constructor; it reads the flag written by
    /// CallRpcFrostTargets and runs RpcFrostTargets on that instance.
    /// </summary>
    protected static void InvokeRpcRpcFrostTargets(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcFrostTargets called on server.");
            return;
        }
        ((AIMageFrost)obj).RpcFrostTargets(reader.ReadBoolean());
    }

    /// <summary>
    /// Server-only sender: the message carries the registered RPC id and this object's network id,
    /// ends with the flag, and is sent on channel 0.
    /// </summary>
    public void CallRpcFrostTargets(bool isEnable)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("RPC Function RpcFrostTargets called on client.");
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)kRpcRpcFrostTargets);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.Write(isEnable);
        SendRPCInternal(networkWriter, 0, "RpcFrostTargets");
    }

    public override bool OnSerialize(NetworkWriter writer, bool forceAll)
    {
        return false;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
    }

    #endregion
    /// <summary>
    /// The static constructor registers the RPC handler under kRpcRpcFrostTargets once for the
    /// type, before any instance exists.
    /// </summary>
    static AIMageFrost() {
        kRpcRpcFrostTargets = 705963518;
        NetworkBehaviour.RegisterRpcDelegate (typeof(AIMageFrost), kRpcRpcFrostTargets, new NetworkBehaviour.CmdDelegate (InvokeRpcRpcFrostTargets));
        NetworkCRC.RegisterBehaviour("AIMageFrost", 0);
    }
}
