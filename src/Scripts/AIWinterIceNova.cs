/*
 * Runs an AI's ice nova skill. CheckCastIceNova stores a target and starts a repeating check.
 * CheckIceNova waits for the cooldown, a random chance and the target coming within iceNovaRadius,
 * then stops the agent, enters Cast and fires the nova trigger. IceNova plays the effect and sound
 * on every instance; on the server it applies the area hit through IceNovaDmg and returns behavior
 * to Attack. skillTimer, advanced only on the server, is the cooldown shared by the check and the
 * cast.
 */
using UnityEngine;
using UnityEngine.Networking;

public class AIWinterIceNova : NetworkBehaviour
{
	public AudioClip winterIceNovaSound;
	public ParticleSystem iceNovaEffect;
	public float iceNovaRadius;
	public float frozenDuration;
	public float frozenBasicMoveRate;
	public int iceNovaDamage;
	public float checkSkillInterval;
	public float iceNovaInterval;
	public int castSkillProbability;


	private AudioSource audioSource;
	private NetworkAnimator networkAnimator;
	private AIMotion aiMotion;
	private AIEffect aiEffect;
	private AISkill aiSkill;
	private float skillTimer;
	private GameObject targetSpot;

	public override void PreStartClient()
	{
		audioSource = GetComponent<AudioSource>();
		networkAnimator = GetComponent<NetworkAnimator>();
		aiMotion = GetComponent<AIMotion>();
		aiEffect = GetComponent<AIEffect>();
		aiSkill = GetComponent<AISkill>();
		// Starting at the interval lets the first nova fire without waiting a full cooldown.
		skillTimer = iceNovaInterval;
	}

	[ServerCallback]
	private void Update()
	{
		if (!NetworkServer.active)
			return;

		skillTimer += Time.deltaTime;
	}

	public void CheckCastIceNova(GameObject spotGO)
	{
		targetSpot = spotGO;

		if (!IsInvoking("CheckIceNova"))
			InvokeRepeating("CheckIceNova", checkSkillInterval, checkSkillInterval);
	}

	private void CheckIceNova()
	{
		// Death, a different skill slot or a return to Patrol ends the repeating check;
		// CheckCastIceNova must be called again to restart it.
		if (aiEffect.CheckDead() || aiSkill.GetSkillSlot() != Constants.SKILL_SLOT_TWO || aiMotion.GetAIBehavior() == AIBehavior.Patrol)
		{
			if (IsInvoking("CheckIceNova"))
				CancelInvoke("CheckIceNova");
			return;
		}
		
		// These conditions only skip this tick. With castSkillProbability 4, a tick passes when
		// Random.Range(0, 10) gives 0 to 3, which is a 40% chance.
		if (aiMotion.GetAIBehavior() == AIBehavior.Cast || skillTimer < iceNovaInterval ||
		    aiEffect.CheckTremble() || aiEffect.CheckStun() || Random.Range(0, 10) >= castSkillProbability)
			return;
		
		// Squared distances avoid a square root: with iceNovaRadius 5, the target must be less
		// than 25 squared units away.
		if ((targetSpot.transform.position - transform.position).sqrMagnitude < iceNovaRadius * iceNovaRadius)
		{
			// The cooldown starts when the cast begins, not when the nova lands.
			skillTimer = 0.0f;
			
			aiMotion.StopNavMeshAgent();
			
			aiMotion.SetAIBehavior(AIBehavior.Cast);
			
			networkAnimator.SetTrigger("IsIceNovaing");
		}
	}

	private void IceNova()
	{
		// Clearing both triggers keeps a pending nova or basic attack trigger from firing again
		// after the nova.
		networkAnimator.animator.ResetTrigger("IsIceNovaing");
		networkAnimator.animator.ResetTrigger("IsAttacking");

		if (iceNovaEffect.isStopped)
			iceNovaEffect.Play();
		audioSource.clip = winterIceNovaSound;
		audioSource.Play();
		
		if (!isServer)
			return;
		
		IceNovaDmg();
		aiMotion.SetAIBehavior(AIBehavior.Attack);
	}

