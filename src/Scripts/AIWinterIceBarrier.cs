/*
 * Runs an AI's ice barrier skill. CheckCastIceBarrier stores a target and starts a repeating
 * check. CheckIceBarrier decides when to cast and where, and CastIceBarrier then spawns the
 * barrier on the server at that stored position. skillTimer, advanced only on the server, is the
 * shared cooldown, and AIBehavior.Cast marks the cast until CastIceBarrier sets Attack again.
 */
using UnityEngine;
using UnityEngine.Networking;

public class AIWinterIceBarrier : NetworkBehaviour
{
	public GameObject iceBarrier;
	public float iceBarrierHeight;
	public float checkSkillInterval;
	public float iceBarrierMaxDistance;
	public float iceBarrierPredictDistance;
	public float iceBarrierInterval;
	public float iceBarrierCheckCastAngle;
	public int castSkillProbability;


	private NetworkAnimator networkAnimator;
	private AIMotion aiMotion;
	private AIEffect aiEffect;
	private AISkill aiSkill;
	private Vector3 iceBarrierPosition;
	private float skillTimer;
	private GameObject targetSpot;

	public override void PreStartClient()
	{
		networkAnimator = GetComponent<NetworkAnimator>();
		aiMotion = GetComponent<AIMotion>();
		aiEffect = GetComponent<AIEffect>();
		aiSkill = GetComponent<AISkill>();
		iceBarrierPosition = Vector3.zero;
		// Starting the timer at the interval lets the first cast happen without waiting a full
		// cooldown.
		skillTimer = iceBarrierInterval;
	}

	[ServerCallback]
	private void Update()
	{
		if (!NetworkServer.active)
			return;

		skillTimer += Time.deltaTime;
	}

	private void CastIceBarrier()
	{
		networkAnimator.animator.ResetTrigger("IsBarriering");
		
		if (!isServer)
			return;
		
		CastIceBarrierSvr(iceBarrierPosition);
		aiMotion.SetAIBehavior(AIBehavior.Attack);
	}

	private void CastIceBarrierSvr(Vector3 iceBarrierPos)
	{
		GameObject skillInstance = Instantiate(iceBarrier, iceBarrierPos, transform.rotation) as GameObject;
		IceBarrier spellInstance = skillInstance.GetComponent<IceBarrier>();
		spellInstance.SetOwner(transform.name);
		NetworkServer.Spawn(skillInstance);
		spellInstance.SetRotation(transform.rotation);
	}

	public void CheckCastIceBarrier(GameObject spotGO)
	{
		targetSpot = spotGO;

		if (!IsInvoking("CheckIceBarrier"))
			InvokeRepeating("CheckIceBarrier", checkSkillInterval, checkSkillInterval);
	}

	private void CheckIceBarrier()
	{
		// Death, a different skill slot or a return to Patrol ends the repeating check;
		// CheckCastIceBarrier must be called again to restart it.
		if (aiEffect.CheckDead() || aiSkill.GetSkillSlot() != Constants.SKILL_SLOT_ONE || aiMotion.GetAIBehavior() == AIBehavior.Patrol)
		{
			if (IsInvoking("CheckIceBarrier"))
				CancelInvoke("CheckIceBarrier");
			return;
		}
		
		if (aiMotion.GetAIBehavior() == AIBehavior.Cast || skillTimer < iceBarrierInterval ||
		    aiEffect.CheckTremble() || aiEffect.CheckStun() || Random.Range(0, 10) >= castSkillProbability)
			return;

		// The vector points from the target to the caster. The cast happens only when the caster
		// lies outside the target's forward cone: with iceBarrierCheckCastAngle 60, the target
		// must face at least 30 degrees away from the caster.
		Vector3 toSpotVector = transform.position - targetSpot.transform.position;
		
		if (toSpotVector.sqrMagnitude < iceBarrierMaxDistance * iceBarrierMaxDistance &&
		    Vector3.Angle(targetSpot.transform.forward, toSpotVector) >= iceBarrierCheckCastAngle / 2)
		{
			skillTimer = 0.0f;
			
			aiMotion.StopNavMeshAgent();
			
			aiMotion.SetAIBehavior(AIBehavior.Cast);
			
			// The barrier goes iceBarrierPredictDistance ahead of the target along its facing, at
			// the fixed height iceBarrierHeight. The AI turns toward the unflattened predicted
			// point.
			Vector3 skillDirection = targetSpot.transform.forward * iceBarrierPredictDistance;
			Vector3 iceBarrierPredictPosition = targetSpot.transform.position + skillDirection;
			iceBarrierPosition = iceBarrierPredictPosition;
			iceBarrierPosition.y = iceBarrierHeight;
			
			Vector3 skillCenterVec = iceBarrierPredictPosition - transform.position;
			if (!aiEffect.CheckCramp())
				transform.rotation = Quaternion.LookRotation(skillCenterVec);
			
			networkAnimator.SetTrigger("IsBarriering");
		}
	}
}
