/*
 * Reads mouse or touch input each frame for the local warrior. It turns that input into movement,
 * a basic attack, blocking, and the skill in the current slot. A single skillTimer serves all
 * three slots and counts up from the last use, and the interval for the current slot decides when
 * a skill is ready. A skill fires by setting skillTimer to exactly zero for one frame; SetCharge,
 * SetRoar or SetCounter then sees that zero. A press within preSkillWithinRadius of the player
 * while ready arms a skill. Roar fires after holding for preSkillHoldInterval, while charge and
 * counter fire when released beyond preSkillDragLength.
 */
using UnityEngine;
using UnityEngine.Networking;

public class WarriorController : NetworkBehaviour 
{
	public ParticleSystem dirGuideParticleSystem;	// 射線追蹤特效

	public float rayLength;			// 射線長度
	public float targetTouchRadius;	// 目標觸碰半徑

	public float preSkillWithinRadius;			// 技能準備距離
	public float preSkillHoldInterval;			// 技能準備按壓間隔
	public float preSkillDragLength;			// 技能準備滑動長度

	/// <summary>
	/// This also seeds skillTimer, so the slot-zero skill is ready as soon as the player spawns.
	/// </summary>
	public float chargeInterval;				// [重要] 必須是技能冷卻時間
	public float roarInterval;					// [重要] 必須是技能冷卻時間
	public float counterInterval;				// [重要] 必須是技能冷卻時間

	private Animator animator;			// 動畫器
	private PlayerMotion playerMotion;	// 玩家移動腳本
	private PlayerSkill playerSkill;	// 玩家技能腳本
	private PlayerEffect playerEffect;	// 玩家特效腳本

	private WarriorAttack warriorAttack;// 戰士攻擊腳本
	private WarriorBlock warriorBlock;	// 戰士防禦腳本
	private WarriorCharge warriorCharge;// 戰士衝撞腳本
	private WarriorRoar warriorRoar;	// 戰士嘶吼腳本
	private WarriorCounter warriorCounter;			// 戰士反擊腳本

	/// <summary>
	/// Passed to WarriorBlock every frame and reset whenever the animator leaves Idle.
	/// </summary>
	private float idleTimer;		// 發呆時間
	private float skillTimer;		// 技能冷卻時間
	/// <summary>
	/// Counts only while the roar slot is armed, and is compared against preSkillHoldInterval.
	/// </summary>
	private float holdTimer;		// 拖曳按壓時間

	/// <summary>
	/// Movement is suppressed while this is between zero and 0.3 s, so a short press on an enemy is
	/// read as an attack rather than a walk.
	/// </summary>
	private float holdTargetTouchTime;			// 在目標上拖曳按壓時間

	private int groundMask;				// 射線走的圖層

	private bool isPreSkill;			// 技能準備中
	private bool isTargetTouch;			// 目標觸碰中

	public override void PreStartClient ()
	{
		animator = GetComponent<Animator> ();
		playerMotion = GetComponent<PlayerMotion> ();
		playerSkill = GetComponent<PlayerSkill> ();
		playerEffect = GetComponent<PlayerEffect> ();

		warriorAttack = GetComponent <WarriorAttack> ();
		warriorBlock = GetComponent <WarriorBlock> ();
		warriorCharge = GetComponent <WarriorCharge> ();
		warriorRoar = GetComponent <WarriorRoar> ();
		warriorCounter = GetComponent <WarriorCounter> ();

		skillTimer = chargeInterval;

		// Touch rays hit only this layer, so pointing at players or walls still finds the floor
		// beneath.
		groundMask = LayerMask.GetMask ( "Ground" );
	}

	private void Update()
	{
		if ( isLocalPlayer )
		{
			CheckInput ();
		}
	}