	private void IceNovaDmg()
	{
		// Unlike the basic attack, the nova hits everything in the sphere with no facing or tag
		// check; each object is handled only by the first matching branch below.
		Collider[] targets = Physics.OverlapSphere(transform.position, iceNovaRadius);
		for (int index = 0; index < targets.Length; index++)
		{
			if (targets[index].gameObject != gameObject)
			{
				GameObject hitGO = targets[index].gameObject;

				if (hitGO == null)
					continue;

				PlayerHealth playerHealth = hitGO.GetComponent<PlayerHealth>();
				AIHealth aiHealth = hitGO.GetComponent<AIHealth>();

				// Evolve components may replace the base damage before it is applied.
				int skillDamage = iceNovaDamage;
				GargoyleEvolve gargoyleEvolve = hitGO.GetComponent<GargoyleEvolve>();
				AIGargoyleEvolve aiGargoyleEvolve = hitGO.GetComponent<AIGargoyleEvolve>();
				if (gargoyleEvolve != null)
					skillDamage = gargoyleEvolve.CheckGetEvolveDamage(false, iceNovaDamage);
				else if (aiGargoyleEvolve != null)
					skillDamage = aiGargoyleEvolve.CheckGetEvolveDamage(false, iceNovaDamage);
				
				if (playerHealth != null)
				{
					WarriorBlock warriorBlock = hitGO.GetComponent<WarriorBlock>();
					// A WarriorBlock that blocks from the caster's position cancels both damage
					// and freeze. A killing hit counts toward this AI's score; a survivor is
					// frozen for frozenDuration at frozenBasicMoveRate.
					if (warriorBlock == null || !warriorBlock.CheckBlocking(transform.position))
					{
						if (playerHealth.TakeDamage(skillDamage))
							GetComponent<AIScore>().AddKill();
						else
							hitGO.GetComponent<PlayerEffect>().SetFrozen(frozenDuration, frozenBasicMoveRate);
					}
				}
				else if (aiHealth != null)
				{
					WarriorBlock warriorBlock = hitGO.GetComponent<WarriorBlock>();
					if (warriorBlock == null || !warriorBlock.CheckBlocking(transform.position))
					{
						if (aiHealth.TakeDamage(skillDamage))
							GetComponent<AIScore>().AddKill();
						else
							hitGO.GetComponent<AIEffect>().SetFrozen(frozenDuration, frozenBasicMoveRate);
					}
				}
				else if (hitGO.GetComponent<Arrow>() != null)
				{
					Arrow arrow = hitGO.GetComponent<Arrow>();
					arrow.SetExpired();
				}
				else if (hitGO.GetComponent<VenomousArrow>() != null)
				{
					VenomousArrow venomousArrow = hitGO.GetComponent<VenomousArrow>();
					venomousArrow.SetExpired();
				}
				else if (hitGO.GetComponent<Dart>() != null)
				{
					Dart dart = hitGO.GetComponent<Dart>();
					dart.SetExpired();
				}
				else if (hitGO.GetComponent<Sling>() != null)
				{
					Sling sling = hitGO.GetComponent<Sling>();
					sling.SetExpired();
				}
				else if (hitGO.GetComponent<QuakeTotem>() != null)
				{
					QuakeTotem quakeTotem = hitGO.GetComponent<QuakeTotem>();
					quakeTotem.SetExpired();
				}
				else if (hitGO.GetComponent<FireTotem>() != null)
				{
					FireTotem fireTotem = hitGO.GetComponent<FireTotem>();
					fireTotem.SetExpired();
				}
				else if (hitGO.GetComponent<ShockTotem>() != null)
				{
					ShockTotem shockTotem = hitGO.GetComponent<ShockTotem>();
					shockTotem.SetExpired();
				}
				else if (hitGO.GetComponent<Bomb>() != null)
				{
					Bomb bomb = hitGO.GetComponent<Bomb>();
					bomb.SetExpired();
				}
				else if (hitGO.GetComponent<JokerDuplication>() != null)
				{
					JokerDuplication jokerDuplication = hitGO.GetComponent<JokerDuplication>();
					jokerDuplication.SetExpired();
				}
				else if (hitGO.GetComponent<PlantGuard>() != null)
				{
					PlantGuard plantGuard = hitGO.GetComponent<PlantGuard>();
					plantGuard.SetExpired((int)EnumSet.SummonChange.CHANGE);
				}
				else if (hitGO.GetComponent<WolfGuard>() != null)
				{
					WolfGuard wolfGuard = hitGO.GetComponent<WolfGuard>();
					wolfGuard.SetExpired((int)EnumSet.SummonChange.CHANGE);
				}
				else if (hitGO.GetComponent<BearGuard>() != null)
				{
					BearGuard bearGuard = hitGO.GetComponent<BearGuard>();
					bearGuard.SetExpired((int)EnumSet.SummonChange.CHANGE);
				}
				else if (hitGO.GetComponent<IceSpike>() != null &&
				         hitGO.GetComponent<IceSpike>().GetOwner() != transform.name)
				{
					IceSpike iceSpike = hitGO.GetComponent<IceSpike>();
					iceSpike.SetExpired();
				}
			}
		}
	}
}