	// 檢查輸入
	private void CheckInput ()
	{
		Vector3 motionDirection = Vector3.zero;

		bool isMoving = false;			// 於普通攻擊
		bool isAttack = false;			// 於技能攻擊

		bool isDragging = false;		// 拖曳中

		// 技能冷卻
		int skillSlot = playerSkill.GetSkillSlot ();
		// Increments before any check, so a zero set on the previous frame lasts exactly one
		// SetCharge, SetRoar or SetCounter call.
		skillTimer += Time.deltaTime;
		// The cooldown display uses whichever interval belongs to the slot being shown: 0 for
		// charge, 1 for roar, anything else for counter.
		playerSkill.SetSkillCoolDownEffect ( skillTimer, ( ( skillSlot == Constants.SKILL_SLOT_ZERO ) ? chargeInterval : ( ( skillSlot == Constants.SKILL_SLOT_ONE ) ? roarInterval : counterInterval ) ) );

		// 眩暈或死亡時
		if ( playerEffect.CheckStun () || playerEffect.CheckDead () )
		{
			// 技能準備中 => 取消技能
			isPreSkill = false;

			// 目標觸碰中 => 取消技能
			isTargetTouch = false;

			// 射線特效取消
			if ( dirGuideParticleSystem.isPlaying )
			{
				// Clearing as well as stopping removes particles already emitted from the guide
				// effect.
				dirGuideParticleSystem.Stop ();
				dirGuideParticleSystem.Clear ();
			}

			return;
		}

		// 滑鼠按下
		if ( Input.GetMouseButtonDown ( 0 ) )
		{
			// 按壓位置
			Vector3 hitPoint = GetTouchPosition ();
			// A touch counts as on a target only if a player or summon is both near the touch
			// point and inside attack range.
			isTargetTouch = GetPlayerToTouchTarget ( hitPoint ) != Vector3.zero;

			// 判斷是否準備技能
			// 判斷冷卻時間 && 按壓範圍小於技能準備距離
			isPreSkill = ( ( ( skillSlot == Constants.SKILL_SLOT_ZERO && skillTimer >= chargeInterval ) || ( skillSlot == Constants.SKILL_SLOT_ONE && skillTimer >= roarInterval ) || ( skillSlot == Constants.SKILL_SLOT_TWO && skillTimer >= counterInterval ) ) && ( GetPlayerToTouch ( hitPoint ).sqrMagnitude < preSkillWithinRadius * preSkillWithinRadius ) );

			// 拖曳按壓時間清空
			holdTimer = 0.0f;

			// Comparing squared lengths avoids a square root. For example, a radius of 2 arms the
			// skill for touches less than 2 units away on the ground plane.
			holdTargetTouchTime = 0.0f;
		}
		// 滑鼠拖曳
		else if ( Input.GetMouseButton ( 0 ) )
		{
			// 按壓位置
			Vector3 hitPoint = GetTouchPosition ();

			// 方向位置
			Vector3 playerToTouch = GetPlayerToTouch ( hitPoint );
			// Direction is taken only in Idle, Move or Block; otherwise it stays zero so attacks
			// and skills are not interrupted.
			motionDirection = ( !CheckCurrentAnimatorState ( "Idle" ) && !CheckCurrentAnimatorState ( "Move" ) && !CheckCurrentAnimatorState ( "Block" ) ? motionDirection : playerToTouch );		// 於發呆時不可移動
			
			// 於目標上持續按壓
			holdTargetTouchTime = ( isTargetTouch ? ( holdTargetTouchTime + Time.deltaTime ) : 0.0f );

			// 按壓範圍大於技能準備範圍 && 技能尚未準備
			// 於目標上持續按壓小於某一時間
			// 於發呆動畫中 或 動作中或防禦中
			isMoving = ( ( ( ( playerToTouch.sqrMagnitude >= preSkillWithinRadius * preSkillWithinRadius ) && !isPreSkill ) && ( holdTargetTouchTime == 0.0f || holdTargetTouchTime > 0.3f ) ) && ( CheckCurrentAnimatorState ( "Idle" ) || CheckCurrentAnimatorState ( "Block" ) || CheckCurrentAnimatorState ( "Move" ) ) );

			// 嘶吼的技能時間
			// 如果技能未準備
			// 拖曳按壓持續時間次數超過技能準備持續次數
			// 於發呆動畫中 或 於防禦動畫中
			holdTimer = ( ( ( skillSlot == Constants.SKILL_SLOT_ONE ) && isPreSkill ) ? ( holdTimer + Time.deltaTime ) : 0.0f );
			// Roar fires by zeroing the timer after holding within the radius for
			// preSkillHoldInterval, but only in Idle or Block and not while trembling.
			skillTimer = ( ( ( ( ( skillSlot == Constants.SKILL_SLOT_ONE ) && !playerEffect.CheckTremble () ) && ( holdTimer >= preSkillHoldInterval ) ) && ( CheckCurrentAnimatorState ( "Idle" ) || CheckCurrentAnimatorState ( "Block" ) ) ) ? 0.0f : skillTimer );

			// 如果技能時間
			// 且按壓持續時間小於預設值
			// 取消技能狀態
			// 取消一般攻擊
			isPreSkill = ( ( skillSlot != Constants.SKILL_SLOT_ONE ) || ( skillTimer != 0.0f ) ? isPreSkill : false );
			// For about 0.3 s after roar fires, movement stays off so the same held press does not
			// start walking.
			isMoving = ( ( skillSlot != Constants.SKILL_SLOT_ONE ) || ( skillTimer >= 0.3f ) ? isMoving : false );

			// 拖曳距離
			// 衝鋒與嘶吼的技能時間
			// 技能確認中
			// 拖曳長度大於短距離準備距離
			// 於發呆動作中 或 於防禦動作中
			isDragging = ( ( skillSlot == Constants.SKILL_SLOT_ZERO || skillSlot == Constants.SKILL_SLOT_TWO ) && !playerEffect.CheckTremble () && ( isPreSkill && ( playerToTouch.sqrMagnitude >= preSkillDragLength * preSkillDragLength ) && ( CheckCurrentAnimatorState ( "Idle" ) || CheckCurrentAnimatorState ( "Block" ) ) ) );
		}
		// 滑鼠放開
		else if ( Input.GetMouseButtonUp ( 0 ) )
		{
			// 按壓位置
			Vector3 hitPoint = GetTouchPosition ();
			// The release position decides whether charge or counter fires, using the same
			// drag-length test that drives the guide effect.
			Vector3 playerToTouch = GetPlayerToTouch ( hitPoint );
			// A true result here, without an armed skill, turns the release into a basic attack
			// and faces the warrior toward the target.
			bool isAttacking = warriorAttack.CheckTargetAttack ();

			// 技能確認 => 自轉方向
			motionDirection = ( isPreSkill || !isAttacking ) ? motionDirection : GetPlayerToTouchTarget ( hitPoint );

			// 技能未確認中
			// 按壓距離小於衝鋒技能準備距離
			// 按壓有效性確認
			// 於發呆動畫中 或 於移動動畫中 或 於防禦動畫中
			isAttack = ( !isPreSkill && isAttacking != false && ( CheckCurrentAnimatorState ( "Idle" ) || CheckCurrentAnimatorState ( "Move" ) || CheckCurrentAnimatorState ( "Block" ) ) );

			// 技能時間
			// 衝鋒的技能時間
			// 技能確認中
			// 按壓距離大於短距離滑動長度
			// 於發呆動畫中 或 於防禦動畫中
			skillTimer = ( ( ( ( skillSlot == Constants.SKILL_SLOT_ZERO ) && !playerEffect.CheckTremble () ) && ( isPreSkill && ( playerToTouch.sqrMagnitude >= preSkillDragLength * preSkillDragLength ) && ( CheckCurrentAnimatorState ( "Idle" ) || CheckCurrentAnimatorState ( "Block" ) ) ) ) ? 0.0f : skillTimer );
			// Counter uses the same release condition as charge but in slot two.
			skillTimer = ( ( ( ( skillSlot == Constants.SKILL_SLOT_TWO ) && !playerEffect.CheckTremble () ) && ( isPreSkill && ( playerToTouch.sqrMagnitude >= preSkillDragLength * preSkillDragLength ) && ( CheckCurrentAnimatorState ( "Idle" ) || CheckCurrentAnimatorState ( "Block" ) ) ) ) ? 0.0f : skillTimer );

			// 拖曳持續時間清空
			holdTimer = 0.0f;
			// Every release disarms the skill and forgets the target, so the next press starts
			// fresh.
			isPreSkill = false;
			isTargetTouch = false;
		}
		else
		{
			// 拖曳持續時間清空
			holdTimer = 0.0f;
		}

		// These calls run on every frame that gets past the stun check, with the values from
		// whichever input branch ran.
		playerMotion.SetMotion ( isMoving, motionDirection );	// 設定移動方向
		warriorAttack.SetAttack ( isAttack );

		// 如果於發呆動畫中，計數發呆時間，並設定防禦(發呆動畫與防禦動畫)
		idleTimer = ( CheckCurrentAnimatorState ( "Idle" ) ? ( idleTimer + Time.deltaTime ) : 0.0f );
		// Staying in Idle keeps this counter rising, and WarriorBlock receives the elapsed time.
		warriorBlock.SetBlock ( idleTimer );

		// 依技能欄位設定技能
		if ( skillSlot == Constants.SKILL_SLOT_ZERO )
		{
			// Only the current slot's script is fed the timer, so a zero fires just that skill.
			warriorCharge.SetCharge ( skillTimer );
		}
		else if ( skillSlot == Constants.SKILL_SLOT_ONE )
		{
			warriorRoar.SetRoar ( skillTimer );
		}
		else if ( skillSlot == Constants.SKILL_SLOT_TWO )
		{
			warriorCounter.SetCounter ( skillTimer );
		}

		// 拖曳中顯示射線的追蹤特效
		if ( isDragging && dirGuideParticleSystem.isStopped )
		{
			// The guide plays while a charge or counter is armed and dragged far enough to fire on
			// release.
			dirGuideParticleSystem.Play ();
		}
		else if ( !isDragging && dirGuideParticleSystem.isPlaying )
		{
			dirGuideParticleSystem.Stop ();
			dirGuideParticleSystem.Clear ();
		}
	}

	// 判斷是否為此種動畫狀態
	private bool CheckCurrentAnimatorState ( string name )
	{
		return animator.GetCurrentAnimatorStateInfo ( 0 ).IsName ( name );
	}

	// 取得射線撞擊的轉換成正確位置
	private Vector3 GetTouchPosition ()
	{
		// Projects the pointer from the main camera onto the ground layer within rayLength.
		Ray camera2object = Camera.main.ScreenPointToRay ( Input.mousePosition );
		RaycastHit hitInfo;
		Vector3 hitPoint = Vector3.zero;
		// On a miss, the world origin is returned, which the callers treat as a normal ground
		// point.
		if ( Physics.Raycast ( camera2object, out hitInfo, rayLength, groundMask ) )
		{
			// 有正確碰撞到地板
			hitPoint = hitInfo.point;
			// Flattening to y = 0 keeps direction and distance tests on the horizontal plane.
			hitPoint.y = 0.0f;
		}
		return hitPoint;
	}

	// 取得玩家至按壓位置的向量
	private Vector3 GetPlayerToTouch ( Vector3 hitPoint )
	{
		// The vertical component is dropped so the player's height does not enlarge distances
		// compared with squared radii.
		Vector3 playerToTouch = hitPoint - transform.position;
		playerToTouch.y = 0.0f;
		return playerToTouch;
	}

	// 取得觸碰目標的位置
	private Vector3 GetPlayerToTouchTarget ( Vector3 hitPoint )
	{
		// 幫助按壓更精準，所以要有判斷半徑
		// 判斷半徑有多個物件
		Collider[] touchTargets = Physics.OverlapSphere ( hitPoint, targetTouchRadius );
		// Stays zero unless a suitable target is found, and callers read zero as no target.
		Vector3 playerToTarget = Vector3.zero;		// 玩家至按壓位置

		for ( int i = 0; i < touchTargets.Length; i++ )
		{
			// 不能有自己
			if ( touchTargets[i].gameObject != gameObject )
			{
				// 按壓到的目標為玩家或者召喚物
				if ( touchTargets[i].CompareTag ( "Player" ) || touchTargets[i].CompareTag ( "Monster" ) )
				{
					// 玩家至按壓目標
					playerToTarget = touchTargets[i].transform.position - transform.position;
					playerToTarget.y = 0.0f;
					// Targets are checked against the attack radius from the player, not against
					// targetTouchRadius.
					float attRadius = warriorAttack.GetAttackRadius ();

					// The first player or summon within attack range wins, and the loop stops
					// there.
					if ( playerToTarget.sqrMagnitude < attRadius * attRadius )
					{
						break;
					}
					else
					{
						// An out-of-range candidate is cleared so a later collider can still
						// qualify, or zero is returned.
						playerToTarget = Vector3.zero;
					}
				}
			}
		}

		// Colliders come in OverlapSphere order, so with several targets in range the choice
		// depends on that order.
		return playerToTarget;
	}
}
